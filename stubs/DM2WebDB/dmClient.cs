// Stand-in for DM2WebDB.dmClient: client and subclient properties read from the store's subclients rows.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmClient
    {
        public DM2WebLib.IndexingClientType GetIndexingClientType(int subclientId)
        {
            string type = (string)Subclient(subclientId)["indexingClientType"];
            return string.IsNullOrEmpty(type) ? DM2WebLib.IndexingClientType.None : Enum.Parse<DM2WebLib.IndexingClientType>(type, true);
        }

        public string GetDelimiter(int subclientId)
        {
            return (string)Subclient(subclientId)["delimiter"] ?? string.Empty;
        }

        public bool GetEnablePermissionCheck(int subclientId)
        {
            return (bool?)Subclient(subclientId)["enablePermissionCheck"] ?? false;
        }

        public bool GetCaseSensitivity(int subclientId)
        {
            return (bool?)Subclient(subclientId)["caseSensitivity"] ?? false;
        }

        public AppMsg.VMDetails GetVMDetails(int subclientId)
        {
            return (Subclient(subclientId)["vmDetails"] as JObject)?.ToObject<AppMsg.VMDetails>() ?? new AppMsg.VMDetails();
        }

        public int GetBulkDeleteThreshold(int subclientId)
        {
            return (int?)Subclient(subclientId)["bulkDeleteThreshold"] ?? 0;
        }

        public int GetAppTypeForSubClient(int subclientId)
        {
            return (int?)Find(subclientId)?["applicationId"] ?? 0;
        }

        /// <summary>The kind of mailbox a virtual Exchange subclient backs up; none for other subclients.</summary>
        public IdaMsg.MailboxType? GetVirtualExchangeMailBoxType(int subclientId)
        {
            string type = (string)Find(subclientId)?["mailboxType"];
            return string.IsNullOrEmpty(type) ? (IdaMsg.MailboxType?)null : Enum.Parse<IdaMsg.MailboxType>(type, true);
        }

        public DM2ContentIndexingMsg.CaseClientEntities GetClientsOrClientGroupsForCaseManager(DM2ContentIndexingMsg.CaseClientEntities request, int userId)
        {
            HashSet<int> visible = UserDirectory.PermissionsOf(userId, "CLIENT", (int)CvEntitiesMsg.EntityType.CLIENT, null).Select(p => (int)p["entityId"])
                .Where(id => Store.Rows("subclients").Any(s => (int)s["clientId"] == id && Store.Rows("apptypes").Any(a => (int)a["appType"] == ((int?)s["applicationId"] ?? 0)))).ToHashSet();
            request.clients = request.isClientGroup ? null : Store.Rows("clients").Where(c => visible.Contains((int)c["clientId"])).Select(c => c.ToObject<CvEntitiesMsg.ClientEntity>()).ToList();
            request.clientGroups = !request.isClientGroup ? null : Store.Rows("clientgroups").Where(g => g["clientIds"]?.Values<int>().Any(visible.Contains) ?? false)
                .Select(g => g.ToObject<DM2ContentIndexingMsg.ClientGroupEntity>()).ToList();
            return request;
        }

        public long GetSubClientPruneDetails(List<int> subclientIds, string userGuid)
        {
            return subclientIds.Select(id => (long?)Find(id)?["stubRetentionDays"]).Where(d => d.HasValue).Select(d => d.Value).DefaultIfEmpty(-1).Max();
        }

        /// <summary>The store's subclients row of that id; null when there is none.</summary>
        internal static JObject Find(int subclientId)
        {
            lock (Store.Sync)
            {
                return Store.Table("subclients").FirstOrDefault(s => (int?)s["subclientId"] == subclientId);
            }
        }

        private static JObject Subclient(int subclientId)
        {
            return Find(subclientId) ?? throw new DM2WebLib.CustomException(1001, "Subclient [" + subclientId + "] not found");
        }
    }
}
