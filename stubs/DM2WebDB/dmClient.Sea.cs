// Stand-in for DM2WebDB.dmClient: entity types by name and the index-gateway client among search servers.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;

namespace DM2WebDB
{
    public partial class dmClient
    {
        public int GetEntityTypeId(string entityTypeName)
        {
            return Enum.TryParse(entityTypeName, true, out DM2ContentIndexingMsg.CVEntityType type) ? (int)type : 0;
        }

        /// <summary>The client of the first of the servers that holds the IndexGateway role (ciservers rows); 0 when none does.</summary>
        public int findIndexgatewayClient(List<DM2ContentIndexingMsg.CIServer> servers)
        {
            List<int> clients = (servers ?? new List<DM2ContentIndexingMsg.CIServer>()).Select(s => s.clientId).ToList();
            return Store.Rows("ciservers").Where(s => clients.Contains((int?)s["clientId"] ?? 0) && (s["roles"]?.Values<string>().Contains("IndexGateway") ?? false))
                .Select(s => (int)s["clientId"]).FirstOrDefault();
        }
    }
}
