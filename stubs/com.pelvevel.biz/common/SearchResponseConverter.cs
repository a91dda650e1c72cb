// Stand-in for com.pelvevel.biz.common.SearchResponseConverter: a search response shown as a browse response.
using System.Collections.Generic;
using System.Linq;
using databrowseMsg;
using DM2ContentIndexingMsg;
using BrowseData = databrowseMsg.BrowseData;

namespace com.pelvevel.biz.common
{
    public static partial class SearchResponseConverter
    {
        /// <summary>One browse item (name and path) per result item; the total is the search's hit count.</summary>
        public static BrowseResponse ConvertSearchRespToBrowseResp(CVSearchResp resp)
        {
            List<GResultItem> items = resp?.searchResult?.resultItem ?? new List<GResultItem>();
            return new BrowseResponse
            {
                browseResult = new BrowseResult
                {
                    totalItemsFound = resp?.proccessingInfo?.totalHits ?? items.Count,
                    dataResultSet = items.Select(item => new BrowseData { name = item.fileName, path = item.filePath }).ToList()
                },
                messages = resp?.errList?.Select(e => new BrowseError { errorMessage = e.errLogMessage }).ToList()
            };
        }
    }
}
