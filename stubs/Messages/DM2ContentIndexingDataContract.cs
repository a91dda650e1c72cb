// Stand-in for the product's DM2ContentIndexingDataContract data-contract classes (containers, analytics, downloads, web analytics).
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public enum SiteMode
    {
        ALL = 0,
        Desktop = 1,
        Compliance = 2,
        PSTSearch = 3
    }

    public enum GroupName
    {
        NONE = 0,
        EMAIL = 1,
        FILE = 2
    }

    public enum FLAOperationType
    {
        GET_PST_CONTENT = 1
    }

    public enum DM2EntityType
    {
        None = 0
    }

    public enum EJobStatus
    {
        EDJOB_NONE = 0,
        EDJOB_RUNNING = 1,
        EDJOB_COMPLETED = 2,
        EDJOB_FAILED = 3
    }

    public enum ContainerItemOpType
    {
        ADDTAG = 1,
        EDITTAG = 2,
        ADD = 3,
        DELETE = 4
    }

    public enum WebConsoleDownloadMode
    {
        Default = 0,
        EmailXML = 1
    }

    public partial class Error
    {
        public int errorCode;
        public string errLogMessage;
    }

    public partial class UserInfo
    {
        public string userName;
        public string userGuid;
    }

    public partial class GenericResp
    {
        public string messageName;
        public string genericRespObject;
        public List<Error> errList;
    }

    // Containers and sharing

    public partial class GetContainersReq
    {
        public string userGuid;
    }

    public partial class GetContainersResp
    {
    }

    public partial class GetUserAndGroupListForSharingReq
    {
        public int entityId;
        public DM2EntityType entityType;
        public string userGuid;
    }

    public partial class GetUserAndGroupListForSharingResp
    {
    }

    public partial class ContainerOperationReq
    {
        public string userGuid;
    }

    public partial class ContainerOperationResp
    {
        public List<Error> errList;
    }

    public partial class Container
    {
        public int containerId;
        public string containerGuid;
        public DM2ContentIndexingMsg.ContainerType containerType;
    }

    public partial class Tag
    {
        public int tagId;
        public string name;
        public string description;
    }

    public partial class ContainerItemOpearationReq
    {
        public UserInfo userInfo;
        public ContainerItemOpType operationType;
        public Tag tag;
        public Container orgContainer;
        public Container container;
    }

    public partial class ContainerDeleteRequest
    {
        public UserInfo userInfo;
    }

    public partial class TagOperationResp
    {
        public Tag tag;
        public List<Error> errList;
    }

    public partial class GetAllUserAndGroupListReq
    {
        public UserInfo user;
    }

    public partial class GetAllUserAndGroupListResp
    {
        public List<Error> errlist;
    }

    public partial class GetContainerItemReq
    {
        public ContainerOpReq containerOpReq;
    }

    public partial class ContainerOpReq
    {
        public string userGuid;
        public Container container;
    }

    public partial class GetContainerItemResp
    {
        public DownloadItems downloadItems;
        public List<Error> errList;
    }

    public partial class DownloadItems
    {
        public List<DownloadItem> items;
    }

    public partial class DownloadItem
    {
        public string downLoadID;
        public int status;
    }

    // Web analytics and analyzer

    public partial class WARegisterSiteData
    {
        public int userID;
        public string siteGUID;
        public string email;
    }

    public partial class WARegisteredSitesResp
    {
    }

    public partial class ContentAnalyzerDetails
    {
        public List<ContentAnalyzer> contentAnalyzerList;
    }

    public partial class ContentAnalyzer
    {
        public int cloudId;
        public int clientId;
        public string caUrl;
    }

    public partial class CEConfigParam
    {
    }

    // Export and download

    public partial class GDownLoadItem
    {
        public string downLoadSetID;
        public string description;
        public string destinationPath;
        public string fileType;
    }

    public partial class OpenFileReq
    {
    }

    public partial class OpenFileResp
    {
        public string filePath;
        public FileContent fileContent;
        public List<Error> errList;
    }

    public partial class FileContent
    {
        public long offset;
        public bool endFile;
        public byte[] data;
        public string fileName;
        public long fileSize;
        public string requestId;
    }

    public partial class DownloadRequest
    {
        public WebconsoleData webconsoleData;
        public GResultItems listOfItems;
    }

    public partial class WebconsoleData
    {
        public WebConsoleDownloadMode webconsoleDownloadMode;
    }

    public partial class GResultItems
    {
        public List<GResultItem> resultItem;
    }

    public partial class GResultItem
    {
        public string ResultItemID;
    }

    public partial class DownloadResp
    {
    }

    // FLA and misc

    public partial class AnalyticsApplicationsResponse
    {
    }

    public partial class AnalyticsGroupResp
    {
        public Error err;
        public List<AnalyticsGroup> analyticsGroups;
    }

    public partial class AnalyticsGroup
    {
        public string clientGroupName;
        public long sizeInBytes;
        public long lastAnalyticsTime;
        public List<AnalyticsClient> analyticsClients;
    }

    public partial class AnalyticsClient
    {
        public int clientId;
        public string clientName;
        public int commcellNumber;
        public long sizeInBytes;
    }

    public partial class TimeZoneList
    {
    }
}
