// Stand-in for com.pelvevel.biz.search.SearchUtils: metadata of search result items, read from their index rows.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    public partial class SearchUtils
    {
        /// <summary>
        /// The index metadata (name, folder, size, client, application) of each asked item: the documents row of its id, and of its
        /// archive file and offset when they are given. Items the index does not hold are left out.
        /// </summary>
        public DM2ContentIndexingDataContract.GResultItems GetDataContractResultItemsMetaData(DM2ContentIndexingDataContract.GetResultItemsMetaDataReq request)
        {
            DM2ContentIndexingDataContract.GResultItems result = new DM2ContentIndexingDataContract.GResultItems { resultItem = new List<DM2ContentIndexingDataContract.GResultItem>() };
            foreach (DM2ContentIndexingDataContract.GResultItem item in request?.input?.resultItem ?? new List<DM2ContentIndexingDataContract.GResultItem>())
            {
                JObject row = IndexServer.Document(item.ResultItemID);
                if (row == null || (item.aFileId > 0 && !IndexServer.ValueMatches(IndexServer.Field(row, "AFILEID"), item.aFileId.ToString()))
                    || (item.aFileOffset > 0 && !IndexServer.ValueMatches(IndexServer.Field(row, "AFILEOFFSET"), item.aFileOffset.ToString())))
                {
                    continue;
                }
                JObject found = SearchResults.Item(row);
                found["ResultItemID"] = item.ResultItemID;
                found["commcellNo"] = item.commcellNo;
                result.resultItem.Add(IndexServer.ToMessage<DM2ContentIndexingDataContract.GResultItem>(found));
            }
            return result;
        }
    }
}
