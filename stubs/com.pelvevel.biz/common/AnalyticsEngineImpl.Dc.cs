// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: the analytics (search) engines and their clouds.
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        public enum EAnalyticsRemoveCaller
        {
            RESET_SOLR_CONFIG = 1
        }

        public static int GetCloudIdByIndexServerClientId(int indexServerClientId)
        {
            throw new NotImplementedException();
        }

        public static HashSet<int> GetCloudIdByClientId(int clientId)
        {
            throw new NotImplementedException();
        }

        public static List<DM2ContentIndexingMsg.CIServer> GetServers(string roleName, int cloudId)
        {
            throw new NotImplementedException();
        }

        public static void RefreshEngineInfo(EAnalyticsRemoveCaller caller, object engine)
        {
            throw new NotImplementedException();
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
