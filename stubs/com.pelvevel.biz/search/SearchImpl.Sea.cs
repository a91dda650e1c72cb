// Stand-in for com.pelvevel.biz.search.SearchImpl: search-and-update of data-cube documents (tags linked or unlinked).
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        private static readonly string[] PagingParams = { "start", "rows", "facet", "facet.field", "json.facet", "fl", "sort" };

        /// <summary>Runs the query again over the whole index (the parameters its answer echoes) and links or unlinks the tags on every match (TagIds field).</summary>
        public AnalyticsResponse DoSearchAndUpdate(SearchAndUpdateReq request)
        {
            AnalyticsResponse resp = new AnalyticsResponse();
            JObject echo = JObject.Parse(request.query)["responseHeader"]?["params"] as JObject;
            if (echo == null)
            {
                resp.errors.Add(new Error { errorCode = 10551, errLogMessage = "The query holds no search parameters" });
                return resp;
            }
            List<KeyValuePair<string, string>> prms = echo.Properties().Where(p => !PagingParams.Contains(p.Name))
                .SelectMany(p => (p.Value is JArray a ? a.Values<string>() : new[] { (string)p.Value }).Select(v => new KeyValuePair<string, string>(p.Name, v))).ToList();
            lock (Store.Sync)
            {
                foreach (JObject doc in DataCube.Match(Store.Table(IndexServer.Table), prms))
                {
                    List<string> tags = (doc.GetValue("TagIds") as JArray)?.Values<string>().ToList() ?? new List<string>();
                    tags = request.opType == CommonMsg.OperationType.unlink ? tags.Except(request.tagGuids).ToList() : tags.Union(request.tagGuids).ToList();
                    doc["TagIds"] = new JArray(tags);
                    resp.numUpdated++;
                }
            }
            return resp;
        }
    }
}
