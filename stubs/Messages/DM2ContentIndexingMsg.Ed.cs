// Stand-in for the product's DM2ContentIndexingMsg classes of eDiscovery: case definitions and holds, data sources, nodes, rule sets.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public enum CMHoldType
    {
        cmHoldTypeFS = 1,
        cmHoldTypeMailBox = 2,
        cmHoldTypeNAS = 3,
        cmHoldTypeMailBox365 = 4,
        cmHoldTypeEFS = 5
    }

    public enum CMDefinitionOpType
    {
        CM_DEFINITION_OP_CREATE = 1,
        CM_DEFINITION_OP_EDIT = 2,
        CM_DEFINITION_OP_DELETE_CASE_HARD = 3,
        CM_DEFINITION_OP_GET_DETAILS = 4
    }

    public enum ContentIndexing_Target_App
    {
        NONE = 0
    }

    public partial class CMDefinitionReq
    {
        public int mode;
        public CMDefinitionEntity cmDef;

        public bool iscmDefSet
        {
            get { return cmDef != null; }
        }
    }

    public partial class CMDefinitionResp : ProcessingInfoBase
    {
        public int result;
        public string errorString;
        public List<CMDefinitionEntity> cmDef;
    }

    public partial class CMDefinitionEntity
    {
        public int id;
        public int caseId;
        public string name;
        public CMDefinitionXml defXml;

        public bool iscaseIdSet
        {
            get { return caseId != 0; }
        }

        public bool isnameSet
        {
            get { return name != null; }
        }

        public bool isdefXmlSet
        {
            get { return defXml != null; }
        }
    }

    public partial class CMDefinitionXml
    {
        public List<CMHold> holdInfo;
        public CMSearchReq searchReq;
        public List<CvEntitiesMsg.GenericEntity> associations;

        public bool isholdInfoSet
        {
            get { return holdInfo != null; }
        }

        public bool issearchReqSet
        {
            get { return searchReq != null; }
        }
    }

    public partial class CMSearchReq
    {
        public CMAdvSearchGroup advSearchGrp;

        public bool isadvSearchGrpSet
        {
            get { return advSearchGrp != null; }
        }
    }

    public partial class CMAdvSearchGroup
    {
        public List<CVSearchGroup> fileFilter;
        public List<CVSearchGroup> emailFilter;

        public bool isfileFilterSet
        {
            get { return fileFilter != null; }
        }

        public bool isemailFilterSet
        {
            get { return emailFilter != null; }
        }
    }

    public partial class CMHold
    {
        public CMHoldType? holdType;
        public string holdName;
        public int subclientId;
        public string appName;

        public bool isholdTypeSet
        {
            get { return holdType != null; }
        }

        public bool isholdNameSet
        {
            get { return holdName != null; }
        }

        public bool issubclientIdSet
        {
            get { return subclientId != 0; }
        }

        public bool isappNameSet
        {
            get { return appName != null; }
        }
    }

    public partial class CMCaseDetailsResp : ProcessingInfoBase
    {
        public List<CMHold> holdInfo;

        public bool isholdInfoSet
        {
            get { return holdInfo != null; }
        }
    }

    public partial class ContainerTypes
    {
        public List<RuleContainer> container;
    }

    public partial class RuleContainer
    {
        public int containerId;
        public string containerName;
        public bool enabled;
    }

    public partial class SearchHandlerInfoResp
    {
        public List<CIServer> servers;
    }

    public partial class EDiscoveryNodeInfoList
    {
        public Error error;
        public int totalCount;
        public List<EDiscoveryNodeInfo> nodes;
    }

    public partial class EDiscoveryNodeInfo
    {
        public int clientId;
        public string clientName;
        public int datasourceId;
        public string datasourceName;
        public string datasourceType;
        public int docCount;
    }

    public partial class GDPRDatasourceStatsResp
    {
        public GetCollectionsResp statusResp;
    }

    public partial class EDiscoveryBrowseReq
    {
        public int clientId;
        public string path;
        public bool isNasShareBrowse;
        public databrowseDataContract.BrowseRequest browseRequest;
        public int backupSetId;
        public int sharepointBrowseType;
        public string searchKey;
    }

    public partial class EDiscoveryBrowseResp
    {
        public Error error;
        public List<string> folders;
        public databrowseDataContract.BrowseResponseList browseResponse;
        public AppMsg.GetCloudAppAssociationsResp sites;
        public AppMsg.GetSPMemberServersResponse accessNodes;
    }

    public partial class ClientDatasource
    {
        public int clientId;
        public int planId;
        public SEDataSource datasource;
    }

    public partial class IndexServerNodeDiskResp
    {
        public List<IndexServerNodeStats> nodes;
    }

    public partial class IndexServerNodeStats
    {
        public int clientId;
        public int cloudId;
        public string engineName;
        public string role;
        public int docCount;
        public long sizeInKB;
    }

    public partial class EdiscoveryArchiveReq
    {
        public string archiveName;
        public bool executeJobImmediately;
    }

    public partial class EDiscoveryActionReq
    {
        public int subClientId;
        public string searchRequest;
        public string files;
    }
}
