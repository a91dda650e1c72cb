// Stand-in for the DM2 handlers' export and admin-preference helpers (ExportSearchResultsHelper, AdminPreference).
using System;
using System.Diagnostics;
using DM2ContentIndexingMsg;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public partial class ExportSearchResultsHelper
    {
        public bool CreateRequiredDefaultContainer(DM2EntityType containerType, string userGuid, out string containerGuid, string containerName)
        {
            throw new NotImplementedException();
        }

        public static void NormalizeContainerItemRequest(DM2ContentIndexingDataContract.GetContainerItemReq req)
        {
            throw new NotImplementedException();
        }

        public static void CreateInputParameterFile(string guid, int exportType, int fileType, int writer, string searchReq, string appliedFilter, string exportName, string containerGuid)
        {
            throw new NotImplementedException();
        }

        public static void InsertDownloadEntry(string guid, string userGuid, DM2WebDB.EDMDownloadFileType fileType, string containerGuid, string exportName)
        {
            throw new NotImplementedException();
        }

        public static Process StartExportSearchResultsProcess(string guid, string exportName)
        {
            throw new NotImplementedException();
        }

        public static bool UpdateExportProgress(string jobId, DM2WebDB.EDMJobState state, int percent, long size, string exportLocation, int attribute, string reason)
        {
            throw new NotImplementedException();
        }
    }

    public partial class AdminPreference
    {
        public GetAdminPrefResp performAdminPrefOperation(GetAdminPrefOperReq req)
        {
            throw new NotImplementedException();
        }
    }
}
