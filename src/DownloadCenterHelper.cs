/*
 * Converts download center replies and packages into the older V10 message shape, and works out
 * how far the download center is configured. It also checks a domain user and that user's rights
 * on a network share. GetDownloadCenterConfigStatus ties the instance methods together: it reads
 * repository and package counts, pings the content indexing engine, and then runs a search for all
 * packages built from the logged-in user held in webSessionInfo. ValidateNetworkShareUser must run
 * before ValidateNetworkShareAccess, because it returns through its ref parameters the user SID
 * and group SIDs that the access check needs.
 */
using System;
using System.Net;
using DM2WebLib.Security;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.IO;
using DM2ContentIndexingMsg;
using pelvevel.utils;
using System.Diagnostics;
using CvEntitiesMsg;
using System.Security.Principal;
using System.Security.AccessControl;
using com.pelvevel.biz.downloadCenter;
using DM2WebDB.DownloadCenter;
using com.pelvevel.biz.search;
using System.Linq;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.DM2;
namespace GALLANIX.WebServer.Handlers
{
    public class DownloadCenterHelper : CVWebHandlerBase
    {
        private enum ConfigureDCEngineInternalState
        {
            None,
            createIndexLocationDir,
            configureAnalyticsService,
        }

        private static Object configureDCEngineLock = new object();

        /// <summary>
        /// Set by the constructor; GetDCSearchAllReq reads the logged-in user's GUID from it.
        /// </summary>
        private IWebSessionInfoService webSessionInfo;

        /// <summary>
        /// Does nothing when genericResp is null, so callers can pass an error object that may not
        /// have been created.
        /// </summary>
        public static void AddErrorToGenericResp(AppMsg.GenericResp genericResp, Int32 errCode, String errMsg)
        {
            if (genericResp != null)
            {
                genericResp.errorCode = errCode;
                genericResp.errorMessage = errMsg;
            }
        }
        internal static string GetV10PackageXMLResp(AppMsg.DCPackage v11Pkg)
        {
            // The V10 package is encoded to XML, then every occurrence of the V10 type's simple
            // name in that text is replaced with the newer type's name, so the XML is labelled
            // DCPackage while holding only the V10 fields.
            return XMLHelper.encode(GetV10Package(v11Pkg)).Replace(typeof(AppMsg.DCPackageV10).Name, typeof(AppMsg.DCPackage).Name);
        }

        public static CVDownloadCenterResp GetV10EncodedXMLResp(CVDownloadCenterResp v11Resp)
        {
            // Only these top-level fields are copied. searchResult stays null unless the V11 reply
            // has at least one package.
            CVDownloadCenterRespV10 v10Resp = new CVDownloadCenterRespV10 { errList = v11Resp.errList, enginename = v11Resp.enginename, currCIEngineType = v11Resp.currCIEngineType, facetResults = v11Resp.facetResults, queryId = v11Resp.queryId, proccessingInfo = v11Resp.proccessingInfo };

            if (v11Resp.searchResult != null && v11Resp.searchResult.packages != null && v11Resp.searchResult.packages.Count > 0)
            {
                v10Resp.searchResult = new GDownloadCenterResultItemsV10();
                v10Resp.searchResult.packages = new List<AppMsg.DCPackageV10>();
                foreach (AppMsg.DCPackage v11Pkg in v11Resp.searchResult.packages)
                {
                    v10Resp.searchResult.packages.Add(GetV10Package(v11Pkg));
                }
            }

            // Encodes the V10 reply to XML, renames its type name to CVDownloadCenterResp, and
            // decodes it into a fresh CVDownloadCenterResp. The caller gets the declared return
            // type, built from the V10 XML.
            return XmlManagedMsg.XMLDecoder.ReadXml(XmlManagedMsg.XMLEncoder.encode(v10Resp).Replace(typeof(DM2ContentIndexingMsg.CVDownloadCenterRespV10).Name, typeof(CVDownloadCenterResp).Name), new CVDownloadCenterResp()) as CVDownloadCenterResp;
        }

