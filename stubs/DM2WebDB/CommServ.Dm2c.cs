// Stand-in for the CommServe's web-report stored procedures: search-server information (`ciservers` rows) and CommCell profiles (`commcellprofiles` rows).
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using WebReportMsg;

namespace DM2WebDB.WebReports.DBLayer
{
    internal static class StoredProcedures
    {
        /// <summary>Runs the procedure on its XML request message and returns its reply message.</summary>
        public static T Run<T>(string procName, string requestXml)
        {
            object reply;
            switch (procName)
            {
                case "wr_GetSearchServerInfo":
                    GetSearchServerInfoReq search = (GetSearchServerInfoReq)XmlManagedMsg.XMLDecoder.ReadXml(requestXml, new GetSearchServerInfoReq());
                    reply = new GetSearchServerInfoResp
                    {
                        searchServers = Store.Rows("ciservers").Where(s => search.cloudId == 0 || (int?)s["cloudID"] == search.cloudId)
                            .Select(s => s.ToObject<SearchServerInfo>()).ToList()
                    };
                    break;
                case "wr_ManageCommCellProfileOps":
                    reply = ManageProfile((CommcellProfileReq)XmlManagedMsg.XMLDecoder.ReadXml(requestXml, new CommcellProfileReq()));
                    break;
                default:
                    throw new DM2WebLib.CustomException(1003, "Unknown stored procedure [" + procName + "]");
            }
            return (T)reply;
        }

        /// <summary>Adds, updates, deletes or lists (opType ADD, UPDATE, DELETE, GET) the profiles of a CommCell.</summary>
        private static CommcellProfileResp ManageProfile(CommcellProfileReq req)
        {
            CommcellProfile profile = req.profile ?? new CommcellProfile();
            CommcellProfileResp resp = new CommcellProfileResp();
            lock (Store.Sync)
            {
                JObject row = Store.Table("commcellprofiles").FirstOrDefault(p => (int)p["commcellId"] == profile.commcellId
                    && string.Equals((string)p["profileName"], profile.profileName, StringComparison.OrdinalIgnoreCase));
                switch ((req.opType ?? "GET").ToUpperInvariant())
                {
                    case "ADD":
                    case "UPDATE":
                        if (string.IsNullOrWhiteSpace(profile.profileName) || (row != null) == (req.opType.ToUpperInvariant() == "ADD"))
                        {
                            resp.errorCode = 1001;
                            resp.errorMessage = "Profile [" + profile.profileName + "] is unnamed, " + (row == null ? "not found" : "already there");
                            return resp;
                        }
                        Store.Table("commcellprofiles").Remove(row);
                        Store.Table("commcellprofiles").Add(JObject.FromObject(profile));
                        break;
                    case "DELETE":
                        if (!Store.Table("commcellprofiles").Remove(row))
                        {
                            resp.errorCode = 1001;
                            resp.errorMessage = "Profile [" + profile.profileName + "] not found";
                            return resp;
                        }
                        break;
                }
                resp.profiles = Store.Table("commcellprofiles").Where(p => profile.commcellId == 0 || (int)p["commcellId"] == profile.commcellId)
                    .Select(p => p.ToObject<CommcellProfile>()).ToList();
            }
            return resp;
        }
    }
}
