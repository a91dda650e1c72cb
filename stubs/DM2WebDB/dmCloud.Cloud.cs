// Stand-in for DM2WebDB's analytics-cloud, plan, archive-file, tagging and stored-procedure readers over the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AppMsg;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmCloud
    {
        /// <summary>Every node of every cloud (ciservers rows' nodes) with the cloud's status; all when status is 0.</summary>
        public AnalyticsNodesInfo GetAnalyticsEngineFlatNodeInfos(int status)
        {
            return new AnalyticsNodesInfo
            {
                nodes = Store.Rows("ciservers").Where(c => status == 0 || ((int?)c["status"] ?? 0) == status)
                    .SelectMany(c => (c["nodes"]?.Values<int>() ?? new[] { (int?)c["clientId"] ?? 0 }).Select(n => new AnalyticsNodeInfo
                    {
                        cloudId = (int?)c["cloudID"] ?? 0,
                        cloudName = (string)c["engineName"],
                        clientId = n,
                        clientName = new dmClient().GetClientName(n),
                        status = (int?)c["status"] ?? 0
                    })).ToList()
            };
        }

        /// <summary>The analytics roles (analyticsroles rows), without the system roles if asked.</summary>
        public AnalyticsRolesInfo GetRoleMasterInfo(bool ignoreSystemRoles)
        {
            return new AnalyticsRolesInfo
            {
                roles = Store.Rows("analyticsroles").Where(r => !ignoreSystemRoles || !((bool?)r["isSystemRole"] ?? false)).Select(r => r.ToObject<AnalyticsRoleInfo>()).ToList()
            };
        }

        public int GetDataDataClassificationPlanEntityExtractionPolicy(int planId)
        {
            return (int?)Plan(p => (int?)p["planId"] == planId)?["entityExtractionPolicy"] ?? 0;
        }

        public int getDcPlanIdFromDCPolicy(string dcPolicyId)
        {
            return (int?)Plan(p => (string)p["dcPolicyId"] == dcPolicyId)?["planId"] ?? 0;
        }

        /// <summary>The exact-search flag of the plan, else of the subclient's plan.</summary>
        public int GetExactSearchFlagFromDCPlanId(int planId, int subclientId)
        {
            int id = planId > 0 ? planId : (int?)dmClient.Find(subclientId)?["planId"] ?? 0;
            return (int?)Plan(p => (int?)p["planId"] == id)?["exactSearch"] ?? 0;
        }

        private static JObject Plan(Func<JObject, bool> match)
        {
            return Store.Rows("plans").FirstOrDefault(match);
        }
    }

    public static partial class dmArchiveFile
    {
        /// <summary>The valid archive files of the job (archivefiles rows): archive file id and its size.</summary>
        public static NameValueMaps GetValidArchInfoForJob(long jobId, uint commcellId)
        {
            return new NameValueMaps
            {
                nameValues = Store.Rows("archivefiles").Where(a => (long?)a["jobId"] == jobId && (uint?)a["commcellId"] == commcellId && ((bool?)a["valid"] ?? true))
                    .Select(a => new NameValueMap { name = (string)a["archiveFileId"], value = (string)a["size"] }).ToList()
            };
        }
    }

    public partial class dmTagging
    {
        /// <summary>The retention tags of the Exchange container (retentiontags rows): tag name and retention days.</summary>
        public NameValueMaps getExchangeRetentionTagsInfo(string containerId)
        {
            return new NameValueMaps
            {
                nameValues = Store.Rows("retentiontags").Where(t => (string)t["containerId"] == containerId)
                    .Select(t => new NameValueMap { name = (string)t["tagName"], value = (string)t["retentionDays"] }).ToList()
            };
        }
    }

    public partial class dmSecurity
    {
        /// <summary>The users with the GUIDs of the users whose e-mail is their SMTP address.</summary>
        public DM2ContentIndexingMsg.CvEventUsers fetchUserGuidsBySmtp(DM2ContentIndexingMsg.CvEventUsers users)
        {
            users.users.ForEach(u => u.userGuid = (string)Store.Rows("users").FirstOrDefault(r => string.Equals((string)r["email"], u.smtpAddress, StringComparison.OrdinalIgnoreCase))?["userGUID"]);
            return users;
        }
    }

    /// <summary>The CommServe's stored procedures: each message id reads the store table of its name, rows filtered by the input fields.</summary>
    public static partial class DbHelper
    {
        public enum DbMessageId
        {
            CLIENTS = 1,
            SUBCLIENTS = 2,
            JOBS = 3
        }

        public static void ExecuteAppMgrSP(int messageId, string inXml, out string outXml)
        {
            if (!Enum.IsDefined(typeof(DbMessageId), messageId))
            {
                throw new DM2WebLib.CustomException(1001, "Unknown stored procedure [" + messageId + "]");
            }
            XElement input = XElement.Parse(inXml);
            List<JObject> rows = Select((DbMessageId)messageId, input.Attributes().Select(a => new NameValueMap { name = a.Name.LocalName, value = a.Value }));
            outXml = new XElement("DbResp", rows.Select(r => new XElement("row", r.Properties().Where(p => p.Value is JValue).Select(p => new XAttribute(p.Name, IndexServer.Text(p.Value) ?? string.Empty))))).ToString(SaveOptions.DisableFormatting);
        }

        public static NameValueMapsList InvokeHandler(DbMessageId messageId, NameValueMaps input)
        {
            return new NameValueMapsList
            {
                nameValueMaps = Select(messageId, input?.nameValues ?? new List<NameValueMap>()).Select(r => new NameValueMaps
                {
                    nameValues = r.Properties().Where(p => p.Value is JValue).Select(p => new NameValueMap { name = p.Name, value = IndexServer.Text(p.Value) }).ToList()
                }).ToList()
            };
        }

        private static List<JObject> Select(DbMessageId messageId, IEnumerable<NameValueMap> filters)
        {
            return Store.Rows(messageId.ToString().ToLowerInvariant()).Where(r => filters.All(f => IndexServer.ValueMatches(IndexServer.Field(r, f.name), f.value))).ToList();
        }
    }
}

namespace DM2ContentIndexingMsg
{
    public partial class CvEventUser
    {
        public string userGuid;
    }
}
