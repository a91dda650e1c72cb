// Stand-in for com.pelvevel.biz.sea.DatasourceStatusSync: brings the status of data sources up to date with their jobs.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceStatusSync
    {
        public GenericResp StatusSyncForUserDatasource(int userId)
        {
            throw new NotImplementedException();
        }

        public System.Net.HttpStatusCode StatusSync()
        {
            throw new NotImplementedException();
        }
    }
}
