// Stand-in for the native security checker EvSecurityCheckCppSharp: answers rights from the store's permissions rows.
using System;
using System.Linq;

namespace EvSecurityMgrCppSharp
{
    public partial class EvSecurityCheckCppSharp : IDisposable
    {
        public const string BrowsePermission = "Browse";
        public const string EndUserAccessPermission = "End User Access";

        public EvSecurityCheckCppSharp(int commCellId)
        {
        }

        /// <summary>Whether the user holds "Browse" (or, as end user, "End User Access") on the client.</summary>
        public bool canBrowse(uint userId, uint commcellId, uint clientId, uint applicationId, uint instanceId, uint backupsetId, uint subclientId, bool endUser, string extra)
        {
            string permission = endUser ? EndUserAccessPermission : BrowsePermission;
            return DM2WebDB.UserDirectory.PermissionsOf((int)userId, CvEntitiesMsg.EntityType.CLIENT.ToString(), (int)CvEntitiesMsg.EntityType.CLIENT, (int)clientId)
                .Any(p => string.Equals((string)p["permissionName"], permission, StringComparison.OrdinalIgnoreCase));
        }

        public void Dispose()
        {
        }
    }
}
