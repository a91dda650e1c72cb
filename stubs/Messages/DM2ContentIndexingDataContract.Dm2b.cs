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
