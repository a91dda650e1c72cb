// Stand-in for the product's AppMsg cloud messages: index-server and Content Analyzer clouds, their roles, nodes and clients.
using System.Collections.Generic;

namespace AppMsg
{
    public enum CloudServerType
    {
        OS_INDEXSERVER = 1,
        OS_CONTENTANALYZER = 2,
        CLUSTER_INDEXSERVER = 5
    }

    public enum IndexServerLanguage
    {
        ENGLISH = 0,
        CHINESE = 1,
        JAPANESE = 2
    }

    public partial class CloudInfo
    {
        public CommonMsg.OperationType opType;
        public int cloudId;
        public string cloudName;
        public CloudServerType serverType;
        public List<CvEntitiesMsg.ClientEntity> nodes;
        public List<string> roles;
    }

    public partial class CloudOperationResp
    {
        public GenericResp genericResp = new GenericResp();
        public int cloudId;
    }

    public partial class RoleOperation
    {
        public CommonMsg.OperationType opType;
        public int cloudId;
        public List<string> roles;
    }

    public partial class NodeOperation
    {
        public CommonMsg.OperationType opType;
        public int cloudId;
        public List<CvEntitiesMsg.ClientEntity> nodes;
    }

    public partial class IndexServerInfo
    {
        public int cloudId;
        public string cloudName;
        public List<IndexServerNodeInfo> nodes;
    }

    public partial class IndexServerNodeInfo
    {
        public string clientName;
        public string indexLocation;
        public long diskCapacity;
        public string networkInterface;
    }

    public partial class GetClientPropertiesResponse
    {
        public List<GenericEntityResponse> errors;
        public List<CvEntitiesMsg.ClientEntity> clientProperties;
    }

    public partial class GenericEntityResponse
    {
        public int errorCode;
        public string errorString;
    }

    public partial class NameValueMapsList
    {
        public List<NameValueMaps> nameValueMaps;
    }

    public partial class AnalyticsNodesInfo
    {
        public List<AnalyticsNodeInfo> nodes;
    }

    public partial class AnalyticsNodeInfo
    {
        public int cloudId;
        public string cloudName;
        public int clientId;
        public string clientName;
        public int status;
    }

    public partial class AnalyticsRolesInfo
    {
        public List<AnalyticsRoleInfo> roles;
    }

    public partial class AnalyticsRoleInfo
    {
        public int roleId;
        public string roleName;
        public bool isSystemRole;
    }
}

namespace CvEntitiesMsg
{
    public partial class ClientEntity
    {
        public string clientGUID;
    }

    public partial class CommCellEntity
    {
        public int commCellId;
    }
}

namespace DM2ContentIndexingMsg
{
    public partial class ScaleIndexResp
    {
        public Error err;
        public long jobId;
    }

    public partial class SubClientDetails
    {
        public int clientId;
        public int cloudId;
        public bool isJournal;
        public int backupsetType;
        public bool isCaseMgrSubclient;
    }
}
