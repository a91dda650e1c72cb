// Stand-in for DM2WebDB.dmFastServer: analytics index folders.
using System.IO;

namespace DM2WebDB
{
    public partial class dmFastServer
    {
        /// <summary>The default analytics index folder: AnalyticsIndex under the product's home folder (every client runs on this machine).</summary>
        public string GetDefaultAnalyticsIndexPath(int clientId)
        {
            return Path.Combine(DM2WebLib.dmConf.getGalaxyHomeDir(), "AnalyticsIndex");
        }
    }
}
