// Stand-in for the product's DM2ContentIndexingDataContract classes: members of the container, item, download and file messages.
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public enum ContainerOpType
    {
        CREATE = 1,
        RENAME = 2,
        SHARE = 3,
        UNSHARE = 4
    }

    public partial class GetContainersReq
    {
        public DM2ContentIndexingMsg.ContainerType containerType;
    }

    public partial class GetContainersResp
    {
        public List<Container> containers;
        public List<Error> errList;
    }

    public partial class Container
    {
        public string containerName;
        public string description;
        public string ownerGuid;
        public List<string> sharedWith;
        public LegalHold legalHold;
    }

    public partial class LegalHold
    {
        public string id;
    }

    public partial class GetUserAndGroupListForSharingResp
    {
        public List<UserInfo> users;
        public List<Error> errList;
    }

    public partial class ContainerOperationReq
    {
        public ContainerOpType operationType;
        public Container container;
        public List<UserInfo> users;
    }

    public partial class ContainerOperationResp
    {
        public Container container;
    }

    public partial class ContainerItemOpearationReq
    {
        public string searchRequest;
        public GResultItems resultItems;
    }

    public partial class ContainerDeleteRequest
    {
        public List<Container> containers;
    }

    public partial class GetContainerItemResp
    {
        public int totalHits;
        public GResultItems resultItems;
    }

    public partial class DownloadItem
    {
        public string name;
        public int fileType;
        public int percent;
        public long size;
    }

    public partial class OpenFileReq
    {
        public string downloadId;
        public long offset;
        public int length;
    }

    public partial class DownloadResp
    {
        public string downloadId;
        public int jobId;
        public List<Error> errList;
    }
}

namespace DM2ContentIndexingDataContract
{
    public partial class GetAllUserAndGroupListResp
    {
        public List<UserInfo> users;
        public List<string> groups;
    }
}

namespace DM2ContentIndexingDataContract
{
    public partial class Error
    {
        public AppMsg.NameValueMap customMap;
    }

    public partial class DownloadItem
    {
        public string options;
    }

    public partial class GResultItem
    {
        public string fileName;
        public string filePath;
        public long sizeKB;
        public long modifiedTime;
        public string owner;
    }

    public partial class RestoreAllReq
    {
        public DM2ContentIndexingMsg.CVSearchReq searchReq;
        public string destinationPath;
    }

    public partial class GetResultItemsMetaDataReq
    {
        public string itemId;
        public long aFileId;
        public long aFileOffset;
        public int commcellNo;
    }

    public partial class EditDownloadReq
    {
        public Container downloadContainer;
        public DownloadOptions options;
    }

    public partial class DownloadOptions
    {
        public string fileFormat;
        public bool includeMetadata;
        public string description;
    }

    /// <summary>The search request as the SOAP service's data contract carries it.</summary>
    public partial class CVSearchReq
    {
        public SearchGroup advSearchGrp;
        public Processing searchProcessingInfo;

        public class SearchGroup
        {
            public Keyword cvSearchKeyword;
        }

        public class Keyword
        {
            public string keyword;
        }

        public class Processing
        {
            public int resultOffset;
            public int pageSize;
        }
    }
}
