// Stand-in for com.pelvevel.biz.common.CVSecurity: capability checks answered from the store's permissions rows.
using System.Linq;

namespace com.pelvevel.biz.common
{
    public partial class CVSecurity
    {
        /// <summary>How many grants of the capability the user holds on the entity, given to him or to one of his groups.</summary>
        public int CheckPermissionAssocToEntity(int userId, int capability, CvEntitiesMsg.EntityType entityType, int entityId)
        {
            return DM2WebDB.UserDirectory.PermissionsOf(userId, entityType.ToString(), (int)entityType, entityId)
                .Count(p => (int?)p["permissionId"] == capability);
        }
    }
}
