// Stand-in for the product's DM2ContentIndexingMsg message classes (search, index operations, CI servers, users, cases, commands).
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public enum SiteMode
    {
        ALL = 0,
        Desktop = 1,
        Compliance = 2,
        PSTSearch = 3,
        PRIMARY = 4,
        SECONDARY = 5,
        CARBON = 6,
        PUBLIC = 7,
        MODE_NO_CUSTOMIZATION = 8,
        DM = 9,
        NO_ACCESS = 12,
        SITE_MODE_EXPLORE = NO_ACCESS,
        SITE_MODE_RESTORE = 10,
        SITE_MODE_BROWSE = 11
    }

    public enum ComplianceSearchMode
    {
        CSM_PSTSTUB = 1
    }

    public enum ServiceType
    {
        Directory = 1
    }

    public enum ContainerType
    {
        TAGSET = 1,
        REVIEWSET = 2,
        QUERYSET = 3,
        DOWNLOADSET = 4,
        EXPORTSET = 5
    }

    public enum DM2EntityType
    {
        None = 0,
        Q_CONTAINER_REVIEWSET = 1,
        Q_CONTAINER_DOWNLOADSET = 2,
        Q_CONTAINER_EXPORTSET = 3,
        EE = 4001,
        CUSTOM_ENTITY = 40
    }

    public enum CIResultType
    {
        CIGlobalState = 0
    }

    public enum SearchType
    {
        EraseDocs = 1,
        RssView = 2
    }

    public enum ViewSourceType
    {
        Preview = 1
    }

    public enum BrowseEntityType
    {
        FOLDER = 1
    }

    public enum CaseStatus
    {
        ACTIVE = 1,
        REMOVE = 2
    }

    public enum CVExportSearchType
    {
        STATISTICS = 1
    }

    public enum SortDir
    {
        ASCENDING = 0,
        DESCENDING = 1,
        ASC = ASCENDING,
        DESC = DESCENDING,
        SORT_DESCENDING = DESCENDING
    }

    public enum CVIndexOpType
    {
        eCVIndexDeleteDoc = 1
    }

    public enum CISearchField
    {
        CVCentralIndexSearchField_TurboContainer = 1,
        CVCentralIndexSearchField_ContainerLinks = 2
    }

    public enum IRBooleanOperator
    {
        AND = 0,
        OR = 1,
        NOT_EQUAL = 2,
        eCVBinaryBooleanOperator_And = AND,
        eCVBinaryBooleanOperator_Or = OR,
        OP_AND = AND,
        OP_OR = OR,
        OP_NOT = NOT_EQUAL,
        op_AND = AND,
        ENUM_IRBO_AND = AND,
        ENUM_IRBO_OR = OR,
        ENUM_IRBO_NOT = NOT_EQUAL
    }

    public enum CVSearchType
    {
        Filesystem = 1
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
        public DomainInfo domain;
    }

    public partial class SessionDetail
    {
        public string sessionID;
        public string userName;
        public string userGUID;
        public uint siteMode;
    }

    public partial class UserSessionInfo
    {
        public SessionDetail sessionDetail;
        public UserInfo userInformation;
    }

    // Search request

    public partial class CVSearchReq
    {
        public SiteMode mode;
        public UserInfo userInformation;
        public List<CIServer> listOfCIServer;
        public CvAdvancedSearchGroup advSearchGrp;
        public SearchProcessingInfo searchProcessingInfo;
        public databrowseMsg.FacetRequests facetRequests;

        public override string ToString()
        {
            return XmlManagedMsg.XMLEncoder.encode(this);
        }
    }

    public partial class CvAdvancedSearchGroup
    {
        public CVSearchKeyword cvSearchKeyword;
        public List<CVSearchGroup> commonFilter;
        public List<CVSearchGroup> emailFilter;
        public List<CVSearchGroup> fileFilter;
        public List<CVGalaxySecurityGroup> galaxyFilter;
    }

    public partial class CVSearchKeyword
    {
        public string keyword;
        public IRBooleanOperator keywordIntraOperator;
    }

    public partial class CVSearchGroup
    {
        public CVSearchFilter filter;
        public List<CVSearchFilter> filters;
    }

    public partial class CVSearchFilter
    {
        public IRBooleanOperator interFilterOP;
        public List<FieldValue> filters;
    }

    public partial class FieldValue
    {
        public string field;
        public int groupType;
        public IRBooleanOperator intraFieldOp;
        public Value fieldValues;
    }

    public partial class Value
    {
        public bool isRange;
        public List<string> values;
    }

    public partial class CVGalaxySecurityGroup
    {
        public CVSearchType applicationType;
        public List<int> appIdList;
        public List<CVGalaxySecurityClient> clients;
    }

    public partial class CVGalaxySecurityClient
    {
        public int clientId;
        public string clientName;
        public int ccn;
    }

    public partial class SearchProcessingInfo
    {
        public int resultOffset;
        public long pageSize;
        public List<PagingConfig> sortParams;
        public List<SearchParameters> queryParams;
    }

    public partial class SearchParameters
    {
        public string param;
        public string value;
    }

    public partial class PagingConfig
    {
        public string sortField;
        public SortDir sortDirection;
        public int offset;
    }

    // Search response

    public partial class CVSearchResp
    {
        public string queryId;
        public string rawQuery;
        public string engineid;
        public GProcessingInfo proccessingInfo;
        public GResultItems searchResult;
        public FacetResults facetResults;
        public List<Error> errList;
    }

    public partial class GProcessingInfo
    {
        public long totalHits;
        public long totalSize;
    }

    public partial class GResultItems
    {
        public List<GResultItem> resultItem;
    }

    public partial class GResultItem
    {
        public string documentId;
        public string fileName;
        public string filePath;
        public long size;
        public int clientId;
        public int appId;
        public int dataType;
        public int jobId;
        public long backupTime;
        public long aFileId;
        public long aFileOffset;
        public string turboGuid;
        public long dateDeleted;
        public int commcellNo;
    }

    public partial class FacetResults
    {
        public List<databrowseMsg.StatsInfo> statsResult;
    }

    public partial class CVSimpleSearchResp
    {
        public string searchResult;
        public List<Error> errList;
    }

    public partial class PITCompareSearchReq
    {
        public CVSearchReq searchReq;
    }

    public partial class KeywordSuggestion
    {
        public string originalString;
        public List<string> suggestedStrings;
    }

    public partial class BrowseData
    {
        public string name;
        public string path;
        public List<BrowseData> children;
    }

    // Index operations

    public partial class CVIndexOperationReq
    {
        public CVIndexOpType opType;
        public CVSearchReq searchReq;
    }

    public partial class CVIndexOperationResp
    {
        public IndexOperationProcessingInfo processingInfo;
        public List<Error> errList;
    }

    public partial class IndexOperationProcessingInfo
    {
        public long totalHits;
        public long updatedRows;
        public double timeTakenSeconds;
    }

    // CI servers

    public partial class CIServer
    {
        public int cloudID;
        public int clientId;
        public string cIServerURL;
        public CvEntitiesMsg.EntityType entityType;
        public string entityGUID;
    }

    public partial class CIServers
    {
        public List<CIServer> listOfCIServer;
    }

    public partial class CIServerReq
    {
        public int subclientId;
        public int cloudId;
        public string role;
        public string coreType;
        public int includeSearchEngine;
        public CIServers ciServers;
    }

    public partial class GetCIServerResp
    {
        public List<CIServer> listOfCIServer;
        public List<Error> ErrList;
    }

    // Credentials, clients, domains

    public partial class CheckCredentialReq
    {
        public string username;
        public string domain;
        public SiteMode mode;
        public bool isCommCellLogin;
    }

    public partial class CheckCredentialResp : ProcessingInfoBase
    {
        public List<Error> errList;
        public GSearchClients clientList;
    }

    public partial class GSearchClients : ProcessingInfoBase
    {
        public List<GSearchClient> searchClient;
    }

    public partial class GSearchClient
    {
        public int id;
        public string name;
        public string clientHostName;
    }

    public partial class GroupList
    {
        public List<int> groupIds;
    }

    public partial class GetLogonListReq
    {
        public SiteMode mode;
    }

    public partial class GetLogonListResp
    {
        public List<DomainInfo> domains;
    }

    public partial class DomainInfo
    {
        public string domainName;
        public bool isCS;
        public int serviceType;
    }

    // Case manager

    public partial class CaseJobDetailsReq
    {
        public int refCopyClientId;
        public PagingConfig pagingConfig;
    }

    public partial class CaseJobResponse
    {
    }

    public partial class CaseOperation
    {
        public int resultOffset;
        public List<Error> errors;
    }

    public partial class CaseInfo
    {
        public BasicCaseInfo basicCaseInfo;
    }

    public partial class BasicCaseInfo
    {
        public string caseName;
        public CaseStatus status;
        public CvEntitiesMsg.UserEntity modifiedBy;
        public UserInfo caseCreatedBy;
    }

    public partial class CaseClientEntities
    {
        public Error error;
    }

    public partial class JobStatusResponse
    {
        public List<Error> errList;
    }

    // Commands, preferences, downloads

    public partial class DM2CmdViewReq
    {
        public string orderBy;
        public bool viewAll;
        public int start;
        public int pagesize;
    }

    public partial class DM2CmdViewResponse
    {
        public List<Error> errList;
    }

    public partial class DM2CmdValidateActionReq
    {
    }

    public partial class DM2CmdValidateActionResp
    {
        public Error error;
    }

    public partial class GetAdvanceSearchGroupDataResp
    {
        public Error err;
    }

    public partial class GetAdminPrefOperReq
    {
    }

    public partial class GetAdminPrefResp
    {
        public Error err;
    }

    public partial class PostProcessDownloadReq
    {
    }

    public partial class PostProcessDownloadResp
    {
        public Error error;
    }

    // Saved searches

    public partial class GetContainerItemReq
    {
        public PagingData pagingData;
        public ContainerOpReq containerOpReq;
    }

    public partial class PagingData
    {
        public int startIndex;
        public int pageSize;
    }

    public partial class ContainerOpReq
    {
        public string userGuid;
        public Container container;
    }

    public partial class Container
    {
        public string containerGuid;
    }

    public partial class GetContainerItemResp
    {
        public int totalHits;
        public int fromResultOffset;
        public SearchQueries searchQueries;
    }

    public partial class SearchQueries
    {
        public List<SearchQuery> searchQueryList;
    }

    public partial class SearchQuery
    {
        public string searchTerms;
        public string queryXml;
        public string queryId;
        public long totalHits;
        public int createTime;
    }

    // Other

    public partial class GenericResp
    {
        public string genericRespObject;
        public List<Error> errList;
    }

    public partial class AnalyzeDataReq
    {
    }

    public partial class EntityDetailsResp
    {
    }

    public partial class CvEventUsers
    {
        public List<CvEventUser> users;
    }

    public partial class CvEventUser
    {
        public string smtpAddress;
    }

    public partial class AsyncTaskReq
    {
    }

    public partial class AsyncTaskResp
    {
    }

    public partial class ContentAnalyzer
    {
        public int clientId;
        public string caUrl;
    }
}
