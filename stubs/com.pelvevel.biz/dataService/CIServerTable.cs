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
        private static List<JObject> Rows()
        {
            lock (Store.Sync)
            {
                return Store.Table("ciservers").ToList();
            }
        }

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

        /// <summary>The index-server cloud of a subclient (its `subclients` row's cloudId).</summary>
        private static int? CloudOfSubclient(int subclientId)
        {
            lock (Store.Sync)
            {
                return (int?)Store.Table("subclients").FirstOrDefault(r => (int?)r["subclientId"] == subclientId)?["cloudId"];
            }
        }

        public static bool IsIndexServer(int cloudId)
        {
            return Rows().Any(r => (int?)r["cloudID"] == cloudId && (bool?)r["isIndexServer"] == true);
        }

        public static List<CIServer> ForDisplay(string siteMode, string searchMode)
        {
            return Rows().Where(r => Lists(r, "siteModes", siteMode) && Lists(r, "searchModes", searchMode))
                .Select(r => IndexServer.ToMessage<CIServer>(r)).ToList();
        }

        /// <summary>The servers of a cloud, or serving a subclient, in a role (and core type unless unknown).</summary>
        public static List<CIServer> Find(int subclientId, int cloudId, string role, string coreType, bool includeSearchEngine)
        {
            return Rows().Where(r => (cloudId <= 0 || (int?)r["cloudID"] == cloudId)
                    && (subclientId <= 0 || (int?)r["cloudID"] == CloudOfSubclient(subclientId))
                    && (string.IsNullOrEmpty(role) || (r["roles"] != null && Lists(r, "roles", role)))
                    && (coreType == "INDEX_CORE_TYPE_UNKNOWN" || Lists(r, "coreTypes", coreType))
                    && (includeSearchEngine || (bool?)r["isIndexServer"] == true))
                .Select(r => IndexServer.ToMessage<CIServer>(r)).ToList();
        }
    }
}
