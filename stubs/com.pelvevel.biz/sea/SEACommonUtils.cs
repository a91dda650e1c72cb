// Stand-in for com.pelvevel.biz.sea.SEACommonUtils: the analytics engines (ciservers rows in the "Data Analytics" role) and their URLs.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public static partial class SEACommonUtils
    {
        /// <summary>The engines hosting a data source the user may use, or on a client he holds a permission on.</summary>
        public static List<CIServer> getListOfSEAServersForUser(int userId)
        {
            List<int> clouds = Store.Rows("datasources").Where(d => SeaStore.CanUse(userId, d)).Select(d => SeaStore.Int(d, "cloudId")).ToList();
            return Engines().Where(s => clouds.Contains(SeaStore.Int(s, "cloudID")) || DM2WebDB.UserDirectory.PermissionsOf(userId, "CLIENT", 3, SeaStore.Int(s, "clientId")).Count > 0)
                .Select(s => s.ToObject<CIServer>()).ToList();
        }

        public static List<CIServer> getListOfSEAServers()
        {
            return Engines().Select(s => s.ToObject<CIServer>()).ToList();
        }

        public static string getRestBaseURL(string url)
        {
            return url.TrimEnd('/') + "/solr";
        }

        public static string getSolrCoreAdminPingURL(string baseUrl, string core)
        {
            return getRestBaseURL(baseUrl) + "/" + core + "/admin/ping";
        }

        internal static IEnumerable<JObject> Engines()
        {
            return Store.Rows("ciservers").Where(s => s["roles"]?.Values<string>().Contains("Data Analytics") ?? false);
        }
    }
}