        /// <summary>
        /// Copies every scalar package field one to one. Platform-specific data is flattened from
        /// the first platform only, because the V10 package has single location, size and download
        /// fields rather than a platform list.
        /// </summary>
        private static AppMsg.DCPackageV10 GetV10Package(AppMsg.DCPackage v11Pkg)
        {
            AppMsg.DCPackageV10 v10Pkg = new AppMsg.DCPackageV10() { packageId = v11Pkg.packageId, name = v11Pkg.name, description = v11Pkg.description, category = v11Pkg.category, subCategory = v11Pkg.subCategory, productVersion = v11Pkg.productVersion, recutNumber = v11Pkg.recutNumber, vendor = v11Pkg.vendor, visibleTo = v11Pkg.visibleTo, notVisibleTo = v11Pkg.notVisibleTo, earlyPreviewUsers = v11Pkg.earlyPreviewUsers, notificatonUsers = v11Pkg.notificatonUsers, notification = v11Pkg.notification, remoteSecureAccessLink = v11Pkg.remoteSecureAccessLink, bolLink = v11Pkg.bolLink, validFrom = v11Pkg.validFrom, validTo = v11Pkg.validTo, packageIcon = v11Pkg.packageIcon, status = v11Pkg.status, createdTime = v11Pkg.createdTime, modifiedTime = v11Pkg.modifiedTime, rank = v11Pkg.rank, attribute = v11Pkg.attribute, savedBy = v11Pkg.savedBy, downloadedUsers = v11Pkg.downloadedUsers, errorDetail = v11Pkg.errorDetail, extraPropContainer = v11Pkg.extraPropContainer, visibility = v11Pkg.visibility, product = v11Pkg.product, packageIconFileName = v11Pkg.packageIconFileName, localIconPath = v11Pkg.localIconPath, localPackageFileName = v11Pkg.localPackageFileName, localPackageSizeStr = v11Pkg.localPackageSizeStr, priceWeightage = v11Pkg.priceWeightage, isPresentOnVisibleTo = v11Pkg.isPresentOnVisibleTo, isPresentOnEarlyPreview = v11Pkg.isPresentOnEarlyPreview };

            // With no platforms, the V10 location, size, repository and readme fields keep their
            // defaults. With several platforms, all but the first are dropped.
            if (v11Pkg.platforms != null && v11Pkg.platforms.Count > 0)
            {
                v10Pkg.platforms = new List<AppMsg.DCPlatformV10>();
                v10Pkg.platforms.Add(new AppMsg.DCPlatformV10() { architecture = v11Pkg.platforms[0].architecture, architectureName = v11Pkg.platforms[0].architectureName });
                // A null location or readme path becomes an empty string, not null.
                v10Pkg.location = v11Pkg.platforms[0].location ?? String.Empty;
                // serverType and serverId are set only when the first platform names a package
                // repository.
                if (v11Pkg.platforms[0].pkgRepository != null)
                {
                    v10Pkg.serverType = v11Pkg.platforms[0].pkgRepository.serverType;
                    v10Pkg.serverId = v11Pkg.platforms[0].pkgRepository.repositoryId;
                }
                v10Pkg.size = v11Pkg.platforms[0].size;
                v10Pkg.downloadType = v11Pkg.platforms[0].downloadType;
                v10Pkg.downloadAction = v11Pkg.platforms[0].downloadAction;
                v10Pkg.readMeLocation = v11Pkg.platforms[0].readMeLocation ?? String.Empty;
                // Readme text is turned into UTF-8 bytes; null or empty text gives null rather
                // than an empty array.
                v10Pkg.readMeFileContent = String.IsNullOrEmpty(v11Pkg.platforms[0].readMeFileContent) ? null : Encoding.UTF8.GetBytes(v11Pkg.platforms[0].readMeFileContent);
                v10Pkg.readMeFileMimeType = v11Pkg.platforms[0].readMeFileMimeType ?? String.Empty;
            }

            return v10Pkg;
        }

        /// <summary>
        /// Resolves the session service once, so that later searches can attach the current user.
        /// </summary>
        internal DownloadCenterHelper()
        {
            this.webSessionInfo = GetService<IWebSessionInfoService>();
        }

