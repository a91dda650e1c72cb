// Stand-in for the product's AppMsg application types and the backup-set / subclient messages that archiving sends.
using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>Application (agent) types as the browse converters tell them apart.</summary>
    public enum ApplicationTypeApiResp
    {
        EXCHANGE_PRIVATE = 54,
        HYBRID_AZURE_AD = 141
    }

    public enum ListOperationType
    {
        ADD = 1,
        REPLACE = 2
    }

    public enum GlobalFilters
    {
        USE_NO_ASSOCIATION = 0
    }

    public enum ArchiverRetentionMode
    {
        BACKUP_AS_LONG_AS_STORED_IN_ADDITIONAL_COPY = 1
    }

    public enum AfterArchivingRule
    {
        DELETE_WITH_DATA_AVAILABLE_FOR_PARTIAL = 1
    }

    public enum OSTypeForTools
    {
        Unix = 1
    }

    public enum ListPropertyLevels
    {
        CONTENT = 1
    }

    public partial class ResponseInfo
    {
        public int errorCode;
        public string errorString;
        public CvEntitiesMsg.GenericEntity entity;
    }

    public partial class GenericResponse
    {
        public List<GenericEntityResponse> response;
    }

    public partial class GenericEntityResponse
    {
        public int entityId;
        public string entityType;
        public CvEntitiesMsg.GenericEntity entity;
    }

    public partial class CreateBackupSetRequest
    {
        public BackupSetInfo backupSetInfo;
    }

    public partial class BackupSetInfo
    {
        public bool useContentFromPlan;
        public CvEntitiesMsg.PlanEntity planEntity;
        public CommonBackupSetProps commonBackupSet;
        public CvEntitiesMsg.BackupSetEntity backupSetEntity;
        public List<SubClientInfo> subClientList;
    }

    public partial class CommonBackupSetProps
    {
        public bool isArchivingEnabled;
        public bool isDefaultBackupSet;
        public bool isNasTurboBackupSet;
    }

    public partial class SubClientInfo
    {
        public ListOperationType contentOperationType;
        public ListOperationType fsContentOperationType;
        public FSSubclientProp fsSubClientProp;
        public SubClientCommonProp commonProperties;
        public UserPassword impersonateUser;
        public bool useLocalContent;
        public bool useLocalArchivalRules;
        public CvEntitiesMsg.SubClientEntity subClientEntity;
        public CvEntitiesMsg.PlanEntity planEntity;
        public List<SubClientContents> content;
    }

    public partial class FSSubclientProp
    {
        public GlobalFilters useGlobalFilters;
        public bool forcedArchiving;
        public RulesInformation diskCleanupRules;
        public BackupConfigurationNodes backupConfiguration;
        public bool backupFilesQualifiedForArchive;
        public bool backupRetention;
        public ArchiverRetentionMode archiverRetentionMode;
        public bool extendStoragePolicyRetention;
        public bool archiverRetention;
        public bool enableNetworkShareAutoMount;
    }

    public partial class RulesInformation
    {
        public bool enableArchivingWithRules;
        public string adHocRules;
        public bool adHocOneTimeArchive;
        public int liveCrawlSubClientId;
        public AfterArchivingRule afterArchivingRule;
        public string activateURLCriteria;
    }

    public partial class SubClientCommonProp
    {
        public bool enableBackup;
        public bool enableBackupAfterDelay;
    }

    public partial class BackupConfigurationNodes
    {
        public List<CvEntitiesMsg.ClientEntity> backupDataAccessNodes;
    }

    public partial class UserPassword
    {
        public string userName;
        public byte[] password;
    }

    public partial class SubClientContents
    {
        public string path;
    }

    public partial class CreateSubClientRequest
    {
        public SubClientInfo subClientProperties;
    }

    public partial class CreateSubClientResponse
    {
        public ResponseInfo response;
    }

    public partial class GetSubClientPropertiesResponse
    {
        public List<SubClientInfo> subClientProperties;
    }

    public partial class UpdateSubClientPropertiesRequest
    {
        public SubClientInfo subClientProperties;
        public Associations association;
    }

    public partial class UpdateSubClientPropertiesResponse
    {
        public List<ResponseInfo> response;
    }

    public partial class GetBackupsetPropertiesRequest
    {
        public ExtendedClientFilter extendedFilter;
        public ListOptions filterOptions;
        public Associations association;
    }

    public partial class ExtendedClientFilter
    {
        public bool excludeInfrastructureClients;
        public bool includeVMClients;
        public bool hiddenclients;
        public OSTypeForTools fsType;
        public ClientPropertiesFilter propertiesFilter;
    }

    public partial class ClientPropertiesFilter
    {
        public bool hideLaptopAndDummyClients;
    }

    public partial class ListOptions
    {
        public ListPropertyLevels propertyLevel;
        public bool getArchiverClients;
    }

    public partial class GetBackupsetPropertiesResponse
    {
        public List<BackupSetInfo> backupsetProperties;
    }
}
