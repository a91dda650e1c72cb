// Stand-in for com.pelvevel.biz.search.IndexOperationImpl and IndexOperationDeleteImpl: operations on the items a search request matches.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    public abstract partial class IndexOperationImpl
    {
        public abstract CVIndexOperationResp PerformIndexOperation(CVIndexOperationReq req, bool inBulkJobContext);
    }

    public partial class IndexOperationDeleteImpl : IndexOperationImpl
    {
        /// <summary>Removes from the index every item the request's search matches.</summary>
        public override CVIndexOperationResp PerformIndexOperation(CVIndexOperationReq req, bool inBulkJobContext)
        {
            if (req?.searchReq == null)
            {
                return IndexServer.ToMessage<CVIndexOperationResp>(new JObject
                {
                    ["errList"] = new JArray(new JObject { ["errorCode"] = 3009, ["errLogMessage"] = "No search request provided" })
                });
            }
            Stopwatch watch = Stopwatch.StartNew();
            List<JObject> deleted = IndexServer.Delete(req.searchReq);
            return IndexServer.ToMessage<CVIndexOperationResp>(new JObject
            {
                ["processingInfo"] = new JObject
                {
                    ["totalHits"] = deleted.Count,
                    ["updatedRows"] = deleted.Count,
                    ["timeTakenSeconds"] = (long)watch.Elapsed.TotalSeconds
                }
            });
        }
    }
}
