// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: the analytics (search) engines and their clouds, from the store's ciservers rows.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using com.pelvevel.biz.dataService;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        public enum EAnalyticsRemoveCaller
        {
            RESET_SOLR_CONFIG = 1
        }

        /// <summary>The cloud of the server on the Download Center's index-server client; an error when the client holds none.</summary>
        public static int GetCloudIdByIndexServerClientId(int indexServerClientId)
        {
            return (int?)Store.Rows("ciservers").FirstOrDefault(r => (int?)r["clientId"] == indexServerClientId)?["cloudID"]
                ?? throw new DM2WebLib.CustomException(10401, "No index server on client [" + indexServerClientId + "]");
        }

        /// <summary>The clouds that have a server on the client.</summary>
        public static HashSet<int> GetCloudIdByClientId(int clientId)
        {
            return new HashSet<int>(Store.Rows("ciservers").Where(r => (int?)r["clientId"] == clientId).Select(r => (int)r["cloudID"]));
        }

        /// <summary>The servers of the cloud in the role; null when there is none.</summary>
        public static List<DM2ContentIndexingMsg.CIServer> GetServers(string roleName, int cloudId)
        {
            List<DM2ContentIndexingMsg.CIServer> servers = cloudId > 0 ? CIServerTable.Find(0, cloudId, roleName, "INDEX_CORE_TYPE_UNKNOWN", true) : null;
            return servers?.Count > 0 ? servers : null;
        }

        /// <summary>Engine information is read from the store on every call, so there is no cached copy to refresh.</summary>
        public static void RefreshEngineInfo(EAnalyticsRemoveCaller caller, object engine)
        {
        }
    }

    public static partial class AnalyticsCommon
    {
        public enum EAnalyticsRemoveCaller
        {
            RESET_SOLR_CONFIG = 1
        }
    }
}
