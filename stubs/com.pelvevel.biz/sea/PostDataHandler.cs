// Stand-in for com.pelvevel.biz.sea.PostDataHandler: rows pushed into a data source's index as CSV or JSON.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class PostDataHandler
    {
        public Error PostCSVData(int userId, int datasourceId, string csvData, System.Collections.Specialized.NameValueCollection queryParams)
        {
            throw new NotImplementedException();
        }

        public SEJobResp PostJSONData(int userId, int datasourceId, string jsonData, System.Collections.Specialized.NameValueCollection queryParams)
        {
            throw new NotImplementedException();
        }
    }
}
