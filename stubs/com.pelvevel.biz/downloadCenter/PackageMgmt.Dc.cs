// Stand-in for com.pelvevel.biz.downloadCenter.PackageMgmt: Download Center packages in the store's packages rows.
using System;
using System.Collections.Generic;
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

        /// <summary>Signs in to a network repository's share with its stored credentials; a local repository needs none.</summary>
        public DM2ContentIndexingMsg.CheckCredentialResp DCLoginContentStore(int repositoryId)
        {
            DM2ContentIndexingMsg.CheckCredentialResp resp = new DM2ContentIndexingMsg.CheckCredentialResp { errList = new List<DM2ContentIndexingMsg.Error>() };
            AppMsg.DCPackageRepository repository = new dbDCLookupEntity().getPackageRepository(repositoryId);
            if (repository.errorDetail != null)
            {
                resp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = repository.errorDetail.errorCode, errLogMessage = repository.errorDetail.errorMessage });
            }
            else if (repository.serverType == (int)AppMsg.DCServerType.Network)
            {
                string[] domainUser = (repository.domainAndUserName ?? string.Empty).Split('\\');
                string password = string.IsNullOrEmpty(repository.encodedPassword) ? null : DM2WebLib.dmConf.GetDecryptedPassword(repository.encodedPassword);
                if (domainUser.Length != 2 || password == null || !new DM2WebLib.Security.Authenticator().AuthenticateAgainstAD(domainUser[1], password, domainUser[0]))
                {
                    resp.errList.Add(new DM2ContentIndexingMsg.Error { errorCode = 1117, errLogMessage = "Authentication failed for [" + repository.domainAndUserName + "]" });
                }
            }
            return resp;
        }

        /// <summary>Indexes every package of the store anew; when onlyIfNeeded, only if the index is not up to date.</summary>
        public static AppMsg.GenericResp importPackages(bool onlyIfNeeded)
        {
            if (onlyIfNeeded && !IsFullImportNeededPostUpgrade())
            {
                return new AppMsg.GenericResp();
            }
            lock (Store.Sync)
            {
                List<JObject> index = Store.Table(SearchImplDownloadCenter.Index);
                index.Clear();
                index.AddRange(Store.Table("packages").Select(SearchImplDownloadCenter.Document));
            }
            return new AppMsg.GenericResp();
        }

        /// <summary>True when a package of the store is missing from the index or changed since it was indexed.</summary>
        public static bool IsFullImportNeededPostUpgrade()
        {
            HashSet<string> indexed = new HashSet<string>(Store.Rows(SearchImplDownloadCenter.Index).Select(d => d["PKG_ID"] + "/" + d["MODIFIEDTIME"]));
            return Store.Rows("packages").Any(p => !indexed.Contains(p["packageId"] + "/" + (p["modifiedTime"] ?? 0)));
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
