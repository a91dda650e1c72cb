// Stand-in for com.pelvevel.biz.Ediscovery.EDiscoverySvc: eDiscovery projects, data sources, inventories and requests over the store; browse, backup-set, subclient, plan and work-queue steps go out through its events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    public enum StartCrawlOption
    {
        START = 0
    }

    public enum SharepointBrowseEventType
    {
        DetailInfo,
        Search,
        AccessNodes,
        All
    }

    public partial class BrowseFSClientEventArgs : EventArgs
    {
        public int ClientId { get; set; }
        public string Path { get; set; }
        public bool ShowFloppyDrives { get; set; }
        public bool ShowCDROMDrives { get; set; }
        public bool ShowNetworkDrives { get; set; }
        public bool IsNasShareBrowse { get; set; }
        public string InterfacePath { get; set; }
        public string MachineResp { get; set; }
    }

    public partial class EdgeDriveEventArgs : EventArgs
    {
        public int UserId { get; set; }
        public object configureResp { get; set; }
    }

    public partial class CreateBackupSetEventArgs : EventArgs
    {
        public string CreateReqXml { get; set; }
        public string CreateResponse { get; set; }
    }

    public partial class CreateSubclientEventArgs : EventArgs
    {
        public string CreateReqXml { get; set; }
        public string CreateResponse { get; set; }
    }

    public partial class EdiscoveryBackupSetDeleteEventArgs : EventArgs
    {
        public string ClientName { get; set; }
        public string Agent { get; set; }
        public string BackupSetName { get; set; }
    }

    public partial class DeleteSubclientEventArgs : EventArgs
    {
        public AppMsg.Associations Associations { get; set; }
        public int UserId { get; set; }
        public int LocaleId { get; set; }
        public string DeleteResponse { get; set; }
    }

    public partial class BrowseCloudAppsEventArgs : EventArgs
    {
        public databrowseDataContract.BrowseRequest BrowseRequest { get; set; }
        public bool PassAuthToken { get; set; }
        public databrowseDataContract.BrowseResponseList BrowseResponse { get; set; }
    }

    public partial class SharepointV2EventArgs : EventArgs
    {
        public SharepointBrowseEventType Type { get; set; }
        public int BackupSetId { get; set; }
        public string SearchKey { get; set; }
        public AppMsg.GetCloudAppAssociationsResp ContentResp { get; set; }
        public AppMsg.GetSPMemberServersResponse AccessNodesResp { get; set; }
    }

    public partial class PlanEventArgs : EventArgs
    {
        public int PlanId { get; set; }
        public int PlanClass { get; set; }
        public int PlanType { get; set; }
        public int PlanSubType { get; set; }
        public int Level { get; set; }
        public int UserId { get; set; }
        public int LocaleId { get; set; }
        public object PlanResponse { get; set; }
    }

    public partial class CreatePseudoClientEventArgs : EventArgs
    {
        public AppMsg.CreatePseudoClientRequest ConfigRequest { get; set; }
        public string CreateClientResponse { get; set; }
    }

    public partial class SubmitWorkQueueEventArgs : EventArgs
    {
        public WorkToken WorkToken { get; set; }
        public int ClientId { get; set; }
        public int ClientGroupId { get; set; }
        public string SentInfo { get; set; }
        public int EventResult { get; set; }
    }

    public partial class BrowseCloudStorageEventArgs : EventArgs
    {
        public object BrowseRequest { get; set; }
        public object BrowseResponse { get; set; }
    }

    public partial class EDiscoverySvc
    {
        private readonly CvEntitiesMsg.UserEntity user;
        private readonly int localeId;

        public EDiscoverySvc(CvEntitiesMsg.UserEntity user, int localeId)
        {
            this.user = user;
            this.localeId = localeId;
            HttpStatusCode = HttpStatusCode.OK;
        }

        public HttpStatusCode HttpStatusCode { get; set; }

        public Func<string> GetWebServerRoleName;

        public event EventHandler<BrowseFSClientEventArgs> BrowseFSClient;
        public event EventHandler<EdgeDriveEventArgs> ConfigureEdge;
        public event EventHandler<CreateBackupSetEventArgs> CreateBackupSet;
        public event EventHandler<CreateSubclientEventArgs> CreateSubclient;
        public event EventHandler<EdiscoveryBackupSetDeleteEventArgs> DeleteBackupSet;
        public event EventHandler<DeleteSubclientEventArgs> DeleteSubclient;
        public event EventHandler<BrowseCloudAppsEventArgs> DoBrowse;
        public event EventHandler<SharepointV2EventArgs> SharepointV2Browse;
        public event EventHandler<PlanEventArgs> GetPlanDetail;
        public event EventHandler<CreatePseudoClientEventArgs> SubmitCreatePseudoClient;
        public event EventHandler<SubmitWorkQueueEventArgs> SubmitWorkQueue;
        public event EventHandler<BrowseCloudStorageEventArgs> BrowseCloudStorage;

        /// <summary>The requests of a status ("All" or none: every request).</summary>
        public WebReportMsg.CommcellProfileResp getRequestList(string statusType)
        {
            bool all = string.IsNullOrEmpty(statusType) || string.Equals(statusType, "All", StringComparison.OrdinalIgnoreCase);
            return new WebReportMsg.CommcellProfileResp
            {
                msg = new AppMsg.GenericResp { errorCode = 0 },
                taskDetail = Store.Rows(TaskManager.TaskTable)
                    .Where(t => all || string.Equals((string)t["status"], statusType, StringComparison.OrdinalIgnoreCase))
                    .Select(TaskManager.ToTaskProp).ToList()
            };
        }
    }
}