        /// <summary>
        /// Returns the HTTP status of a GET on url, or NotFound if the request throws a
        /// WebException. GetResponse throws WebException for error statuses too, so a 500 reply is
        /// also reported as NotFound.
        /// </summary>
        internal HttpStatusCode PingDownloadCenterEngine(string url)
        {
            // Get the original response.
            HttpStatusCode status = HttpStatusCode.NotFound;
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)WebRequest.Create(url).GetResponse();
                status = response.StatusCode;
            }
            catch (WebException webEx)
            {
                Logger.Write(Severity.ERROR, webEx, "PingDownloadCenterEngine", 272);
                Logger.Write(Severity.ERROR, "Ping failed for url:[" + url + "]", "PingDownloadCenterEngine", 273);
            }
            finally
            {
                // The response is closed in finally so the connection is released on both success
                // and failure. The final status is logged either way.
                if (response != null)
                {
                    response.Close();
                }

                Logger.Write(Severity.Stats, "Status code received:[" + status.ToString() + "] for url:[" + url + "]", "PingDownloadCenterEngine", 279);
            }

            return status;
        }

        /// <summary>
        /// Builds config.status as a sum of DCConfigStatus flags, each added at most once, so the
        /// sum behaves like a bitwise OR. Lookup and search failures are collected in config.errors
        /// and do not stop the later checks.
        /// </summary>
        internal AppMsg.DCConfigStatus GetDownloadCenterConfigStatus()
        {
            int configStatus = 0;
            int pkgRepoCount = 0, savedPkgCount = 0;
            AppMsg.DCConfigStatus config = new AppMsg.DCConfigStatus();

            config.errors = new List<AppMsg.GenericResp>();
            dbDCLookupEntity dcLookup = new dbDCLookupEntity();

            // A failed count lookup does not set the repository flag. Its GenericResp is kept as
            // an error, and pkgRepoCount stays 0.
            AppMsg.GenericResp reqResp = dcLookup.getPackageRepositoryCount(ref pkgRepoCount);
            if (reqResp.errorCode == 0)
            {
                if (pkgRepoCount > 0)
                {
                    configStatus += AppMsg.DCConfigStatus.STATUS_PACKAGE_REPO_DETECTED;
                }
            }
            else
            {
                config.errors.Add(reqResp);
            }

            reqResp = dcLookup.getSavedPackagesCount(ref savedPkgCount);
            if (reqResp.errorCode == 0)
            {
                if (savedPkgCount > 0)
                {
                    configStatus += AppMsg.DCConfigStatus.STATUS_PACKAGES_INITIALIZED;
                }
            }
            else
            {
                config.errors.Add(reqResp);
            }

            // With no engine registered, neither the configured flag nor the reachable flag is
            // set, so the search and upgrade checks below are skipped as well.
            DM2ContentIndexingEngine engine = SearchImplDownloadCenter.DownloadCenterEngine;
            if (engine != null)
            {
                configStatus += AppMsg.DCConfigStatus.STATUS_CONFIGURED_CI_ENGINE;
                config.analyticsEngineClientId = engine.clientId;
                // The ping URL is "{cIServerURL}/{context}/admin/ping". Only an OK status counts
                // as reachable.
                if (HttpStatusCode.OK == PingDownloadCenterEngine(string.Format(@"{0}/{1}/admin/ping", engine.cIServerURL, engine.context)))
                {
                    configStatus += AppMsg.DCConfigStatus.STATUS_REACHABLE_CI_ENGINE;
                }
            }

            // The search-all query runs only when the engine answered the ping and saved packages
            // exist in the database.
            if (((configStatus & AppMsg.DCConfigStatus.STATUS_REACHABLE_CI_ENGINE) != 0)
                && ((configStatus & AppMsg.DCConfigStatus.STATUS_PACKAGES_INITIALIZED) == AppMsg.DCConfigStatus.STATUS_PACKAGES_INITIALIZED))
            {
                CVSearchReq searchAllReq = this.GetDCSearchAllReq();

                SearchImplDownloadCenter dcDummySearch = new SearchImplDownloadCenter();
                CVDownloadCenterResp dcSearchAllResp = dcDummySearch.Search(searchAllReq);

                if (dcSearchAllResp != null)
                {
                    // Only an error-free reply with at least one hit marks the engine as
                    // populated. Errors in the reply are copied to config.errors instead.
                    if (dcSearchAllResp.errList == null || dcSearchAllResp.errList.Count == 0)
                    {
                        if (dcSearchAllResp.proccessingInfo != null && dcSearchAllResp.proccessingInfo.totalHits > 0)
                        {
                            configStatus += AppMsg.DCConfigStatus.STATUS_POPULATED_CI_ENGINE;
                        }
                    }
                    else
                    {
                        CopyOverErrors(config.errors, dcSearchAllResp.errList);
                    }
                }
            }

            // The post-upgrade import flag depends on the populated flag, so it is never set for
            // an engine that is unreachable or empty.
            if (((configStatus & AppMsg.DCConfigStatus.STATUS_POPULATED_CI_ENGINE) == AppMsg.DCConfigStatus.STATUS_POPULATED_CI_ENGINE)
                && PackageMgmt.IsFullImportNeededPostUpgrade())
            {
                configStatus += AppMsg.DCConfigStatus.STATUS_PACKAGE_UPGRADE_IMPORT_DETECTED;
            }

            config.status = configStatus;
            return config;
        }

        internal AppMsg.DCNetworkRepositoryValidation ValidateNetworkShareUser(String user, String pwd, ref String userSID, ref String[] userGroupSIDs)
        {
            AppMsg.DCNetworkRepositoryValidation reqStatus = new AppMsg.DCNetworkRepositoryValidation();
            
            string[] domainUserParts = user.Split(new char[] { '\\' });
            if (domainUserParts != null && domainUserParts.Length == 2 && !string.IsNullOrEmpty(domainUserParts[0].Trim()) && !string.IsNullOrEmpty(domainUserParts[1].Trim()))
            {
                bool auth = false;
                try
                {
                    DM2WebLib.Security.Authenticator authenticator = new DM2WebLib.Security.Authenticator();
                    string domain = domainUserParts[0] ?? string.Empty;
                    Dictionary<string, DomainInfo> domainMap = WebUtilities.GetDomainMap();
                    // Domain lookup is case-insensitive in effect, because the map is searched
                    // with the upper-cased domain.
                    DomainInfo domainInfo = (domainMap.ContainsKey(domain.ToUpper()) ? domainMap[domain.ToUpper()] : null);
                    if (domainInfo == null)
                    {
                        Logger.Write(Severity.ERROR, "Unable to find domain server registration for ["+ domain + "]. This could further cause network share valiation to fail.", "ValidateNetworkShareUser", 384);
                    }
                    // An unregistered domain falls back to using the domain name itself as the AD
                    // server name.
                    authenticator.ADServerName = domainInfo == null ? domain : domainInfo.hostName;
                    authenticator.SearchUserName = user;
                    // Invalid Base64 throws here. The catch below then treats it as an
                    // authentication failure, which gives error 1117.
                    pwd = Encoding.UTF8.GetString(Convert.FromBase64String(pwd));
                    auth = authenticator.AuthenticateAgainstAD(domainUserParts[1], pwd, domainUserParts[0]);

                    if (auth)
                    {
                        userGroupSIDs = authenticator.SIDList;
                        userSID = authenticator.UserSID;
                    }
                }
                catch (Exception ex)
                {
                    auth = false;
                    Logger.Write(Severity.ERROR, ex, "ValidateNetworkShareUser", 401);
                }

                if (!auth)
                {
                    reqStatus.error = new AppMsg.GenericResp();
                    AddErrorToGenericResp(reqStatus.error, 1117, String.Format("Authentication failed for domain user:[{0}]", user));
                }
            }
            else
            {
                reqStatus.error = new AppMsg.GenericResp();
                AddErrorToGenericResp(reqStatus.error, COMMON_ERROR_CODES.INVALID_USER, String.Format("Invalid domain & username combination:[{0}]", user));
            }

           return reqStatus;
        }

        /// <summary>
        /// accessRights is a bit sum: 1 for read, 2 for write, 4 for modify. Both explicit and
        /// inherited rules on the share are read as SIDs. Any failure sets reqStatus.error and
        /// leaves accessRights at 0 or at whatever was summed before the throw.
        /// </summary>
        internal AppMsg.DCNetworkRepositoryValidation ValidateNetworkShareAccess(String uncPath, String userSID, String[] userGroupSIDs)
        {
            AppMsg.DCNetworkRepositoryValidation reqStatus = new AppMsg.DCNetworkRepositoryValidation();
            reqStatus.accessRights = 0;
            // Each right is three-state: null means no matching rule yet, true means allowed, and
            // false means denied. Once a right is false, later rules cannot set it again.
            bool? hasRead = null, hasWrite = null, hasModify = null;

            try
            {
                // Both a user SID and a non-empty group SID list are required; otherwise an error
                // with a warning about empty SIDs is returned.
                if (!string.IsNullOrEmpty(userSID) && userGroupSIDs != null && userGroupSIDs.Length > 0)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(uncPath);
                    AuthorizationRuleCollection arc = dirInfo.GetAccessControl(AccessControlSections.Access).GetAccessRules(true, true, typeof(SecurityIdentifier));
                    foreach (FileSystemAccessRule accessRule in arc)
                    {
                        SecurityIdentifier sid = accessRule.IdentityReference as SecurityIdentifier;
                        // && binds tighter than ||, so any rule whose SID is in userGroupSIDs
                        // matches. A rule for the user's own account SID matches only while read
                        // has not been denied.
                        if (sid.IsAccountSid() && (!hasRead.HasValue || hasRead.Value) && string.Equals(userSID, sid.Value, StringComparison.InvariantCultureIgnoreCase)
                            || userGroupSIDs.Contains(sid.Value))
                        {
                            // Each test requires every bit of the right's mask. Modify contains
                            // the Read and Write bits, so one Modify allow rule sets all three
                            // flags and gives accessRights 7, while a plain Read allow rule gives
                            // 1.
                            if ((accessRule.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
                            {
                                if (!hasRead.HasValue || hasRead.Value)
                                {
                                    if (accessRule.AccessControlType == AccessControlType.Deny)
                                    {
                                        hasRead = false;
                                    }
                                    else
                                    {
                                        hasRead = true;
                                    }
                                }
                            }
                            if ((accessRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                            {
                                if (!hasWrite.HasValue || hasWrite.Value)
                                {
                                    if (accessRule.AccessControlType == AccessControlType.Deny)
                                    {
                                        hasWrite = false;
                                    }
                                    else
                                    {
                                        hasWrite = true;
                                    }
                                }
                            }
                            if ((accessRule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify)
                            {
                                if (!hasModify.HasValue || hasModify.Value)
                                {
                                    if (accessRule.AccessControlType == AccessControlType.Deny)
                                    {
                                        hasModify = false;
                                    }
                                    else
                                    {
                                        hasModify = true;
                                    }
                                }
                            }
                        }
                    }

                    // A right counts only when it was explicitly allowed and never denied; null
                    // and false both add nothing.
                    if (hasRead.HasValue && hasRead.Value)
                    {
                        reqStatus.accessRights += 1;
                    }
                    if (hasWrite.HasValue && hasWrite.Value)
                    {
                        reqStatus.accessRights += 2;
                    }
                    if (hasModify.HasValue && hasModify.Value)
                    {
                        reqStatus.accessRights += 4;
                    }
                }
                else
                {
                    reqStatus.error = new AppMsg.GenericResp();
                    AddErrorToGenericResp(reqStatus.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.UNABLE_TO_VALIDATE_NETWORK_SHARE_ACCESS_RIGHTS, "Unable to validate network share access rights");
                    reqStatus.error.warningCode = (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.EMPTY_USER_OR_GROUP_SIDS;
                    reqStatus.error.warningMessage = "Empty user/user-group SIDS";
                }
            }
            catch (ArgumentNullException argNullEx)
            {
                // Null path, I/O, access-denied and other system exceptions all map to the same
                // "path invalid or not reachable" code. SystemException is caught last among these
                // because the other three derive from it.
                reqStatus.error = new AppMsg.GenericResp();
                AddErrorToGenericResp(reqStatus.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.NETWORK_SHARE_PATH_INVALID_OR_NOT_REACHABLE, "Network share path invalid or not reachable");
                Logger.Write(Severity.ERROR, argNullEx, "ValidateNetworkShareAccess", 501);
            }
            catch (IOException ioEx)
            {
                reqStatus.error = new AppMsg.GenericResp();
                AddErrorToGenericResp(reqStatus.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.NETWORK_SHARE_PATH_INVALID_OR_NOT_REACHABLE, "Network share path invalid or not reachable");
                Logger.Write(Severity.ERROR, ioEx, "ValidateNetworkShareAccess", 509);
            }
            catch (UnauthorizedAccessException unaEx)
            {
                reqStatus.error = new AppMsg.GenericResp();
                AddErrorToGenericResp(reqStatus.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.NETWORK_SHARE_PATH_INVALID_OR_NOT_REACHABLE, "Network share path invalid or not reachable");
                Logger.Write(Severity.ERROR, unaEx, "ValidateNetworkShareAccess", 517);
            }
            catch (SystemException sysEx)
            {
                reqStatus.error = new AppMsg.GenericResp();
                AddErrorToGenericResp(reqStatus.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.NETWORK_SHARE_PATH_INVALID_OR_NOT_REACHABLE, "Network share path invalid or not reachable");
                Logger.Write(Severity.ERROR, sysEx, "ValidateNetworkShareAccess", 524);
            }
            catch (Exception ex)
            {
                // Only exceptions outside SystemException reach here, and they get the generic
                // "unable to validate" code instead.
                reqStatus.error = new AppMsg.GenericResp();
                AddErrorToGenericResp(reqStatus.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.UNABLE_TO_VALIDATE_NETWORK_SHARE_ACCESS_RIGHTS, "Unable to validate network share access rights");
                Logger.Write(Severity.ERROR, ex, "ValidateNetworkShareAccess", 531);
            }

            return reqStatus;
        }

        /// <summary>
        /// Only fills in StartInfo on the given Process; it neither starts the process nor waits
        /// for it.
        /// </summary>
        private static void SetProcessStartInfo(Process proc, bool useShell, bool redirectError, string workDir, string fileName, string args)
        {
            proc.StartInfo.UseShellExecute = useShell;
            proc.StartInfo.WorkingDirectory = workDir;
            proc.StartInfo.RedirectStandardError = redirectError;
            proc.StartInfo.FileName = fileName;
            proc.StartInfo.Arguments = args;
        }

        /// <summary>
        /// Builds a query whose keyword "packageid:*" matches any indexed package. The page size is
        /// 0 because GetDownloadCenterConfigStatus reads only proccessingInfo.totalHits from the
        /// reply.
        /// </summary>
        private CVSearchReq GetDCSearchAllReq()
        {
            CVSearchReq searchReq = new CVSearchReq();

            searchReq.mode = SiteMode.MODE_NO_CUSTOMIZATION;
            searchReq.searchProcessingInfo = new SearchProcessingInfo();
            searchReq.searchProcessingInfo.resultOffset = 0;
            searchReq.searchProcessingInfo.pageSize = 0;
            searchReq.searchProcessingInfo.queryParams = new List<SearchParameters>();
            SearchParameters param = new SearchParameters();
            param.param = "ENABLE_DOWNLOADCENTER";
            param.value = true.ToString();
            searchReq.searchProcessingInfo.queryParams.Add(param);

            searchReq.advSearchGrp = new CvAdvancedSearchGroup();
            searchReq.advSearchGrp.cvSearchKeyword = new CVSearchKeyword();
            searchReq.advSearchGrp.cvSearchKeyword.keyword = string.Format("{0}:*", "packageid");

            UserEntity userEnt = null;
            // The request carries the logged-in user's GUID, taken from the session service set up
            // in the constructor.
            webSessionInfo.GetLoggedInUserInfo(out userEnt);
            
            searchReq.userInformation = new UserInfo();
            searchReq.userInformation.userGuid = userEnt.userGUID;

            return searchReq;
        }

        /// <summary>
        /// Appends one GenericResp per Error, using errLogMessage as the message, and keeps the
        /// list order.
        /// </summary>
        private static void CopyOverErrors(List<AppMsg.GenericResp> genericErrors, List<Error> errors)
        {
            AppMsg.GenericResp reqResp;
            foreach (Error error in errors)
            {
                reqResp = new AppMsg.GenericResp();
                reqResp.errorCode = error.errorCode;
                reqResp.errorMessage = error.errLogMessage;
                genericErrors.Add(reqResp);
            }
        }
    }
}
