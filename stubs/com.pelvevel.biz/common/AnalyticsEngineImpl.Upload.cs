// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: the analytics (index) servers of a cloud, from the store's ciservers rows.
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        public static List<CIServer> GetServers(int cloudId)
        {
            return dataService.CIServerTable.Find(0, cloudId, null, "INDEX_CORE_TYPE_UNKNOWN", true);
        }
    }
}
