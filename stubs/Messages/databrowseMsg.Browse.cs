// Stand-in for the product's databrowseMsg browse requests and responses as the browse converters read and write them.
using System.Collections.Generic;

namespace databrowseMsg
{
    public enum itemType
    {
        file = 1,
        FILE = file,
        both = 2,
        directory = 3,
        FOLDER = directory,
        email = 4,
        SharePointObject = 5,
        UNKNOWN_TYPE = 6,
        VOLUME = 7
    }

    public enum BrowseOperation
    {
        browse = 1,
        BROWSE = browse,
        search = 2,
        FIND = search,
        erase = 3,
        ERASE = erase,
        erase_version = 4,
        rws_erase_offline_browse = 5,
        ERASE_FOR_COPIES = 6,
        ERASE_MAILBOX_ITEM_OP = 7,
        EXPORT = 8,
        VERSIONS_OF_OBJECT = 9
    }

    public enum QueryType
    {
        DATA_TYPE = 1,
        filtered = DATA_TYPE,
        AGGREGATE = 2
    }

    public enum DataOperator
    {
        equal = 0,
        greatertThan = 1,
        greateThanEqualTo = 2,
        notIn = 3,
        EXISTS = 4
    }

    public enum FilteredBrowseField
    {
        accessTime, archiveFileId, archiveFileOffset, attachmentName, cachingTime, category, changeTime, cloudStatus, contentId,
        encryptionStatus, file, backupFileName, fileSize, backupFileSize, folder, from, hasAttachment, importance, cachingStartTime,
        isCached, mediaDate, custodian, fileSizeInKB, modificationTime, backupFileModificationTime, blockId, cvParentGUID, receivedTime,
        isStub, pageLevelStub, subject, to, turboContentId, dateDeleted, backupTime, backupEndTime, searchString, contentSearchString,
        sharePoint_libraryId, source, browseSourceLiteral,
        FIELD_BROWSE_FOLDER_PATH = folder,
        FIELD_BROWSE_HAS_ATTACHMENT = hasAttachment,
        FIELD_BROWSE_PARENT_GUID = cvParentGUID,
        FIELD_BROWSE_ATTACHED = 100,
        FIELD_BROWSE_FOLDER_GUID,
        FIELD_BROWSE_OBJECT_TYPE,
        FIELD_BROWSE_DISPLAY_NAME,
        FIELD_BROWSE_MAIL,
        FIELD_BROWSE_SOURCE_TYPE,
        FIELD_BROWSE_OBJECT_GUID,
        AD_OBJECT_TYPE = FIELD_BROWSE_OBJECT_TYPE
    }

    public enum AdditionalFlagType
    {
        AD_MEMBERSHIP = 1
    }

    public enum ADMembershipType
    {
        DIRECT, ROLE, DIRECT_TRANSITIVE, ALL, GROUP, REV_DIRECT, REV_DIRECT_TRANSITIVE, ALL_REVERSE
    }

    public enum AzureADObjectType
    {
        USER, GROUP, DIRECTORY_ROLES, APPLICATION, SERVICE_PRINCIPAL, TENANT_DETAILS, DOMAIN, DIR_ROLE_TEMPLATE, SUBSCRIBED_SKU
    }

    public partial class BrowseRequest
    {
        public CvEntitiesMsg.GenericEntity entity;
        public BrowseOperation opType;
        public BrowseOption options;
        public List<Query> queries;
        public BrowseAdvOptions advOptions;
        public BrowseTimeRange timeRange;
    }

    /// <summary>A point-in-time compare: the browse, and the two time ranges whose items are compared.</summary>
    public partial class PITCompareBrowseRequest : BrowseRequest
    {
        public CvEntitiesMsg.CVTimeRange timeRange1;
        public CvEntitiesMsg.CVTimeRange timeRange2;
    }

    public partial class BrowseOption
    {
        public bool includeAgedData;
        public bool bulkOperation;
        public bool folderDelete;
        public bool pruneFromSource;
        public bool fetchFileProperties;
        public bool showDeletedFiles;
        public bool showOnlyDeleted;
    }

    public partial class BrowseTimeRange
    {
        public long fromTime;
        public long toTime;
    }

    public partial class Query
    {
        public QueryType type;
        public int isFacet;
        public FacetRequests facetRequests;
        public itemType fileOrFolder;
        public DataParam dataParam;
        public List<Criteria> whereClause;
    }

    public partial class FacetRequests
    {
        public List<StatsInfo> facetRequest;
    }

    public partial class DataParam
    {
        public Paging paging;
        public bool issortParamSet;
        public SortParam sortParam;
    }

    public partial class Paging
    {
        public int? pageSize;
        public int? skipNode;
    }

    public partial class SortParam
    {
        public bool ascending;
        public List<FilteredBrowseField> sortBy;
    }

    public partial class Criteria
    {
        public FilteredBrowseCriteriaValue criteria;
    }

    public partial class FilteredBrowseCriteriaValue
    {
        public FilteredBrowseField field;
        public List<string> values;
        public DataOperator dataOperator;
    }

    public partial class BrowseAdvOptions
    {
        public BrowseAdvancedConfig advConfig;
    }

    public partial class BrowseAdvancedConfig
    {
        public BrowseAdvancedConfigBrowseByJob browseAdvancedConfigBrowseByJob;
        public BrowseAdvancedConfigReq browseAdvancedConfigReq;
        public BrowseAdvancedConfigResp browseAdvancedConfigResp;
    }

    public partial class BrowseAdvancedConfigBrowseByJob
    {
        public long jobId;
    }

    public partial class BrowseAdvancedConfigReq
    {
        public List<AdditionalFlag> additionalFlags;
    }

    public partial class BrowseAdvancedConfigResp
    {
        public uint commcellNumber;
    }

    public partial class AdditionalFlag
    {
        public AdditionalFlagType flagType;
        public string value;
    }

    public partial class BrowseResponse
    {
        public long transactionId;
    }

    public partial class BrowseData
    {
        public BrowseItemFlags flags;
        public BrowseAdvancedData advancedData;
    }

    public partial class BrowseItemFlags
    {
        public itemType ItemType;
        public bool deleted;
    }

    public partial class BrowseAdvancedData
    {
        public int archiveFileId;
        public long backupJobId;
        public long backupTime;
        public string objectGuid;
        public long offset;
        public CvEntitiesMsg.SubClientEntity subclient;
        public string versionGuid;
        public IdxMetadataMsg.IdxMetaData browseMetaData;
        public long deletedTime;
        public BrowseAdvancedConfig advConfig;
    }
}
