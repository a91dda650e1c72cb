// Stand-in for com.pelvevel.biz.common.AnalyticsEngineImpl: facts of the analytics (index) engines of the store's ciservers rows.
using System.Linq;
using CommServe;

namespace com.pelvevel.biz.common
{
    public static partial class AnalyticsEngineImpl
    {
        /// <summary>Whether the cloud runs in cloud mode (its ciservers row's cloudMode).</summary>
        public static bool IsCloudMode(int cloudId)
        {
            return (bool?)Store.Rows("ciservers").FirstOrDefault(c => (int?)c["cloudID"] == cloudId)?["cloudMode"] ?? false;
        }
    }
}
