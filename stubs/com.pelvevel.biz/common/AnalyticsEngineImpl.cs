// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: the analytics engines of a cloud.
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        public static List<CIServer> GetServers(int cloudId)
        {
            return global::com.pelvevel.biz.sea.SEACommonUtils.getListOfSEAServers().Where(s => s.cloudID == cloudId).ToList();
        }
    }
}
