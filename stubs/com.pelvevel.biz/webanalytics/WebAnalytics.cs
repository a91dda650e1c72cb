// Stand-in for com.pelvevel.biz.webanalytics.WebAnalytics: web-analytics sites, views and engines.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using CommServe;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.webanalytics
{
    /// <summary>
    /// A `websites` row is a registered site (WARegisterSiteData fields: siteGUID, userID (owner), email, siteName, siteTitle,
    /// siteUrl, domains, viewOnlyUsers, engineClientId); an `analyticsengines` row is an analytics engine (clientId, clientName,
    /// type, url, indexPath, roleType, memory) whose url receives the site data and report queries.
    /// </summary>
    public partial class WebAnalytics
    {
        /// <summary>The URL of the site's analytics engine; endUrl gets the site's own URL and clientName the engine's path segment.</summary>
        public string getMAUrlAndClientName(string siteId, ref string endUrl, ref string clientName)
        {
            JObject site = Site(siteId) ?? throw new DM2WebLib.CustomException(12004, "Site [" + siteId + "] not registered");
            JObject engine = Store.Rows("analyticsengines").FirstOrDefault(e => (int)e["clientId"] == ((int?)site["engineClientId"] ?? 0))
                ?? throw new DM2WebLib.CustomException(12010, "No analytics engine for site [" + siteId + "]");
            endUrl = (string)site["siteUrl"];
            clientName = (string)engine["clientName"] + "/";
            return ((string)engine["url"]).TrimEnd('/') + "/";
        }

        /// <summary>Lets the e-mail address of the request view the site; only its owner may do so.</summary>
        public ContainerDO.Error addViewOnlyUser(ContainerDO.WARegisterSiteData siteData, int userId)
        {
            lock (Store.Sync)
            {
                JObject site = Site(siteData.siteGUID);
                if (site == null || (int?)site["userID"] != userId || string.IsNullOrWhiteSpace(siteData.email))
                {
                    return new ContainerDO.Error { errorCode = 12003, errLogMessage = "Site not found for the user, or no e-mail address given" };
                }
                List<string> viewers = site["viewOnlyUsers"]?.Values<string>().ToList() ?? new List<string>();
                if (!viewers.Contains(siteData.email, StringComparer.OrdinalIgnoreCase))
                {
                    viewers.Add(siteData.email);
                }
                site["viewOnlyUsers"] = new JArray(viewers);
            }
            return new ContainerDO.Error { errorCode = 0, errLogMessage = siteData.email };
        }

        public ContainerDO.WARegisterSiteData getDomains(string guid)
        {
            JObject site = Site(guid);
            return site == null ? null : new ContainerDO.WARegisterSiteData { siteGUID = (string)site["siteGUID"], domains = site["domains"]?.Values<string>().ToList() };
        }

        public ContainerDO.WARegisterSiteData getSiteData(string guid)
        {
            return Site(guid)?.ToObject<ContainerDO.WARegisterSiteData>();
        }

        /// <summary>The site's title, for its owner or one of its view-only users.</summary>
        public ContainerDO.WARegisterSiteData getSiteTitle(string guid, string email, int userId)
        {
            JObject site = Site(guid);
            return site != null && MayView(site, email, userId)
                ? new ContainerDO.WARegisterSiteData { siteGUID = (string)site["siteGUID"], siteName = (string)site["siteName"], siteTitle = (string)site["siteTitle"] }
                : null;
        }

        public ContainerDO.WARegisterSiteData getViewOnlyUser(string guid)
        {
            JObject site = Site(guid);
            return site == null ? null : new ContainerDO.WARegisterSiteData { siteGUID = (string)site["siteGUID"], viewOnlyUsers = site["viewOnlyUsers"]?.Values<string>().ToList() ?? new List<string>() };
        }

        /// <summary>The sites the user owns and those his e-mail address may view.</summary>
        public ContainerDO.WARegisteredSitesResp getSites(string email, int userId)
        {
            return new ContainerDO.WARegisteredSitesResp
            {
                sites = Store.Rows("websites").Where(s => MayView(s, email, userId)).Select(s => s.ToObject<ContainerDO.WARegisterSiteData>()).ToList()
            };
        }

        /// <summary>Registers the site of a URL for its owner; its GUID (given, or made from owner and URL) comes back in errLogMessage.</summary>
        public ContainerDO.Error addSite(ContainerDO.WARegisterSiteData siteData)
        {
            if (siteData == null || siteData.userID <= 0 || string.IsNullOrWhiteSpace(siteData.siteUrl))
            {
                return new ContainerDO.Error { errorCode = 12008, errLogMessage = "Something wrong with Input Data" };
            }
            lock (Store.Sync)
            {
                if (Store.Table("websites").Any(s => (int)s["userID"] == siteData.userID && string.Equals((string)s["siteUrl"], siteData.siteUrl, StringComparison.OrdinalIgnoreCase)))
                {
                    return new ContainerDO.Error { errorCode = 12001, errLogMessage = "Site [" + siteData.siteUrl + "] is already registered" };
                }
                siteData.siteGUID = string.IsNullOrWhiteSpace(siteData.siteGUID)
                    ? new Guid(MD5.HashData(Encoding.UTF8.GetBytes(siteData.userID + "|" + siteData.siteUrl.ToLowerInvariant()))).ToString()
                    : siteData.siteGUID;
                siteData.viewOnlyUsers = siteData.viewOnlyUsers ?? new List<string>();
                Store.Table("websites").Add(JObject.FromObject(siteData));
            }
            return new ContainerDO.Error { errorCode = 0, errLogMessage = siteData.siteGUID };
        }

        /// <summary>Changes the name, title, URL, domains and engine of a site its owner registered.</summary>
        public ContainerDO.Error updateSite(ContainerDO.WARegisterSiteData siteData)
        {
            lock (Store.Sync)
            {
                JObject site = siteData == null ? null : Site(siteData.siteGUID);
                if (site == null || (int?)site["userID"] != siteData.userID)
                {
                    return new ContainerDO.Error { errorCode = 12002, errLogMessage = "Site not registered by the user" };
                }
                foreach (JProperty change in JObject.FromObject(siteData).Properties().Where(p => p.Value.Type != JTokenType.Null
                    && new[] { "siteName", "siteTitle", "siteUrl", "domains" }.Contains(p.Name)))
                {
                    site[change.Name] = change.Value;
                }
                site["engineClientId"] = siteData.engineClientId > 0 ? siteData.engineClientId : site["engineClientId"];
            }
            return new ContainerDO.Error { errorCode = 0, errLogMessage = siteData.siteGUID };
        }

        /// <summary>Gives a client the analytics role: the engine on it keeps its index under indexPath with the memory given.</summary>
        public ContainerDO.Error configureAnalyticsRole(int clientId, string indexPath, int roleType, string userGuid, string userName, int memory)
        {
            JObject client = Store.Rows("clients").FirstOrDefault(c => (int)c["clientId"] == clientId);
            if (client == null || string.IsNullOrWhiteSpace(indexPath))
            {
                return new ContainerDO.Error { errorCode = 12009, errLogMessage = "Client [" + clientId + "] not found or no index path given" };
            }
            lock (Store.Sync)
            {
                JObject engine = Store.Table("analyticsengines").FirstOrDefault(e => (int)e["clientId"] == clientId);
                if (engine == null)
                {
                    engine = new JObject { ["clientId"] = clientId, ["clientName"] = client["clientName"] };
                    Store.Table("analyticsengines").Add(engine);
                }
                engine["indexPath"] = indexPath;
                engine["roleType"] = roleType;
                engine["memory"] = memory;
                engine["configuredBy"] = userName;
            }
            return new ContainerDO.Error { errorCode = 0, errLogMessage = (string)client["clientName"] };
        }

        /// <summary>Posts the data to the analytics engine; its reply comes back in errLogMessage, endUrl gets the URL called.</summary>
        public static ContainerDO.Error DoPost(string url, string data, string contentType, ref string endUrl)
        {
            endUrl = url;
            return Reply(DM2WebLib.HttpUtil.HttpPostString(new DM2WebLib.HttpUtil.HttpReq { inputUrl = url, bodyData = data, contentType = contentType }));
        }

        /// <summary>Queries the analytics engine; its reply comes back in errLogMessage, endUrl gets the URL called.</summary>
        public static ContainerDO.Error DoGet(string url, string getUrl, ref string endUrl)
        {
            endUrl = getUrl;
            return Reply(DM2WebLib.HttpUtil.HttpGet(new DM2WebLib.HttpUtil.HttpReq { inputUrl = getUrl }));
        }

        /// <summary>The analytics engine of a type (client name in errLogMessage); 12010 when there is none.</summary>
        public static ContainerDO.Error getAnalyticsEngineByType(string type, int userId)
        {
            JObject engine = Store.Rows("analyticsengines").FirstOrDefault(e => string.Equals((string)e["type"], type, StringComparison.OrdinalIgnoreCase));
            return engine == null ? new ContainerDO.Error { errorCode = 12010, errLogMessage = "No analytics engine of type [" + type + "]" }
                : new ContainerDO.Error { errorCode = 0, errLogMessage = (string)engine["clientName"] };
        }

        /// <summary>Applies the change to the site when allowed; the (code, message) row the database answers with.</summary>
        internal static DataTable Delete(string siteGuid, Func<JObject, bool> allowed, Action<JObject> change)
        {
            DataTable table = new DataTable();
            table.Columns.Add("errorCode", typeof(int));
            table.Columns.Add("errorMessage", typeof(string));
            lock (Store.Sync)
            {
                JObject site = Site(siteGuid);
                if (site == null || !allowed(site))
                {
                    table.Rows.Add(12005, "Site [" + siteGuid + "] not found for the user");
                    return table;
                }
                change(site);
            }
            table.Rows.Add(0, "Deleted");
            return table;
        }

        private static ContainerDO.Error Reply(DM2WebLib.HttpUtil.HttpResp resp)
        {
            return new ContainerDO.Error
            {
                errorCode = resp.statusCode == HttpStatusCode.OK ? 0 : (int)resp.statusCode,
                errLogMessage = resp.responseString ?? resp.exceptionStr
            };
        }

        private static JObject Site(string siteId)
        {
            return Store.Rows("websites").FirstOrDefault(s => string.Equals((string)s["siteGUID"], siteId, StringComparison.OrdinalIgnoreCase));
        }

        private static bool MayView(JObject site, string email, int userId)
        {
            return (int?)site["userID"] == userId
                || (!string.IsNullOrEmpty(email) && (site["viewOnlyUsers"]?.Values<string>().Contains(email, StringComparer.OrdinalIgnoreCase) ?? false));
        }
    }
}
