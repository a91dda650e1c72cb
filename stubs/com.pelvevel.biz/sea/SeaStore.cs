// Stand-in for the data-cube configuration tables of the CommServe: data sources, handlers, their permissions and analytics engines in the store.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    internal static partial class SeaStore
    {
        public const int BadInput = 10551;
        public const int NotFound = 10552;
        public const int Forbidden = 10553;
        public const int Exists = 10554;
        public const int Busy = 10555;
        public const int UnknownDatasource = 10627;

        /// <summary>The document field that holds each entity type, and the field of data-source and subclient rows that names it.</summary>
        public static readonly Dictionary<CVEntityType, string> EntityFields = new Dictionary<CVEntityType, string>
        {
            { CVEntityType.CLIENT, "ClientId" }, { CVEntityType.SUBCLIENT, "ApplicationId" }, { CVEntityType.CLIENTGROUP, "ClientGroupId" },
            { CVEntityType.PROJECT, "ProjectId" }, { CVEntityType.DATASOURCE, "SourceId" }
        };

        public static readonly Dictionary<CVEntityType, string> RowFields = new Dictionary<CVEntityType, string>
        {
            { CVEntityType.CLIENT, "clientId" }, { CVEntityType.SUBCLIENT, "subclientId" }, { CVEntityType.CLIENTGROUP, "clientGroupId" },
            { CVEntityType.PROJECT, "projectId" }, { CVEntityType.DATASOURCE, "datasourceId" }
        };

        public static bool IsAll(string ids)
        {
            return ids == "*" || string.Equals(ids, "all", StringComparison.OrdinalIgnoreCase);
        }

        public static List<JObject> Rows(string table, string idField, int id)
        {
            return Store.Rows(table).Where(r => Int(r, idField) == id).ToList();
        }

        /// <summary>A field of a row, its name matched without regard to case (datasourceId, dataSourceId).</summary>
        public static int Int(JObject row, string field)
        {
            return (int?)IndexServer.Field(row, field) ?? 0;
        }

        public static string Str(JObject row, string field)
        {
            return IndexServer.Text(IndexServer.Field(row, field));
        }

        public static Error Fail(int code, string message)
        {
            return new Error { errorCode = code, errLogMessage = message };
        }

        /// <summary>Raises a Datacube event for the handlers that serve them; false when none did or it failed.</summary>
        public static bool Raise(global::com.pelvevel.biz.Ediscovery.DatacubeEventArgs args)
        {
            global::com.pelvevel.biz.Ediscovery.StaticEventUtilities.DcubeEventHandler?.Invoke(null, args);
            return args.IsSuccessful;
        }

        /// <summary>A search handler by id, or else by name among the handlers of data sources the user may use.</summary>
        public static JObject Handler(int handlerId, string name, int userId)
        {
            if (handlerId > 0)
            {
                return Rows("handlers", "handlerId", handlerId).FirstOrDefault();
            }
            return Store.Rows("handlers").Where(h => string.Equals((string)h["handlerName"], name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(h => CanUseHandler(userId, h)).FirstOrDefault();
        }

        /// <summary>The owner of a data source, or a user holding a permission on it (SE_DATASOURCE, himself or through a group), may use it.</summary>
        public static bool CanUse(int userId, JObject datasource)
        {
            return datasource != null && userId > 0 && (Int(datasource, "ownerId") == userId
                || DM2WebDB.UserDirectory.PermissionsOf(userId, "SE_DATASOURCE", 1132, Int(datasource, "datasourceId")).Count > 0);
        }

        /// <summary>A handler may be used through its data source, or by a user holding an SE_HANDLER permission on it.</summary>
        public static bool CanUseHandler(int userId, JObject handler)
        {
            return handler != null && (CanUse(userId, Rows("datasources", "datasourceId", Int(handler, "datasourceId")).FirstOrDefault())
                || (userId > 0 && DM2WebDB.UserDirectory.PermissionsOf(userId, "SE_HANDLER", 0, Int(handler, "handlerId")).Count > 0));
        }

        /// <summary>The user may use every data source behind a view or federated definition: its own and those of its handlers.</summary>
        public static bool CanUseSources(int userId, JObject row)
        {
            List<int> sources = ((row["handlerIds"] as JArray)?.Values<int>() ?? Enumerable.Empty<int>()).Append(Int(row, "handlerId")).SelectMany(h => Rows("handlers", "handlerId", h))
                .Select(h => Int(h, "datasourceId")).Append(Int(row, "datasourceId")).Where(d => d > 0).ToList();
            return sources.Count > 0 && sources.All(d => CanUse(userId, Rows("datasources", "datasourceId", d).FirstOrDefault()));
        }

        /// <summary>A view may be used through the data sources behind it; a report view also by a user holding an SE_REPORT permission on it.</summary>
        public static bool CanUseView(int userId, JObject view)
        {
            return view != null && (CanUseSources(userId, view) || (Str(view, "viewType") == "Report" && userId > 0
                && DM2WebDB.UserDirectory.PermissionsOf(userId, "SE_REPORT", 0, Int(view, "viewId")).Count > 0));
        }

        public static List<CIServer> Servers(IEnumerable<int> cloudIds)
        {
            List<int> clouds = cloudIds.Distinct().ToList();
            return Store.Rows("ciservers").Where(s => clouds.Contains((int?)s["cloudID"] ?? 0)).Select(s => s.ToObject<CIServer>()).ToList();
        }
    }
}
