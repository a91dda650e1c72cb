// Stand-in for CommServe handler classes that the DM2 handlers create: browse (CVBrowse) and users (CVUser).
using System;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVBrowse
    {
        public databrowseMsg.BrowseResponseList DoBrowse(databrowseMsg.BrowseRequest request, bool fromIndex, bool erase)
        {
            return Browse(request);
        }
    }

    public partial class CVUser
    {
        /// <summary>The id of the CommCell's administrator (the user named "admin").</summary>
        public void GetAdminUserId(out int adminId)
        {
            JObject admin = DM2WebDB.UserDirectory.UserByName("admin");
            adminId = (int?)admin?["userId"] ?? 0;
        }
    }
}
