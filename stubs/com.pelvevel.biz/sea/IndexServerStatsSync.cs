// Stand-in for com.pelvevel.biz.sea.IndexServerStatsSync: per-core document counts of an index server, kept on its ciservers rows.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class IndexServerStatsSync
    {
        public Error SyncIndexServerStats(int clientId)
        {
            List<JObject> servers = Store.Rows("ciservers").Where(s => SeaStore.Int(s, "clientId") == clientId).ToList();
            if (servers.Count == 0)
            {
                return SeaStore.Fail(SeaStore.NotFound, $"No index server on client [{clientId}]");
            }
            List<JObject> docs = Store.Rows(IndexServer.Table);
            lock (Store.Sync)
            {
                foreach (JObject server in servers)
                {
                    server["stats"] = new JArray(Store.Table("datasources").Where(d => SeaStore.Int(d, "cloudId") == SeaStore.Int(server, "cloudID"))
                        .Select(d => new JObject { ["coreName"] = SeaStore.Str(d, "coreName"), ["numDocs"] = docs.Count(doc => SeaStore.Int(doc, "SourceId") == SeaStore.Int(d, "datasourceId")) }));
                }
            }
            return new Error();
        }
    }
}
