// Stand-in for the CommServe client and subclient handlers' calls that archiving makes (CVClient, CVSubclient).
using System;

namespace GALLANIX.WebServer.Handlers
{
    public partial class CVClient
    {
        public object ProcessEntityForIndexingSetup(DM2ContentIndexingMsg.EdiscoveryArchiveReq request)
        {
            throw new NotImplementedException();
        }

        public AppMsg.GetBackupsetPropertiesResponse GetBackupsetList(AppMsg.GetBackupsetPropertiesRequest request)
        {
            throw new NotImplementedException();
        }
    }

    public partial class CVSubclient
    {
        public AppMsg.CreateSubClientResponse CreateSubclient(AppMsg.CreateSubClientRequest request)
        {
            throw new NotImplementedException();
        }

        public AppMsg.GetSubClientPropertiesResponse GetSubclientProperties(AppMsg.Associations association, int userId, int localeId)
        {
            throw new NotImplementedException();
        }

        public AppMsg.UpdateSubClientPropertiesResponse SetSubclientProperties(AppMsg.UpdateSubClientPropertiesRequest request, int userId, int localeId)
        {
            throw new NotImplementedException();
        }
    }
}
