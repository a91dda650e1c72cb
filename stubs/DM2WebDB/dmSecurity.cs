// Stand-in for DM2WebDB.dmSecurity: users, groups and permissions read from the store.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmSecurity
    {
        /// <summary>The user through whom items are shared publicly (the user named "Public Sharing User"); -1 when there is none.</summary>
        public static int GetPublicSharingUserId()
        {
            JObject user = UserDirectory.UserByName(PublicSharingUserName);
            return (int?)user?["userId"] ?? -1;
        }

        public const string PublicSharingUserName = "Public Sharing User";

        public List<int> GetGroupIdsOfUser(int userId)
        {
            return UserDirectory.GroupIdsOfUser(userId);
        }

        /// <summary>The app types whose items an administrator may delete: the comma-separated "AllowedAppTypesForAdminDelete" setting.</summary>
        public string GetAllowedAppTypesForAdminDelete()
        {
            return new dmGlobalParam().GetGlobalParam("AllowedAppTypesForAdminDelete") as string ?? string.Empty;
        }

        /// <summary>The permissions the user holds on the entity, given to him or to one of his groups.</summary>
        public AppMsg.PermissionList GetUserPermissionsOnEntity(int userId, CvEntitiesMsg.EntityType entityType, int entityId)
        {
            List<JObject> rows = UserDirectory.PermissionsOf(userId, entityType.ToString(), (int)entityType, entityId);
            return new JObject { ["permissions"] = new JArray(rows) }.ToObject<AppMsg.PermissionList>();
        }

        public DM2ContentIndexingDataContract.AnalyticsApplicationsResponse GetAnalyticsApplications(int userId)
        {
            List<int> groups = UserDirectory.GroupIdsOfUser(userId);
            return new DM2ContentIndexingDataContract.AnalyticsApplicationsResponse
            {
                applications = CommServe.Store.Rows("analyticsapps").Where(a => a["userGroupIds"] == null || a["userGroupIds"].Values<int>().Any(groups.Contains))
                    .Select(a => a.ToObject<DM2ContentIndexingDataContract.AnalyticsApplication>()).ToList()
            };
        }

        public DM2ContentIndexingDataContract.AnalyticsGroupResp getGroupForAnalytics(string userGuid, int siteMode, int reqType, string clientId, string clientGrpId)
        {
            int userId = (int?)UserDirectory.UserByGuid(userGuid)?["userId"] ?? 0;
            HashSet<int> visible = UserDirectory.PermissionsOf(userId, "CLIENT", (int)CvEntitiesMsg.EntityType.CLIENT, null).Select(p => (int)p["entityId"]).ToHashSet();
            List<DM2ContentIndexingDataContract.AnalyticsGroup> groups = new List<DM2ContentIndexingDataContract.AnalyticsGroup>();
            foreach (JObject row in CommServe.Store.Rows("clientgroups").Where(g => clientGrpId == "0" || (string)g["clientGroupId"] == clientGrpId))
            {
                List<int> clientIds = row["clientIds"]?.Values<int>().Where(visible.Contains).ToList() ?? new List<int>();
                JToken size = row["sizes"]?[reqType.ToString()];
                if ((clientId != "0" && !clientIds.Contains(int.Parse(clientId))) || (reqType > 1 ? size == null : clientIds.Count == 0))
                {
                    continue;
                }
                groups.Add(new DM2ContentIndexingDataContract.AnalyticsGroup
                {
                    clientGroupName = (string)row["clientGroupName"],
                    lastAnalyticsTime = (long?)row["lastAnalyticsTime"] ?? 0,
                    sizeInBytes = (long?)size ?? 0,
                    analyticsClients = CommServe.Store.Rows("clients").Where(c => clientIds.Contains((int)c["clientId"]))
                        .Select(c => new DM2ContentIndexingDataContract.AnalyticsClient { clientId = (int)c["clientId"], clientName = (string)c["clientName"], commcellNumber = 2 }).ToList()
                });
            }
            return new DM2ContentIndexingDataContract.AnalyticsGroupResp { analyticsGroups = groups };
        }
    }
}
