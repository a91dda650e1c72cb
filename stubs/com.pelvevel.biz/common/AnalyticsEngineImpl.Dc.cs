// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: the analytics (search) engines and their clouds, from the store's ciservers rows.
using System.Collections.Generic;
using System.Linq;
using CommServe;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        public enum EAnalyticsRemoveCaller
        {
            RESET_SOLR_CONFIG = 1
        }

        /// <summary>The clouds that have a server on the client.</summary>
        public static HashSet<int> GetCloudIdByClientId(int clientId)
        {
            return new HashSet<int>(Store.Rows("ciservers").Where(r => (int?)r["clientId"] == clientId).Select(r => (int)r["cloudID"]));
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
