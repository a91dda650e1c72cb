// Stand-in for the product's AppMsg message classes of eDiscovery: case-manager agents and holds, pseudo clients, requests, inventories, actions.
using System.Collections.Generic;

namespace AppMsg
{
    public enum EDiscoverySubType
    {
        EDiscoveryCaseManager = 1,
        EDiscoveryGDPR = 2,
        EDiscoveryFSO = 3
    }

    public enum CloudAppsInstanceType
    {
        NONE = 0
    }

    public enum CloudAppDiscoverByType
    {
        CLOUD_APP_DISCOVER_BY_SUBCLIENT = 1
    }

    public enum FilterO365Field
    {
        FILTER_SHAREPOINT_COL_DISPLAYNAME = 1,
        FILTER_SHAREPOINT_COL_SITE_TYPE = 2
    }

    public partial class CreatePseudoClientRequest
    {
        public CvEntitiesMsg.ClientEntity entity;
        public PseudoClientInfo clientInfo;
    }

    public partial class PseudoClientInfo
    {
        public CloudConnectorProperties cloudClonnectorProperties;
        public EDiscoveryInfo eDiscoveryInfo;
    }

    public partial class CloudConnectorProperties
    {
        public CloudAppsInstanceType instanceType;
    }

    public partial class CreatePseudoClientResponse : ProcessingInfoBase
    {
        public GenericEntityResponse response;
    }

    public partial class DeleteClientResponse
    {
        public List<GenericEntityResponse> response;
    }

    public partial class SetAgentPropertiesRequest
    {
        public bool createAgent;
        public IDAInfo agentProperties;
        public Associations association;
    }

    public partial class SetAgentPropertiesResponse
    {
        public List<AgentPropertiesError> response;

        public bool isresponseSet
        {
            get { return response != null; }
        }
    }

    public partial class AgentPropertiesError
    {
        public int errorCode;
        public string errorString;

        public bool iserrorStringSet
        {
            get { return errorString != null; }
        }
    }

    public partial class IDAInfo
    {
        public IDAEntity idaEntity;
        public EDiscoveryInfo eDiscoveryInfo;
    }

    public partial class IDAEntity
    {
        public int applicationId;
        public int clientId;
    }

    public partial class EDiscoveryInfo
    {
        public EDiscoverySubType eDiscoverySubType;
        public List<CMHoldInfo> holdInfo;
    }

    public partial class CMHoldInfo
    {
        public int appTypeId;
        public int holdType;
    }

    public partial class DeleteBackupsetsRequest
    {
        public Associations association;
    }

    public partial class SetEDiscoveryClientPropertiesRequest
    {
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public EDiscoveryClientProp eDiscoveryClientProp;
    }

    public partial class EDiscoveryClientProp
    {
        public CvEntitiesMsg.ClientEntity eDiscoveryClient;
        public EDiscoverySubType eDiscoverySubType;
        public string description;
        public List<DM2ContentIndexingMsg.SecurityAssociation> securityAssociations;
    }

    public partial class GetEDiscoveryClientPropertiesResponse : ProcessingInfoBase
    {
        public List<EDiscoveryClientProp> eDiscoveryClientProps;
    }

    public partial class GetCloudAppPolicyAssociationReq
    {
        public CloudAppDiscoverByType discoverByType;
        public bool bIncludeDeleted;
        public CloudAppPolicyAssociation cloudAppAssociation;
        public IdaMsg.SearchInfo searchInfo;
        public IdaMsg.SortInfo sortInfo;
        public List<FilterInfo> filterInfoList;
    }

    public partial class CloudAppPolicyAssociation
    {
        public CvEntitiesMsg.SubClientEntity subclientEntity;
    }

    public partial class FilterInfo
    {
        public FilterO365Field filterColumn;
        public string filterString;
    }

    public partial class GetCloudAppAssociationsResp
    {
        public List<CloudAppSite> sites;
    }

    public partial class CloudAppSite
    {
        public string displayName;
        public string url;
        public int siteType;
    }

    public partial class GetSPMemberServersResponse
    {
        public List<CvEntitiesMsg.ClientEntity> memberServers;
    }

    public partial class EDiscoveryCreateTaskReq
    {
        public int taskId;
        public string taskName;
        public string description;
        public string type;
        public List<string> items;
        public NameValueMaps properties;
    }

    public partial class EDiscoveryActionResp
    {
        public int errorCode;
        public string errorMsg;
        public long jobId;
    }

    public partial class EDiscoveryDeleteItemResp
    {
        public int errorCode;
        public string errorMessage;
    }

    public partial class InventoryInfo
    {
        public int inventoryId;
        public string inventoryName;
        public List<InventoryAsset> assets;
    }

    public partial class InventoryAsset
    {
        public CvEntitiesMsg.EntityType type;
        public NameValueMaps propertyValues;
    }

    public partial class InventoryResponse
    {
        public ApiMsg.GenericResp errorResp;
        public List<InventoryInfo> inventoryList;
    }

    public partial class ProxyRoleResp
    {
        public int clientId;
        public string roleName;
        public bool isProxy;
    }

    public partial class ActivateSummaryResponse
    {
        public string summaryType;
        public NameValueMaps summary;
    }

    public partial class GetEntityAuditDetailResp
    {
        public GenericResp status;
        public List<EntityAuditDetail> auditDetails;
    }

    public partial class EntityAuditDetail
    {
        public int auditId;
        public int userId;
        public string operation;
        public string details;
        public long time;
    }
}

namespace IdaMsg
{
    public partial class SearchInfo
    {
        public int isSearch;
        public string searchKey;
    }

    public partial class SortInfo
    {
        public AppMsg.FilterO365Field sortColumn;
        public int sortOrder;
    }
}

namespace AppMsg
{
    public partial class GetOffice365ClientInfoResp
    {
        public Office365ClientInfo office365ClientInfo;
    }

    public partial class Office365ClientInfo
    {
        public CvEntitiesMsg.SubClientEntity subclientEntity;
    }

    public partial class GenericResponse : ProcessingInfoBase
    {
    }

    public partial class GetSubClientPropertiesResponse
    {
        public List<GenericEntityResponse> errors;
    }
}
