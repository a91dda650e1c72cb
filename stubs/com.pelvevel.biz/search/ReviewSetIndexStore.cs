// Stand-in for com.pelvevel.biz.search.ReviewSetIndexStore: copies review-set items into the review-set index (the store's `reviewsetdocuments` rows).
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.search
{
    public partial class ReviewSetIndexStore
    {
        /// <summary>
        /// Reads the review set's items after lastResultSetId (item id) in pages of dbBatchSize, and writes their documents, tagged with
        /// CONTAINERGUID, in batches of solrBatchSize (replacing earlier copies); 0 when done, -1 when the review set is not found.
        /// </summary>
        public int CopyItemsFromDb(int userId, string containerGuid, string lastResultSetId, int dbBatchSize, int solrBatchSize)
        {
            if (global::com.pelvevel.biz.container.ContainerStore.Find(0, containerGuid) == null)
            {
                return -1;
            }
            int.TryParse(lastResultSetId, out int last);
            while (true)
            {
                List<JObject> page = global::com.pelvevel.biz.container.ContainerStore.ItemsOf(containerGuid).Where(i => (int)i["itemId"] > last).Take(dbBatchSize).ToList();
                if (page.Count == 0)
                {
                    return 0;
                }
                last = (int)page.Last()["itemId"];
                List<JObject> docs = page.Select(i => IndexServer.Document((string)i["contentId"])).Where(d => d != null).Select(d => (JObject)d.DeepClone()).ToList();
                for (int start = 0; start < docs.Count; start += solrBatchSize)
                {
                    lock (Store.Sync)
                    {
                        List<JObject> index = Store.Table("reviewsetdocuments");
                        foreach (JObject doc in docs.Skip(start).Take(solrBatchSize))
                        {
                            doc["CONTAINERGUID"] = containerGuid;
                            index.RemoveAll(r => (string)r["CONTAINERGUID"] == containerGuid && (string)r["CONTENTID"] == (string)doc["CONTENTID"]);
                            index.Add(doc);
                        }
                    }
                }
            }
        }
    }
}
