// Stand-in for the CommServe client handler (CVClient): clients of the store's clients rows.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient
    {
        public const string DeleteClientPermission = "Delete Client";

        /// <summary>
        /// Deletes the clients of the associations, with their subclients; the user needs the "Delete Client" permission on each,
        /// and a client that still has subclients goes only with forceDelete.
        /// </summary>
        public AppMsg.GenericResp DeleteClientEx(AppMsg.Associations associations, int userId, int localeId, bool forceDelete)
        {
            List<int> clientIds = associations?.entity?.Where(e => e != null && e.clientId > 0).Select(e => e.clientId).Distinct().ToList() ?? new List<int>();
            if (clientIds.Count == 0)
            {
                return new AppMsg.GenericResp { errorCode = 1001, errorMessage = "No client given" };
            }
            lock (Store.Sync)
            {
                foreach (int clientId in clientIds)
                {
                    if (!Store.Table("clients").Any(c => (int?)c["clientId"] == clientId))
                    {
                        return new AppMsg.GenericResp { errorCode = 2, errorMessage = "Client [" + clientId + "] not found" };
                    }
                    bool permitted = DM2WebDB.UserDirectory.PermissionsOf(userId, CvEntitiesMsg.EntityType.CLIENT.ToString(), (int)CvEntitiesMsg.EntityType.CLIENT, clientId)
                        .Any(p => string.Equals((string)p["permissionName"], DeleteClientPermission, StringComparison.OrdinalIgnoreCase));
                    if (!permitted)
                    {
                        return new AppMsg.GenericResp { errorCode = 5, errorMessage = "User [" + userId + "] may not delete client [" + clientId + "]" };
                    }
                    if (!forceDelete && Store.Table("subclients").Any(s => (int?)s["clientId"] == clientId))
                    {
                        return new AppMsg.GenericResp { errorCode = 3, errorMessage = "Client [" + clientId + "] has subclients; only a forced delete removes it" };
                    }
                }
                Store.Table("subclients").RemoveAll(s => clientIds.Contains((int?)s["clientId"] ?? 0));
                Store.Table("clients").RemoveAll(c => clientIds.Contains((int?)c["clientId"] ?? 0));
            }
            return new AppMsg.GenericResp { errorCode = 0, errorMessage = string.Empty };
        }
    }
}
