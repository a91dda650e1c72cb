// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: the analytics servers (index servers and search engines) of the store's `ciservers` table.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using CIServerTable = global::com.pelvevel.biz.dataService.CIServerTable;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        public static List<CIServer> GetServers()
        {
            return GetServers(null, 0);
        }

        public static List<CIServer> GetServers(int cloudId)
        {
            return GetServers(null, cloudId);
        }

        public static List<CIServer> GetServers(string roleName)
        {
            return GetServers(roleName, 0);
        }

        /// <summary>The servers of the cloud (of every cloud for 0) in the role; null when there is none.</summary>
        public static List<CIServer> GetServers(string roleName, int cloudId)
        {
            List<CIServer> servers = CIServerTable.Find(0, cloudId, roleName, "INDEX_CORE_TYPE_UNKNOWN", true);
            return servers.Count > 0 ? servers : null;
        }

        /// <summary>The cloud whose server runs on the client; 0 when none does.</summary>
        public static int GetCloudIdByIndexServerClientId(int clientId)
        {
            return (int?)Store.Rows("ciservers").FirstOrDefault(r => (int?)r["clientId"] == clientId)?["cloudID"] ?? 0;
        }
    }
}
