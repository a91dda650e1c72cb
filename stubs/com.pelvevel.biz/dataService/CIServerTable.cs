// Stand-in for the CommServe's index-server configuration: rows of the store table `ciservers`.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.dataService
{
    /// <summary>
    /// A `ciservers` row holds the CIServer fields (cloudID, cIServerURL, engineName, ...) and its configuration:
    /// isIndexServer (index-server cloud, else search engine), roles, coreTypes, and the siteModes /
    /// searchModes it is shown in (all when absent).
    /// </summary>
    internal static class CIServerTable
    {
        private static bool Lists(JObject row, string field, string value)
        {
            JToken list = row[field];
            if (list == null)
            {
                return true;
            }
            IEnumerable<string> values = list is JArray array ? array.Values<string>() : new[] { (string)list };
            return values.Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsIndexServer(int cloudId)
        {
            return Store.Rows("ciservers").Any(r => (int?)r["cloudID"] == cloudId && (bool?)r["isIndexServer"] == true);
        }

        public static List<CIServer> ForDisplay(string siteMode, string searchMode)
        {
            return Store.Rows("ciservers").Where(r => Lists(r, "siteModes", siteMode) && Lists(r, "searchModes", searchMode))
                .Select(r => IndexServer.ToMessage<CIServer>(r)).ToList();
        }

        /// <summary>The servers of a cloud, or serving a subclient, in a role (and core type unless unknown).</summary>
        public static List<CIServer> Find(int subclientId, int cloudId, string role, string coreType, bool includeSearchEngine)
        {
            int? subclientCloud = subclientId > 0 ? (int?)DM2WebDB.dmClient.Find(subclientId)?["cloudId"] : null;
            return Store.Rows("ciservers").Where(r => (cloudId <= 0 || (int?)r["cloudID"] == cloudId)
                    && (subclientId <= 0 || (int?)r["cloudID"] == subclientCloud)
                    && (string.IsNullOrEmpty(role) || (r["roles"] != null && Lists(r, "roles", role)))
                    && (coreType == "INDEX_CORE_TYPE_UNKNOWN" || Lists(r, "coreTypes", coreType))
                    && (includeSearchEngine || (bool?)r["isIndexServer"] == true))
                .Select(r => IndexServer.ToMessage<CIServer>(r)).ToList();
        }
    }
}
