// Stand-in for the DM2 handlers' export and admin-preference helpers (ExportSearchResultsHelper, AdminPreference).
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using DM2ContentIndexingMsg;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public partial class ExportSearchResultsHelper
    {
        public bool CreateRequiredDefaultContainer(DM2EntityType containerType, string userGuid, out string containerGuid, string containerName)
        {
            throw new NotImplementedException();
        }

        public static void NormalizeContainerItemRequest(DM2ContentIndexingDataContract.GetContainerItemReq req)
        {
            throw new NotImplementedException();
        }

        public static void CreateInputParameterFile(string guid, int exportType, int fileType, int writer, string searchReq, string appliedFilter, string exportName, string containerGuid)
        {
            throw new NotImplementedException();
        }

        public static void InsertDownloadEntry(string guid, string userGuid, DM2WebDB.EDMDownloadFileType fileType, string containerGuid, string exportName)
        {
            throw new NotImplementedException();
        }

        public static Process StartExportSearchResultsProcess(string guid, string exportName)
        {
            throw new NotImplementedException();
        }

        public static bool UpdateExportProgress(string jobId, DM2WebDB.EDMJobState state, int percent, long size, string exportLocation, int attribute, string reason)
        {
            throw new NotImplementedException();
        }
    }

    public partial class AdminPreference
    {
        public GetAdminPrefResp performAdminPrefOperation(GetAdminPrefOperReq req)
        {
            string op = (req.opType ?? "GET").ToUpperInvariant();
            lock (CommServe.Store.Sync)
            {
                List<JObject> prefs = CommServe.Store.Table("adminprefs");
                JObject pref = prefs.FirstOrDefault(r => string.Equals((string)r["name"], req.prefName, StringComparison.OrdinalIgnoreCase));
                if ((op != "GET" && string.IsNullOrWhiteSpace(req.prefName)) || (op == "DELETE" && pref == null) || !new[] { "GET", "SET", "DELETE" }.Contains(op))
                {
                    throw new DM2WebLib.CustomException(1001, "Invalid preference operation [" + op + "] on [" + req.prefName + "]");
                }
                if (op != "GET")
                {
                    prefs.Remove(pref);
                }
                if (op == "SET")
                {
                    prefs.Add(new JObject { ["name"] = req.prefName, ["value"] = req.prefValue });
                }
                return new GetAdminPrefResp
                {
                    prefs = prefs.Where(r => op != "GET" || string.IsNullOrEmpty(req.prefName) || string.Equals((string)r["name"], req.prefName, StringComparison.OrdinalIgnoreCase))
                        .Select(r => r.ToObject<AppMsg.NameValueMap>()).ToList()
                };
            }
        }
    }
}
