// Stand-in for DM2WebDB.sea.dbEdiscovery: index-server node statistics of eDiscovery (ciservers rows and the documents of their subclients).
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB.sea
{
    public partial class dbEdiscovery
    {
        /// <summary>Document count and size per index-server node (of one client when given), one entry per role of a node when asked.</summary>
        public DM2ContentIndexingMsg.IndexServerNodeDiskResp GetIndexServerNodeStats(int userId, bool fetchStatsByRole, int indexServerClientId)
        {
            List<JObject> subclients = Store.Rows("subclients");
            List<DM2ContentIndexingMsg.IndexServerNodeStats> nodes = new List<DM2ContentIndexingMsg.IndexServerNodeStats>();
            foreach (JObject server in Store.Rows("ciservers").Where(c => ((bool?)c["isIndexServer"] ?? false) && (indexServerClientId <= 0 || (int?)c["clientId"] == indexServerClientId)))
            {
                List<int> served = subclients.Where(s => (int?)s["cloudId"] == (int)server["cloudID"]).Select(s => (int)s["subclientId"]).ToList();
                List<JObject> documents = Store.Rows(IndexServer.Table).Where(d => served.Contains((int?)d["APPID"] ?? 0)).ToList();
                IEnumerable<string> roles = fetchStatsByRole ? server["roles"]?.Values<string>() ?? new string[0] : new string[] { null };
                nodes.AddRange(roles.Select(role => new DM2ContentIndexingMsg.IndexServerNodeStats
                {
                    clientId = (int)server["clientId"], cloudId = (int)server["cloudID"], engineName = (string)server["engineName"], role = role,
                    docCount = documents.Count, sizeInKB = documents.Sum(IndexServer.SizeInKB)
                }));
            }
            return new DM2ContentIndexingMsg.IndexServerNodeDiskResp { nodes = nodes };
        }
    }
}
