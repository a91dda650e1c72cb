// Stand-in for com.pelvevel.biz.search.SearchUtils: metadata of search result items.
using System;

namespace com.pelvevel.biz.search
{
    public partial class SearchUtils
    {
        public DM2ContentIndexingDataContract.GResultItems GetDataContractResultItemsMetaData(DM2ContentIndexingDataContract.GetResultItemsMetaDataReq request)
        {
            throw new NotImplementedException();
        }
    }
}
