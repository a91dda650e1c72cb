// Stand-in for com.pelvevel.biz.downloadCenter.PackageMgmt: Download Center packages in the store's packages rows.
using System;
using System.Linq;
using CommServe;
using DM2WebDB.DownloadCenter;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.downloadCenter
{
    public partial class PackageMgmt
    {
        /// <summary>The package with its platforms and each platform's repository; an error detail when there is no such package.</summary>
        public AppMsg.DCPackage getExistingPackage(int packageId)
        {
            JObject row = Package(packageId);
            if (row == null)
            {
                return new AppMsg.DCPackage { errorDetail = dbDCLookupEntity.Error(new AppMsg.GenericResp(), 1002, "Package [" + packageId + "] not found") };
            }
            AppMsg.DCPackage package = row.ToObject<AppMsg.DCPackage>();
            foreach (AppMsg.DCPlatform platform in package.platforms ?? Enumerable.Empty<AppMsg.DCPlatform>())
            {
                if (platform.pkgRepository != null)
                {
                    platform.pkgRepository = new dbDCLookupEntity().getPackageRepository(platform.pkgRepository.repositoryId);
                }
            }
            return package;
        }

        /// <summary>What a new package is made from: the lookup entities (categories, platforms, ...) and the repositories.</summary>
        public AppMsg.DCGetDataToCreatePackageResp getDownloadCenterLookupData(AppMsg.DCGetDataToCreatePackageReq request)
        {
            return new AppMsg.DCGetDataToCreatePackageResp
            {
                lookupEntities = new dbDCOpenAccess().GetEntities(),
                repositories = new dbDCLookupEntity().GetConfiguredRepositories().repositories
            };
        }

        public AppMsg.GenericResp SaveReadmeContent(int packageId, int platformId, string content)
        {
            lock (Store.Sync)
            {
                JObject platform = Platform(Package(packageId), platformId);
                if (platform == null)
                {
                    return dbDCLookupEntity.Error(new AppMsg.GenericResp(), 1002, "Package [" + packageId + "] platform [" + platformId + "] not found");
                }
                platform["readMeFileContent"] = content;
            }
            return new AppMsg.GenericResp();
        }

        public DM2ContentIndexingMsg.CheckCredentialResp DCLoginContentStore(int repositoryId)
        {
            throw new NotImplementedException();
        }

        public static AppMsg.GenericResp importPackages(bool onlyIfNeeded)
        {
            throw new NotImplementedException();
        }

        public static bool IsFullImportNeededPostUpgrade()
        {
            throw new NotImplementedException();
        }

        internal static JObject Package(int packageId)
        {
            return Store.Rows("packages").FirstOrDefault(p => (int?)p["packageId"] == packageId);
        }

        internal static JObject Platform(JObject package, int platformId)
        {
            return package?["platforms"]?.Children<JObject>().FirstOrDefault(p => (int?)p["id"] == platformId);
        }
    }
}
