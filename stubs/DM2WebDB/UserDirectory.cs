// Stand-in for the CommServe's user, group and permission tables: lookups over the store's users, usergroups and permissions rows.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    internal static class UserDirectory
    {
        public static JObject UserById(int userId)
        {
            return Store.Rows("users").FirstOrDefault(u => (int?)u["userId"] == userId);
        }

        public static JObject UserByGuid(string userGuid)
        {
            return Store.Rows("users").FirstOrDefault(u => string.Equals((string)u["userGUID"], userGuid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user of that name; of that directory domain when one is given and the login is not a CommCell login.</summary>
        public static JObject UserByName(string userName, string domain = null, bool commCellLogin = true)
        {
            return Store.Rows("users").FirstOrDefault(u => string.Equals((string)u["userName"], userName, StringComparison.OrdinalIgnoreCase)
                && (commCellLogin || string.IsNullOrEmpty(domain) || string.Equals((string)u["domainName"], domain, StringComparison.OrdinalIgnoreCase)));
        }

        public static List<int> GroupIdsOfUser(int userId)
        {
            return Store.Rows("usergroups")
                .Where(g => g["userIds"]?.Values<int>().Contains(userId) ?? false)
                .Select(g => (int)g["userGroupId"])
                .ToList();
        }

        /// <summary>The permission rows given to the user, directly or through one of his groups, on an entity (any entity of the type when entityId is null).</summary>
        public static List<JObject> PermissionsOf(int userId, string entityType, int entityTypeValue, int? entityId)
        {
            List<int> groups = GroupIdsOfUser(userId);
            return Store.Rows("permissions").Where(p =>
                ((int?)p["userId"] == userId || (p["userGroupId"] != null && groups.Contains((int)p["userGroupId"])))
                && IsEntityType(p["entityType"], entityType, entityTypeValue)
                && (entityId == null || (int?)p["entityId"] == entityId)).ToList();
        }

        /// <summary>Gives each association's user or group its permission on the entity, or with remove takes it away.</summary>
        public static void SetPermissions(string entityType, int entityId, IEnumerable<DM2ContentIndexingMsg.SecurityAssociation> associations)
        {
            lock (Store.Sync)
            {
                List<JObject> permissions = Store.Table("permissions");
                foreach (DM2ContentIndexingMsg.SecurityAssociation a in associations)
                {
                    string holder = a.userId > 0 ? "userId" : "userGroupId";
                    int holderId = a.userId > 0 ? a.userId : a.userGroupId;
                    permissions.RemoveAll(p => (string)p["entityType"] == entityType && (int?)p["entityId"] == entityId
                        && (int?)p[holder] == holderId && (string)p["permissionName"] == a.permissionName);
                    if (!a.remove)
                    {
                        permissions.Add(new JObject { ["entityType"] = entityType, ["entityId"] = entityId, ["permissionName"] = a.permissionName, [holder] = holderId });
                    }
                }
            }
        }

        /// <summary>An entity type written in the store by name or by number.</summary>
        public static bool IsEntityType(JToken value, string name, int number)
        {
            string text = (string)value;
            return string.Equals(text, name, StringComparison.OrdinalIgnoreCase) || text == number.ToString();
        }
    }
}
