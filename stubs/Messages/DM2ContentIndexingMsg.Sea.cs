// Stand-in for the product's DM2ContentIndexingMsg classes of the data-cube search engine (data sources, handlers, schema, jobs, entities).
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public enum SEDSType
    {
        None = 0,
        DATABASE = 1,
        WEBSITE = 2,
        CSV = 3,
        FILE_SYSTEM = 5,
        DM2_CLIENTTYPE_EDISCEXCHANGE = 9,
        DM2_CLIENTTYPE_EDISCMANAGER = 10,
        JSON = 15,
        AUDIT = 20
    }

    public enum DCubeCrawlType
    {
        FULL = 0,
        DCUBED_CRAWLTYPE_INCREMENTAL = 1,
        DCUBED_CRAWLTYPE_NONINCREMENTAL = 2
    }

    public enum CloudSubSourceType
    {
        EXCHANGE_INFORMATION_STORE = 1
    }

    public enum CloudSourceType
    {
        EXCHANGE_SOURCE = 1,
        FileSystem = 2
    }

    /// <summary>Entity types a dynamic federated search runs over; documents carry them as ClientId, ApplicationId, ClientGroupId, ProjectId and SourceId.</summary>
    public enum CVEntityType
    {
        CLIENT = 3,
        SUBCLIENT = 7,
        CLIENTGROUP = 28,
        PROJECT = 124,
        DATASOURCE = 132
    }

    public enum DCubeCapability
    {
        None = 0
    }

    public enum CVFileSecurity
    {
        CV_GENERIC_READ = 1,
        CV_GENERIC_WRITE = 2,
        CV_EXECUTE = 4
    }

    public static partial class EntityEnum
    {
        public enum EntityMode
        {
            ENTITY = 0,
            CLASSIFIER = 4
        }
    }

    public partial class Error : ProcessingInfoBase
    {
    }

    public partial class GenericResp
    {
        public string messageName;
    }

    public partial class Tag
    {
        public string id;
        public int tagId;
        public string tagName;
    }

    public partial class SearchAndUpdateReq
    {
        public string query;
        public string userGuid;
        public List<string> tagGuids;
        public CommonMsg.OperationType opType;
        public List<CIServer> solrServers;
    }

    public partial class AnalyticsResponse
    {
        public List<Error> errors = new List<Error>();
        public long numUpdated;
    }

    public partial class ListOfString : ProcessingInfoBase
    {
        public List<string> row = new List<string>();
    }

    public partial class IndexUtilOp
    {
        public int cloudId;
        public List<IndexServerStatus> indexServerStatus;
    }

    public partial class IndexServerStatus
    {
        public string serverUrl;
        public string coreName;
        public int statusCode;
    }

    public partial class NameValue
    {
        public string name;
        public string value;
    }

    public partial class SEProperty
    {
        public string propertyName;
        public string propertyValue;
    }

    public partial class SEDataSource
    {
        public int datasourceId;
        public string datasourceName;
        public SEDSType datasourceType;
        public int coreId;
        public string coreName;
        public int cloudId;
        public int clientId;
        public int subclientId;
        public int ownerId;
        public string description;
        public string schedule;
        public int connectionId;
        public string status;
        public List<SEProperty> properties = new List<SEProperty>();
    }

    public partial class SECollection
    {
        public int coreId;
        public string coreName;
        public int cloudId;
        public List<SEDataSource> datasources = new List<SEDataSource>();
    }

    public partial class GetCollectionsResp
    {
        public Error error;
        public List<SECollection> collections = new List<SECollection>();
        public List<SESchemaField> schema;
    }

    public partial class SESchemaField
    {
        public string fieldName;
        public string type;
        public bool indexed = true;
        public bool stored = true;
        public bool multiValued;
        public bool dynamic;
        public bool internalCopy;
    }

    public partial class CreateDataSourceReq
    {
        public SEDataSource dataSource;
        public SEConnectionProperty connection;
    }

    public partial class DataSourceBasicInfo
    {
        public Error error;
        public List<SEDataSource> dataSources = new List<SEDataSource>();
    }

    public partial class DataSourceHistoryResp
    {
        public Error error;
        public List<SEJob> jobs = new List<SEJob>();
    }

    public partial class SEJob
    {
        public int jobId;
        public int datasourceId;
        public string operation;
        public string status;
        public long startTime;
        public long endTime;
        public long numDocs;
    }

    public partial class SEJobResp
    {
        public Error error;
        public SEJob job;
        public string status;
        public long pushCounter;
    }

    public partial class JobRequestParams
    {
        public string crawlType;
        public List<NameValue> parameters;
    }

    public partial class SEConnectionProperty
    {
        public int connectionId;
        public string connectionName;
        public string connectionType;
        public string url;
        public string userName;
        public string driver;
    }

    public partial class GetConnectionPropertyResp
    {
        public Error error;
        public List<SEConnectionProperty> connections = new List<SEConnectionProperty>();
    }

    public partial class GetJDBCDriversResp
    {
        public Error error;
        public List<string> drivers = new List<string>();
    }

    public partial class SearchHandlerInfo
    {
        public int handlerId;
        public string handlerName;
        public int datasourceId;
        public bool isDefault;
        public int ownerId;
        public List<NameValue> parameters = new List<NameValue>();
    }

    public partial class SearchHandlerInfoResp
    {
        public Error error;
        public List<SearchHandlerInfo> handlerInfos = new List<SearchHandlerInfo>();
    }

    public partial class SESearchView
    {
        public int viewId;
        public string viewName;
        public int datasourceId;
        public int handlerId;
        public string viewType;
        public string viewConfig;
        public List<int> handlerIds;
    }

    public partial class SESearchViewGenericResp
    {
        public Error error;
        public List<SESearchView> views = new List<SESearchView>();
        public SearchHandlerInfo handler;
    }

    public partial class FederatedSearchInfo
    {
        public Error error;
        public int federatedId;
        public string federatedName;
        public List<int> handlerIds = new List<int>();
        public List<SearchHandlerInfo> handlers;
    }

    public partial class FederatedSearchInfos
    {
        public Error error;
        public List<FederatedSearchInfo> federatedSearchInfo = new List<FederatedSearchInfo>();
    }

    public partial class SearchParams
    {
        public Error error;
        public List<string> paramNames = new List<string>();
    }

    public partial class NameValuePairsLst
    {
        public List<NameValue> nameValues = new List<NameValue>();
    }

    public partial class ManageSchemaReq
    {
        public int datasourceId;
        public List<SESchemaField> fields = new List<SESchemaField>();
    }

    public partial class GenericEntityResp
    {
        public Error error;
        public List<NameValue> entities = new List<NameValue>();
    }

    public partial class UpdateSecurityAssociationRequest
    {
        public int entityId;
        public List<SecurityAssociation> associations = new List<SecurityAssociation>();
    }

    public partial class SecurityAssociation
    {
        public int userId;
        public int userGroupId;
        public string permissionName;
        public bool remove;
    }

    public partial class SEEngineStatsInfo
    {
        public Error error;
        public int cloudId;
        public long numDocs;
        public long sizeInKB;
        public string datasource;
    }

    public partial class SEGenericMetaInfo
    {
        public Error error;
        public string infoType;
        public List<NameValue> info = new List<NameValue>();
    }

    public partial class SEGetUploadInfoResp
    {
        public Error error;
        public string uploadPath;
    }

    public partial class EntitiesBySensitivity
    {
        public List<EntityDetails> high = new List<EntityDetails>();
        public List<EntityDetails> medium = new List<EntityDetails>();
        public List<EntityDetails> low = new List<EntityDetails>();
    }

    public partial class AnalyticsJobRequest
    {
        public int jobId;
        public int datasourceId;
        public string jobName;
        public string config;
    }

    public partial class SEMathAnalyticsResp
    {
        public Error error;
        public List<AnalyticsJobRequest> jobs = new List<AnalyticsJobRequest>();
        public string status;
    }

    public partial class EntityDetails
    {
        public bool enabled = true;
        public string sensitivity;
        public int entityMode;
    }

    public partial class ClassifierDetails
    {
        public CAUsedInTraining CAUsedInTraining;
    }

    public partial class CAUsedInTraining
    {
        public int cloudId;
    }
}
