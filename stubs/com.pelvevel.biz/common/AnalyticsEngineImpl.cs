// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: the analytics engines of a cloud.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        public static List<CIServer> GetServers(int cloudId)
        {
            throw new NotImplementedException();
        }
    }
}
