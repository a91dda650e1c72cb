/*
 * Serves the web server's Download Center requests: package repositories, package lookup data,
 * readme previews, browsing of repository locations, file uploads, download auditing, entity
 * properties, related-package search and setup of the analytics search backend. Several methods
 * first resolve the session user and check the DmTask capability against the destination client,
 * and answer with a 3012 "Method not allowed" response when it is missing. The actual work is
 * handed on to database lookup classes, PackageMgmt, BrowseManager, the CommServ message channel
 * or the search layer. Failures come back in one of two ways: some methods turn exceptions into
 * error codes on the response, while others rethrow them as an HTTP 500 HandlerException. The
 * static constructor runs once before the type is first used, and each instance picks up the
 * session service and a DownloadCenterHelper in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Web;
using Newtonsoft.Json;

using DM2WebLib;
using DM2WebDB;

using com.pelvevel.biz.common;
using com.pelvevel.biz.cloud;
using com.pelvevel.biz.downloadCenter;
using com.pelvevel.biz.search;

using pelvevel.utils;
using com.pelvevel.biz.reportingservice;

using GALLANIX.WebServer.Services;
using com.pelvevel.biz.DM2Audit;
using DM2WebLib.DM2Cache;
using Microsoft.AspNetCore.Http;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB.DownloadCenter;
using static CvEntitiesMsg.Privileges;

namespace GALLANIX.WebServer.Handlers.DM2
{
    /// <summary>
    /// Each public method handles one Download Center request and returns a message object.
    /// Permission checks go through the two capability helpers below, which run the same CVSecurity
    /// query against the destination client id.
    /// </summary>
    public class DownloadCenterMessagesHandler : CVWebHandlerBase
    {
        /// <summary>
        /// Session service resolved once per instance. GetLoggedInUserAndCheckCapability and
        /// auditFileDownload read the current user from it.
        /// </summary>
        private GALLANIX.WebServer.Services.IWebSessionInfoService webSessionInfo;
        /// <summary>
        /// Helper kept per instance and used by ValidateNetworkShareRepository.
        /// GetDownloadCenterStatusAndInit creates its own DownloadCenterHelper instead of using
        /// this one.
        /// </summary>
        private DownloadCenterHelper downloadCenterHelper;

        /// <summary>
        /// Runs once per application domain, before the first instance is created or a static
        /// member is used. It migrates the repository browse path setting for the destination
        /// client of this web server.
        /// </summary>
        static DownloadCenterMessagesHandler()
        {
            dmWebServer dmWebServer = new dmWebServer();
            dmWebServer.MigrateWebServerRepositoryBrowsePath(WebUtilities.getDestinationClientID(false));
        }
        /// <summary>
        /// Both dependencies are set here, so every request method can assume they are non-null.
        /// </summary>
        public DownloadCenterMessagesHandler()
        {
            webSessionInfo = base.GetService<GALLANIX.WebServer.Services.IWebSessionInfoService>();
            downloadCenterHelper = new DownloadCenterHelper();
        }

        /// <summary>
        /// Saves a package repository after checking DmTask. The password is converted and the name
        /// normalised before the DB call. Any exception, including one from a malformed Base64
        /// password, is caught and reported as UNABLE_TO_SAVE_REPOSITORY rather than thrown.
        /// </summary>
        public AppMsg.GenericResp AddPackageRepository(AppMsg.DCPackageRepository repository)
        {
            AppMsg.GenericResp response = null;
            try
            {
                if (repository != null)
                {
                    bool capabilityExists = false;
                    CvEntitiesMsg.UserEntity loggedInUser = GetLoggedInUserAndCheckCapability(
                        (int)Capabilities.EnumCapabilityTypes.DmTask,
                        out capabilityExists);

                    if (capabilityExists == true)
                    {
                        // The incoming password is expected as Base64 of UTF-8 text. It is decoded
                        // and then re-encrypted with dmConf.getEncryptedString, so the same field
                        // carries the encrypted form into the database call. Invalid Base64 throws
                        // FormatException, which the outer catch reports.
                        if (!string.IsNullOrEmpty(repository.encodedPassword))
                        {
                            repository.encodedPassword = DM2WebLib.dmConf.getEncryptedString(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(repository.encodedPassword)));
                        }

                        // Every run of whitespace is removed, not just the ends. For example,
                        // "Main Repo  01" is stored as "MainRepo01".
                        if (!string.IsNullOrEmpty(repository.respositoryName))
                        {
                            repository.respositoryName = System.Text.RegularExpressions.Regex.Replace(repository.respositoryName, @"\s+", "");
                        }

                        // The DB layer decides success; an errorCode of 0 is treated as saved.
                        response = new dbDCLookupEntity().AddPackageRepository(repository);

                        if (response != null && response.errorCode == 0)
                        {
                            Logger.Write(Severity.Notify, "Package Repositories saved successfully to the DB");
                        }
                        else
                        {
                            Logger.Write(Severity.Error, "ErrCode:[{0}] ErrMsg:[{1}]", response.errorCode.ToString(), response.errorMessage);
                            if (response.warningCode != 0)
                            {
                                Logger.Write(Severity.Error, "WarningCode:[{0}] WarningMsg:[{1}]", response.warningCode.ToString(), response.warningMessage);
                            }
                        }
                    }
                    else
                    {
                        // The user lacks DmTask on the destination client, so a 3012 response is
                        // returned and nothing is saved.
                        response = MethodNotAllowed(loggedInUser);
                    }
                }
                else
                {
                    // A null repository is rejected with INVALID_INPUT before any permission check
                    // or DB access.
                    response = new AppMsg.GenericResp();
                    response.errorCode = COMMON_ERROR_CODES.INVALID_INPUT;
                    response.errorMessage = string.Format("No package repository passed in input. Cannot continue further.");
                }

            }
            catch (Exception ex)
            {
                response = new AppMsg.GenericResp();
                DownloadCenterHelper.AddErrorToGenericResp(response, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.UNABLE_TO_SAVE_REPOSITORY, "Unable to add package repository(s)");
                Logger.Write(Severity.Error, ex);
            }

            return response;
        }

        /// <summary>
        /// Lists the repositories available to this web server's destination client. It needs
        /// DmTask; without it, the error goes into response.error and the list is left unset.
        /// Exceptions are rethrown as HTTP 500.
        /// </summary>
        public AppMsg.DCPackageRepositoryResp GetAvailablePackageRepositories()
        {
            bool capabilityExists = false;
            AppMsg.DCPackageRepositoryResp response = null;

            try
            {
                CvEntitiesMsg.UserEntity loggedInUser = GetLoggedInUserAndCheckCapability(
                    (int)Capabilities.EnumCapabilityTypes.DmTask,
                    out capabilityExists);

                if (capabilityExists == true)
                {
                    // Filtering is by the destination client id, the same id used for the
                    // permission check.
                    response = new dbDCLookupEntity().GetAvailableRepositories(WebUtilities.getDestinationClientID(false));
                }
                else
                {
                    response = new AppMsg.DCPackageRepositoryResp();
                    response.error = MethodNotAllowed(loggedInUser);
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                         "Exception occurred while processing the request.",
                                          ex);
            }

            return response;
        }

        /// <summary>
        /// Returns the readme text for one package and platform. On failure it returns an encoded
        /// error string instead of throwing, so callers must check for DC_ERROR_PREFIX at the start
        /// of the result.
        /// </summary>
        public string GetReadmePreview(int packageId, int platformId, string packageDownloadType = null)
        {
            int pkgStatus = 0;
            string pkgReadme = string.Empty;
            string statusString = string.Empty;

            try
            {
                // The biz layer reports failure through pkgStatus and statusString, passed by ref,
                // rather than through exceptions.
                pkgReadme = com.pelvevel.biz.downloadCenter.PackageReadmePreview.GetReadmePreviewAndIndex(packageId, platformId, packageDownloadType, ref pkgStatus, ref statusString);
            }
            catch (Exception e)
            {
                // Any exception is mapped to the fixed status 11562 so that the error branch below
                // runs.
                pkgStatus = 11562;
                Logger.Write(Severity.Error, e.Message.ToString());
            }

            // A positive status replaces the readme with the prefix followed by the number. For
            // example, an exception yields DC_ERROR_PREFIX + "11562". A status of 0 or below keeps
            // the readme text returned by the biz layer.
            if (pkgStatus > 0)
            {
                pkgReadme = string.Format("{0}{1}", DM2WebLib.dmConstants.DC_ERROR_PREFIX, pkgStatus);
                Logger.Write(Severity.Error, string.Format("ErrorCode:[{0}] ErrorMessage[{1}] for packageId:[{2}] platformId:[{3}]. Return string:[{4}]", pkgStatus, statusString, packageId, platformId, pkgReadme));
            }

            return pkgReadme;
        }

        /// <summary>
        /// Lists all configured repositories without a client filter, after a DmTask check. Unlike
        /// GetAvailablePackageRepositories, exceptions are not rethrown: they become error code
        /// 10403 on response.error.
        /// </summary>
        public AppMsg.DCPackageRepositoryResp GetConfiguredRepositories()
        {
            AppMsg.DCPackageRepositoryResp response = null;

            try
            {
                bool capabilityExists = false;
                CvEntitiesMsg.UserEntity loggedInUser = GetLoggedInUserAndCheckCapability(
                    (int)Capabilities.EnumCapabilityTypes.DmTask,
                    out capabilityExists);

                if (capabilityExists)
                {
                    response = new dbDCLookupEntity().GetConfiguredRepositories();
                }
                else
                {
                    response = new AppMsg.DCPackageRepositoryResp();
                    response.error = MethodNotAllowed(loggedInUser);
                }
            }
            catch (Exception ex)
            {
                // A fresh response is built here, so any partial result from the try block is
                // discarded.
                response = new AppMsg.DCPackageRepositoryResp();
                response.error = new AppMsg.GenericResp();
                DownloadCenterHelper.AddErrorToGenericResp(response.error, 10403, "Unable to fetch package repositories");
                Logger.Write(Severity.Error, "Unable to fetch package repositories " + ex.Message.ToString());
            }

            return response;
        }

        /// <summary>
        /// Loads one existing package by id for users with DmTask. Otherwise the 3012 error is
        /// placed in errorDetail on an empty DCPackage. Exceptions become HTTP 500.
        /// </summary>
        public AppMsg.DCPackage getDownloadCenterPackage(int packageId)
        {
            AppMsg.DCPackage result = null;

            try
            {
                bool capabilityExists = false;
                CvEntitiesMsg.UserEntity loggedInUser = GetLoggedInUserAndCheckCapability(
                    (int)Capabilities.EnumCapabilityTypes.DmTask,
                    out capabilityExists);

                if (capabilityExists == true)
                {
                    result = new PackageMgmt().getExistingPackage(packageId);
                }
                else
                {
                    result = new AppMsg.DCPackage();
                    result.errorDetail = MethodNotAllowed(loggedInUser);
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                                "Exception occurred while processing the request.",
                                                ex);
            }

            return result;
        }

        /// <summary>
        /// Reads the session user, then asks CVSecurity whether that user holds the given
        /// capability on the destination client. The out flag is false unless the check returns a
        /// count above 0. The user is returned so that callers can build a "not allowed" response.
        /// </summary>
        public CvEntitiesMsg.UserEntity GetLoggedInUserAndCheckCapability(int capabilityToCheck, out bool capabilityExists)
        {
            CvEntitiesMsg.UserEntity loggedInUser = null;
            capabilityExists = false;
            // Extract the logged in user
            Boolean result = webSessionInfo.GetLoggedInUserInfo(out loggedInUser);

            // Check for the required permission // DMTASKS = 41
            CVSecurity cvSecurity = new CVSecurity();

            // The permission is evaluated against the destination client entity, not any
            // repository's client.
            int clientId = WebUtilities.getDestinationClientID(false);                        

            // A result above 0 means the user holds the capability on that client. A result of 0
            // or below leaves capabilityExists false.
            if (cvSecurity.CheckPermissionAssocToEntity(loggedInUser.userId, capabilityToCheck, CvEntitiesMsg.EntityType.CLIENT, clientId) > 0)
            {
                capabilityExists = true;
            }

            return loggedInUser;
        }

        /// <summary>
        /// Builds the standard denial response with error code 3012 and logs the user name. It is
        /// used by AddPackageRepository, the repository getters, getDownloadCenterPackage and
        /// GetDownloadCenterStatusAndInit's helper path.
        /// </summary>
        public AppMsg.GenericResp MethodNotAllowed(CvEntitiesMsg.UserEntity loggedInUser)
        {
            Logger.Write(Severity.Error, "Method not allowed for user:[{0}] - user:[{0}]", loggedInUser.userName, loggedInUser.userName);
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            response.errorCode = 3012;
            response.errorMessage = "Method not allowed for user";
            return response;
        }

        /// <summary>
        /// Browses a repository location and always returns a MachineBrowseResp. Errors, denied
        /// paths and missing results all end in an empty response, because exceptions are logged
        /// and the finally block substitutes an empty object. Local, network and other server types
        /// below Akamai go through the CommServ browse request; Akamai types go through
        /// BrowseManager.
        /// </summary>
        public AppMsg.MachineBrowseResp DownloadCenterBrowse(int serverType, string browsePath, int serverId)
        {
            AppMsg.MachineBrowseResp response = null;

            try
            {
                bool browseRepositoryLocations = false;
                // The Local type alone triggers the browse-restriction checks further down.
                bool serverTypeIsLocal = serverType == (int)AppMsg.DCServerType.Local ? true : false;
                // The comparison is ">=", so the Akamai enum value and any larger server type
                // value are all browsed through BrowseManager.browseAkamaiLocation.
                bool serverTypeIsAkamai = serverType >= (int)AppMsg.DCServerType.Akamai ? true : false;

                // Since browse post does not support non-ASCII characters, the query string is url encoded
                browsePath = HttpUtility.UrlDecode(browsePath);
                // For Akamai types, the BrowseManager result is the whole answer; none of the
                // restore-folder, repository-client or restriction steps below apply.
                if (serverTypeIsAkamai)
                {
                    response = BrowseManager.browseAkamaiLocation(browsePath,serverId);
                }
                else
                {
                    if (string.IsNullOrEmpty(browsePath) || BrowseManager.isStartingPoint(browsePath))
                    {
                        browseRepositoryLocations = (response != null && response.browseItems != null && response.browseItems.Count > 0);
                    }

                    //browseRepositoryLocations is false when no repolocations were found OR we are looking for some sub-folder
                    if (!browseRepositoryLocations)
                    {
                        // A starting-point marker is treated as "no path", which later leads to a
                        // drive listing unless a restriction forces a folder.
                        string effectiveBrowsePath = BrowseManager.isStartingPoint(browsePath) ? string.Empty : browsePath;
                        string restoreFilesFolderPath = dmConf.getRestoreFolderPath();

                        // GetFullPath resolves relative segments before the prefix test. For
                        // example, "C:\Pkgs\..\Restore" becomes "C:\Restore" and can then be
                        // matched against the restore folder path.
                        if (!string.IsNullOrWhiteSpace(effectiveBrowsePath))
                            effectiveBrowsePath = Path.GetFullPath(effectiveBrowsePath);

                        // Any path under the configured restore folder gets an empty response, and
                        // no CommServ request is sent.
                        if (effectiveBrowsePath.StartsWith(restoreFilesFolderPath))
                        {
                            //return empty response if the web client is asking for sensitive data
                            response = new AppMsg.MachineBrowseResp();
                            Logger.Write(Severity.Notify, "Client is requesting sensitive data that cannot be returned.");
                        }
                        else
                        {
                            Logger.Write(Severity.Debug, "Creating machine browse request based on given inputs.");
                            AppMsg.MachineBrowseReq browseReq = new AppMsg.MachineBrowseReq();
                            browseReq.clientEntity = new CvEntitiesMsg.ClientEntity();
                            // The repository row supplies the client that performs the browse. If
                            // it is missing or carries a nonzero error, only an error is logged,
                            // and the request is sent without a repository client id.
                            AppMsg.DCPackageRepository repository = new dbDCLookupEntity().getPackageRepository(serverId);
                            if ((repository != null) && (repository.errorDetail == null || repository.errorDetail.errorCode == 0))
                            {
                                browseReq.clientEntity.clientId = repository.clientId;
                                Logger.Write(Severity.Notify, string.Format("Found client id {0} to browse repository id:[{1}] ", repository.clientId, serverId));
                            }
                            else
                            {
                                Logger.Write(Severity.Error, string.Format("Unable to find client to browse for repository id:[{0}]", serverId));
                            }

                            // For local repositories, browsing can be confined either by the
                            // WebServerRepositoryBrowsePath setting or by the
                            // RestrictWebServerRepositoryBrowse global parameter. The configured
                            // path takes precedence over the parameter.
                            if (serverTypeIsLocal)
                            {
                                // When the parameter is unset (null), or its text does not parse
                                // as a boolean, the restriction stays off. bool.TryParse accepts
                                // "True" or "false" in any letter case.
                                object webServerBrowseObject = new dmGlobalParam().GetGlobalParam("RestrictWebServerRepositoryBrowse");
                                bool restrictBrowseToPackagesFolder = false;

                                if (webServerBrowseObject != null)
                                {
                                    bool.TryParse(webServerBrowseObject.ToString(), out restrictBrowseToPackagesFolder);
                                }

                                // The default is an empty string, so an absent setting means no
                                // configured browse root.
                                string repositoryBrowsePath = (string)dmConf.GetAdditionalSetting("WebServerRepositoryBrowsePath", "", "DM2WebSearchServer");
                                // The fallback root is the Packages folder under the web server
                                // install path of the repository's client. For example, an install
                                // path of "D:\Web" gives "D:\Web\Packages".
                                string webServerPackagePath = System.IO.Path.Combine(new dmClient().GetWebServerInstallPath(browseReq.clientEntity.clientId), "Packages");

                                bool repositoryBrowsePathSet = !string.IsNullOrEmpty(repositoryBrowsePath);
                                bool isDisallowedPathOverriden = false;

                                // When a root is configured, any path outside it is replaced by
                                // the root. An empty effective path never starts with a non-empty
                                // root, so a starting-point browse opens the configured root
                                // instead of listing drives.
                                if (repositoryBrowsePathSet && !effectiveBrowsePath.StartsWith(repositoryBrowsePath))
                                {
                                    browsePath = repositoryBrowsePath;
                                    isDisallowedPathOverriden = true;
                                }
                                else if (!repositoryBrowsePathSet && restrictBrowseToPackagesFolder && !effectiveBrowsePath.StartsWith(webServerPackagePath))
                                {
                                    // This branch applies only when no root is configured and the
                                    // global parameter is true. The path is then forced to the
                                    // Packages folder.
                                    browsePath = webServerPackagePath;
                                    isDisallowedPathOverriden = true;
                                }
                                else
                                {
                                    Logger.Write(Severity.Verbose, "Restriction checks completed.. Browse is allowed for path [" + browsePath + "]");
                                }

                                // Redirects are logged at Error severity with both the requested
                                // path and the forced path.
                                if (isDisallowedPathOverriden)
                                {
                                    Logger.Write(Severity.Error, "Attempt to path is disallowed: [" + effectiveBrowsePath + "] and instead forced to [" + browsePath + "] as per configuration.");
                                }
                            }

                            // From here browsePath holds either the decoded request path or the
                            // forced root. For non-local types it is the decoded request path
                            // unchanged.
                            browseReq.path = browsePath;
                            // An empty or whitespace path turns the request into a drive listing.
                            // No specific drive types are requested.
                            browseReq.getDrives = string.IsNullOrWhiteSpace(browseReq.path);
                            browseReq.requestedDriveTypes = 0;

                            (int, global::ProcessingInfoBase) commserve = base.CommServRef.HandleMessage(browseReq);

                            // HandleMessage returns a pair of error code and message. A nonzero
                            // code means the result may be a GenericResp describing the failure.
                            int errorCode = commserve.Item1;
                            global::ProcessingInfoBase result = commserve.Item2;

                            if (errorCode != 0)
                            {
                                string repositoryname = repository != null ? repository.respositoryName : string.Empty;
                                // The failure text is taken from the result only when it is a
                                // GenericResp; otherwise the message part of the exception is
                                // empty.
                                AppMsg.GenericResp errorRes = result is AppMsg.GenericResp ? result as AppMsg.GenericResp : new AppMsg.GenericResp();

                                throw new Exception(string.Format("Browsing of requested repository [{0}] failed with errorcode [{1}], ", repositoryname, errorCode) +
                                    "err message [" + errorRes?.errorMessage + "]");
                            }
                            else
                            {
                                // If the result is not a MachineBrowseResp, the cast yields null
                                // and the finally block supplies an empty response.
                                response = result as AppMsg.MachineBrowseResp;
                            }                            
                        }
                    }
                }
            }   
            catch(Exception ex)
            {
                // Exceptions, including the one thrown for a nonzero CommServ code, are only
                // logged. The caller receives an empty browse response, the same as for an empty
                // folder.
                Logger.Write(Severity.Error, ex);
            }
            finally
            {
                // This runs before the return below, so the returned value is never null.
                response = response ?? new AppMsg.MachineBrowseResp();
            }
            return response;
        }

        /// <summary>
        /// Passes the request through to PackageMgmt and wraps any exception as an HTTP 500
        /// HandlerException.
        /// </summary>
        public AppMsg.DCGetDataToCreatePackageResp getDownloadCenterLookupData(AppMsg.DCGetDataToCreatePackageReq request)
        {
            AppMsg.DCGetDataToCreatePackageResp result = null;

            try
            {
                result = new PackageMgmt().getDownloadCenterLookupData(request);
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                                "Exception occurred while processing the request.",
                                                ex);
            }

            return result;
        }

        /// <summary>
        /// Asks PackageMgmt to log in to the content store for the given repository id, and returns
        /// its credential-check response. Exceptions become HTTP 500.
        /// </summary>
        public DM2ContentIndexingMsg.CheckCredentialResp DCLoginContentStore(int PackageRepositoryId)
        {
            DM2ContentIndexingMsg.CheckCredentialResp response = null;
            try
            {
                response = new PackageMgmt().DCLoginContentStore(PackageRepositoryId);
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                                "Exception occurred while processing the request.",
                                                ex);
            }
            return response;
        }

        /// <summary>
        /// Records a file download for the session user. Every download goes to the general audit;
        /// downloads whose source server is not "1" are also added to the Download Center audit
        /// report with package, platform and download type. Exceptions become HTTP 500.
        /// </summary>
        public AppMsg.GenericResp auditFileDownload(string sourceServer, string destinationClient, string filePath,
            string packageIdStr, string platformIdStr, string downloadType)
        {
            AppMsg.GenericResp resp = new AppMsg.GenericResp();

            try
            {
                CvEntitiesMsg.UserEntity loggedInUser = null;

                // Extract the logged in user
                Boolean result = webSessionInfo.GetLoggedInUserInfo(out loggedInUser);

                // Without a session user, INVALID_USER is returned and nothing is audited.
                if (loggedInUser == null)
                {
                    resp.errorCode = COMMON_ERROR_CODES.INVALID_USER;
                    resp.errorMessage = "User session is invalid. Audit Failed.";
                    Logger.Write(Severity.Error, "User information could not be retrieved for loggedin user.");
                }
                else
                {
                    // Since GET does not support non-ASCII characters, the URL is url encoded
                    filePath = HttpUtility.UrlDecode(filePath);
                    // Server and client names arrive URL-encoded, like the file path, and are
                    // decoded before use.
                    sourceServer = HttpUtility.UrlDecode(sourceServer);
                    destinationClient = HttpUtility.UrlDecode(destinationClient);

                    // The audit response replaces the initial empty response, so its error code is
                    // what the caller sees.
                    resp = new Audit().auditDownloadReq(loggedInUser.userId, sourceServer, destinationClient, filePath);

                    // The comparison is on the decoded text and is exact. When the source server
                    // is "1", the report entry below is skipped.
                    if (!sourceServer.Equals("1"))
                    {
                        int packageId;
                        int platformId;

                        // An id that fails to parse becomes 0. For example, "abc" or an empty
                        // string records package id 0.
                        int.TryParse(HttpUtility.UrlDecode(packageIdStr), out packageId);
                        int.TryParse(HttpUtility.UrlDecode(platformIdStr), out platformId);
                        downloadType = HttpUtility.UrlDecode(downloadType);

                        // The report entry uses the decoded strings and the parsed ids.
                        DownloadCenterDCAuditReportInfo.Add(sourceServer, destinationClient, filePath,
                            packageId, platformId, downloadType);
                    }

                    Logger.Write(Severity.Debug, "Audit procedure invoked " + sourceServer);
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                                "Exception occurred while processing the request.",
                                                ex);
            }

            return resp;
        }

        /// <summary>
        /// Reads one named property for every entity of a type and turns each entry into a
        /// DCLookupEntity. The dictionary key becomes the id, propName becomes the name, and the
        /// value becomes the description. Exceptions become HTTP 500.
        /// </summary>
        public AppMsg.DCSaveLookupEntityResp GetEntityProperties(int entityType, string propName)
        {
            AppMsg.DCSaveLookupEntityResp saveDCResp = new AppMsg.DCSaveLookupEntityResp();
            
            try
            {
                Dictionary<int, object> dictPropValues = new dbDCLookupEntity().GetEntityProperties(entityType, propName);

                // When nothing is found, entitiesToSave is left unset rather than set to an empty
                // list, and an error is logged.
                if (dictPropValues != null && dictPropValues.Count > 0)
                {
                    saveDCResp.entitiesToSave = new List<AppMsg.DCLookupEntity>();

                    foreach (var kvpEntity in dictPropValues)
                    {
                        AppMsg.DCLookupEntity dcEntity = new AppMsg.DCLookupEntity();
                        dcEntity.entityType = (AppMsg.DCEntityType)entityType;
                        dcEntity.id = kvpEntity.Key;
                        dcEntity.name = propName;
                        // Convert.ToString on a null object value returns an empty string, so
                        // description is never null here.
                        dcEntity.description = Convert.ToString(kvpEntity.Value);

                        saveDCResp.entitiesToSave.Add(dcEntity);
                    }
                }
                else
                {
                    Logger.Write(Severity.Error, string.Format("No entity properties found for EntityType:[{0}] and PropName:[{1}]", ((AppMsg.DCEntityType)entityType).ToString(), propName));
                }
                                        
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                                "Exception occurred while processing the request.",
                                                ex);
            }

            return saveDCResp;
        }

        /// <summary>
        /// Uploads one file to the repository named by repositoryIdStr, into browsePath. The
        /// repository's type, client and, for network shares, its credentials and path are copied
        /// onto a DownloadCenterUploadHandler, which performs the copy. Every failure becomes an
        /// error code on the response instead of an exception.
        /// </summary>
        public DM2ContentIndexingMsg.UploadFileResp UploadToDC(byte[] fileData, string repositoryIdStr, string browsePath, bool waitForCopy)
        {
            DM2ContentIndexingMsg.UploadFileResp response = null;

            try
            {
                Logger.Write(Severity.Information, "Handler to upload file is now processing..");

                // Null or zero-length data throws a CustomException that carries INVALID_INPUT.
                // The catch below converts it into the response error code.
                if ((fileData == null) || (fileData.Length == 0))
                {
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Uploaded data is empty");
                }

                Logger.Write(Severity.Notify, "UploadToDC - request received!");

                int repoId;
                // An unparsable id becomes 0 and is still used for the repository lookup.
                int.TryParse(repositoryIdStr, out repoId);

                // Any exception from the lookup, or from reading its fields, falls through to the
                // catch and is reported as UNEXPECTED_ERROR.
                AppMsg.DCPackageRepository repository = new dbDCLookupEntity().getPackageRepository(repoId);
                DownloadCenterUploadHandler uploadHandler = new DownloadCenterUploadHandler();

                uploadHandler.repositoryId = repoId;
                uploadHandler.serverType = repository.serverType;
                // Only the Network server type sets this flag, and the flag controls whether
                // credentials are copied below.
                uploadHandler.isNetworkRepo = repository.serverType == (int)AppMsg.DCServerType.Network;
                uploadHandler.clientId = repository.clientId;
                uploadHandler.browsePath = browsePath;
                uploadHandler.waitForCopy = waitForCopy;

                // The network user, password and share path are copied as stored on the repository
                // row.
                if (uploadHandler.isNetworkRepo)
                {
                    uploadHandler.networkUserName = repository.domainAndUserName;
                    uploadHandler.networkPassword = repository.encodedPassword;
                    uploadHandler.networkPath = repository.networkPath;
                }

                // The upload handler decides the copy behaviour, including how waitForCopy is
                // honoured.
                response = uploadHandler.UploadFile(fileData);
            }
            catch (Exception e)
            {
                response = new DM2ContentIndexingMsg.UploadFileResp();
                DM2WebLib.CustomException castEx = e as DM2WebLib.CustomException;
                // A CustomException keeps its own code; any other exception is reported as
                // UNEXPECTED_ERROR. The exception message is passed through in both cases.
                response.errorCode = castEx != null ? castEx.ErrorCode : (int)IRConstants.DM2ErrorCodes.UNEXPECTED_ERROR;
                response.errorString = e.Message;
                Logger.Write(Severity.Error, e);
            }

            return response;
        }

        /// <summary>
        /// Reads all properties for an entity type, optionally narrowed to one entity id, where 0
        /// is the default. Each key is expected to hold an id and a name joined by the literal
        /// separator "CV0X12". Exceptions are logged, not thrown, and an empty response is
        /// returned.
        /// </summary>
        public AppMsg.DCSaveLookupEntityResp GetAllEntityProperties(int entityType, int entityId = 0)
        {
            AppMsg.DCSaveLookupEntityResp saveDCResp = new AppMsg.DCSaveLookupEntityResp();

            try
            {
                // Keys are composite strings and values are the property values used as
                // descriptions.
                Dictionary<string, string> dictPropValues = new dbDCLookupEntity().GetAllEntityProperties(entityType, entityId);

                if (dictPropValues != null && dictPropValues.Count > 0)
                {
                    saveDCResp.entitiesToSave = new List<AppMsg.DCLookupEntity>();

                    foreach (var kvpEntity in dictPropValues)
                    {
                        AppMsg.DCLookupEntity dcEntity = new AppMsg.DCLookupEntity();
                        dcEntity.entityType = (AppMsg.DCEntityType)entityType;
                        if (kvpEntity.Key != null)
                        {
                            try
                            {
                                // Splitting is on the whole separator string. For example,
                                // "12CV0X12Region" gives ["12", "Region"], which becomes id 12 and
                                // name "Region".
                                string[] stringArr = kvpEntity.Key.Split(new[] { "CV0X12" }, StringSplitOptions.None);
                                // Keys without the separator give one element and are skipped
                                // silently. Parts after the second element are ignored.
                                if (stringArr.Length >= 2)
                                {
                                    dcEntity.id = Convert.ToInt32(stringArr[0]);
                                    dcEntity.name = Convert.ToString(stringArr[1]);
                                    dcEntity.description = kvpEntity.Value;
                                    saveDCResp.entitiesToSave.Add(dcEntity);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A key whose first part is not an integer makes Convert.ToInt32
                                // throw. Only that entry is skipped, at Debug level, and the loop
                                // continues.
                                Logger.Write(Severity.Debug, "Unable to get the value for key:[{0}] with exception message [{1}]", kvpEntity.Key, ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    Logger.Write(Severity.Error, string.Format("No entity properties found for EntityType:[{0}]", ((AppMsg.DCEntityType)entityType).ToString()));
                }

            }
            catch (Exception ex)
            {
                // Unlike GetEntityProperties, failures here are not rethrown; the caller gets
                // whatever entities were collected before the exception.
                Logger.Write(Severity.Error, ex);
            }

            return saveDCResp;
        }

        /// <summary>
        /// Looks up the local repository for this web server's destination client. There is no try
        /// block, so any exception reaches the caller.
        /// </summary>
        public AppMsg.DCPackageRepository GetLocalPackageRepository()
        {
            return new dbDCLookupEntity().getLocalPackageRepository(WebUtilities.getDestinationClientID(false));
        }

        /// <summary>
        /// Searches for packages in the same category and subcategory as the given package,
        /// excluding that package itself. It returns up to 50 hits with only package id and name.
        /// The site mode, which depends on the user's DmTask capability, is set before the search
        /// runs.
        /// </summary>
        public DM2ContentIndexingMsg.CVDownloadCenterResp GetRelatedDownloadCenterPackages(string category, string subcategory, int packageId)
        {
            // prepare search request

            DM2ContentIndexingMsg.CVSearchReq CVSearchReq = new DM2ContentIndexingMsg.CVSearchReq();
            // The user GUID is taken from the session and placed in the search request's user
            // information.
            CvEntitiesMsg.UserEntity loggedInUser;
            base.GetService<GALLANIX.WebServer.Services.IWebSessionInfoService>().GetLoggedInUserInfo(out loggedInUser);

            CVSearchReq.userInformation = new DM2ContentIndexingMsg.UserInfo();
            CVSearchReq.userInformation.userGuid = loggedInUser.userGUID;

            CVSearchReq.advSearchGrp = new DM2ContentIndexingMsg.CvAdvancedSearchGroup();
            CVSearchReq.advSearchGrp.commonFilter = new List<DM2ContentIndexingMsg.CVSearchGroup>();

            // All three field filters share this single group and are combined with AND.
            DM2ContentIndexingMsg.CVSearchGroup commonFilter = new DM2ContentIndexingMsg.CVSearchGroup(); // Create a commonAND group
            commonFilter.filter = new DM2ContentIndexingMsg.CVSearchFilter();
            commonFilter.filter.interFilterOP = DM2ContentIndexingMsg.IRBooleanOperator.AND;
            commonFilter.filter.filters = new List<DM2ContentIndexingMsg.FieldValue>();

            DM2ContentIndexingMsg.FieldValue internalFiltersCategory = new DM2ContentIndexingMsg.FieldValue();

            internalFiltersCategory.field = "CATEGORY";

            internalFiltersCategory.fieldValues = new DM2ContentIndexingMsg.Value();
            internalFiltersCategory.fieldValues.isRange = false;
            internalFiltersCategory.fieldValues.values = new List<string>();
            internalFiltersCategory.fieldValues.values.Add(category);

            commonFilter.filter.filters.Add(internalFiltersCategory);

            DM2ContentIndexingMsg.FieldValue internalFiltersSubCategory = new DM2ContentIndexingMsg.FieldValue();

            internalFiltersSubCategory.field = "SUBCATEGORY";

            internalFiltersSubCategory.fieldValues = new DM2ContentIndexingMsg.Value();
            internalFiltersSubCategory.fieldValues.isRange = false;
            internalFiltersSubCategory.fieldValues.values = new List<string>();
            internalFiltersSubCategory.fieldValues.values.Add(subcategory);

            commonFilter.filter.filters.Add(internalFiltersSubCategory);

            // The PKG_ID filter uses NOT_EQUAL, so the package passed in is left out of its own
            // related list.
            DM2ContentIndexingMsg.FieldValue internalFiltersNotPackageId = new DM2ContentIndexingMsg.FieldValue();

            internalFiltersNotPackageId.field = "PKG_ID";

            internalFiltersNotPackageId.fieldValues = new DM2ContentIndexingMsg.Value();
            internalFiltersNotPackageId.intraFieldOp = DM2ContentIndexingMsg.IRBooleanOperator.NOT_EQUAL;
            internalFiltersNotPackageId.fieldValues.isRange = false;
            internalFiltersNotPackageId.fieldValues.values = new List<string>();
            internalFiltersNotPackageId.fieldValues.values.Add(packageId.ToString());

            commonFilter.filter.filters.Add(internalFiltersNotPackageId);

            CVSearchReq.advSearchGrp.commonFilter.Add(commonFilter);


            // Only the first page is requested: offset 0 and page size 50.
            CVSearchReq.searchProcessingInfo = new DM2ContentIndexingMsg.SearchProcessingInfo();
            CVSearchReq.searchProcessingInfo.resultOffset = 0;
            CVSearchReq.searchProcessingInfo.pageSize = 50;

            CVSearchReq.searchProcessingInfo.queryParams = new List<DM2ContentIndexingMsg.SearchParameters>();

            DM2ContentIndexingMsg.SearchParameters queryParam1 = new DM2ContentIndexingMsg.SearchParameters();
            queryParam1.param = "ENABLE_NAVIGATION";
            queryParam1.value = false.ToString();
            CVSearchReq.searchProcessingInfo.queryParams.Add(queryParam1);

            DM2ContentIndexingMsg.SearchParameters queryParam2 = new DM2ContentIndexingMsg.SearchParameters();
            queryParam2.param = "ENABLE_HIGHLIGHTING";
            queryParam2.value = false.ToString();
            CVSearchReq.searchProcessingInfo.queryParams.Add(queryParam2);

            DM2ContentIndexingMsg.SearchParameters queryParam3 = new DM2ContentIndexingMsg.SearchParameters();
            queryParam3.param = "ENABLE_DOWNLOADCENTER"; // Flag to indicate its a DC Search
            queryParam3.value = true.ToString();
            CVSearchReq.searchProcessingInfo.queryParams.Add(queryParam3);

            DM2ContentIndexingMsg.SearchParameters queryParam4 = new DM2ContentIndexingMsg.SearchParameters();
            queryParam4.param = "RESPONSE_FIELD_LIST";
            // This produces the field list "PKG_ID,PKG_NAME".
            queryParam4.value = string.Format("{0},{1}", "PKG_ID", "PKG_NAME");
            CVSearchReq.searchProcessingInfo.queryParams.Add(queryParam4);

            // This must run before the search, because the mode it sets depends on the caller's
            // capability.
            setDownloadCenterSearchRequestSiteMode(CVSearchReq);

            // perform search

            return new SearchImplDownloadCenter().Search(CVSearchReq);
        }

        /// <summary>
        /// Sets CARBON mode for users with DmTask on the destination client, and PUBLIC mode for
        /// everyone else. This decides which site mode the search runs under.
        /// </summary>
        private void setDownloadCenterSearchRequestSiteMode(DM2ContentIndexingMsg.CVSearchReq searchReq)
        {
            // Check user is able to view internal site use only resources
            // Check for the required permission // DCTasks = 41
            bool capabilityExists = false;
            getLoggedInUserAndCheckCapability(
                (int)Capabilities.EnumCapabilityTypes.DmTask,
                out capabilityExists);

            if (capabilityExists == true)
            {
                searchReq.mode = DM2ContentIndexingMsg.SiteMode.CARBON;
            }
            else
            {
                searchReq.mode = DM2ContentIndexingMsg.SiteMode.PUBLIC;
            }
        }

        /// <summary>
        /// Does the same user and permission lookup as GetLoggedInUserAndCheckCapability, but
        /// fetches the session service on each call instead of using the field. It is used by the
        /// search, SaveEntityProperties and SaveReadmeContent paths.
        /// </summary>
        public CvEntitiesMsg.UserEntity getLoggedInUserAndCheckCapability(int capabilityToCheck, out bool capabilityExists)
        {
            capabilityExists = false;

            // Extract the logged in user
            CvEntitiesMsg.UserEntity loggedInUser;
            // The boolean result of the lookup is not used; only the out user is used.
            base.GetService<GALLANIX.WebServer.Services.IWebSessionInfoService>().GetLoggedInUserInfo(out loggedInUser);

            // Check for the required permission // DCTasks = 41
            CVSecurity cvSecurity = new CVSecurity();

            int clientId = WebUtilities.getDestinationClientID(false);

            if (cvSecurity.CheckPermissionAssocToEntity(loggedInUser.userId, capabilityToCheck, CvEntitiesMsg.EntityType.CLIENT, clientId) > 0)
            {
                capabilityExists = true;
            }

            return loggedInUser;
        }

        /// <summary>
        /// Gives the same 3012 response as MethodNotAllowed, with the user name formatted into the
        /// log line. SaveEntityProperties uses it.
        /// </summary>
        private AppMsg.GenericResp methodNotAllowed(CvEntitiesMsg.UserEntity loggedInUser)
        {
            Logger.Write(Severity.Error, string.Format("Method not allowed for user:[{0}]", loggedInUser.userName));
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            response.errorCode = 3012;
            response.errorMessage = "Method not allowed for user";
            return response;
        }

        /// <summary>
        /// Appends one error to a search response, creating the error list on first use. logErr
        /// lets callers skip logging when the exception was already logged.
        /// </summary>
        private void AddSimpleRespError(DM2ContentIndexingMsg.CVSimpleSearchResp simpleResp, int errCode, string errMsg, bool logErr = true)
        {
            // The list is created lazily, so a response with no errors keeps errList null.
            if (simpleResp.errList == null)
                simpleResp.errList = new List<DM2ContentIndexingMsg.Error>();

            DM2ContentIndexingMsg.Error err = new DM2ContentIndexingMsg.Error();
            err.errorCode = errCode;
            err.errLogMessage = errMsg;
            simpleResp.errList.Add(err);
            
            if(logErr)
            { 
                Logger.Write(Severity.Error, err.errLogMessage);
            }
        }

        
        /// <summary>
        /// Saves entity properties for DmTask users through dbDCLookupEntity. Denial returns 3012;
        /// an exception returns UNEXPECTED_ERROR with the exception text.
        /// </summary>
        public AppMsg.GenericResp SaveEntityProperties(AppMsg.DCSaveLookupEntityReq saveDCEntityReq)
        {
            AppMsg.GenericResp saveDCResp = null;
            try
            {
                bool capabilityExists = false;
                CvEntitiesMsg.UserEntity loggedInUser = getLoggedInUserAndCheckCapability(
                    (int)Capabilities.EnumCapabilityTypes.DmTask,
                    out capabilityExists);

                if (capabilityExists == true)
                {
                    saveDCResp = new dbDCLookupEntity().SaveEntityProperties(saveDCEntityReq);

                    // An errorCode above 0 counts as failure; 0 or a negative value takes the
                    // other branch.
                    if (saveDCResp.errorCode > 0)
                    {
                        Logger.Write(Severity.Error, "Failed to save entity properties to database");
                    }
                    else
                    {
                        Logger.Write(Severity.Error, "Saved entity properties successfully to database");
                    }
                }
                else
                {
                    saveDCResp = methodNotAllowed(loggedInUser);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged before the response is built, and the message text is
                // passed back to the caller.
                Logger.Write(Severity.Error, ex);
                saveDCResp = new AppMsg.GenericResp();
                DownloadCenterHelper.AddErrorToGenericResp(saveDCResp, (int)IRConstants.DM2ErrorCodes.UNEXPECTED_ERROR, ex.Message);
            }

            return saveDCResp;
        }

        /// <summary>
        /// Saves readme text for each platform of one package. The save is sequential and stops at
        /// the first failure, so platforms saved before the failure stay saved. Any errors are
        /// returned in the search-response error list.
        /// </summary>
        public DM2ContentIndexingMsg.CVSimpleSearchResp SaveReadmeContent(AppMsg.DCPackage readmeReq)
        {
            bool capabilityExists = false;
            // This check runs outside the try block, so an exception during the user or permission
            // lookup reaches the caller.
            getLoggedInUserAndCheckCapability(
                (int)Capabilities.EnumCapabilityTypes.DmTask,
                out capabilityExists);

            DM2ContentIndexingMsg.CVSimpleSearchResp simpleResp = new DM2ContentIndexingMsg.CVSimpleSearchResp();

            int pkgOid = 0;
            
            try
            {
                // Denial adds 3012 to the error list instead of returning a GenericResp.
                if (!capabilityExists)
                {
                    AddSimpleRespError(simpleResp, 3012, "Method not allowed for user");
                }
                // iterate through each pkg and platform obj and do a sync save
                else if (readmeReq != null && readmeReq.packageId > 0 && readmeReq.platforms != null && readmeReq.platforms.Count > 0)
                {
                    // This point is reached only with a positive package id and at least one
                    // platform. A null request or an empty platform list returns a response with
                    // no errors and saves nothing.
                    pkgOid = readmeReq.packageId;
                    foreach (AppMsg.DCPlatform platform in readmeReq.platforms)
                    {
                        AppMsg.GenericResp saveResp = new PackageMgmt().SaveReadmeContent(pkgOid, platform.id, platform.readMeFileContent);
                        if (saveResp != null && saveResp.errorCode > 0)
                        {
                            AddSimpleRespError(simpleResp, saveResp.errorCode, saveResp.errorMessage);
                            Logger.Write(Severity.Error, string.Format("Save readme content failed for packageId:[{0}] platformId:[{1}]. Cannot continue further", pkgOid, platform.id));
                            // break stops the loop after the first failed platform, and only that
                            // failure is reported.
                            break;
                        }
                    }                    
                }               
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // Logging is turned off here because the exception was logged just above.
                AddSimpleRespError(simpleResp, (int)IRConstants.DM2ErrorCodes.UNEXPECTED_ERROR, ex.Message, false);
            }

            return simpleResp;
        }

        /// <summary>
        /// Asks PackageMgmt to import packages into the search server. The call passes the inverse
        /// of force, so force true is passed as false. Exceptions are logged and turned into
        /// UNEXPECTED_ERROR on the response.
        /// </summary>
        public AppMsg.GenericResp SyncDownloadCenterPackagesWithSearchServer(bool force)
        {
            AppMsg.GenericResp response = new AppMsg.GenericResp();
            try
            {
                Logger.Write(Severity.Notify, string.Format("Call received with force flag {0} for synchronizing download center packages with search server", force));
                // When importPackages throws, this assignment does not happen, and the catch
                // writes into the response created above.
                response = PackageMgmt.importPackages(!force);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
                // The response returned to the caller points to the web server logs instead of
                // carrying the exception text.
                response.errorCode = (int)IRConstants.DM2ErrorCodes.UNEXPECTED_ERROR;
                response.errorMessage = "Unexpected exception encountered while performing operation. See web server logs.";
            }

            return response;
        }

        /// <summary>
        /// Builds a one-item metadata request from the file id, offset, result id and commcell
        /// number, and returns the metadata from SearchUtils. Null or unparsable ids become 0.
        /// Exceptions are logged, and null is returned in that case.
        /// </summary>
        public DM2ContentIndexingDataContract.GResultItems GetResultItemsMetaData(string aFileId, string aFileOffset, string resultItemID, int commcellNo)
        {
            DM2ContentIndexingDataContract.GResultItems response = null;
            try
            {
                int fileId = 0, offset = 0;
                // The null checks are not needed for TryParse, which already returns false on
                // null. Either way the value stays 0.
                if (aFileId != null)
                {
                    int.TryParse(aFileId, out fileId);
                }

                if (aFileOffset != null)
                {
                    int.TryParse(aFileOffset, out offset);
                }

                // The request always holds exactly one GResultItem.
                DM2ContentIndexingDataContract.GetResultItemsMetaDataReq getResultItemsMetaDataReq = new DM2ContentIndexingDataContract.GetResultItemsMetaDataReq();
                getResultItemsMetaDataReq.input = new DM2ContentIndexingDataContract.GResultItems();
                getResultItemsMetaDataReq.input.resultItem = new List<DM2ContentIndexingDataContract.GResultItem>();
                DM2ContentIndexingDataContract.GResultItem currItem       = new DM2ContentIndexingDataContract.GResultItem();
                currItem.aFileId        = fileId;
                currItem.aFileOffset    = offset;
                currItem.ResultItemID   = resultItemID;
                currItem.commcellNo     = commcellNo;
                getResultItemsMetaDataReq.input .resultItem.Add(currItem);
                // Whatever SearchUtils returns, null included, is passed back unchanged.
                response = new SearchUtils().GetDataContractResultItemsMetaData(getResultItemsMetaDataReq);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex);
            }

            return response;
        }

        /// <summary>
        /// For DmTask users, this first makes sure an analytics engine exists for the Download
        /// Center, creating a legacy cloud when none is found. It then returns the configuration
        /// status from DownloadCenterHelper, with any setup errors placed at the front of the
        /// status error list. Users without DmTask skip the setup step and receive only the status.
        /// </summary>
        public AppMsg.DCConfigStatus GetDownloadCenterStatusAndInit()
        {
            AppMsg.DCConfigStatus response = null;
            AppMsg.GenericResp errorResp = null;
            int cloudid = 0;
            int indexServerClientId = 0;
            int currentClientId = 0;

            try
            {
                bool capabilityExists = false;
                CvEntitiesMsg.UserEntity loggedInUser = GetLoggedInUserAndCheckCapability(
                    (int)Capabilities.EnumCapabilityTypes.DmTask,
                    out capabilityExists);

                if(capabilityExists)
                {
                    try
                    {
                        // A global parameter can name a dedicated index server client. When it is
                        // unset (null) or not a positive integer, the web server's destination
                        // client is used instead.
                        object indexServerClientOObj = new dmGlobalParam().GetGlobalParam(dmConstants.DGParams.DOWNLOAD_CENTER_INDEX_SERVER_CLIENTID.ToString());

                        if (indexServerClientOObj != null)
                        {
                            int.TryParse(indexServerClientOObj.ToString(), out indexServerClientId);
                        }

                        // With a dedicated index server, its client id becomes the current client
                        // and the cloud id is looked up from it.
                        if (indexServerClientId > 0)
                        {
                            currentClientId = indexServerClientId;
                            cloudid = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(indexServerClientId);
                            Logger.Write(Severity.Verbose, string.Format("Download Center index server clientId:[{0}], cloudid:[{1}]", indexServerClientId, cloudid));
                        }
                        else
                        {
                            // Without one, the cloud id is taken from the clouds tied to the
                            // destination client. It stays 0 when there are none.
                            currentClientId = WebUtilities.getDestinationClientID(false);
                            HashSet<int> cloudids = AnalyticsEngineImpl.GetCloudIdByClientId(currentClientId);
                            if (cloudids != null && cloudids.Count > 0)
                            {
                                // Only one cloud id is used: the first that the HashSet
                                // enumeration gives.
                                cloudid = cloudids.First();
                            }
                            Logger.Write(Severity.Verbose, string.Format("Download Center Webserver clientId:[{0}], cloudid:[{1}]", currentClientId, cloudid));
                        }

                        // A null engine means no "Download Center" server is registered for this
                        // cloud id, which triggers the creation path below.
                        var engine = AnalyticsEngineImpl.GetServers("Download Center", cloudid);

                        if (engine == null)
                        {
                            // Engine information is refreshed before the cloud is created.
                            AnalyticsEngineImpl.RefreshEngineInfo((AnalyticsEngineImpl.EAnalyticsRemoveCaller)com.pelvevel.biz.common.AnalyticsCommon.EAnalyticsRemoveCaller.RESET_SOLR_CONFIG, null);
                            response = new AppMsg.DCConfigStatus();
                            response.errors = new List<AppMsg.GenericResp>();

                            //create analytics cloud
                            string indexLocation = new dmFastServer().GetDefaultAnalyticsIndexPath(currentClientId);

                            // The cloud is created on the current client at its default analytics
                            // index path. The numeric arguments are fixed values passed to
                            // CloudUtils.
                            errorResp = CloudUtils.CreateLegacyCloud(loggedInUser.userId, string.Empty, currentClientId, 4, indexLocation, 4096, 20000);
                            // An existing cloud is not a failure: its code is cleared to 0 so that
                            // it takes the success branch.
                            if (errorResp.errorCode == (int)IRConstants.DM2ErrorCodes.CLOUD_ALREADY_EXISTS)
                            {
                                errorResp.errorCode = 0;
                            }

                            if ((errorResp != null) && (errorResp.errorCode != 0))
                            {
                                response.errors.Add(errorResp);
                                Logger.Write(Severity.Error, string.Format("Failed to create analytics cloud. Error: [{0} : {1}]", errorResp.errorCode, errorResp.errorMessage));
                            }
                            else
                            {
                                Logger.Write(Severity.Error, "SOLR configuration for download center successful.");
                            }

                            // When the index server parameter was unset (null), its cached
                            // global-parameter entry is removed.
                            if (indexServerClientOObj == null)
                            {
                                CacheImpl.Remove(dmConstants.DGParams.DOWNLOAD_CENTER_INDEX_SERVER_CLIENTID.ToString(), CacheImpl.CacheEntity.GLOBALPARAM);
                            }
                        }
                    }
                    catch (Exception configEx)
                    {
                        // A setup failure does not stop the method; it is added as an error and
                        // the status is still fetched.
                        Logger.Write(Severity.Error, string.Format("Unable to start analytics engine. Exception: [{0}]", configEx));

                        AppMsg.GenericResp solrStartFailedResp = new AppMsg.GenericResp();
                        solrStartFailedResp.errorCode = (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.UNBALE_TO_START_ANALYTICS_SERVICE;
                        // The response may already exist if the failure came after cloud creation
                        // started, so it is reused to keep earlier errors.
                        response = response ?? new AppMsg.DCConfigStatus() { errors = new List<AppMsg.GenericResp>() };
                        response.errors.Add(solrStartFailedResp);
                    }
                }

                // Setup errors are saved here because the response is replaced on the next line.
                List<AppMsg.GenericResp> initErrors = response?.errors;
                // The status comes from a new DownloadCenterHelper, not the instance field.
                response = new DownloadCenterHelper().GetDownloadCenterConfigStatus();
                // Setup errors go first, in their original order. For example, setup error A and
                // status errors [B, C] give [A, B, C]. When no setup ran, an empty list is
                // inserted.
                response.errors.InsertRange(0, initErrors ?? new List<AppMsg.GenericResp>());

                Logger.Write(Severity.Verbose, string.Format("Download Center current configuration status is:[{0}] for user:[{1}]", response.status, loggedInUser.userName));
            }
            catch (Exception ex)
            {
                // Any other failure replaces everything with a single error that names
                // currentClientId. That id is 0 if the failure came before it was set.
                AppMsg.GenericResp currentError = new AppMsg.GenericResp();
                currentError.errorCode = (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.UNABLE_TO_FETCH_DOWNLOADCENTER_CONFIG_STATUS_FOR_CLIENT;
                currentError.errorMessage = string.Format("Unable to get Download Center configuration status for clientId:[{0}]", currentClientId);

                response = new AppMsg.DCConfigStatus();
                response.errors = new List<AppMsg.GenericResp>();
                response.errors.Add(currentError);
                Logger.Write(Severity.Error, ex);
            }

            // This guard ensures a non-null status object is always returned.
            if(response == null)
            {
                response = new AppMsg.DCConfigStatus();
            }

            return response;
        }

        /// <summary>
        /// Checks a network-share repository in two stages: first that the account is valid, which
        /// also yields its SID and group SIDs, and then that the account can reach the share path.
        /// Each failure is returned as an error inside the validation response. Non-network or null
        /// repositories are rejected with INVALID_INPUT.
        /// </summary>
        public AppMsg.DCNetworkRepositoryValidation ValidateNetworkShareRepository(AppMsg.DCPackageRepository repository)
        {
            AppMsg.DCNetworkRepositoryValidation response = null;
            System.Net.NetworkCredential networkCred = null;
            DM2WebLib.UnManagedWrappers.NetworkConnection networkConnection = null;

            try
            {
                if (repository != null)
                {
                    // Only the Network server type is validated; every other type gets the
                    // INVALID_INPUT response below.
                    if (repository.serverType == (int)AppMsg.DCServerType.Network)
                    {
                        string userSID = string.Empty;
                        string [] userGroupSIDs = null;

                        // The password is passed still encoded. The helper fills userSID and
                        // userGroupSIDs by ref for the access check.
                        response = downloadCenterHelper.ValidateNetworkShareUser(repository.domainAndUserName, repository.encodedPassword, ref userSID, ref userGroupSIDs);
                        if (response != null && response.error == null || response.error.errorCode == 0)
                        {
                            try
                            {
                                // The password is Base64-decoded as UTF-8 for the credential.
                                // Malformed Base64 throws inside this try block and is reported as
                                // NETWORK_SHARE_PATH_INVALID_OR_NOT_REACHABLE.
                                networkCred = new System.Net.NetworkCredential(repository.domainAndUserName, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(repository.encodedPassword)));
                                networkConnection = new DM2WebLib.UnManagedWrappers.NetworkConnection(repository.networkPath, networkCred);

                                // Trailing backslashes are removed before the access check. For
                                // example, "\\srv\share\" is checked as "\\srv\share".
                                response = downloadCenterHelper.ValidateNetworkShareAccess(repository.networkPath.TrimEnd('\\'), userSID, userGroupSIDs);                                
                            }
                            catch (Exception ex)
                            {
                                response = new AppMsg.DCNetworkRepositoryValidation();
                                response.error = new AppMsg.GenericResp();
                                DownloadCenterHelper.AddErrorToGenericResp(response.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.NETWORK_SHARE_PATH_INVALID_OR_NOT_REACHABLE, "Network share path invalid or not reachable");
                                Logger.Write(Severity.Error, string.Format("Error: {0}", ex), "DownloadCenterMessages::ValidateNetworkShareRepository");
                            }
                            finally
                            {
                                // The connection opened for the check is disposed whether the
                                // access check returns or throws.
                                if (networkConnection != null)
                                {
                                    networkConnection.Dispose();
                                }
                            }                            
                        }
                        else if (response != null)
                        {
                            // The account check failed, so its error, and any warning, is logged
                            // without the share being accessed.
                            Logger.Write(Severity.Error, string.Format("ErrorCode:[{0}] ErrorMessage:[{1}]", response.error.errorCode, response.error.errorMessage), "DownloadCenterMessages::ValidateNetworkShareRepository");
                            if (response.error.warningCode != 0)
                            {
                                Logger.Write(Severity.Warning, string.Format("WarningCode:[{0}] WarningMessage:[{1}]", response.error.warningCode, response.error.warningMessage), "DownloadCenterMessages::ValidateNetworkShareRepository");
                            }
                        }
                    }
                    else
                    {
                        // Repositories that are not network shares cannot be checked for share
                        // access, so INVALID_INPUT is returned.
                        response = new AppMsg.DCNetworkRepositoryValidation();
                        response.error = new AppMsg.GenericResp();
                        DownloadCenterHelper.AddErrorToGenericResp(response.error, COMMON_ERROR_CODES.INVALID_INPUT, "Cannot validate access rights for repositories not of type network share");
                    }
                }
                else
                {
                    // A null repository is rejected before any account or share work.
                    response = new AppMsg.DCNetworkRepositoryValidation();
                    response.error = new AppMsg.GenericResp();
                    DownloadCenterHelper.AddErrorToGenericResp(response.error, COMMON_ERROR_CODES.INVALID_INPUT, "No package repository passed in input. Cannot continue further.");
                }

            }
            catch(Exception ex)
            {
                // Any exception outside the inner access check replaces the response with
                // UNABLE_TO_VALIDATE_NETWORK_SHARE_ACCESS_RIGHTS.
                response = new AppMsg.DCNetworkRepositoryValidation();
                response.error = new AppMsg.GenericResp();
                DownloadCenterHelper.AddErrorToGenericResp(response.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.UNABLE_TO_VALIDATE_NETWORK_SHARE_ACCESS_RIGHTS, "Unable to validate network share repository access rights");
                Logger.Write(Severity.Error, string.Format("Error: {0}", ex), "DownloadCenterMessages::ValidateNetworkShareRepository");
            }


            // A null helper result ends here with the same generic validation error, so the caller
            // always gets an error object.
            if (response == null)
            {
                response = new AppMsg.DCNetworkRepositoryValidation();
                response.error = new AppMsg.GenericResp();
                DownloadCenterHelper.AddErrorToGenericResp(response.error, (int)DOWNLOAD_CENTER_CONFIG_ERROR_CODES.UNABLE_TO_VALIDATE_NETWORK_SHARE_ACCESS_RIGHTS, "Unable to validate network share repository access rights");
            }

            // All error paths that reach this point are logged once more with their final code and
            // message.
            if (response.error != null && response.error.errorCode > 0)
            {
                Logger.Write(Severity.Error, string.Format("ErrorCode:[{0}] ErrorMessage:[{1}]", response.error.errorCode, response.error.errorMessage), "DownloadCenterMessages::ValidateNetworkShareRepository");
            }
            return response;
        }
        
        /// <summary>
        /// Returns the entities recorded for anonymous (open) access. On failure it logs and
        /// returns a response whose entity list is left unset.
        /// </summary>
        public AppMsg.DCSaveLookupEntityResp GetDownloadCenterAnonymousEntities()
        {
            Logger.Write(Severity.Debug, "Getting Download Center anonymous entities");
            AppMsg.DCSaveLookupEntityResp saveDCResp = new AppMsg.DCSaveLookupEntityResp();

            try
            {
                dbDCOpenAccess dboa = new dbDCOpenAccess();
                // The list from dbDCOpenAccess is used directly as entitiesToSave.
                saveDCResp.entitiesToSave = dboa.GetEntities();
            }
            catch (Exception ex)
            {
                // The failure is logged twice: once as a short line and once with the exception
                // details.
                Logger.Write(Severity.Error, "Failed to get the entities...");
                Logger.Write(Severity.Error, string.Format("Error: {0}", ex), "DownloadCenterMessages::GetDownloadCenterAnonymousEntities");
            }

            return saveDCResp;
        }
    }
}
