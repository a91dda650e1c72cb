// Stand-in for the product's AppMsg Download Center messages (repositories, packages, platforms, lookup entities, machine browse, status).
using System.Collections.Generic;

namespace AppMsg
{
    public enum DCServerType
    {
        Local = 0,
        Network = 1,
        Akamai = 2
    }

    public enum DCEntityType
    {
        None = 0,
        Category = 1,
        SubCategory = 2,
        Platform = 3
    }

    public partial class GenericResp : ProcessingInfoBase
    {
    }

    public partial class DCPackageRepository
    {
        public int repositoryId;
        public string respositoryName;
        public int clientId;
        public int serverType;
        public string networkPath;
        public string domainAndUserName;
        public string encodedPassword;
        public GenericResp errorDetail;
    }

    public partial class DCPackageRepositoryResp
    {
        public List<DCPackageRepository> repositories;
        public GenericResp error;
    }

    public partial class DCPlatform
    {
        public int id;
        public int architecture;
        public string architectureName;
        public string location;
        public DCPackageRepository pkgRepository;
        public long size;
        public string downloadType;
        public string downloadAction;
        public string readMeLocation;
        public string readMeFileContent;
        public string readMeFileMimeType;
    }

    public partial class DCPlatformV10
    {
        public int architecture;
        public string architectureName;
    }

    public partial class DCPackage
    {
        public int packageId;
        public string name;
        public string description;
        public string category;
        public string subCategory;
        public string productVersion;
        public int recutNumber;
        public string vendor;
        public string visibleTo;
        public string notVisibleTo;
        public string earlyPreviewUsers;
        public string notificatonUsers;
        public bool notification;
        public string remoteSecureAccessLink;
        public string bolLink;
        public long validFrom;
        public long validTo;
        public string packageIcon;
        public int status;
        public long createdTime;
        public long modifiedTime;
        public int rank;
        public int attribute;
        public string savedBy;
        public string downloadedUsers;
        public string extraPropContainer;
        public int visibility;
        public int product;
        public string packageIconFileName;
        public string localIconPath;
        public string localPackageFileName;
        public string localPackageSizeStr;
        public int priceWeightage;
        public bool isPresentOnVisibleTo;
        public bool isPresentOnEarlyPreview;
        public List<DCPlatform> platforms;
        public GenericResp errorDetail;
    }

    public partial class DCPackageV10
    {
        public int packageId;
        public string name;
        public string description;
        public string category;
        public string subCategory;
        public string productVersion;
        public int recutNumber;
        public string vendor;
        public string visibleTo;
        public string notVisibleTo;
        public string earlyPreviewUsers;
        public string notificatonUsers;
        public bool notification;
        public string remoteSecureAccessLink;
        public string bolLink;
        public long validFrom;
        public long validTo;
        public string packageIcon;
        public int status;
        public long createdTime;
        public long modifiedTime;
        public int rank;
        public int attribute;
        public string savedBy;
        public string downloadedUsers;
        public string extraPropContainer;
        public int visibility;
        public int product;
        public string packageIconFileName;
        public string localIconPath;
        public string localPackageFileName;
        public string localPackageSizeStr;
        public int priceWeightage;
        public bool isPresentOnVisibleTo;
        public bool isPresentOnEarlyPreview;
        public List<DCPlatformV10> platforms;
        public GenericResp errorDetail;
        public string location;
        public int serverType;
        public int serverId;
        public long size;
        public string downloadType;
        public string downloadAction;
        public string readMeLocation;
        public byte[] readMeFileContent;
        public string readMeFileMimeType;
    }

    public partial class DCLookupEntity
    {
        public DCEntityType entityType;
        public int id;
        public string name;
        public string description;
    }

    public partial class DCSaveLookupEntityReq
    {
        public List<DCLookupEntity> entitiesToSave;
    }

    public partial class DCSaveLookupEntityResp
    {
        public List<DCLookupEntity> entitiesToSave;
    }

    public partial class DCGetDataToCreatePackageReq
    {
    }

    public partial class DCGetDataToCreatePackageResp
    {
        public List<DCLookupEntity> lookupEntities;
        public List<DCPackageRepository> repositories;
    }

    public partial class DCConfigStatus
    {
        public const int STATUS_PACKAGE_REPO_DETECTED = 1;
        public const int STATUS_PACKAGES_INITIALIZED = 2;
        public const int STATUS_CONFIGURED_CI_ENGINE = 4;
        public const int STATUS_REACHABLE_CI_ENGINE = 8;
        public const int STATUS_POPULATED_CI_ENGINE = 16;
        public const int STATUS_PACKAGE_UPGRADE_IMPORT_DETECTED = 32;

        public int status;
        public int analyticsEngineClientId;
        public List<GenericResp> errors;
    }

    public partial class DCNetworkRepositoryValidation
    {
        public int accessRights;
        public GenericResp error;
    }

    public partial class MachineBrowseReq
    {
        public CvEntitiesMsg.ClientEntity clientEntity;
        public string path;
        public bool getDrives;
        public int requestedDriveTypes;
    }

    public partial class MachineBrowseResp : ProcessingInfoBase
    {
        public List<MachineBrowseItem> browseItems;
    }

    public partial class MachineBrowseItem
    {
        public string name;
        public long fileSize;
        public ulong utime;
        public string description;
    }

    public partial class DownloadPackageDescription
    {
        public string readMeFile;
        public bool visibleToAll;
        public List<CvEntitiesMsg.UserEntity> visibleToUsers;
        public List<dcPackages.VisibleGroup> visibleToGroups;
        public List<dcPackages.VisibleExternalGroup> visibleToExternalGroups;
    }

    public partial class dcPackages
    {
        public partial class GetDownloadPackagesReq
        {
            public CvEntitiesMsg.UserEntity user;
        }

        public partial class VisibleGroup
        {
            public string userGroupName;
        }

        public partial class VisibleExternalGroup
        {
            public string externalGroupName;
            public string providerDomainName;
        }
    }
}
