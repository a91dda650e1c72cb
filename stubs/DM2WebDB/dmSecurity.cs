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
            throw new NotImplementedException();
        }

        public DM2ContentIndexingDataContract.AnalyticsGroupResp getGroupForAnalytics(string userGuid, int siteMode, int reqType, string clientId, string clientGrpId)
        {
            throw new NotImplementedException();
        }
    }
}
