// Stand-in for the DM2 handlers' admin-preference helper (AdminPreference).
using System;
using System.Diagnostics;
using DM2ContentIndexingMsg;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public partial class AdminPreference
    {
        public GetAdminPrefResp performAdminPrefOperation(GetAdminPrefOperReq req)
        {
            throw new NotImplementedException();
        }
    }
}
