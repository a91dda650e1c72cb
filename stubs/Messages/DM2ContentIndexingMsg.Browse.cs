// Stand-in for the product's DM2ContentIndexingMsg members that browse conversion and archiving use.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public partial class CvAdvancedSearchGroup
    {
        public List<CVGraphSearchGroup> graphFilter;
    }

    public partial class CVGraphSearchGroup
    {
        public string fromField;
        public string toField;
    }

    public partial class FieldValue
    {
        public bool useCaching;
    }

    public partial class CVIndexOperationReq
    {
        public bool bulkMode;
        public CVDeleteOption deleteOption;
    }

    public partial class CVDeleteOption
    {
        public bool folderDelete;
        public bool pruneFromSource;
    }

    public partial class CVIndexOperationResp
    {
        public List<long> jobIds;
    }

    public partial class GResultItem
    {
        public AppSpecific appSpecific;
    }

    public partial class AppSpecific
    {
        public AppSpecificFlags appSpecificFlags;
        public IdxMetadataMsg.AzureADData azureADItem;
    }

    public partial class AppSpecificFlags
    {
        public bool deleted;
    }

    public partial class EdiscoveryArchiveReq
    {
        public int clientId;
        public int planId;
        public int applicationId;
        public int dataSourceId;
        public bool isNasTurboBackupset;
        public bool continuousArchive;
        public string osName;
        public string clientName;
        public List<CvEntitiesMsg.ClientEntity> accessNodes;
        public ArchiveRequest archiveRequest;
    }

    public partial class ArchiveRequest
    {
        public string activateURLCriteria;
    }

    public partial class ArchivingSubclientInfo
    {
        public CvEntitiesMsg.SubClientEntity subClientEntity;
        public string adHocRuleProp;
    }

    public partial class ArchivingSubclientInfoResp
    {
        public Error error;
        public ArchivingSubclientInfo subClientInfo;
    }
}
