// Stand-in for the DM2 handlers' admin-preference helper (AdminPreference).
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using DM2ContentIndexingMsg;

namespace GALLANIX.WebServer.Handlers.DM2
{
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
