/*
 * Exposes request handlers that resolve the logged-in user, shape a request message, and pass it
 * to search, container, case, download, web analytics or database layer objects. The user comes
 * from the web session service or from base-class properties such as WebSessionUser. Handlers
 * report failures in differing ways: some rethrow an HTTP 500 (or 401) HandlerException, some add
 * an error entry to the response, and some log and return null or a default; several pass-through
 * methods have no handling at all. Query-string helpers read the WebSessionInfo field set in the
 * constructor and rebuild the parameter collection on each lookup. Delete and erase requests
 * converge on DeleteDocuments, reached from DeleteCIDocuments through
 * DeleteIndexServerItemsFromComplianceSearch and from EraseDocs through
 * EraseDocumentsNewAgentEmail and FormCVSearchReqForEmailEraseDocs. Custodian alert mail reads its
 * disable flag, template and sender through a cache with a global-parameter fallback before
 * sending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.pelvevel.biz.search;
using com.pelvevel.biz.webanalytics;
using static _Login;
using Pelvevel.InfoRetrieval.Constants;
using System.Net;
using System.Net.Http.Headers;
using System.Configuration;
using System.Security.Cryptography;
using DM2ContentIndexingMsg;
using ContainerDO = DM2ContentIndexingDataContract;
using WebAnalyticsDO = DM2ContentIndexingDataContract;

using XmlManagedMsg;
using Microsoft.AspNetCore.Http;
using System.Collections.Specialized;
using Microsoft.Extensions.Primitives;
using System.Text;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.DM2
{
    /// <summary>
    /// Handler class
    /// </summary>
    public class DM2MessagesHandler : DcubeBaseHandler
    {     
        /// <summary>
        /// Resolved once in the constructor and reused by the query-parameter helpers and by
        /// handlers such as Download, ExecuteCommand, ExportSearchResults and the signature check.
        /// Many other handlers call GetService&lt;IWebSessionInfoService&gt;() again instead of
        /// reading this field.
        /// </summary>
        private IWebSessionInfoService WebSessionInfo;
        private static object obj = new object();

        public DM2MessagesHandler()
        {
            // Must be assigned before any handler runs, because GetQueryParameters dereferences it
            // without a check, so every Get...QueryParam call depends on this assignment.
            WebSessionInfo = GetService<IWebSessionInfoService>();
        }

        /// <summary>
        /// This method used to convert the querystring parameters to a NameValueCollection
        /// </summary>
        /// <returns></returns>
        protected NameValueCollection GetQueryParameters()
        {
            // A new collection is built on every call, so each helper below copies all request
            // parameters for a single lookup. A NameValueCollection made with the default
            // constructor compares keys case-insensitively, so ?JobId= and ?jobId= find the same
            // entry.
            NameValueCollection queryString = new NameValueCollection();

            foreach (KeyValuePair<string, StringValues> entry in WebSessionInfo.Parameters)
            {
                // Convert.ToString on a StringValues joins repeated values with commas, so
                // ?a=1&a=2 stores "1,2". Assigning through the indexer replaces any earlier entry
                // with the same key instead of adding a second one.
                queryString[entry.Key] = Convert.ToString(entry.Value);
            }
            
            return queryString;
        }

        /// <summary>
        /// This method used to get the value for a querystring parameter
        /// </summary>
        /// <param name="parmName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected string GetStringQueryParam(string parmName, string defaultValue)            
        {
            // Only a missing key yields defaultValue; a key present with an empty value returns ""
            // rather than the default, and the typed helpers below then see that empty text.
            string value = GetQueryParameters()[parmName];
            return (null == value) ? defaultValue : value;
        }

        /// <summary>
        /// This method used to get the value for a querystring parameter
        /// </summary>
        /// <param name="parmName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected bool GetBooleanQueryParam(string parmName, bool defaultValue)
        {
            // The default is turned into text with bool.ToString(), giving "True" or "False", so a
            // missing parameter is judged by the same text test as a supplied one.
            string value = GetStringQueryParam(parmName, defaultValue.ToString());
            // Only TRUE, ON and 1 count as true, in any letter case; every other text, such as
            // "yes", "0" or "off", gives false. Example: findAny=on yields true, findAny=On also
            // true, findAny=y yields false.
            return (null != value) && (string.Equals(value, "TRUE", StringComparison.InvariantCultureIgnoreCase) || string.Equals(value, "ON", StringComparison.InvariantCultureIgnoreCase) || string.Equals(value, "1", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// This method used to get the value for a querystring parameter
        /// </summary>
        /// <param name="parmName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        protected int GetIntegerQueryParam(string parmName, int defaultValue)
        {
            // Convert.ToInt32 throws FormatException for text such as "abc" or an empty value, and
            // OverflowException beyond Int32 range; nothing here catches it, so it reaches the
            // caller. A missing key round-trips the default, e.g. 0 → "0" → 0.
            return Convert.ToInt32(GetStringQueryParam(parmName, defaultValue.ToString()));
        }

        /// <summary>
        /// Lists CI servers for display for the session user, with the two numeric arguments cast
        /// straight to SiteMode and ComplianceSearchMode.
        /// </summary>
        public DM2ContentIndexingMsg.GetCIServerResp GetCIServerList(uint sitemode, int searchmode)
        {
            GetCIServerResp resp = null;
            try
            {
                // Enum casts do not range-check, so an undefined number is handed to the business
                // layer as an unnamed enum value.
                SiteMode smode = (SiteMode)sitemode;
                ComplianceSearchMode csMode = (ComplianceSearchMode)searchmode;

                resp = new GetCIServerResp();
                // The session user's GUID scopes which servers the business layer lists.
                resp.listOfCIServer =
                    com.pelvevel.biz.dataService.CIServerImpl.getCIServersForDisplay(smode,
                        WebSessionUser.userGUID, csMode);
            }
            catch (System.Exception ex)
            {
                // Failures are reported in ErrList, with the code taken from a CustomException or
                // UNKNOWN_EXCEPTION for any other exception, and the exception message as log
                // text.
                resp.ErrList = new List<Error>();
                resp.ErrList.Add(new Error() { errorCode = ex is DM2WebLib.CustomException ? (ex as DM2WebLib.CustomException).ErrorCode : COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, errLogMessage = ex.Message });
            }
            return resp;
        }

        /// <summary>
        /// Returns the case's client app-type details straight from SearchUtils. Any exception is
        /// wrapped in a HandlerException carrying HTTP 500 with the original as inner exception, so
        /// callers get either a full result or an error status.
        /// </summary>
        public CheckCredentialResp getCaseClientAppTypeInfo(int caseId)
        {
            CheckCredentialResp csr = null;
            try
            {
                csr = com.pelvevel.biz.search.SearchUtils.getCaseClientAppTypeInfo(caseId);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return csr;
        }

        public int GetPublicSharingUserId()
        {
            // The -1 starting value is never returned after a failure, because the catch rethrows;
            // the result is whatever the security layer reports.
            int publicUserId = -1;
            try
            {
                publicUserId = DM2WebDB.dmSecurity.GetPublicSharingUserId();
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return publicUserId;
        }

        public GroupList GetGroupIdsOfUser(int userId)
        {
            // The wrapper is created before the query, so a successful call returns a non-null
            // GroupList; only groupIds comes from the database.
            GroupList groupList = new GroupList();
            try
            {
                // Get groups of user
                groupList.groupIds = new DM2WebDB.dmSecurity().GetGroupIdsOfUser(userId);
            }
            catch(System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return groupList;
        }

        public string GetIndexingClientType(int subclientId)
        {
            DM2WebLib.IndexingClientType indexingClientType;
            try
            {
                indexingClientType = new DM2WebDB.dmClient().GetIndexingClientType(subclientId);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            // Format "G" renders the enum member name, or the plain number when the value matches
            // no defined member.
            return indexingClientType.ToString("G");
        }

        public string GetDelimiter(int subclientId)
        {
            string delimiter = string.Empty;
            try
            {
                delimiter = new DM2WebDB.dmClient().GetDelimiter(subclientId);
                // An empty delimiter is logged at Info only and still returned as an empty string,
                // so callers must handle "" themselves.
                if (string.IsNullOrEmpty(delimiter))
                {
                    Logger.Write(Severity.Info, "dmClient.GetDelimiter returned empty.");
                }
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return delimiter;
        }

        /// <summary>
        /// Resolves the user by GUID, then builds the same CheckCredentialReq as GetClientList from
        /// that user's name and domain plus the given site mode, and returns the non-verbose client
        /// list.
        /// </summary>
        public ProcessingInfoBase GetClientListFromGuid(string userguid, int siteMode)
        {
            ProcessingInfoBase resp = null;
            try
            {
                // The login name is passed empty so the lookup goes by GUID alone.
                DM2ContentIndexingMsg.UserInfo userInfo = _Login.GetUserInfoObject(string.Empty, userguid);
                if (userInfo == null)
                {
                    Logger.Write(Severity.Warning, "User information could not be retrieved for userguid [" + userguid + "]");
                    // An unknown GUID ends with a logged warning and a null result, not an
                    // exception.
                    return resp;
                }

                string userName = userInfo.userName;
                // A user without a domain object gets an empty domain, which then leaves
                // req.domain unset below.
                string domain = userInfo.domain?.domainName ?? string.Empty;

                CheckCredentialReq req = new CheckCredentialReq();

                // Fields are filled only when non-empty, so the request keeps its own defaults for
                // missing values.
                if (!string.IsNullOrEmpty(userName))
                {
                    req.username = userName;
                }

                if (!string.IsNullOrEmpty(domain))
                {
                    req.domain = domain;
                }

                req.mode = (SiteMode)siteMode;

                // Users whose domain is flagged isCS are sent with req.isCommCellLogin set; all
                // others leave it at its default.
                if (userInfo?.domain != null && userInfo.domain.isCS)
                {
                    req.isCommCellLogin = true;
                }

                Logger.Write(Severity.Debug, string.Format("userName={0} domain={1} siteMode={2}", userName, domain, siteMode));

                ClientDetails clntDetails = new ClientDetails();

                // dont want verbose client details
            
                resp = clntDetails.GetClientList(req, siteMode, false);

                return resp;

            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
        }

        /// <summary>
        /// Returns the raw setting text unchanged. DeleteCIDocuments reads the same value and
        /// splits it on commas into integers, so "33,54" becomes [33, 54] there.
        /// </summary>
        public string GetAllowedAppTypesForAdminDelete()
        {
            string appTypes = string.Empty;
            try
            {
                appTypes = new DM2WebDB.dmSecurity().GetAllowedAppTypesForAdminDelete();
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return appTypes;
        }

        /// <summary>
        /// Builds a compliance-mode search from keyword, user and paging, narrows it by item type,
        /// runs it, and reshapes the search response into a browse response.
        /// </summary>
        public databrowseMsg.BrowseResponse doCIBrowse(string keyword, string user, int startIndex, int pageSize, string itemType, string clientName, string path)
        {
            databrowseMsg.BrowseResponse browseResponse = null;
            try
            {
                DM2WebLib.SearchRequestConverter converter = new DM2WebLib.SearchRequestConverter(keyword, SiteMode.Compliance, user, startIndex, pageSize);
                ContainerDO.GroupName type = default(ContainerDO.GroupName);
                // itemType is matched to "email" or "file" ignoring case; any other text keeps
                // default(GroupName), the enum's zero value, and the two tests below then decide
                // against that value.
                if (string.Compare(itemType, "email", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    type = ContainerDO.GroupName.EMAIL;
                }
                else if (string.Compare(itemType, "file", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    type = ContainerDO.GroupName.FILE;
                }

                if (type == ContainerDO.GroupName.FILE)
                {
                    // File browsing narrows the search to one client and one path.
                    converter.AddFilePath(clientName, path);
                }
                if (type == ContainerDO.GroupName.EMAIL)
                {
                    // Email browsing covers every email of the named client; path plays no part in
                    // this branch.
                    converter.AddSearchAllEmailsForClient(clientName);
                }
                
                CVSearchReq req = converter.getNewRequest();
                Logger.Write(Severity.Trace, "Search Request", req);
                SearchImpl search = new SearchImpl();
                CVSearchResp resp = search.Search(req);
                // The search response is converted into databrowseMsg.BrowseResponse by
                // SearchResponseConverter before being returned.
                browseResponse = com.pelvevel.biz.common.SearchResponseConverter.ConvertSearchRespToBrowseResp(resp);                
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return browseResponse;
        }

        /// <summary>
        /// Returns case names for a review-set container GUID; any failure becomes an HTTP 500
        /// HandlerException.
        /// </summary>
        public string getCaseNamesForReviewSet(string containerGuid)
        {
            string caseNames = string.Empty;
            try
            {
                caseNames = new DM2WebDB.dmCaseManager().getCaseNamesForReviewSet(containerGuid);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return caseNames;
        }

        /// <summary>
        /// Returns inside the try, so only a thrown exception reaches the 500 wrapper.
        /// </summary>
        public bool GetEnablePermissionCheck(int subclientId)
        {
            try
            {
                return new DM2WebDB.dmClient().GetEnablePermissionCheck(subclientId);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
        }

        /// <summary>
        /// Same request building as GetClientListFromGuid but from a caller-supplied name and
        /// domain, without resolving the user and without setting isCommCellLogin.
        /// </summary>
        public ProcessingInfoBase GetClientList(string userName, string domain, int siteMode)
        {
            try
            {
                CheckCredentialReq req = new CheckCredentialReq();
                if (!string.IsNullOrEmpty(userName))
                {
                    req.username = userName;
                }

                if (!string.IsNullOrEmpty(domain))
                {
                    req.domain = domain;
                }

                req.mode = (SiteMode)siteMode;

                // The input values are written at Warning level, so they show in logs filtered at
                // that level.
                Logger.Write(Severity.Warning, string.Format("userName={0} domain={1} siteMode={2}", userName, domain, siteMode));

                ClientDetails clntDetails = new ClientDetails();
                // dont want verbose client details
                return clntDetails.GetClientList(req, siteMode, false);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
        }

        /// <summary>
        /// A null jobDetailsReqMsg raises NullReferenceException inside the try and so also
        /// surfaces as HTTP 500.
        /// </summary>
        public CaseJobResponse getCaseClientJobDetails(CaseJobDetailsReq jobDetailsReqMsg)
        {
            CaseJobResponse csr = null;
            try
            {
                csr = new DM2WebDB.dmCaseManager().getCaseJobDetails(jobDetailsReqMsg.refCopyClientId,jobDetailsReqMsg.pagingConfig);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return csr;
        }

        public EntityDetailsResp GetEntityExtractorInfo(string strReq)
        {
            EntityDetailsResp edr = null;
            try
            {
                // Blank or whitespace-only input throws a plain Exception, which the catch wraps
                // like any other failure, so invalid input and server faults both reach the caller
                // as HTTP 500.
                if (string.IsNullOrWhiteSpace(strReq))
                    throw new Exception("Invalid Input");
                edr = new DM2WebDB.dmEntityExtraction().GetEntityExtractorInfo(strReq);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return edr;
        }

        /// <summary>
        /// Deletes indexed documents matched by operationReq.searchReq. The first CI server decides
        /// the route: a positive cloudID that IndexServerImpl does not recognise as an index server
        /// only writes a log line and returns an empty response. Every other case, including an
        /// empty server list or cloudID 0, deletes through IndexOperationDeleteImpl.
        /// inBulkJobContext keeps the caller's user information and is passed on to the index
        /// operation.
        /// </summary>
        public CVIndexOperationResp DeleteDocuments(CVIndexOperationReq operationReq, bool inBulkJobContext = false)
        {
            var deleteResp = new CVIndexOperationResp();
            try
            {
                if (operationReq == null)
                {
                    // Thrown as CustomException so the first catch turns it into an INVALID_INPUT
                    // entry in errList instead of propagating.
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Input is null");
                }

                if(operationReq?.searchReq?.listOfCIServer?.Count > 0 && operationReq?.searchReq.listOfCIServer[0].cloudID > 0
                    && !com.pelvevel.biz.search.IndexServerImpl.IsIndexServer(operationReq.searchReq.listOfCIServer[0].cloudID))
                {
                    Logger.Write(Severity.Info, "Delete Items is called for search engine cloud");
                }
                else
                {
                    Logger.Write(Severity.Info, "Delete items is called for indexserver cloud. ");
                    var indexOp = new IndexOperationDeleteImpl();
                    // The operation type is forced to document delete, whatever the caller set.
                    operationReq.opType = CVIndexOpType.eCVIndexDeleteDoc;
                    // Outside a bulk job the request is stamped with the session user's GUID and
                    // name, replacing any user information the caller supplied; inside a bulk job
                    // the request's own user data is kept.
                    if (operationReq?.searchReq != null && !inBulkJobContext)
                    {
                        operationReq.searchReq.userInformation = new DM2ContentIndexingMsg.UserInfo()
                        {
                            userGuid = WebSessionUser.userGUID,
                            userName = WebSessionUser.userName
                        };
                    }
                    // The response from the index operation replaces the pre-created one.
                    deleteResp = indexOp.PerformIndexOperation(operationReq, inBulkJobContext);
                    // Any error entry causes both the response and the request to be serialized to
                    // XML and logged at Warning.
                    if (deleteResp?.errList?.Count > 0)
                    {
                        Logger.Write(Severity.Warning,
                                 "Error in deleting items from index: Resp: [" + XMLHelper.ConvertToString(deleteResp) + "] Request:[" + XMLHelper.ConvertToString(operationReq) + "]");
                    }
                    else
                    {
                        // Missing counts print as 0 through ??; the time value prints empty when
                        // absent.
                        Logger.Write(Severity.Warning, string.Format("Successfully deleted [{0}] items out of [{1}] in [{2}] secs", deleteResp?.processingInfo?.updatedRows ?? 0, deleteResp?.processingInfo?.totalHits ?? 0,deleteResp?.processingInfo?.timeTakenSeconds));
                    }
                }
            }
            catch (DM2WebLib.CustomException dce)
            {
                Logger.Write(Severity.Warning, dce);
                // errList is created on demand and appended to, so errors already returned by the
                // index operation stay alongside the exception's entry.
                deleteResp.errList = deleteResp.errList ?? new List<Error>();
                deleteResp.errList.Add(new Error { errorCode = dce.ErrorCode, errLogMessage = dce.Message });
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                deleteResp.errList = deleteResp.errList ?? new List<Error>();
                deleteResp.errList.Add(new Error { errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, errLogMessage = ex.Message });
            }
            return deleteResp;
        }

        /// <summary>
        /// Prepares a compliance delete aimed at an index-server cloud and reports its counts. For
        /// requests carrying app type 137, turbo GUID filters are retyped and visibility and
        /// CI-state conditions are ANDed into the first common filter. The request then goes to
        /// DeleteDocuments.
        /// </summary>
        private CVSimpleSearchResp DeleteIndexServerItemsFromComplianceSearch(CVSearchReq req)
        {
            var searchResp = new CVSimpleSearchResp();
            var appTypes = EraseHelper.ExtractAppTypesFromRequest(req);
            // ?? false turns a null app-type list into no match, so requests without app types
            // skip the filter rewrite entirely.
            if (appTypes?.Any(at => at == 137) ?? false)
            {
                //444 Case fix: Added filter so that requests having deleted items, but not those which failed deletion previously, are picked.
                //CISTATE3 will return items deleted successfully previously, as well as those which were in the middle of deletion [CISTATE3 and CISTATE4]
                req?.advSearchGrp?.commonFilter?.ForEach(cf => {
                    //Section for turbo items
                    cf.filter?.filters?.ForEach(fv => {
                        // The field name must match exactly, including case, for the group type to
                        // change.
                        if (fv.field == "CV_TURBO_GUID")
                        {
                            fv.groupType = (int)CISearchField.CVCentralIndexSearchField_TurboContainer;
                        }
                    });
                });
                // Only commonFilter[0] receives the extra conditions; other common filters are
                // left as sent.
                if (req?.advSearchGrp?.commonFilter?.Count > 0)
                {
                    var innerFilter = req.advSearchGrp.commonFilter[0];
                    var visibilityFilter = new FieldValue() { field = "IS_VISIBLE", fieldValues = new Value() { values = new List<string>() { "true" } } };
                    var deleteStateFilter = new FieldValue() { field = "CISTATE", fieldValues = new Value() { values = new List<string>() { Constants.CI_STATE_SUCCESS_EXCHANGE, Constants.CI_STATE_EXCHANGE_TRUEUP_DELETE, Constants.CI_STATE_SOFT_DELETED,Constants.CI_STATE_RECURSIVE_SOFT_DELETED } } };
                    // The filter and its list are created when absent so the Add calls below
                    // cannot hit null.
                    innerFilter.filter = innerFilter.filter ?? new CVSearchFilter();
                    // The operator is forced to And even if the caller set another, so every
                    // existing condition must hold together with the two added ones.
                    innerFilter.filter.interFilterOP = IRBooleanOperator.eCVBinaryBooleanOperator_And;
                    innerFilter.filter.filters = innerFilter.filter.filters ?? new List<FieldValue>();
                    innerFilter.filter.filters.Add(visibilityFilter);
                    innerFilter.filter.filters.Add(deleteStateFilter);
                }
            }

            // Called without bulk context, so DeleteDocuments replaces the request's user
            // information with the session user.
            var resp = DeleteDocuments(new CVIndexOperationReq() { searchReq = req });
            // The null-conditional chain yields a null searchResult when no processing info came
            // back.
            searchResp.searchResult = resp?.processingInfo?.totalHits.ToString();
            searchResp.errList = resp?.errList;
            // Any positive totalHits replaces errList with a single entry, discarding errors that
            // DeleteDocuments returned.
            if (resp?.processingInfo?.totalHits > 0)
            {
                searchResp.errList = new List<Error>
                {
                    new Error
                    {
                        // The message is a plain concatenation: with updatedRows 8 and totalHits
                        // 10, the format "{0}{1}{2}{1}{3}" gives "9912CV0X128CV0X1210".
                        errorCode = 9999,errLogMessage = string.Format("{0}{1}{2}{1}{3}", 9912, "CV0X12",resp?.processingInfo?.updatedRows,resp?.processingInfo?.totalHits)
                    }
                };
            }
            return searchResp;
        }

        /// <summary>
        /// Delete CI documents
        /// </summary>
        /// <param name="req">Input Request</param>
        /// <returns></returns>
        public CVSimpleSearchResp DeleteCIDocuments(CVSearchReq req)
        {
            var resp = new CVSimpleSearchResp();
            string errLogMsg = null;
            try {
                // The session's site mode, not the request, decides whether this path is
                // permitted; only eUserPageSearch sessions continue.
                var us = new SessionHelper().GetUserSessionInfo(this.SessionGuid);
                if (us.sessionDetail.siteMode == (uint) DM2WebLib.CVSiteMode.eUserPageSearch)
                {
                    if (req != null)
                    {
                        // The request mode is forced to Compliance regardless of what the caller
                        // sent.
                        req.mode = SiteMode.Compliance;
                        // A null first server is treated as cloud 0. When the first cloud is an
                        // index server, the request goes to
                        // DeleteIndexServerItemsFromComplianceSearch and the app-type checks below
                        // are skipped.
                        if (req.listOfCIServer?.Count > 0 && com.pelvevel.biz.search.IndexServerImpl.IsIndexServer(req.listOfCIServer[0]?.cloudID ?? 0))
                        {
                            Logger.Write(Severity.Info, string.Format("Delete items called from index server cloud [{0}].. ", req.listOfCIServer[0]?.cloudID));
                            resp = DeleteIndexServerItemsFromComplianceSearch(req);
                            // Returning here still runs the finally block, so this path's errors
                            // are logged as well.
                            return resp;
                        }

                        List<int> allowedAppTypes = null;
                        // An empty setting means no app type may be deleted and yields error
                        // 10355.
                        var allowedAppTypeStr = new DM2WebDB.dmSecurity().GetAllowedAppTypesForAdminDelete();
                        if (!String.IsNullOrEmpty(allowedAppTypeStr))
                        {
                            // User details come from the session record, not from the incoming
                            // request.
                            req.userInformation = new DM2ContentIndexingMsg.UserInfo() { userName = us.sessionDetail.userName, userGuid = us.sessionDetail.userGUID };
                            //getting allowed apptypes from global param and converting to INT
                            allowedAppTypes = allowedAppTypeStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(appType => Int32.Parse(appType)).ToList();

                            // The request must carry an app-type filter, or the call stops with
                            // 10353. A non-numeric entry in the setting makes Int32.Parse above
                            // throw, which the outer catch reports as UNKNOWN_EXCEPTION.
                            var inputAppTypes = EraseHelper.ExtractAppTypesFromRequest(req);
                            if (inputAppTypes != null && inputAppTypes.Count > 0)
                            {
                                // find intersection of appTypes provided in request & appTypes allowed for erase on the CS
                                allowedAppTypes = inputAppTypes.Intersect(allowedAppTypes).ToList();
                                // Example: request types [33, 54] against the setting "54,137"
                                // intersect to [54]; request [33] with the same setting gives an
                                // empty list and error 10356.
                                if (allowedAppTypes != null && allowedAppTypes.Count > 0)
                                {
                                    // Only the first APPTYPE entry found is rewritten; First
                                    // throws when none is found, ending in the outer catch.
                                    var appTypeFieldValueDict = SearchUtils.getFieldValuesFromCommonFilter(req, new List<string> { "APPTYPE" });
                                    var allowedAppTypesValues = new Value() { values = new List<string>() };
                                    allowedAppTypesValues.values.AddRange(allowedAppTypes.Select(aType => aType.ToString()));
                                    // The values are replaced by the intersection, so disallowed
                                    // app types in the request are dropped rather than rejected
                                    // when at least one allowed type remains.
                                    appTypeFieldValueDict.First().Value.fieldValues = allowedAppTypesValues;
                                    int allowedAppTypesBitmap = EraseHelper.GetAppTypesBitmapVal(allowedAppTypes);
                                    // A zero bitmap means none of the kept app types maps to a
                                    // known client type; that case is reported as 10354.
                                    if (allowedAppTypesBitmap != 0)
                                    {
                                        // The delete flag goes in as a query parameter whose value
                                        // is the text "True" from bool.ToString().
                                        EraseHelper.AddQueryParameterInSearchReq(req, "ENABLE_DELETEDOCS", true.ToString());
                                        // Default CI states are added only when the caller has no
                                        // CISTATE filter, so an explicit one is kept as sent.
                                        if (!SearchUtils.IsFilterPresentInRequest(req, "CISTATE"))
                                        {
                                            EraseHelper.AddCIStatesInSearchReq(req, CIResultType.CIGlobalState);
                                        }
                                        
                                        // The delete itself runs as a SearchEx of type EraseDocs,
                                        // and its response becomes the result.
                                        resp = new SearchImpl().SearchEx(req, SearchType.EraseDocs);
                                    }
                                    else
                                    {
                                        errLogMsg = string.Format("Unknown/Invalid apptype(s) [{0}] provided in request. Cannot continue further", string.Join(",", inputAppTypes.ToArray()));
                                        EraseHelper.AddEraseError(resp, 10354, errLogMsg);
                                    }
                                }
                                else
                                {
                                    errLogMsg = string.Format("All input apptypes:[{0}] are not allowed for admin delete", string.Join(",", inputAppTypes));
                                    EraseHelper.AddEraseError(resp, 10356, errLogMsg);
                                }
                            }
                            else
                            {
                                errLogMsg = "No apptype filter provided in request. Cannot continue further";
                                EraseHelper.AddEraseError(resp, 10353, errLogMsg);
                            }
                        }
                        else
                        {
                            EraseHelper.AddEraseError(resp, 10355, errLogMsg = "No IDAs are allowed for admin delete");
                        }
                    }
                    else
                    {
                        errLogMsg = "No search request provided. Cannot continue further";
                        EraseHelper.AddEraseError(resp, 3009, errLogMsg);
                    }
                }
                else {
                    // Any other session site mode is refused with 3012 before the request is
                    // inspected.
                    EraseHelper.AddEraseError(resp, 3012, "Method not allowed for non-compliance user");
                }
            } catch(System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                // Exception details go only to the log; the caller sees a generic message with
                // UNKNOWN_EXCEPTION.
                EraseHelper.AddEraseError(resp, COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, "Unknown server exception occurred");
            }
            finally
            {
                // Runs on every exit path, including the early return, and logs each error entry
                // at Warning.
                if(resp.errList?.Count > 0)
                {
                    foreach (Error error in resp.errList)
                    {
                        Logger.Write(Severity.Warning, string.Format("ErrorCode:[{0}] ErrorMessage:[{1}]", error.errorCode, error.errLogMessage));
                    }
                }
            }
            return resp;
        }

        /// <summary>
        /// Runs a search with auditing off and trims the response for the caller. A null request
        /// gives a null result without an error entry. GetFLAAggregates calls this for its local
        /// half and adds remote totals onto the result.
        /// </summary>
        public CVSearchResp processSearchRequest(CVSearchReq searchRequest)
        {
            CVSearchResp csr = null;
            try
            {
                if (searchRequest == null)
                {
                    Logger.Write(Severity.Warning, "SeachRequest object null");
                    return csr;
                }

                Logger.Write(Severity.Trace, "Request recieved [" + XMLHelper.ConvertToString(searchRequest) + "]");
                
                SearchImpl search = new SearchImpl();
                search.needAudit = false;

                csr = search.Search(searchRequest);
                
                if (csr != null)
                {
                    csr.rawQuery = string.Empty; // No need to pass this in response to end user
                    int resultItems;
                    
                    if (csr.proccessingInfo != null)
                    {
                        Logger.Write(Severity.Info, string.Format("Search completed, number of hits: [{0}], TotalSize [{1}]",
                            csr.proccessingInfo.totalHits.ToString(), csr.proccessingInfo.totalSize.ToString()));
                    }
                    else
                    {
                        // A missing processing block is replaced by one with zero hits and size,
                        // so callers can read and add to the totals without a null check.
                        csr.proccessingInfo = new GProcessingInfo();
                        csr.proccessingInfo.totalSize = csr.proccessingInfo.totalHits = 0;
                    }

                    // Only a non-null result with items is counted; otherwise 0 is logged.
                    resultItems = (csr.searchResult != null && csr.searchResult.resultItem.Count > 0)?csr.searchResult.resultItem.Count:0;
                    Logger.Write(Severity.Debug, string.Format("Number of items in final response: {0}", resultItems));
                }
            }
            catch (DM2WebLib.CustomException dce)
            {
                Logger.Write(Severity.Warning, dce);
                // A response is created only if the search never produced one, and the error is
                // appended to any list already present.
                csr = csr ?? new CVSearchResp();
                csr.errList = csr.errList ?? new List<Error>();
                csr.errList.Add(new Error { errorCode = dce.ErrorCode, errLogMessage = dce.Message });
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                csr = csr ?? new CVSearchResp();
                csr.errList = csr.errList ?? new List<Error>();
                csr.errList.Add(new Error { errLogMessage = ex.Message ,errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION});
            }
            return csr;
        }

        /// <summary>
        /// Stamps the session user's GUID onto the request and lists containers through
        /// ContainerManagement.
        /// </summary>
        public ContainerDO.GetContainersResp GetContainers(ContainerDO.GetContainersReq req)
        {
            ContainerDO.GetContainersResp resp = null;
            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                if (userEntity != null && !string.IsNullOrEmpty(userEntity.userGUID))
                {
                    req.userGuid = userEntity.userGUID;
                }
                else
                {
                    // The 401 passes through the catch filter below unchanged, because the filter
                    // excludes HandlerException; any other failure becomes HTTP 500.
                    throw new HandlerException(HttpStatusCode.Unauthorized, (ProcessingInfoBase)null,
                                         "Valid authentication token not found");
                }
                resp = new com.pelvevel.biz.container.ContainerManagement().getContainers(req);
            }
            catch (System.Exception ex) when (!(ex is HandlerException))
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return resp;
        }

        /// <summary>
        /// Builds the sharing lookup from the route values and the session user's GUID; entityType
        /// is cast to DM2EntityType without a range check.
        /// </summary>
        public ContainerDO.GetUserAndGroupListForSharingResp getSharedObjectsOnEntity(int entityId, int entityType)
        {
            ContainerDO.GetUserAndGroupListForSharingResp resp = null;
            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                if (userEntity != null && !string.IsNullOrEmpty(userEntity.userGUID))
                {
                    var req = new ContainerDO.GetUserAndGroupListForSharingReq() { entityId = entityId, userGuid = userEntity.userGUID, entityType = (ContainerDO.DM2EntityType)entityType };
                    req.userGuid = userEntity.userGUID;
                    req.entityId = entityId;
                    resp = new com.pelvevel.biz.container.ContainerManagement().getSharedObjectsOnEntity(req);
                }
                else
                {
                    throw new HandlerException(HttpStatusCode.Unauthorized, (ProcessingInfoBase)null,
                                         "Valid authentication token not found");
                }
            }
            catch (System.Exception ex) when (!(ex is HandlerException))
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return resp;
        }

        /// <summary>
        /// CustomException failures come back as an entry in errList with their own code, while the
        /// 401 for a missing session passes through and other exceptions become HTTP 500.
        /// </summary>
        public ContainerDO.ContainerOperationResp PerformContainerOperation(ContainerDO.ContainerOperationReq req)
        {
            ContainerDO.ContainerOperationResp resp = null;
            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                if (userEntity != null && !string.IsNullOrEmpty(userEntity.userGUID))
                {
                    req.userGuid = userEntity.userGUID;
                    resp = new com.pelvevel.biz.container.ContainerManagement().performContainerOperation(req);
                }
                else
                {
                    throw new HandlerException(HttpStatusCode.Unauthorized, (ProcessingInfoBase)null,
                                         "Valid authentication token not found");
                }
            }
            catch (DM2WebLib.CustomException dce)
            {
                Logger.Write(Severity.Warning, dce);
                // resp is null here when the business call threw, so a fresh response carries the
                // error.
                resp = resp ?? new ContainerDO.ContainerOperationResp();
                resp.errList = resp.errList ?? new List<ContainerDO.Error>();
                resp.errList.Add(new ContainerDO.Error() { errorCode = dce.ErrorCode, errLogMessage = dce.Message });
            }
            catch (System.Exception ex) when (!(ex is HandlerException))
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return resp;
        }

        /// <summary>
        /// The request's userInfo is replaced by one holding only the session GUID, so any user
        /// fields the caller sent are dropped.
        /// </summary>
        public ContainerDO.GenericResp PerformContainerItemOperation(ContainerDO.ContainerItemOpearationReq req)
        {
            ContainerDO.GenericResp resp = null;
            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                if (userEntity != null && !string.IsNullOrEmpty(userEntity.userGUID))
                {
                    req.userInfo = new ContainerDO.UserInfo() { userGuid = userEntity.userGUID };
                    resp =
                        new com.pelvevel.biz.container.ContainerManagement().PerformContainerItemOperation(req,
                            resend: true);
                }
                else
                {
                    throw new HandlerException(HttpStatusCode.Unauthorized, (ProcessingInfoBase)null,
                                         "Valid authentication token not found");
                }
            }
            catch (DM2WebLib.CustomException dce)
            {
                Logger.Write(Severity.Warning, dce);
                resp = resp ?? new ContainerDO.GenericResp();
                resp.errList = resp.errList ?? new List<ContainerDO.Error>();
                resp.errList.Add(new ContainerDO.Error() { errorCode = dce.ErrorCode, errLogMessage = dce.Message });
            }
            catch (System.Exception ex) when (!(ex is HandlerException))
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return resp;
        }

        /// <summary>
        /// Same user stamping and error mapping as PerformContainerItemOperation, applied to
        /// container deletion; the session check runs before the delete is attempted.
        /// </summary>
        public ContainerDO.GenericResp DeleteContainers(ContainerDO.ContainerDeleteRequest req)
        {
            ContainerDO.GenericResp resp = null;
            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                if (userEntity != null && !string.IsNullOrEmpty(userEntity.userGUID))
                {
                    req.userInfo = new ContainerDO.UserInfo() { userGuid = userEntity.userGUID };
                }
                else
                {
                    throw new HandlerException(HttpStatusCode.Unauthorized, (ProcessingInfoBase)null,
                                         "Valid authentication token not found");
                }
                resp = new com.pelvevel.biz.container.ContainerManagement().deleteContainers(req);
            }
            catch (DM2WebLib.CustomException dce)
            {
                Logger.Write(Severity.Warning, dce);
                resp = resp ?? new ContainerDO.GenericResp();
                resp.errList = resp.errList ?? new List<ContainerDO.Error>();
                resp.errList.Add(new ContainerDO.Error() { errorCode = dce.ErrorCode, errLogMessage = dce.Message });
            }
            catch (System.Exception ex) when (!(ex is HandlerException))
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return resp;
        }

        /// <summary>
        /// Adds or edits a tag in a tag set through PerformContainerItemOperation, which also
        /// enforces the session check. A positive tagId means edit, otherwise add. Failures reduce
        /// to a response with one error: 3506 tag set missing, 3505 container is not a tag set,
        /// 3507 no usable tag returned, or the operation's own error code.
        /// </summary>
        public ContainerDO.TagOperationResp SaveTag(int tagSetId, string name, string description, int tagId = 0)
        {
            var resp = new ContainerDO.TagOperationResp();
            var req = new ContainerDO.ContainerItemOpearationReq();
            req.operationType = tagId > 0 ? ContainerDO.ContainerItemOpType.EDITTAG : ContainerDO.ContainerItemOpType.ADDTAG;
            req.tag = new ContainerDO.Tag() { name = name, description = description, tagId = tagId };
            int errCode = 0; string errLogMsg = string.Empty;
            // Both container and orgContainer point to the same loaded object. Example: tagSetId 0
            // and tagId 12 edit tag 12 in whatever set GetTagSet(12) returns. These lookups sit
            // outside any try, so their exceptions reach the caller.
            req.orgContainer = req.container = tagSetId > 0 ?
                new DM2WebDB.dmContainer().GetContainer(tagSetId, string.Empty) : new DM2WebDB.dmContainer().GetTagSet(tagId);
            if (req.container?.containerId > 0)
            {
                if(req.container.containerType == DM2ContentIndexingMsg.ContainerType.TAGSET)
                {
                    // A missing session raises the 401 HandlerException inside that call, and
                    // nothing here catches it.
                    var opResp = PerformContainerItemOperation(req);
                    if (opResp?.errList?.Count > 0)
                    {
                        // A zero code in the first error entry is reported as 3507; otherwise that
                        // entry's code is kept.
                        errCode = opResp.errList[0].errorCode == 0 ? 3507 : opResp.errList[0].errorCode;
                        errLogMsg = "Operation failed with error: " + opResp.errList[0].errLogMessage;
                    }
                    else
                    {
                        // ?? binds tighter than ?:, so this reads (messageName equals "Tag", else
                        // false) ? decoded tag : null; any other message name leaves no tag.
                        resp.tag = opResp.messageName?.Equals("Tag") ?? false ? XMLDecoder.ReadXml(opResp.genericRespObject, new ContainerDO.Tag()) as ContainerDO.Tag : null;
                        // A missing tag or one decoded with id 0 counts as failure.
                        if ((resp.tag?.tagId ?? 0) == 0)
                        {
                            errCode = 3507;
                            errLogMsg = string.Format("Got unexpected response when saving tag {0} in tagset {1}", name, tagSetId);
                        }                        
                    }
                }
                else
                {
                    errCode = 3505;
                    errLogMsg = string.Format("Specified tag set is invalid.. Input tagSetId: {0}", tagSetId);
                }
            }
            else
            {
                errCode = 3506;
                errLogMsg = string.Format("Specified tag set not found.. Input tagSetId: {0}, Input tagId: {1}", tagSetId, tagId);
            }
            if(errCode > 0)
            {
                // A fresh response replaces the one built so far, so a failed call returns only
                // the error and no partly filled tag.
                resp = new ContainerDO.TagOperationResp() { errList = new List<ContainerDO.Error>() };
                resp.errList.Add(new ContainerDO.Error() { errorCode = errCode, errLogMessage = errLogMsg });
                Logger.Write(Severity.Warning, errLogMsg);
            }
            return resp;
        }

        /// <summary>
        /// This method is to validate the request url signature
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="stringToSign"></param>
        /// <param name="clientIP"></param>
        /// <returns></returns>
        public CheckCredentialResp isAwsSignatureValid(string userName, string stringToSign, string clientIP)
        {
            CheckCredentialResp resp = null;
            try
            {
                // The signature is read from the Cookie request header, looked up by the enum
                // member's name.
                string headerSignature = WebSessionInfo.GetWebRequestHeaderValue(HttpRequestHeader.Cookie.ToString());

                // 10 is the length of "Signature="; the first ten characters are dropped on length
                // alone, so "Signature=ab12" becomes "ab12", and a header of ten or fewer
                // characters is passed on unchanged.
                int awsSigPrefixLen = "Signature=".Length;
                if (headerSignature?.Length > awsSigPrefixLen)
                {
                    headerSignature = headerSignature.Substring(awsSigPrefixLen);
                }

                bool isDebugOn = false;
                // The key is found case-insensitively; a missing key or a value bool.TryParse
                // cannot read leaves debugging off.
                if(System.Linq.Enumerable.Contains(System.Configuration.ConfigurationManager.AppSettings.AllKeys, "DEBUG_AWS_SIGN_VALIDATION", StringComparer.InvariantCultureIgnoreCase))
                {
                    bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["DEBUG_AWS_SIGN_VALIDATION"], out isDebugOn);
                }

                // With debugging on, trace lines are raised to Warning so they appear at ordinary
                // log levels.
                Severity traceLogLevel = isDebugOn ? Severity.Warning : Severity.Verbose;

                this.Logger.Write(traceLogLevel, "Request received for user: [" + userName + "]. Client:[" +  clientIP + "]. Raw string to sign is [" + stringToSign + "]");

                var loginHandler = new _Login();
                // The last argument is 1 when debug tracing is on and 10 otherwise.
                resp = loginHandler.ValidateAwsSignature(userName, stringToSign, clientIP, headerSignature, traceLogLevel == Severity.Warning?1:10);
            }
            catch(System.Exception e)
            {
                // Exceptions are only logged; the null result then falls to the generic failure
                // below.
                Logger.Write(Severity.Warning, e);
            }
            // Both an exception and a null from ValidateAwsSignature yield error 1127, so callers
            // receive a non-null response either way.
            if (resp == null)
            {
                Logger.Write(Severity.Warning, "Signature validation failed due to an unknown reason.");
                resp = new CheckCredentialResp();
                resp.errList = new Error[]
                {
                                new Error()
                                {
                                    errorCode = 1127,
                                    errLogMessage = "Signature validation failed due to an unknown reason."
                                }
                }.ToList();
            }
            return resp;
        }

        /// <summary>
        /// Forwards a form-encoded request body to a remote update handler by POST. The body's
        /// data, id and methodName fields give the payload, the site and the method name.
        /// </summary>
        public ContainerDO.Error addWAData(Stream requestMsg)
        {
            ContainerDO.Error error = null;

            try
            {
                String endUrl = String.Empty;
                String siteGUID = String.Empty;
                String handlerPath = "updateHandler/";

                StreamReader reader = new StreamReader(requestMsg);
                string textMsg = reader.ReadToEnd();

                // The body is parsed as a query string, so it must be URL-encoded name=value
                // pairs; names that are absent give null.
                NameValueCollection param = System.Web.HttpUtility.ParseQueryString(textMsg); 

                String data = param["data"];
                String siteId = param["id"];
                String methodName = param["methodName"];

                // Returns the base URL and fills endUrl and siteGUID through ref parameters; both
                // are used below.
                String encryptedHtmlUrl = new WebAnalytics().getMAUrlAndClientName(siteId, ref endUrl, ref siteGUID);

                String contentType = "application/json";

                // Example: base "B/", siteGUID "S/" and methodName "add item" give
                // "B/S/updateHandler/add%20item"; a null method name leaves the path ending at the
                // handler segment.
                String url = encryptedHtmlUrl + siteGUID + handlerPath + Uri.EscapeDataString(methodName ?? string.Empty);
                
                // endUrl is passed by ref to DoPost. Any exception leaves error null, which is
                // what the caller receives.
                error = WebAnalytics.DoPost(url, data, contentType, ref endUrl); 
                Logger.Write(Severity.Verbose, string.Format("Message returned: errCode {0}, errMessage: {1}",
                                                           error?.errorCode, error?.errLogMessage));
            } 
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return error;
        }
        public ContainerDO.Error addWAViewOnlyUser(WebAnalyticsDO.WARegisterSiteData reqMsg)
        {
            ContainerDO.Error error = null;
            try
            {
                if (reqMsg == null)
                {
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Input request is null");
                }

                // With no session user the lifted comparison is false, so !(null > 0) is true and
                // the call stops with 1137.
                if (!(WebSessionUser?.userId > 0))
                {
                    throw new DM2WebLib.CustomException(1137, "Logged in user information not found");
                }

                error = new WebAnalytics().addViewOnlyUser(reqMsg, WebSessionUser.userId);
                Logger.Write(Severity.Verbose, string.Format("UserId: [{0}], ", WebSessionUser?.userId) +
                                             string.Format("Message returned: errCode {0}, errMessage: {1}",
                    error?.errorCode, error?.errLogMessage));
            }
            catch (DM2WebLib.CustomException dce)
            {
                // CustomException maps to an error with its code and message; other exceptions
                // below return an Error with default fields.
                error = new ContainerDO.Error();
                error.errorCode = dce.ErrorCode;
                error.errLogMessage = dce.Message;
                Logger.Write(Severity.Warning, string.Format("ErrorCode:[{0}] ErrorMessage:[{1}]",
                    error.errorCode, error.errLogMessage));
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                error = new ContainerDO.Error();
            }
            return error;
        }

        /// <summary>
        /// Validates the input and the session GUID, then hands the request and that GUID to
        /// ReviewSet. Any exception becomes a single-entry errList with the CustomException code or
        /// UNKNOWN_EXCEPTION.
        /// </summary>
        public GenericResp AnalyseReviewSetData(AnalyzeDataReq analyzeDataReq)
        {
            GenericResp resp = null;
            try
            {
                if (analyzeDataReq == null)
                {
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Input request is null");
                }

                if (string.IsNullOrEmpty(WebSessionUser?.userGUID))
                {
                    throw new DM2WebLib.CustomException(1137, "Logged in user information not found");
                }

                resp = new com.pelvevel.biz.container.type.ReviewSet().analyseReviewSetData(analyzeDataReq, WebSessionUser?.userGUID);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                resp = new GenericResp()
                {
                    errList = new List<Error>()
                    {
                        new Error {errorCode = (ex as DM2WebLib.CustomException)?.ErrorCode ?? COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, errLogMessage = ex.Message}
                    }
                };
            }
            return resp;
        }

        /// <summary>
        /// This method creates the CI task
        /// </summary>
        /// <param name="requestMsg">CI task request</param>
        /// <returns>An object of type CITaskMsgResp containing the task details</returns>
        public AppMsg.CITaskMsgResp CreateCITask(AppMsg.CITaskMsgReq requestMsg)
        {
            AppMsg.CITaskMsgResp response = null;

            try
            {
                // Exceptions are logged and the method returns null rather than an error response.
                response = com.pelvevel.biz.com.pelvevel.biz.CentralIndex.ContentIndexingTasks.CreateCITask(requestMsg);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return response;
        }
        /// <summary>
        /// CustomException sets error on the response created at the start, because PostProcess did
        /// not return one; any other exception becomes HTTP 500.
        /// </summary>
        public PostProcessDownloadResp PostProcessDownload(PostProcessDownloadReq downloadReq)
        {
            PostProcessDownloadResp resp = new PostProcessDownloadResp();

            try
            {
                resp = com.pelvevel.biz.restore.PostProcessDownloadImpl.PostProcess(downloadReq);
            }
            catch (DM2WebLib.CustomException dce)
            {
                Logger.Write(Severity.Warning, dce);
                resp.error = new Error
                {
                    errorCode = dce.ErrorCode,
                    errLogMessage = dce.Message
                };
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex); 
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return resp;
        }
        /// <summary>
        /// Any failure replaces the response with one holding err, using the CustomException code
        /// or 1013.
        /// </summary>
        public GetAdminPrefResp setUserPref(GetAdminPrefOperReq reqMsg)
        {
            GetAdminPrefResp resp = new GetAdminPrefResp();

            try
            {
                if (reqMsg == null)
                {
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Input request is null");
                }
                resp = new AdminPreference().performAdminPrefOperation(reqMsg);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                resp = new GetAdminPrefResp()
                {
                    err = new Error()
                    {
                        errorCode = (ex as DM2WebLib.CustomException)?.ErrorCode ?? 1013,
                        errLogMessage = ex.Message
                    }
                };
            }
            return resp;
        }

        /// <summary>
        /// Failures produce an errList with the CustomException code or 1005 and the message
        /// prefixed with "Excetpion : ".
        /// </summary>
        public GenericResp UpdateSearchQuery(SearchQuery searchQuery)
        {
            GenericResp resp = null;
            com.pelvevel.biz.container.ContainerManagement containerMgr = new com.pelvevel.biz.container.ContainerManagement();
            try
            {
                if (searchQuery == null)
                {
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Input request is null");
                }

                Logger.Write(Severity.Notify, "Request Received to UpdateSearchQuery");
                resp = new com.pelvevel.biz.container.type.QuerySet().UpdateSearchQuery(searchQuery);
            }            
            catch (System.Exception ex)
            {
                resp = new GenericResp()
                {
                    errList = new List<Error>()
                    {
                        new Error 
                        {errorCode = (ex is DM2WebLib.CustomException)? (ex as DM2WebLib.CustomException).ErrorCode : 1005,
                        errLogMessage = "Excetpion : " + ex.Message}
                    }
                };
                Logger.Write(Severity.Warning, ex);
            }
            return resp;
        }
        /// <summary>
        /// Passes the base-class session user to Commands.ValidateAction; failures map to code 1005
        /// unless a CustomException supplies its own.
        /// </summary>
        public DM2CmdValidateActionResp ValidateAction(DM2CmdValidateActionReq reqMsg)
        {
            DM2CmdValidateActionResp resp = new DM2CmdValidateActionResp();

            try
            {
                if (reqMsg == null)
                {
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Input request is null");
                }
                resp = new com.pelvevel.biz.commands.Commands().ValidateAction(reqMsg, this.WebSessionUser);
            }
            catch (System.Exception ex)
            {
                resp = new DM2CmdValidateActionResp()
                {
                    error = new Error
                    {errorCode = (ex is DM2WebLib.CustomException) ? (ex as DM2WebLib.CustomException).ErrorCode : 1005,
                        errLogMessage = "Excetpion : " + ex.Message}
                };
                Logger.Write(Severity.Warning, ex);
            }
            return resp;
        }

        /// <summary>
        /// This method is to validate export search results post request body before accepting the request
        /// </summary>
        /// <param name="reqMsg"></param>
        /// <returns></returns>
        public DM2ContentIndexingDataContract.Error ValidateExportInputs(DM2ContentIndexingDataContract.GDownLoadItem reqMsg)
        {
            DM2ContentIndexingDataContract.Error dataCtrErr = new DM2ContentIndexingDataContract.Error();

            try
            {
                if (reqMsg == null)
                {
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Input request is null");
                }
                // Only four fields of the download item are checked: set id, description,
                // destination path and file type.
                dataCtrErr = com.pelvevel.biz.restore.RestoreUtilities.ValidateExportInputs(reqMsg.downLoadSetID, reqMsg.description, reqMsg.destinationPath, reqMsg.fileType);
            }
            catch (System.Exception ex)
            {
                dataCtrErr = new DM2ContentIndexingDataContract.Error()
                {
                    errorCode = (ex as DM2WebLib.CustomException)?.ErrorCode ?? COMMON_ERROR_CODES.UNKNOWN_EXCEPTION,
                    errLogMessage = string.Format("Exception: [{0}]", ex.Message)
                };
                Logger.Write(Severity.Warning, ex);
            }
            return dataCtrErr;
        }
        
        /// <summary>
        /// Pages through commands via Commands.ViewCommands, passing the session user and a
        /// HandleXMLReqInterface delegate bound to Helper().HandleXMLRequest. Failures become a
        /// single UNKNOWN_EXCEPTION entry.
        /// </summary>
        public DM2CmdViewResponse ViewCommands(int start, int pagesize, string orderBy, bool viewAll)
        {
            DM2CmdViewResponse resp = null;
            try
            {
                DM2CmdViewReq req = new DM2CmdViewReq()
                {
                    orderBy = orderBy,
                    viewAll = viewAll,
                    start = start,
                    pagesize = pagesize
                };
                AppMgrCppSharp.XMLHandlerCppSharp apimCore = new AppMgrCppSharp.XMLHandlerCppSharp();
                resp = new com.pelvevel.biz.commands.Commands().ViewCommands(req,WebSessionUser, new DM2WebLib.HandleXMLReqInterface(new Helper().HandleXMLRequest));
            }
            catch (Exception ex)
            {
                resp = new DM2CmdViewResponse()
                {
                    errList = new List<Error>()
                    {
                        new Error() {errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, errLogMessage = ex.Message}
                    }
                };
                Logger.Write(Severity.Warning, ex);
            }
            return resp;
        }

        /// <summary>
        /// Runs a desktop-mode search from keyword and paging and returns the result text produced
        /// by SearchEx in RssView mode; any failure is logged and yields an empty string.
        /// </summary>
        public string doGetRSSFeed(string keyword, int startIndex, int pageSize, string userName, string previewUrlPrefix)
        {
            string rss =string.Empty;
            try
            {
                DM2WebLib.SearchRequestConverter converter = new DM2WebLib.SearchRequestConverter(keyword, SiteMode.Desktop, userName, startIndex, pageSize);
                // The preview prefix is sent as query parameter RSS_PREVIEW_URL_PREFIX only when
                // supplied.
                if (!string.IsNullOrEmpty(previewUrlPrefix))
                {
                    System.Collections.Generic.Dictionary<string, string> queryParams = new System.Collections.Generic.Dictionary<string, string>();
                    queryParams.Add("RSS_PREVIEW_URL_PREFIX",previewUrlPrefix);
                    converter.AddQueryParameters(queryParams);
                }
                CVSearchReq req = converter.getNewRequest();
                // userInformation must already be set by the converter; a null there throws and
                // ends in the empty-string result.
                req.userInformation.userName = userName;
                //In case of RSS feed, client is sharing only username
                req.userInformation.userGuid = string.Empty;
                Logger.Write(Severity.Trace, "Search Request", req);
                SearchImpl search = new SearchImpl();
                rss = search.SearchEx(req, SearchType.RssView).searchResult;                
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return rss;
        }

        /// <summary>
        /// Lets an end user erase documents matched by a search. The request must carry app types
        /// that map to a non-zero client-type bitmap, and each client family in that bitmap must be
        /// enabled by its global setting. Only then is the erase run as a SearchEx of type
        /// EraseDocs.
        /// </summary>
        public CVSimpleSearchResp EraseCIDocuments(CVSearchReq req)
        {
            var resp = new CVSimpleSearchResp();
            try
            {
                if (req != null)
                {
                    var appTypes = EraseHelper.ExtractAppTypesFromRequest(req);
                    if (appTypes != null && appTypes.Count > 0)
                    {
                        int appTypesBitmap = EraseHelper.GetAppTypesBitmapVal(appTypes);
                        if (appTypesBitmap != 0)
                        {
                            DM2WebDB.dmGlobalParam dbGp = new DM2WebDB.dmGlobalParam();
                            object val = dbGp.GetGlobalParam(Constants.ENABLE_FILE_END_USER_ERASE);
                            // File erase is on when its setting is missing or any non-zero number;
                            // email erase must be present and exactly 1. Example: with neither
                            // setting stored, file erase is allowed and email erase is refused.
                            bool fileGpEnabled = (val == null || Convert.ToInt32(val) != 0);
                            val = dbGp.GetGlobalParam(Constants.ENABLE_EMAIL_END_USER_ERASE);
                            bool emailGpEnabled = (val != null && (Convert.ToInt32(val) == 1));
                            int errCode = 0; string errKeys = string.Empty;
                            // Each test checks that all bits of one client type are set in the
                            // bitmap.
                            if ((appTypesBitmap & (int)DM2WebLib.CVClientType.eFileSystemClient) == (int)DM2WebLib.CVClientType.eFileSystemClient && !fileGpEnabled)
                            {
                                errCode = 10352; errKeys = Constants.ENABLE_FILE_END_USER_ERASE;
                            }
                            if ((appTypesBitmap & (int)DM2WebLib.CVClientType.eEmailClient) == (int)DM2WebLib.CVClientType.eEmailClient && !emailGpEnabled)
                            {
                                // The email check runs last, so with both refused errCode ends as
                                // 10351 and errKeys holds both names; with only email refused,
                                // errKeys starts with a space from the empty first slot of "{0}
                                // {1}".
                                errCode = 10351; errKeys = string.Format("{0} {1}",errKeys, Constants.ENABLE_EMAIL_END_USER_ERASE);
                            }
                            if (errCode > 0)
                            {
                                var errLogMsg = string.Format("[{0}] setting not enabled on CommServer", errKeys);
                                EraseHelper.AddEraseError(resp, errCode, errLogMsg);                                    
                                Logger.Write(Severity.Warning, errLogMsg);
                            }
                            else
                            {
                                // As in DeleteCIDocuments, the flag goes in as the text "True",
                                // and default CI states are added only when no CISTATE filter
                                // exists.
                                EraseHelper.AddQueryParameterInSearchReq(req, "ENABLE_ERASEDOCS", true.ToString());
                                if (!SearchUtils.IsFilterPresentInRequest(req, "CISTATE"))
                                {
                                    EraseHelper.AddCIStatesInSearchReq(req, CIResultType.CIGlobalState);
                                }                               

                                //Seaching for the request to erase with scroll functionaltiy enabled
                                resp = new SearchImpl().SearchEx(req, SearchType.EraseDocs);
                            }
                        }
                        else
                        {
                            var errLogMsg = string.Format("Unknown/Invalid apptype(s) [{0}] provided in request. Cannot continue further", string.Join(",", appTypes.ToArray()));
                            EraseHelper.AddEraseError(resp, 10354, errLogMsg);
                            Logger.Write(Severity.Warning, errLogMsg);
                        }
                    }
                    else
                    {
                        var errLogMsg = "No apptype filter provided in request. Cannot continue further";
                        EraseHelper.AddEraseError(resp, 10353, errLogMsg);
                        Logger.Write(Severity.Warning, errLogMsg);
                    }
                }
                else
                {
                    var errLogMsg = "No search request provided. Cannot continue further";
                    EraseHelper.AddEraseError(resp, 3009, errLogMsg);
                    Logger.Write(Severity.Warning, errLogMsg);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                // A non-numeric setting value makes Convert.ToInt32 throw and ends here with
                // UNKNOWN_EXCEPTION.
                EraseHelper.AddEraseError(resp, COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, "Unknown server exception occurred");
            }
            return resp;
        }

        public ContainerDO.ContentAnalyzerDetails getContentAnalyzerCloud()
        {
            ContainerDO.ContentAnalyzerDetails ca = new ContainerDO.ContentAnalyzerDetails();
            try
            {
                // A user id of 0 returns the empty details object created above instead of
                // querying.
                if (WebSessionUser.userId == 0)
                {
                    Logger.Write(Severity.Warning, "User information could not be retrieved");
                }
                else
                    ca = new DM2WebDB.dmEntityExtraction().GetContentAnalyzerCloud(WebSessionUser.userId);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return ca;
        }

        public string GetDocPreview(string user, int mode, string docid, string keyword, int cloudId)
        {
            // No error handling, so exceptions from the preview wrapper reach the caller; the
            // preview type and the final true are fixed.
            return new com.pelvevel.biz.search.ViewSourceWrapper().GetDocPreview(user, mode, docid, cloudId, keyword, (int)ViewSourceType.Preview, true);
        }

        public GetAdvanceSearchGroupDataResp GetOutlookCommands()
        {
            var resp = new GetAdvanceSearchGroupDataResp();
            try
            {
                string userGuid;
                int userId;
                string userName;
                // A user entity is assembled from the session's GUID, id and name and passed with
                // true to Commands.GetOutlookCommands.
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userGuid, out userId, out userName);
                CvEntitiesMsg.UserEntity userEntity = new CvEntitiesMsg.UserEntity();
                userEntity.userGUID = userGuid;
                userEntity.userId = userId;
                userEntity.userName = userName;
                resp = new com.pelvevel.biz.commands.Commands().GetOutlookCommands(userEntity, true);
            }
            catch (Exception ex)
            {
               // Errors go onto the response created at the start, which the failed call never
               // replaced.
               if(resp.err==null)
                    resp.err = new Error();
                resp.err.errLogMessage = ex.Message;
                resp.err.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
               Logger.Write(Severity.Warning, ex);
            }
            return resp;
        }

        /// <summary>
        /// Reads the user's recent searches for a container from the query table, one SearchQuery
        /// per row, and returns them with the total row count.
        /// </summary>
        public GetContainerItemResp GetRecentSearches(GetContainerItemReq containerReq)
        {
            var resp = new GetContainerItemResp();
            DM2WebDB.dmInterface.IdmQuery dbQuery = DM2WebDB.dmQuery.instance();
            List<SearchQuery> searchList = new List<SearchQuery>();
            try
            {
                // Without paging data, -1 is passed for start and size, and -1 is echoed back as
                // fromResultOffset.
                int startIndex = -1;
                int pageSize = -1;
                if (containerReq.pagingData != null)
                {
                    startIndex = containerReq.pagingData.startIndex;
                    pageSize = containerReq.pagingData.pageSize;
                }
                int totalRows = 0;

                DataTable dtResp = null;

                // A null containerOpReq or container throws here and ends in the catch with an
                // empty response.
                dtResp = dbQuery.Select(userGuid: containerReq.containerOpReq.userGuid, opt: DM2WebDB.dmQuery.DMQueryAttributes.RECENT_SEARCHES,
                    containerGUID:containerReq.containerOpReq.container.containerGuid,
                    startIndex:startIndex, pageSize: pageSize,
                    totalRows: out totalRows);
                resp.totalHits = totalRows;
                resp.fromResultOffset = startIndex;
                if (dtResp != null && dtResp.Rows.Count > 0)
                {
                    foreach (DataRow row in dtResp.Rows)
                    {
                        SearchQuery searchQuery = new SearchQuery();

                        object searchTerms = row[DM2WebDB.dmQuery.Columns.QSEARCH_TERMS.ToString()];

                        // DBNull and blank terms both become an empty string.
                        if (searchTerms != DBNull.Value && !string.IsNullOrWhiteSpace(Convert.ToString(searchTerms)))
                        {
                            searchQuery.searchTerms = Convert.ToString(searchTerms);
                        }
                        else
                        {
                            searchQuery.searchTerms = "";
                        }

                        searchQuery.queryXml = Convert.ToString(row[DM2WebDB.dmQuery.Columns.QUERY_XML.ToString()]);
                        searchQuery.queryId = Convert.ToString(row[DM2WebDB.dmQuery.Columns.QUERY_ID.ToString()]);
                        searchQuery.totalHits = Convert.ToInt64(row[DM2WebDB.dmQuery.Columns.QUERY_TOT_HITS.ToString()]);

                        string hours = Convert.ToString(row[DM2WebDB.dmQuery.Columns.EXEC_TIME.ToString()]);
                        // DateTime.Parse follows the current culture and yields an unspecified
                        // Kind; subtracting the UTC epoch ignores Kind, so the stored time is read
                        // as if it were UTC. Example: "1970-01-02 00:00:00" gives 86400 seconds,
                        // and Floor drops any fraction before the int cast.
                        DateTime dt = DateTime.Parse(hours);
                        searchQuery.createTime = (int)System.Math.Floor(dt.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);

                        searchList.Add(searchQuery);
                    }
                }

                // The list is attached only after every row is read, so an exception on any row
                // returns no queries at all, while totalHits may already be set.
                if (searchList.Count > 0)
                {
                    resp.searchQueries = new SearchQueries();
                    resp.searchQueries.searchQueryList = searchList;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, $"Unable to process recent searches request due to the following error :{ex.Message}");
            }

            return resp;
        }

        /// <summary>
        /// Serializes the request to XML, passes it as the single argument of stored procedure
        /// wr_GetSearchServerInfo, and returns the typed result serialized again; both strings are
        /// logged at Notify. Failures give null.
        /// </summary>
        public string GetSearchServer_MSG(WebReportMsg.GetSearchServerInfoReq reqobject)
        {
            WebReportMsg.GetSearchServerInfoResp resp = new WebReportMsg.GetSearchServerInfoResp();
            string output = null;

            try
            {
                var xmlHelper = GetService<IXMLMessageHelperService>();
                string msg = xmlHelper.ConvertToString(reqobject);
                Logger.Write(Severity.Notify, msg);
                resp = DM2WebDB.WebReports.DBLayer.CommServ.GetMsgObjectFromStoredProc<WebReportMsg.GetSearchServerInfoResp>(
                   "wr_GetSearchServerInfo",
                    new object[] { msg });
                output = xmlHelper.ConvertToString(resp);
                Logger.Write(Severity.Notify, output);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }


            return output;
        }

       /// <summary>
       /// Same stored-procedure round trip as GetSearchServer_MSG, using
       /// wr_ManageCommCellProfileOps; failures give an empty string rather than null.
       /// </summary>
       public string SetCommcellProfileReq_MSG(WebReportMsg.CommcellProfileReq reqobject)
       {
            string resp = string.Empty;

            try
            {
                
                var xmlHelper = GetService<IXMLMessageHelperService>();
                string msg = xmlHelper.ConvertToString(reqobject);
                Logger.Write(Severity.Notify, msg);

                WebReportMsg.CommcellProfileResp myresp = DM2WebDB.WebReports.DBLayer.CommServ.GetMsgObjectFromStoredProc<WebReportMsg.CommcellProfileResp>(
                   "wr_ManageCommCellProfileOps",   new object[] { msg });
                resp = xmlHelper.ConvertToString(myresp);
                Logger.Write(Severity.Notify, resp);
            }
            catch(System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return resp;
       }

        /// <summary>
        /// Get list of case based on caseId and caseIdList
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="pageConfig"></param>
        /// <param name="sortDir"></param>
        /// <param name="isExport"></param>
        /// <param name="caseId"></param>
        /// <param name="caseIdList"></param>
        /// <returns></returns>
        public CaseOperation getCaseManagerList(int userId, PagingConfig pageConfig, string sortDir, bool isExport, int caseId, string caseIdList)
        {
            CaseOperation resp = null;
            try
            {
                // The id list arrives URL-encoded and is decoded once; blank input becomes empty.
                if (!String.IsNullOrWhiteSpace(caseIdList))
                {
                    caseIdList = System.Web.HttpUtility.UrlDecode(caseIdList);
                }
                else
                {
                    caseIdList = string.Empty;
                }
                // Enum.IsDefined with a string matches exact member names only, so a differently
                // cased or unknown sortDir keeps pageConfig's current direction. A null pageConfig
                // throws here and lands in the catch.
                if (!string.IsNullOrWhiteSpace(sortDir) && Enum.IsDefined(typeof(SortDir), sortDir))
                {
                    pageConfig.sortDirection = (SortDir)Enum.Parse(typeof(SortDir), sortDir);
                }

                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);

                var caseMgr = new com.pelvevel.biz.CaseManager.CaseManager(userEntity);
                resp = caseMgr.getCaseManagerList(pageConfig, caseId, isExport, caseIdList);
                if (resp != null)
                {
                    // The returned offset echoes the request's paging offset.
                    resp.resultOffset = pageConfig.offset;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                // Building the error response has its own try, so a failure there is only logged
                // and resp may stay null.
                try
                {
                    resp = new CaseOperation();
                    resp.errors = new List<Error>();
                    resp.errors.Add(com.pelvevel.biz.common.utils.AddMsgError(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, ex.Message, "CVWebSvc::getCaseManagerList"));
                }
                catch (Exception ex1)
                {
                    Logger.Write(Severity.Warning, ex1.Message);
                }
            }

            return resp;
        }

        /// <summary>
        /// Ensures basicCaseInfo exists, records the session user as modifier and applies the
        /// default supported agents before the database query; failures are logged and return null.
        /// </summary>
        public CaseInfo getCaseUserClients(CaseInfo inputInfo)
        {
            CaseInfo resp = null;
            try
            {
                if (inputInfo.basicCaseInfo == null)
                {
                    inputInfo.basicCaseInfo = new BasicCaseInfo();
                }
                inputInfo.basicCaseInfo.modifiedBy = new CvEntitiesMsg.UserEntity() { userId = WebSessionUser.userId };
                com.pelvevel.biz.CaseManager.CaseManager.SetDefaultSupportedAgents(inputInfo);
                resp = new DM2WebDB.dmCaseManager().getCaseUserClients(inputInfo);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return resp;
        }

        public CaseClientEntities getClientsOrGroupsApplicableToHold(CaseClientEntities request)
        {
            CaseClientEntities resp = null;
            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                // A null session user throws here and comes back as an error response rather than
                // an exception.
                resp = new DM2WebDB.dmClient().GetClientsOrClientGroupsForCaseManager(request, userEntity.userId);
            }
            catch (System.Exception ex)
            {
                resp = new CaseClientEntities()
                {
                    error = new Error()
                    {
                        errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION
                        ,
                        errLogMessage = ex.Message
                    }
                };
            }
            return resp;
        }

        /// <summary>
        /// Fetches one chunk through _getDownloadFile and packs it into a stream: offset, then
        /// endFile, each in the binary width of its declared type, then the raw data bytes. A chunk
        /// without data yields a null stream.
        /// </summary>
        public Stream DownloadFileStream(ContainerDO.OpenFileReq req)
        {
            Stream streamResponse = null;            
            try
            {
                ContainerDO.OpenFileResp resp = _getDownloadFile(req);

                if (resp != null && resp.fileContent != null && resp.fileContent.data != null && resp.fileContent.data.Length > 0)
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var sw = new BinaryWriter(ms))
                        {
                            sw.Write(resp.fileContent.offset);
                            sw.Write(resp.fileContent.endFile);
                            // BinaryWriter.Write(byte[]) writes the bytes with no length prefix,
                            // so a reader must know the header layout and take the rest as data.
                            sw.Write(resp.fileContent.data);
                            try
                            {                                
                                // ToArray copies the written bytes into a new array, so the
                                // returned stream stays readable after ms is disposed.
                                streamResponse = new MemoryStream(ms.ToArray());
                            }
                            catch (System.OutOfMemoryException exmem)
                            {
                                Logger.Write(Severity.Warning, exmem);
                                Logger.Write(Severity.Warning, "EXCEPTION when using ToArray using GetBuffer");
                                // GetBuffer hands back the existing internal array without
                                // copying; it is used only when the copy runs out of memory.
                                streamResponse = new MemoryStream(ms.GetBuffer());
                            }                            
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return streamResponse;
        }

        /// <summary>
        /// Downloads a file chunk for the session user with auditing off, using the client IP as
        /// download destination. Success is logged only for the first chunk, offset 0, with no
        /// errors or a zero first error code. Failures are logged and return null.
        /// </summary>
        public ContainerDO.OpenFileResp _getDownloadFile(ContainerDO.OpenFileReq req)         {

            ContainerDO.OpenFileResp resp = null;

            try
            {
                int userId = WebSessionUser.userId;
                string downLoadDestination = GetService<IWebSessionInfoService>().ClientIP;

                resp = new com.pelvevel.biz.downloadFile.GetCIFile()
                {
                    needAudit = false,
                    userId = userId,
                    downloadDestination = downLoadDestination
                }
                .getDownloadFile(req);

                if (resp != null && resp.fileContent != null && resp.fileContent.data != null &&
                    resp.fileContent != null && resp.fileContent.offset == 0)
                {
                    if (resp.errList == null || resp.errList.Count == 0 || resp.errList[0].errorCode == 0)
                    {
                        Logger.Write(Severity.Trace, string.Format("Successfully downloaded file [{0}] with size [{1}] by user [{2}].", resp.fileContent.fileName, resp.fileContent.fileSize, WebSessionUser.userId));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            BuildTraceString(resp);

            return resp;
        }
        /// <summary>
        /// Builds a one-line description of the response: file path, chunk fields, data length and
        /// each error.
        /// </summary>
        private string BuildTraceString(ContainerDO.OpenFileResp resp)
        {
            try
            {
                StringBuilder builder = new StringBuilder();

                if (null == resp)
                {
                    builder.AppendFormat("OpenFileResp is null");
                }
                else
                {
                    builder.AppendFormat("OpenFileResp is");
                    builder.AppendFormat(" filePath: {0}", resp.filePath);

                    if (resp.fileContent != null)
                    {
                        builder.AppendFormat(", offset: {0}", resp.fileContent.offset);
                        builder.AppendFormat(", endFile: {0}", resp.fileContent.endFile);
                        if (resp.fileContent.data == null) builder.AppendFormat(", dataLength: 0");
                        else builder.AppendFormat(", dataLength: {0}", resp.fileContent.data.Length);
                        builder.AppendFormat(", requestId: {0}", resp.fileContent.requestId);
                    }

                    // A null errList makes this loop throw; the catch logs it and the fixed text
                    // at the end is returned instead.
                    foreach (var error in resp.errList)
                    {
                        builder.AppendFormat(", errorCode: {0}, errLogMessage:{1} ", error.errorCode, error.errLogMessage);
                    }
                }

                return builder.ToString();
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, "Error while BuildTraceString for OpenFileResp");
                Logger.Write(Severity.Warning, ex);
            }

            return "Sending response as OpenFileResp";
        }

        public ContainerDO.EJobStatus isDownloadComplete(string downloadId)
        {
            // No try here; the status is logged at Warning on every call.
            ContainerDO.EJobStatus isDownloadComplete = new com.pelvevel.biz.restore.DownLoad().GetAndUpdateDownloadStatus(downloadId);
            Logger.Write(Severity.Warning, string.Format("Status [{0}]", isDownloadComplete));
            return isDownloadComplete;
        }

        public ContainerDO.AnalyticsApplicationsResponse GetAnalyticsApplication()
        {
            ContainerDO.AnalyticsApplicationsResponse resp = new ContainerDO.AnalyticsApplicationsResponse();
            try
            {   
                // Without a session user the empty response created above is returned.
                if (WebSessionUser == null)
                {
                   Logger.Write(Severity.Warning, "User information could not be retrieved");
                }
                else
                {
                   resp = new DM2WebDB.dmSecurity().GetAnalyticsApplications(WebSessionUser.userId);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }            
            return resp;
        }

        public ContainerDO.AnalyticsGroupResp GetAnalyticsClients(int siteMode, string clientId)
        {
            ContainerDO.AnalyticsGroupResp resp = null;
            try
            {                
                // Two checks run in order: a session user must exist, and its GUID must resolve to
                // user info; each failure only logs and returns null.
                if (WebSessionUser == null)
                {
                    Logger.Write(Severity.Warning, "User information could not be retrieved");
                }
                else if (_Login.GetUserInfoObject(string.Empty, WebSessionUser.userGUID) == null)
                {
                    Logger.Write(Severity.Warning, string.Format("User information could not be retrieved for userguid [{0}] , clientId [{1}]", WebSessionUser.userGUID, clientId));
                }
                else
                { 
                    FLAHelper flaHelper = new FLAHelper();
                    // Request type 0 and client group "0" are fixed; only siteMode and clientId
                    // vary.
                    resp = flaHelper.getAnalyticsDetails(WebSessionUser.userGUID, siteMode, 0, clientId, "0");
                }
            }
            catch (Exception ex)
            {
                // Any exception returns a response carrying only error 10211, with no message.
                resp = new ContainerDO.AnalyticsGroupResp();
                {
                    ContainerDO.Error AnaErr = new ContainerDO.Error();
                    AnaErr.errorCode = 10211; // ER_CLIENT_CLIENT_GROUP_NOT_AVAILABLE;
                    resp.err = AnaErr;
                }
                Logger.Write(Severity.Warning, ex);
            }            
            return resp;
        }

        public ContainerDO.Error GetAnalyticsEngineByType(string type)
        {
            ContainerDO.Error err = null;
            try
            {
                // Failures are logged and return null.
                err =  com.pelvevel.biz.webanalytics.WebAnalytics.getAnalyticsEngineByType(type, WebSessionUser.userId);                
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return err;
        }

        public ContainerDO.AnalyticsGroupResp GetAnalyticsGroups(int siteMode, int analyticsReqType, string clientGrpId)
        {
            string logMsg = string.Format("Input: siteMode [{0}], analyticsReqType [{1}] , clientGrpId [{2}]",
                                               siteMode, analyticsReqType, clientGrpId);

            Logger.Write(Severity.Debug, logMsg);


            // No try here, so exceptions reach the caller; a missing session user gives null.
            if (WebSessionUser == null)
            {
                Logger.Write(Severity.Warning, "User information could not be retrieved");
                return null;
            }

            FLAHelper flaHelper = new FLAHelper();
            return flaHelper.getAnalyticsDetails(WebSessionUser.userGUID, siteMode, analyticsReqType, "0", clientGrpId);
        }

        public ContainerDO.AnalyticsGroupResp GetAnalyticsGroupsMultiCS(int analyticsReqType, IWebSessionInfoService webSessionInfo)
        {
            string logMsg = string.Empty;

            logMsg = string.Format("Input: analyticsReqType [{0}]", analyticsReqType);

            Logger.Write(Severity.Debug, logMsg);

            // this api doesnt need client guid, due to multiple CS , a seperate api is written to call all CS's for 
            // storagepool , library and retention analytical data
            string token = webSessionInfo.Token;


            ContainerDO.AnalyticsGroupResp resp = null;
            if (WebSessionUser == null)
            {
                Logger.Write(Severity.Warning, "User information could not be retrieved");
                return null;
            }

            FLAHelper flaHelper = new FLAHelper();
            // Per-server groups are fetched first, then the local details with site mode 0; when
            // the per-server map exists, GetAggregatedClientGrpResp merges it into the local
            // response.
            Dictionary<string, ContainerDO.AnalyticsGroup> analyticsGroupMultiCS = flaHelper.GetAnalyticsGroupMultiCS(WebSessionUser.userId, token, analyticsReqType);
            resp = flaHelper.getAnalyticsDetails(WebSessionUser.userGUID, 0, analyticsReqType, "0", "0");

            if (analyticsGroupMultiCS != null)
            {
                flaHelper.GetAggregatedClientGrpResp(analyticsGroupMultiCS, resp, WebSessionUser.userId, token, analyticsReqType);
            }

            return resp;
        }

        /// <summary>
        /// Combines statistics from two sources: FLA aggregated data fetched with the session token
        /// from the XML-encoded request, and the local search from processSearchRequest. Remote
        /// results are folded into the local response, whose totals then add both sides.
        /// </summary>
        public CVSearchResp GetFLAAggregates(CVSearchReq req, IWebSessionInfoService webSessionInfo)
        {
            string token = webSessionInfo.Token;

            FLAHelper flaHelper = new FLAHelper();

            XmlManagedMsg.XMLEncoder encoder = new XMLEncoder();
            // SetNoIndent makes encodeObject emit the XML without indentation.
            encoder.SetNoIndent();
            string xmlString = encoder.encodeObject(req);

            CVSearchResp resp = flaHelper.GetFLAAggregatedData(WebSessionUser.userId, token,
                                                        xmlString);
            
            // after this from all index based CS, from stored procs.
            CVSearchResp fbResp = processSearchRequest(req);

            if (resp != null)
            {
                // Client group Stats will hold aggreagated values of both DB search and GalaxySearch. 
                Dictionary<Tuple<string, string>, object> ClientGrpStats_Dict = new Dictionary<Tuple<string, string>, object>();
                //Gallary and turbo items (groups) Stats
                Dictionary<string, databrowseMsg.StatsGroup> GroupItemStats_Dict = new Dictionary<string, databrowseMsg.StatsGroup>();
                //Total Backedup items stats for files and emails
                Dictionary<string, databrowseMsg.Stats> StatsResult_Dict = new Dictionary<string, databrowseMsg.Stats>();

                // build the ClientGrpStatsDict from DB results received
                flaHelper.BuildSearchStatsDict(resp, ClientGrpStats_Dict);
                // The three dictionaries are filled from the remote response only, then merged
                // with fbResp by Aggregate.
                flaHelper.BuildGroupItemStatsDict(resp, GroupItemStats_Dict);
                flaHelper.BuildStatsResultDict(resp, StatsResult_Dict);

                // this will aggregate all 3 results together 
                flaHelper.Aggregate(ClientGrpStats_Dict, GroupItemStats_Dict, StatsResult_Dict, fbResp);

                // Example: 100 local hits and 40 remote give 140; a remote response without
                // processing info adds 0. When resp is null the local response is returned
                // unchanged.
                fbResp.proccessingInfo.totalHits = fbResp.proccessingInfo.totalHits + ((resp.proccessingInfo != null) ? resp.proccessingInfo.totalHits : 0);
                fbResp.proccessingInfo.totalSize = fbResp.proccessingInfo.totalSize + ((resp.proccessingInfo != null) ? resp.proccessingInfo.totalSize : 0);
            }
            return fbResp;
        }

        /// <summary>
        /// Lists the session user's export-set items and refreshes each item's download status.
        /// </summary>
        public ContainerDO.GetContainerItemResp GetAnalyticsExportItems(ContainerDO.GetContainerItemReq containerItemReq, IWebSessionInfoService webSessionInfo)
        {
            var downloadResp = new ContainerDO.GetContainerItemResp();
            var req = containerItemReq;
            ContainerDO.Error err = null;
            string errorLogMsg = string.Empty;
            try
            {
                if (WebSessionUser != null && !string.IsNullOrEmpty(WebSessionUser.userGUID))
                {
                    // The request is normalized first; the user GUID is then set from the session
                    // and the container GUID from that user's export set, overriding what the
                    // caller sent.
                    ExportSearchResultsHelper.NormalizeContainerItemRequest(req);
                    req.containerOpReq.userGuid = WebSessionUser.userGUID;
                    // An empty GUID means the user has no export set, reported as 3018.
                    var expSetGuid = new com.pelvevel.biz.container.type.AsyncExportSet().GetContainerGuid(WebSessionUser.userGUID);
                    if (!string.IsNullOrEmpty(expSetGuid))
                    {
                        req.containerOpReq.container.containerGuid = expSetGuid;
                        downloadResp = new com.pelvevel.biz.container.ContainerManagement().GetItems(req);
                        if (downloadResp?.downloadItems != null && downloadResp.downloadItems.items != null)
                        {
                            com.pelvevel.biz.restore.DownLoad dwnload = new com.pelvevel.biz.restore.DownLoad();
                            foreach (var downloadItem in downloadResp.downloadItems.items)
                            {
                                // Statuses are refreshed one item at a time through
                                // DownLoad.GetAndUpdateDownloadStatus and stored as integers.
                                downloadItem.status = (int)dwnload.GetAndUpdateDownloadStatus(downloadItem.downLoadID);
                            }
                        }
                    }
                    else
                    {
                        err = new ContainerDO.Error() { errorCode = 3018, errLogMessage = "Container not found" };
                        errorLogMsg = string.Format("Container not found for user:[{0}] userGUID:[{1}]", WebSessionUser.userName, WebSessionUser.userGUID);
                        Logger.Write(Severity.Warning, errorLogMsg);
                    }
                }
                else
                {
                    err = new ContainerDO.Error { errorCode = 1137, errLogMessage = "Logged in user information not found" };
                    Logger.Write(Severity.Warning, "Looged in user information not found");
                }
            }
            catch (Exception ex)
            {
                // A null request is reported as INVALID_INPUT, any other failure as
                // UNKNOWN_EXCEPTION.
                err = req != null
                    ? new ContainerDO.Error { errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, errLogMessage = "Operation failed due to unknown exception" }
                    : new ContainerDO.Error { errorCode = COMMON_ERROR_CODES.INVALID_INPUT, errLogMessage = "Invalid input provided" };
                Logger.Write(Severity.Warning, ex);
            }
            finally
            {
                // The finally guarantees a non-null response and, when an error was set, replaces
                // errList with that single error.
                if(downloadResp == null)
                {
                    downloadResp = new ContainerDO.GetContainerItemResp();
                }
                if(err != null)
                {
                    downloadResp.errList = new List<ContainerDO.Error>() { err };
                }                
            }

            return downloadResp;

        }

        public ContainerDO.TimeZoneList GetCommServTimeZones()
        {
            // Stays null when the time-zone query fails.
            ContainerDO.TimeZoneList tzl = null;
            try
            {
                tzl = new DM2WebDB.dmTimeZone().GetListOfTimeZones();
            }
            catch(Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return tzl;
        }

        public DM2ContentIndexingMsg.CVSearchResp GetStatistics(DM2ContentIndexingMsg.CVSearchReq searchReq)
        {
            DM2ContentIndexingMsg.CVSearchResp resp = null;
            try
            {
                if (searchReq != null)
                {
                    // searchReq.ToString() is logged as is; what it prints depends on the message
                    // type.
                    Logger.Write(Severity.Notify, "Request serialized into search object: [" + searchReq.ToString() + "]");
                    resp = new SearchImpl().GetStatistics(searchReq);                    

                    long totalHits = 0;
                    long totalSize = 0;

                    if (resp != null)
                    {
                        if (resp.proccessingInfo != null)
                        {
                            totalHits = resp.proccessingInfo.totalHits;
                            totalSize = resp.proccessingInfo.totalSize;
                            Logger.Write(Severity.Notify, string.Format("Search completed, number of hits: [{0}], TotalSize [{1}]",
                                resp.proccessingInfo.totalHits.ToString(),
                                totalSize.ToString()));
                        }
                        // Raw query, query id and engine id are blanked, and processing info is
                        // rebuilt with hits and size only, dropping its other fields; without
                        // processing info both totals are 0.
                        resp.rawQuery = string.Empty; // No need to pass this in response to end user
                        resp.queryId = string.Empty;
                        resp.engineid = string.Empty;
                        resp.proccessingInfo = new GProcessingInfo();
                        resp.proccessingInfo.totalHits = totalHits;
                        resp.proccessingInfo.totalSize = totalSize;                        

                        Logger.Write(Severity.Info, "Search response received with items populated. Going to serialize..");
                    }
                } 
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return resp;

        }    

    /// <summary>
    /// Fills suggestedStrings for prefix from the general suggestion search; on failure the object
    /// returns with only originalString set.
    /// </summary>
    public KeywordSuggestion GetSearchSuggestions(string prefix, string userName, int siteMode, string cloudID,
            int? subclient = null)
        {
            SearchImpl searchImpl = new SearchImpl();
            KeywordSuggestion suggestion = new KeywordSuggestion();
            try
            {
                suggestion.originalString = prefix;
                suggestion.suggestedStrings = searchImpl.SearchSuggestions(prefix, userName, siteMode, null, cloudID, subclient);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return suggestion;
        }

        public KeywordSuggestion GetSearchSuggestionsForField(string fieldName, string prefix, string userName, 
            int siteMode, string cloudID, int? subclient = null)
        {
            SearchImpl searchImpl = new SearchImpl();
            KeywordSuggestion suggestion = new KeywordSuggestion();
            try
            {
                suggestion.originalString = prefix;
                // An empty or null field name uses the general suggestions; otherwise the
                // field-specific overload returns a whole new object.
                if (fieldName == null || fieldName.Length == 0)
                    suggestion.suggestedStrings = searchImpl.SearchSuggestions(prefix, userName, siteMode, null, cloudID, subclient);
                else
                {
                    // findAny comes from the query string, not from the method arguments, and
                    // defaults to false.
                    bool findAny = GetBooleanQueryParam("findAny", false);
                    suggestion = searchImpl.SearchSuggestions(fieldName, prefix, userName, siteMode, null, cloudID, findAny, subclient);
                    // The prefix is set again because the returned object replaced the one filled
                    // above.
                    suggestion.originalString = prefix;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return suggestion;
        }

        /// <summary>
        /// This and the neighbouring web analytics lookups (site data, sites, title, view-only
        /// user) delegate to WebAnalytics and return null after logging any exception.
        /// </summary>
        public WebAnalyticsDO.WARegisterSiteData GetWADomains(string guid)
        {
            WebAnalyticsDO.WARegisterSiteData webAnalyticsData = null;
            try
            {
                webAnalyticsData = new WebAnalytics().getDomains(guid);
            }
            catch(Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return webAnalyticsData;
        }

        /// <summary>
        /// Forwards a form-encoded request body to a remote query handler by GET, carrying the JSON
        /// payload in the query string.
        /// </summary>
        public ContainerDO.Error GetWAReports(Stream requestMsg)
        {
            string port = string.Empty;
            string handlerPath = "queryHandler/";
            ContainerDO.Error error = null;
            try
            {
                String endUrl = String.Empty;

                StreamReader reader = new StreamReader(requestMsg);
                string textMsg = reader.ReadToEnd();

                NameValueCollection param = System.Web.HttpUtility.ParseQueryString(textMsg);

                String data = param["data"];
                String siteId = param["id"];
                String methodName = param["methodName"];
                String dataTable = param["dataTable"];
                String getUrl = string.Empty;

                // The second ref output, held in port here, is placed directly before the handler
                // path.
                string encryptedHtmlUrl = new WebAnalytics().getMAUrlAndClientName(siteId, ref endUrl, ref port);
                
                // Example: data {"a":1} is sent as ?_json=%7b%22a%22%3a1%7d; HttpUtility.UrlEncode
                // writes spaces as '+', while the method segment uses Uri.EscapeDataString, which
                // writes %20. datatable is appended only when present.
                if (dataTable == null)
                    getUrl = encryptedHtmlUrl + port + handlerPath + Uri.EscapeDataString(methodName ?? string.Empty) + "?_json=" + System.Web.HttpUtility.UrlEncode(data);
                else
                    getUrl = encryptedHtmlUrl + port + handlerPath + Uri.EscapeDataString(methodName ?? string.Empty) + "?_json=" + System.Web.HttpUtility.UrlEncode(data) + "&datatable=" + System.Web.HttpUtility.UrlEncode(dataTable);

                // Both the base URL and the full URL go to DoGet, with endUrl passed by ref.
                error = WebAnalytics.DoGet(encryptedHtmlUrl, getUrl, ref endUrl);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return error;
        }

        public WebAnalyticsDO.WARegisterSiteData GetWASiteData(string guid)
        {
            WebAnalyticsDO.WARegisterSiteData webAnalyticsData = null;
            try
            {
                webAnalyticsData = new WebAnalytics().getSiteData(guid);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return webAnalyticsData;
        }
        public WebAnalyticsDO.WARegisteredSitesResp GetWASites(string email, int userID)
        {
            WebAnalyticsDO.WARegisteredSitesResp sites = null;
            try
            {
                sites = new WebAnalytics().getSites(email, userID);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }


            return sites;
        }

        public WebAnalyticsDO.WARegisterSiteData GetWASiteTitle(string guid, string email, int userID)
        {
            WebAnalyticsDO.WARegisterSiteData webAnalyticsData = null;
            try
            {
                webAnalyticsData = new WebAnalytics().getSiteTitle(guid, email, userID);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return webAnalyticsData;
        }

        public WebAnalyticsDO.WARegisterSiteData GetWAViewOnlyUser(string GUID)
        {
            WebAnalyticsDO.WARegisterSiteData webAnalyticsData = null;
            try
            {
                webAnalyticsData = new WebAnalytics().getViewOnlyUser(GUID);

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);

            }
            return webAnalyticsData;
        }

        /// <summary>
        /// entityType is cast to EntityType without checks. Without a session user an empty
        /// permission list is returned; an empty permission list from the database is logged and
        /// still returned.
        /// </summary>
        public AppMsg.PermissionList GetUserPermissionsOnEntity(int entityType, int entityId)
        {
            AppMsg.PermissionList permissionslist = new AppMsg.PermissionList();

            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                if (userEntity == null)
                {
                    Logger.Write(Severity.Warning, "User information could not be retrieved");
                }
                else
                {
                    permissionslist = new DM2WebDB.dmSecurity().GetUserPermissionsOnEntity(userEntity.userId, (CvEntitiesMsg.EntityType)entityType, entityId);
                    if (permissionslist != null)
                    {
                        if (permissionslist.permissions == null || permissionslist.permissions.Count == 0)
                            Logger.Write(Severity.Warning, string.Format("No permission found for the userName={0},  entityType ={1}, entityId ={2}", userEntity.userName, entityType, entityId));
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return permissionslist;
        }

        public ContainerDO.GetAllUserAndGroupListResp GetComplianceUsersAndGroups(ContainerDO.GetAllUserAndGroupListReq request)
        {
            string CLASS_NAME = "CVWebSvc::GetComplianceUsersAndGroups";
            ContainerDO.GetAllUserAndGroupListResp resp = null;
            try
            {
                if (request != null)
                {
                    CvEntitiesMsg.UserEntity userEntity;
                    GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);

                    request.user = new ContainerDO.UserInfo()
                    {
                        userGuid = userEntity.userGUID,
                        userName = userEntity.userName
                    };
                }
                else
                {
                    // A null request gets an INVALID_INPUT response, and the ?? below then skips
                    // the business call.
                    resp = new ContainerDO.GetAllUserAndGroupListResp()
                    {
                        errlist = new List<ContainerDO.Error>()
                        {
                            new ContainerDO.Error()
                            {
                                errorCode = COMMON_ERROR_CODES.INVALID_INPUT,
                                errLogMessage = "Invalid input received.. Input must be XML of type GetAllUserAndGroupListResp."
                            }
                        }
                    };
                }
                resp = resp ?? new com.pelvevel.biz.container.ContainerManagement().getUserAndGroupsForSharing(request, ContainerDO.SiteMode.Compliance);
            }
            catch (System.Exception ex)
            {
                if (resp == null)
                {
                    resp = new ContainerDO.GetAllUserAndGroupListResp();
                }
                // On failure errlist is replaced, not appended, with one UNKNOWN_EXCEPTION entry
                // tagged with CLASS_NAME.
                resp.errlist = new List<ContainerDO.Error>();
                resp.errlist.Add(com.pelvevel.biz.common.utils.AddError(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, ex.Message, CLASS_NAME));
            }
            return resp;
        }

        /// <summary>
        /// Chooses the download manager: no webconsoleData gives ComplianceDownloadManager, mode
        /// Default gives DM2DownloadManager for the user, mode EmailXML gives
        /// EmailXMLDownloadManager, and any other mode returns null.
        /// </summary>
        private com.pelvevel.biz.restore.DownloadManager CreateDownloadManager(ContainerDO.DownloadRequest downloadReq, CvEntitiesMsg.UserEntity userEntity)
        {
            com.pelvevel.biz.restore.DownloadManager downloadImpl = null;
            if (downloadReq.webconsoleData == null)
            {
                downloadImpl = new com.pelvevel.biz.restore.ComplianceDownloadManager();                
            }
            //Download Manager returning DownloadResp, WebConsole returning string
            else if (downloadReq.webconsoleData.webconsoleDownloadMode == ContainerDO.WebConsoleDownloadMode.Default)
            {
                downloadImpl = new com.pelvevel.biz.Ediscovery.DM2DownloadManager(userEntity);                
            }
            else if (downloadReq.webconsoleData.webconsoleDownloadMode == ContainerDO.WebConsoleDownloadMode.EmailXML)
            {
                downloadImpl = new com.pelvevel.biz.restore.EmailXMLDownloadManager();
            }

            return downloadImpl;
        }

        public ContainerDO.DownloadResp Download(ContainerDO.DownloadRequest req)
        {
            ContainerDO.DownloadResp downloadResp = null;
            try
            {
                // An empty item list is rejected with a plain Exception that is only logged, so
                // the caller gets null.
                if (req == null || req.listOfItems == null || req.listOfItems.resultItem == null || req.listOfItems.resultItem.Count <= 0)
                    throw new System.Exception("Invalid input");

                CvEntitiesMsg.UserEntity userEntity = null;
                WebSessionInfo.GetLoggedInUserInfo(out userEntity);

                com.pelvevel.biz.restore.DownloadManager downloadImpl = CreateDownloadManager(req, userEntity);

                // A null manager from CreateDownloadManager, or a null session user, throws here
                // and also ends in a null result.
                downloadResp = downloadImpl.Download(req, userEntity.userGUID);

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return downloadResp;
        }

        /// <summary>
        /// EnableInheritance, EraseByQuery and the other one-line delegations below pass straight
        /// to SearchImpl with no handling, so exceptions reach the caller.
        /// </summary>
        public AppMsg.GenericResp EnableInheritance(AppMsg.CVCentralIndexItemReq itemReq)
        {
            SearchImpl searchImpl = new SearchImpl();
            return searchImpl.EnableInheritance(itemReq);
        }


		public AppMsg.GenericResp EraseByQuery(CVSearchReq eraseReq)
		{
			SearchImpl searchImpl = new SearchImpl();
			return searchImpl.EraseByQuery(eraseReq);
		}

		/// <summary>
		/// Erases mail or files for an end user, choosing a path by app type. The 137 path allows
		/// only USER mailboxes and deletes through EraseDocumentsNewAgentEmail. The other path
		/// needs the email erase setting at 1, browse paths, positive client and app type, and app
		/// type 54, then sends a browse request built for erase to the indexing layer and copies
		/// its errors.
		/// </summary>
		public CVSimpleSearchResp EraseDocs(CVSearchGroup searchGroup)
        {
            int directoryID = 0, domainID = 0, clientId = 0;
            CVSimpleSearchResp resp = new CVSimpleSearchResp();
            try
            {
                // The app type lands in domainID, along with directory and client ids, all read
                // from the search group.
                EraseHelper.ExtractClientInfo(searchGroup, out domainID, out directoryID, out clientId);
                // When domainID already equals 137, the subclient lookup is skipped through
                // short-circuit evaluation.
                if (domainID == 137 || new DM2WebDB.dmClient().GetAppTypeForSubClient(clientId) == 137)
                {
                    Logger.Write(Severity.Trace, "Erase request received to delete new agent mails ");
                    
                    IdaMsg.MailboxType? mailBoxType = new DM2WebDB.dmClient().GetVirtualExchangeMailBoxType(clientId);

                    // A missing mailbox type counts as not USER and is refused like a journal
                    // mailbox with 10354.
                    if (mailBoxType.HasValue && mailBoxType.Value == IdaMsg.MailboxType.USER)
                    {
                        resp = EraseDocumentsNewAgentEmail(searchGroup, clientId);
                    }
                    else
                    {
                        string errLogMsg = "Cannot perform end user erase for journal mailbox";
                        Logger.Write(Severity.Warning, errLogMsg);

                        EraseHelper.AddEraseError(resp, 10354, errLogMsg);
                    }
                }
                else
                {
                    Logger.Write(Severity.Trace, "Erase request received to delete classic agent mails");

                    object val = new DM2WebDB.dmGlobalParam().GetGlobalParam(Constants.ENABLE_EMAIL_END_USER_ERASE);
                    // A missing or non-1 setting refuses the request with 10351.
                    if (val != null && Convert.ToInt32(val) == 1)
                    {
                        System.Collections.Generic.List<databrowseMsg.BrowsePath> filterPaths = EraseHelper.ExtractFilesToErase(searchGroup);

                        if (filterPaths != null && filterPaths.Count > 0)
                        {
                            if (clientId > 0 && domainID > 0)
                            {
                                if (domainID == 54)
                                {
                                    databrowseMsg.BrowseRequest request = EraseHelper.CreateBrowseRequestForErase(directoryID, clientId, domainID, filterPaths);
                                    string req = com.pelvevel.biz.common.utils.EncodeWrapper(request);
                                    Logger.Write(Severity.Debug, string.Format("Databrowse request sent to indexing layer: [{0}]", req));
                                    databrowseMsg.BrowseResponseList lresp = new CVBrowse().DoBrowse(request, true, true);
                                    if (lresp != null)
                                    {
                                        string respString = com.pelvevel.biz.common.utils.EncodeWrapper(lresp);
                                        // Errors in the browse response are copied into resp; a
                                        // null browse response is only logged and returns resp
                                        // without errors.
                                        EraseHelper.ProcessBrowseRespErrors(lresp, resp);
                                        Logger.Write(Severity.Debug, string.Format("Databrowse response received from indexing layer: [{0}]", respString));
                                    }
                                    else
                                    {
                                        Logger.Write(Severity.Warning, "BrowseResponse returned by indexing layer is null/empty");
                                    }
                                }
                                else
                                {
                                    string errLogMsg = string.Format("Cannot perform end user erase for appType:[{0}]", domainID);
                                    EraseHelper.AddEraseError(resp, 10354, errLogMsg);
                                    Logger.Write(Severity.Warning, errLogMsg);
                                }
                            }
                            else
                            {
                                string errLogMsg = "SubclientId/AppType not provided. Cannot continue further";
                                EraseHelper.AddEraseError(resp, 3006, errLogMsg);
                                Logger.Write(Severity.Warning, errLogMsg);
                            }
                        }
                        else
                        {
                            string errLogMsg = "No search filter provided. Cannot continue further";
                            EraseHelper.AddEraseError(resp, 3009, errLogMsg);
                            Logger.Write(Severity.Warning, errLogMsg);
                        }
                    }
                    else
                    {
                        string errLogMsg = "End user erase feature not enabled on CommServer";
                        EraseHelper.AddEraseError(resp, 10351, errLogMsg);
                        Logger.Write(Severity.Warning, errLogMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, not the stack.
                Logger.Write(Severity.Warning, ex.Message);
                EraseHelper.AddEraseError(resp, COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, "Unknown server exception occurred");
            }
            return resp;
        }

        public AppMsg.CVCentralIndexItemResp GetAllNodes(AppMsg.CVCentralIndexItemReq req, string mapParentField, string mapChildField,
            bool includeCurrentItem, bool topToBottom, bool includeDeletedItems)
        {
            SearchImpl searchImpl = new SearchImpl();
            return searchImpl.GetAllNodes(req, mapParentField, mapChildField, includeCurrentItem, topToBottom, includeDeletedItems);
        }

        public string GetAllCIStates()
        {
            com.pelvevel.biz.search.SearchWrapper searchWrapper = new com.pelvevel.biz.search.SearchWrapper();
            return searchWrapper.GetCIState(CIResultType.CIGlobalState);
        }

        public CVSearchResp GetDataForFolder(string user, int mode, string folder, int start, int rows)
        {
            SearchImpl searchImpl = new SearchImpl();
            return searchImpl.GetDataForFolder(user, mode, folder, start, rows);
        }

        public BrowseData GetFolders(string loginName, int mode, string root, string delegateName)
        {
            SearchImpl searchImpl = new SearchImpl();
            return searchImpl.GetFolders(loginName, mode, root, delegateName);
        }

        public BrowseData GetFoldersWithDelegates(string loginName, int mode, string root)
        {
            SearchImpl searchImpl = new SearchImpl();
            // Double quotes are trimmed from both ends of the login name, so a name sent wrapped
            // in quotes is used bare; the query is fixed to "*" and FOLDER.
            loginName = loginName.Trim(new char[] { '\"' }); ;
            return searchImpl.BrowseFolderDataWithDelegates("*", BrowseEntityType.FOLDER, root, loginName, mode, null);
        }

        public AppMsg.IndexBasedCIResp IndexContentForEdge(AppMsg.CVCentralIndexItemReq itemList)
        {
            return (new com.pelvevel.biz.com.pelvevel.biz.CentralIndex.IndexBasedCI(Pelvevel.InfoRetrieval.Constants.CIEngineRole.EdgeRole)).IndexContent(itemList);
        }

        public AppMsg.GenericResp InsertExtents(AppMsg.CVCentralIndexItemReq indexItems)
        {
            SearchImpl searchImpl = new SearchImpl();
            return searchImpl.InsertExtents(indexItems);
        }

        public AppMsg.GenericResp InsertNewItems(AppMsg.CVCentralIndexItemReq indexItems)
        {
            SearchImpl searchImpl = new SearchImpl();
            return searchImpl.InsertNewItems(indexItems, true);
        }

        /// <summary>
        /// This method is responsible for performing case operations
        /// </summary>
        /// <param name="caseOpReq"></param>
        /// <returns></returns>
        public CaseOperation PerformCaseOperation(CaseOperation caseOpReq)
        {
            string logMsg = string.Empty;
            CaseOperation response = new CaseOperation();
            try
            {
                Logger.Write(Severity.Info, "Got case operation request");
                // The full request is serialized to XML for the Debug log.
                Logger.Write(Severity.Debug, "Case operation request: [" + XMLHelper.ConvertToString(caseOpReq) + "]");
                List<BasicCaseInfo> custodianList = null;

                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);

                var caseBiz = new com.pelvevel.biz.CaseManager.CaseManager(userEntity);
                //Delegate to Business Layer
                response = caseBiz.PerformCaseOperation(caseOpReq, new DM2WebLib.HandleXMLReqInterface(new Helper().HandleXMLRequest), out custodianList);
                //send notificationmail to custodian about adding to the case
                if (null != custodianList && custodianList.Count > 0)
                {
                    // custodianList comes back through the out parameter of the business call; a
                    // mail failure only logs, and the operation's response is still returned.
                    if (!sendMail(custodianList))
                    {
                        Logger.Write(Severity.Info, "Fail to send Custodian Alert mail");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed and the empty CaseOperation created at the start is
                // returned.
                Logger.Write(Severity.Warning, ex);
            }
            return response;
        }

        /// <summary>
        /// Reads the disable flag from the cache, falling back to global parameter
        /// DisableCustodianAlert and caching what it finds. bool.TryParse resets its out value to
        /// false on failure, which shapes the result: nothing cached and no parameter gives true,
        /// alerts off; a parameter of "False" or "0" gives false, alerts on.
        /// </summary>
        private static bool isCustodianAlertDisabled()
        {
            bool bDisabled = true;
            object data = DM2WebLib.DM2Cache.CacheImpl.Get("CaseManagerCustodianAlertStatus");

            // An unparsable cached value has already set bDisabled to false before the database is
            // consulted, so a missing parameter then leaves false rather than the initial true.
            if (null == data || false == bool.TryParse(data.ToString(), out bDisabled))
            {
                DM2WebDB.dmGlobalParam dbObj = new DM2WebDB.dmGlobalParam();
                data = dbObj.GetGlobalParam("DisableCustodianAlert");
                if (null != data)
                {
                    bool.TryParse(data.ToString(), out bDisabled);
                }

                // The resolved value is cached so later calls skip the database.
                DM2WebLib.DM2Cache.CacheImpl.Add("CaseManagerCustodianAlertStatus", bDisabled);

                DM2WebLib.EvDebugDM2Wrapper evDebugObj = com.pelvevel.biz.legacy.GlobalInitializer.getLogger();
                evDebugObj.DebugLvl("isCustodianAlertDisabled", 3, "Custodian Alert disabled status:[{0}]", new object[] { bDisabled.ToString() });
            }
            else
            {
                // Parses the cached value again; the result matches the test above.
                bool.TryParse(data.ToString(), out bDisabled);
            }

            return bDisabled;
        }

        /// <summary>
        /// Loads the alert template from the cache or global parameter CustodianAlertContent. A
        /// null or empty cached value counts as a miss, so when the parameter is absent the empty
        /// string is cached and the database is read again on each call.
        /// </summary>
        private static string GetCustodianAlertContent()
        {
            string strAlertContent = "";
            object data = DM2WebLib.DM2Cache.CacheImpl.Get("CaseManagerCustodianAlertContent");

            if (null == data || string.IsNullOrEmpty(data.ToString()))
            {
                DM2WebDB.dmGlobalParam dbObj = new DM2WebDB.dmGlobalParam();
                data = dbObj.GetGlobalParam("CustodianAlertContent");
                if (null != data)
                {
                    strAlertContent = data.ToString();
                }

                DM2WebLib.DM2Cache.CacheImpl.Add("CaseManagerCustodianAlertContent", strAlertContent);
            }
            else
            {
                strAlertContent = data.ToString();
            }

            return strAlertContent;
        }

        /// <summary>
        /// Same cache-then-parameter lookup for the sender address from EVSMTPSender; a missing
        /// parameter yields null, and a null or empty cached value again triggers a database read.
        /// </summary>
        private static string GetCustodianAlertSender()
        {
            string strAlertSender = null;
            object data = DM2WebLib.DM2Cache.CacheImpl.Get("CaseManagerCustodianAlertSender");

            if (null == data || string.IsNullOrEmpty(data.ToString()))
            {
                DM2WebDB.dmGlobalParam dbObj = new DM2WebDB.dmGlobalParam();
                data = dbObj.GetGlobalParam("EVSMTPSender");
                if (null != data)
                {
                    strAlertSender = data.ToString();
                }

                DM2WebLib.DM2Cache.CacheImpl.Add("CaseManagerCustodianAlertSender", strAlertSender);
            }
            else
            {
                strAlertSender = data.ToString();
            }

            return strAlertSender;
        }

        /// <summary>
        /// This methos responsible for sending mail to custodian regarding adding/removing from case
        /// </summary>
        /// <param name="custodianList"></param>
        /// <returns></returns>
        public bool sendMail(List<BasicCaseInfo> custodianList)
        {
            DM2WebLib.EvDebugDM2Wrapper evDebugObj = com.pelvevel.biz.legacy.GlobalInitializer.getLogger();
            int retvalue = 0;
            string output = "";
            try
            {
                // When alerts are disabled the method reports success without sending.
                if (isCustodianAlertDisabled())
                {
                    evDebugObj.DebugLvl("CaseManager::sendMail", 1, "Case Manager custodian alert is disabled");
                    return true;
                }

                // One EmailInfo is reused for all entries; only body and toEmail change per entry.
                AppMsg.EmailInfo emailInfo = new AppMsg.EmailInfo();
                emailInfo.isInline = false;
                emailInfo.isHTML = true;
                emailInfo.subject = "Case Manager Custodian Alert";
                emailInfo.fromEmail = new AppMsg.Email()
                {
                    displayName = "Administrator",
                    emailAddress = GetCustodianAlertSender()
                };
                // Replies go to the same sender entry.
                emailInfo.replyTo = emailInfo.fromEmail;

                string strMsgContent = GetCustodianAlertContent();
                GALLANIX.WebServer.Handlers.Common.EmailHelper emailHelper = new GALLANIX.WebServer.Handlers.Common.EmailHelper();
                foreach (BasicCaseInfo csrObj in custodianList)
                {
                    StringBuilder sb = new StringBuilder();
                    // Only ACTIVE and REMOVE statuses get a sentence; any other status inserts an
                    // empty string into the template.
                    if (csrObj.status == CaseStatus.ACTIVE)
                    {
                        sb.AppendFormat("You have been successfully added as custodian to case [{0}]", csrObj.caseName);
                    }
                    else if (csrObj.status == CaseStatus.REMOVE)
                    {
                        sb.AppendFormat("You have been successfully removed as custodian from case [{0}]", csrObj.caseName);
                    }

                    // The template must contain $MESSAGE_CONTENT for the status sentence to
                    // appear; without it Replace leaves the template unchanged.
                    emailInfo.body = strMsgContent.Replace("$MESSAGE_CONTENT", sb.ToString());

                    emailInfo.toEmail = null;
                    // Recipients are looked up from the entry's caseCreatedBy user name, or from
                    // null when that is missing.
                    emailInfo.toEmail = GALLANIX.WebServer.Handlers.Common.EmailHelper.GetEmailList(csrObj.caseCreatedBy != null ? csrObj.caseCreatedBy.userName :null);
                    // Entries whose first address is blank are skipped and do not count as
                    // failures.
                    if (!string.IsNullOrWhiteSpace(emailInfo.toEmail?[0]?.emailAddress))
                    {
                        retvalue = emailHelper.sendMail(emailInfo, out output);
                        if (0 != retvalue)
                        {
                            evDebugObj.DebugLvl("CaseManager::sendMail", 1, "sendMail failed for user [{0}] with error [{1}]", new object[] { csrObj.caseCreatedBy.userName, output });
                        }
                    }
                }
                // retvalue holds only the last attempted send, so the result is true when that
                // send returned 0 or when no send was attempted.
                return (retvalue == 0);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            // Reached only after an exception.
            return false;
        } 
        /// <summary>
        /// This methos is responsible for scheduling a case job from Case manager
        /// </summary>
        /// <param name="caseId"></param>
        /// <returns></returns>
        public JobStatusResponse SubmitJobForCase(int caseId, string appTypes)
        {
            JobStatusResponse resp = null;
            try
            {
                // appTypes arrives URL-encoded and is decoded before reaching CaseManager.runJob.
                appTypes = System.Web.HttpUtility.UrlDecode(appTypes);
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                var caseBiz = new com.pelvevel.biz.CaseManager.CaseManager(userEntity);
                resp = caseBiz.runJob(caseId, appTypes, new DM2WebLib.HandleXMLReqInterface(new Helper().HandleXMLRequest));
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                // Failures become a response with a single UNKNOWN_EXCEPTION entry.
                resp = new JobStatusResponse()
                {
                    errList = new Error[]
                    {
                        new Error
                        {
                            errLogMessage = ex.Message,
                            errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION
                        }
                    }.ToList()
                };
            }
            return resp;
        }
        /// <summary>
        /// Get list of domains
        /// </summary>
        /// <returns></returns>
        public GetLogonListResp getActiveDirectoryAndCommCellDomains()
        {
            // Requests compliance-mode logon domains and keeps those flagged isCS or whose
            // serviceType is Directory; failures yield the empty list.
            GetLogonListResp resp = new GetLogonListResp();
            GetLogonListResp domainList = new GetLogonListResp();
            domainList.domains = new List<DomainInfo>();
            
            try
            {
                GetLogonListReq req = new GetLogonListReq();
                req.mode = SiteMode.Compliance;
                resp = new _Login().GetDomains(req);
                if (resp != null && resp.domains != null && resp.domains.Count > 0)
                {
                    foreach(var item in resp.domains)
                    {
                        // Example: of three domains, one with isCS true, one of Directory service
                        // type and one neither, the first two are kept.
                        if ((item != null && item.isCS) || (item.serviceType ==(int) DM2ContentIndexingMsg.ServiceType.Directory))
                        {
                            domainList.domains.Add(item);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return domainList;
        }

        public string GetCaseSensitivity(int subclientId)
        {
            bool caseSensitivity = false;
            try
            {
                caseSensitivity = new DM2WebDB.dmClient().GetCaseSensitivity(subclientId);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            // Returned as the text "True" or "False".
            return caseSensitivity.ToString();
        }

        public string GetVMDetails(int subclientId)
        {
            AppMsg.VMDetails vmDetails;
            try
            {
                vmDetails = new DM2WebDB.dmClient().GetVMDetails(subclientId);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            // The VM details are returned as encoded XML text.
            return XMLEncoder.encode(vmDetails);
        }

        public string GetBulkDeleteThreshold(int subclientId)
        {
            int bulkDeleteThreshold = 0;
            try
            {
                bulkDeleteThreshold = new DM2WebDB.dmClient().GetBulkDeleteThreshold(subclientId);
            }
            catch (System.Exception ex)
            {
                // Handle err
                throw new HandlerException(HttpStatusCode.InternalServerError,
                                     "Exception occurred while processing the request.", ex);
            }
            return bulkDeleteThreshold.ToString();
        }

        public string CopyItemsFromDBToRSolr(string containerGuid, string lastResultSetId, int dbBatchSize, int solrBatchSize)
        {
            Logger.Write(Severity.Info, $"containerGuid:[{containerGuid}]");
            // Only 0 is replaced by the default 50; negative sizes pass through unchanged.
            if (dbBatchSize == 0)
            {
                dbBatchSize = 50;
            }
            if (solrBatchSize == 0)
            {
                solrBatchSize = 50;
            }
            int status = -1;
            int userId; string userName; Guid userGuid;
            try
            {
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userGuid, out userId, out userName);
                // Without a logged-in user id, the admin user id from CVUser is used instead.
                if(userId == 0)
                {
                    new CVUser().GetAdminUserId(out userId);                    
                }
                com.pelvevel.biz.search.ReviewSetIndexStore recIndxStore = new com.pelvevel.biz.search.ReviewSetIndexStore();
                status = recIndxStore.CopyItemsFromDb(userId, containerGuid, lastResultSetId, dbBatchSize, solrBatchSize);
            } catch (System.Exception ex)
            {
                status = -1;
                // Handle err
                Logger.Write(Severity.Warning, ex);
            }

            // The status is returned as text, "-1" on any failure.
            return status.ToString();
        }

        public object ValidateRegularExpression(AppMsg.NameValueMaps request)
        {
            var resp = new CVGuiMsg.GenericResp();
            try
            {
                AppMsg.NameValueMap inputText = null, regEx = null;
                if(request?.nameValues != null)
                {
                    // Names must match "inputText" and "regularExp" exactly, including case; a
                    // missing one throws and returns a generic UNKNOWN_EXCEPTION error.
                    inputText = request.nameValues.Find(x => string.Compare(x.name, "inputText") == 0);
                    regEx = request.nameValues.Find(x => string.Compare(x.name, "regularExp") == 0);
                    if (inputText == null || regEx == null)
                    {
                        throw new Exception("Either InputText or regularExp is missing in the input.");
                    }
                }
                else
                {
                    throw new Exception("Invalid input passed.");
                }
                string url = null; string extractorClient = null;

                int userId; string userName; Guid userGuid;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userGuid, out userId, out userName);

                ContainerDO.ContentAnalyzerDetails ca = new DM2WebDB.dmEntityExtraction().GetContentAnalyzerCloud(userId);
                // Only the first content analyzer is used, and only if its URL is non-blank;
                // otherwise an exception ends the call.
                if (ca?.contentAnalyzerList != null && ca?.contentAnalyzerList.Count > 0 && !string.IsNullOrWhiteSpace(ca.contentAnalyzerList[0].caUrl))
                {
                    var analyzer = ca.contentAnalyzerList[0];
                    url = analyzer.caUrl;
                    SetupCATppmHelper caHelper = new SetupCATppmHelper();
                    // The setup helper returns the client name that is sent with the HTTP request
                    // as clientName.
                    extractorClient = caHelper.SetupCATppm(analyzer, userId);
                    url = DM2WebLib.HttpUtil.CombineUrl(url, "/CvContentPreviewGenApp/rest/messagequeue/validateRegex");
                }
                else
                {
                    throw new Exception("Content Analyzer service not found.");
                }

                if (!string.IsNullOrWhiteSpace(url))
                {
                    System.Collections.Specialized.NameValueCollection options = new System.Collections.Specialized.NameValueCollection();
                    // Every name/value pair from the request is forwarded as a form field, not
                    // only the two required ones.
                    foreach (var nameValPair in request.nameValues)
                    {
                        options.Add(nameValPair.name, nameValPair.value);
                    }

                    Logger.Write(Severity.Info, string.Format("Caling validateRegex to process the regular expression"));
                    DM2WebLib.HttpUtil.HttpResp httpResp = DM2WebLib.HttpUtil.HttpPostCollection(new DM2WebLib.HttpUtil.HttpReq()
                    {
                        inputUrl = url,
                        contentType = "application/x-www-form-urlencoded",
                        timeOut = DM2WebLib.dmConf.getCIPreviewTimeoutInMS(),
                        urlParams = options,
                        clientName = extractorClient,
                        networkClientType = DM2WebLib.NetworkClientType.ContentPreviewSvr,
                    });
                    // A 200 with a non-blank body returns that body text directly, so the method
                    // returns either a string or a GenericResp; otherwise the HTTP status number
                    // becomes the error code.
                    if (HttpStatusCode.OK == httpResp.statusCode && false == string.IsNullOrWhiteSpace(httpResp.responseString))
                    {
                        Logger.Write(Severity.Info, string.Format("Response from validateRegex [{0}]", httpResp.responseString));
                        return httpResp.responseString;
                    }
                    else
                    {
                        Logger.Write(Severity.Warning, string.Format("Error [{0}]", httpResp.exceptionStr));
                        resp = GALLANIX.WebServer.Handlers.Common.Util.GetGenericErrorMessage((int)httpResp.statusCode, httpResp.exceptionStr);
                    }
                }
                else
                {
                    resp = GALLANIX.WebServer.Handlers.Common.Util.GetGenericErrorMessage(1003, "Content Analyser service not configured");
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                resp = GALLANIX.WebServer.Handlers.Common.Util.GetGenericErrorMessage(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, ex.Message);
            }
            return resp;
        }
        public AppMsg.GenericResp ProcessExchangeIdxRetentionRules(AppMsg.CVExchangeIndexItemReq indexItems)
        {
            return new SearchImpl().ProcessExchangeIdxRetentionRules(indexItems);
        }

        public AppMsg.GenericResp ProcessExchangeIdxReparation(AppMsg.ExchangeIdxReparationReq reparationReq)
        {
            // The full request is encoded and logged at Warning before the call.
            string logMsg = XMLEncoder.encode(reparationReq);
            Logger.Write(Severity.Warning, "ProcessExchangeIdxReparation is called with input[" + logMsg + "]");
            return new SearchImpl().ProcessExchangeIdxReparation(reparationReq);
        }

        public AppMsg.GenericResp ProcessExchangeIdxStats(IndexingMsg.ExchangeIdxStatsReq idxStatsReq)
        {
            return new SearchImpl().processExchangeIdxStatsReq(idxStatsReq);
        }

        public ContainerDO.Error DeleteWASite(WebAnalyticsDO.WARegisterSiteData siteData)
        {
            DM2WebDB.dmWebAnalytics webAnalyticsObj = new DM2WebDB.dmWebAnalytics();
            ContainerDO.Error error = new ContainerDO.Error();
            // siteData.userID is only checked to be non-zero; the delete uses the session user's
            // id, or 0 without a session. The first result row gives the code in column 0 and
            // message in column 1; no rows gives 12007, bad input 12008. No try, so database
            // exceptions reach the caller.
            if (siteData != null && siteData.userID != 0 && !String.IsNullOrWhiteSpace(siteData.siteGUID))
            {
                System.Data.DataTable dt = webAnalyticsObj.deleteSite(WebSessionUser?.userId ?? 0, siteData.siteGUID);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    error.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                    error.errLogMessage = dt.Rows[0][1].ToString();
                }
                else
                {
                    error.errorCode = 12007;
                    error.errLogMessage = "Query returns null. Some error occurred.";
                    Logger.Write(Severity.Warning, "Failed to delete sitedata for the request.");
                }
            }
            else
            {
                error.errorCode = 12008;
                error.errLogMessage = "Something wrong with Input Data";
                Logger.Write(Severity.Warning, "Failed to delete sitedata for the request.");
            }
            return error;
        }

        public ContainerDO.Error DeleteWAView(WebAnalyticsDO.WARegisterSiteData siteData)
        {
            DM2WebDB.dmWebAnalytics webAnalyticsObj = new DM2WebDB.dmWebAnalytics();
            ContainerDO.Error error = new ContainerDO.Error();
            // Same result mapping as DeleteWASite, keyed by email and site GUID, with the user id
            // taken from the session service.
            if (siteData != null && !String.IsNullOrWhiteSpace(siteData.email) && !String.IsNullOrWhiteSpace(siteData.siteGUID))
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                System.Data.DataTable dt = webAnalyticsObj.deleteView(siteData.email, siteData.siteGUID, userEntity.userId);
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    error = new ContainerDO.Error();
                    error.errorCode = Convert.ToInt32(dt.Rows[0][0]);
                    error.errLogMessage = dt.Rows[0][1].ToString();
                }
                else
                {
                    error = new ContainerDO.Error();
                    error.errorCode = 12007;
                    error.errLogMessage = "Query returns null. Some error occurred.";
                    Logger.Write(Severity.Warning, "Failed to delete view for the request.");
                }
            }
            else
            {
                error = new ContainerDO.Error();
                error.errorCode = 12008;
                error.errLogMessage = "Something wrong with Input Data";
                Logger.Write(Severity.Warning, "Failed to delete view for the request.");
            }
            return error;
        }

        public ContainerDO.Error RegisterWASite(WebAnalyticsDO.WARegisterSiteData siteData)
        {
            ContainerDO.Error error = null;
            try
            {
                error = new WebAnalytics().addSite(siteData);

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);

            }
            return error;
        }

        public ContainerDO.Error UpdateRegisteredWASite(WebAnalyticsDO.WARegisterSiteData siteData)
        {
            ContainerDO.Error error = null;
            try
            {
                // The session user's id overrides whatever userID the caller sent, and is 0 when
                // there is no session.
                if (siteData != null)
                    siteData.userID = WebSessionUser?.userId ?? 0;
                error = new WebAnalytics().updateSite(siteData);

            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);

            }
            return error;
        }
        
        public DM2ContentIndexingMsg.Error ExecuteCommand(string Id)
        {
	        DM2ContentIndexingMsg.Error resp = new DM2ContentIndexingMsg.Error();
            string logMsg = string.Empty;
            try
            {
                Logger.Write(Severity.Warning, string.Format("Executing command :[{0}]", Id));
                // A non-numeric Id throws FormatException and returns UNKNOWN_EXCEPTION with the
                // message.
                int cmdId = Convert.ToInt32(Id);
                // jobId comes from the query string and defaults to 0.
                int JobId = GetIntegerQueryParam("jobId", 0);
                CvEntitiesMsg.UserEntity userEntity = null;
                WebSessionInfo.GetLoggedInUserInfo(out userEntity);

                // The session token is passed to the command along with the ids.
                resp = new com.pelvevel.biz.commands.Commands().ExecuteCommand(cmdId, JobId, WebSessionInfo.Token);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                resp.errLogMessage = ex.Message;
                resp.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
            }
	        return resp;
        }


        /// <summary>
        /// Starts an asynchronous export in a separate process and returns its download GUID in
        /// genericRespObject. The order is checks, optional default container, parameter file,
        /// download entry, then process start, because the process is given only the GUID and
        /// export name.
        /// </summary>
        public GenericResp ExportSearchResults(int exportType, int writer, string statsField, string statsFacetField, 
            string appliedFilter, string exportName, string containerName, string containerGUID, DM2WebDB.EDMDownloadFileType fileType, 
            DM2ContentIndexingMsg.DM2EntityType containerType, Stream reqStream)
        {
            GenericResp resp = new GenericResp();
            string guid = string.Empty;
            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                WebSessionInfo.GetLoggedInUserInfo(out userEntity);
                if (userEntity != null && !string.IsNullOrEmpty(userEntity.userGUID))
                {
                    if (string.IsNullOrEmpty(exportName))
                    {
                        // Thrown as a plain Exception, so an empty name is reported as the generic
                        // 5502 failure.
                        throw new Exception("ExportName is empty");
                    }

                    // A fresh GUID identifies this export throughout: parameter file, download
                    // entry, process and log lines.
                    guid = System.Guid.NewGuid().ToString();
                    StreamReader reader = new StreamReader(reqStream);
                    // The whole request body is read as the search request text and stored
                    // unparsed in the parameter file.
                    string searchReqStr = reader.ReadToEnd();
                    Logger.Write(Severity.Trace, string.Format("Search Request {0}", searchReqStr));
                    // Statistics exports need both statsField and statsFacetField; otherwise 5507
                    // is returned before any file or entry is created.
                    if (exportType == (int)CVExportSearchType.STATISTICS)
                    {
                        if (string.IsNullOrEmpty(statsField) || string.IsNullOrEmpty(statsFacetField))
                        {
                            Logger.Write(Severity.Notify, string.Format("StatsField and statsFacetField not passed in request for DownloadGUID:[{0}] ExportType:[{1}]", guid, ((CVExportSearchType)exportType).ToString()));
                            resp.errList = new List<Error>();
                            Error err = new Error() { errorCode = 5507, errLogMessage = "Missing statsField and statsFacetField in request" };
                            resp.errList.Add(err);
                            Logger.Write(Severity.Warning, string.Format("ErrorCode:[{0}] ErrorMessage:[{1}]", err.errorCode, err.errLogMessage));
                            return resp;
                        }
                    }

                    //if the request is from a review set, create (or normalise, when needed) download set and don't process any request to export other than export report of review set
                    if (containerType != DM2ContentIndexingMsg.DM2EntityType.None 
                        && string.IsNullOrEmpty(containerGUID)
                        && !(new ExportSearchResultsHelper().CreateRequiredDefaultContainer(containerType, userEntity.userGUID, out containerGUID, containerName)))
                    {
                        // The container helper runs only for a non-None type with no GUID given,
                        // and its out value replaces containerGUID; a failed creation returns
                        // 4509.
                        Logger.Write(Severity.Warning, string.Format("Failed to create default container [{0}] for fileType:[{1}] user:[{2}] userGUID:[{3}]. Aborting async export", containerType.ToString(), fileType.ToString(), userEntity.userName, userEntity.userGUID));
                        Error err = new Error() { errorCode = 4509, errLogMessage = "Failed to create container for export" };
                        resp.errList = new List<Error>() { err };
                        return resp;
                    }

                    // The parameter file and download entry must exist before the process starts.
                    ExportSearchResultsHelper.CreateInputParameterFile(guid, exportType, (int)fileType, writer, searchReqStr,
                        statsField, statsFacetField, appliedFilter);

                    ExportSearchResultsHelper.InsertDownloadEntry(guid, userEntity.userGUID, fileType, containerGUID, exportName);                    

                    using Process proc = ExportSearchResultsHelper.StartExportSearchResultsProcess(guid, exportName);
                    // The using declaration disposes the Process object when the method ends; that
                    // releases the handle and leaves the export process running.
                    Logger.Write(Severity.Notify, string.Format("DownloadGUID:[{0}] ContainerType:[{1}] ContainerName:[{2}] ContainerGUID:[{3}] FileType:[{4}] Command: [{5}] [{6}] Started ProcessID:[{7}]",
                        guid, containerType.ToString(), containerName, containerGUID, fileType.ToString(), proc.StartInfo.FileName, proc.StartInfo.Arguments, proc.Id));

                    resp.genericRespObject = guid;
                }
                else
                {
                    resp.errList = new List<Error>();
                    Error err = new Error();
                    err.errLogMessage = "Logged in user information not found";
                    err.errorCode = 1137;
                    resp.errList.Add(err);
                    Logger.Write(Severity.Warning, string.Format("ErrorCode:[{0}] ErrorMessage:[{1}]",
                        err.errorCode, err.errLogMessage));
                }
            }
            catch (Exception ex)
            {
                // Any exception replaces errList with the generic 5502 entry.
                resp.errList = new List<Error>();
                Error err = new Error();
                err.errLogMessage = "Unable to export report (or search results)";
                err.errorCode = 5502;
                resp.errList.Add(err);
                Logger.Write(Severity.Warning, string.Format("DownloadGUID:[{0}] ErrorCode:[{1}] ErrorMessage:[{2}] ExceptionMsg:[{3}]", guid,
                            err.errorCode, err.errLogMessage, ex.Message));
               Logger.Write(Severity.Warning,ex);
            }
            return resp;
        }

        public CvEventUsers GetSMTPSuggestions(string name, int offset, int pageSize)
        {
            var retVal = new CvEventUsers() { users = new List<CvEventUser>() };

            try
            {
                // A null suggestion list leaves users empty; each string becomes a user with only
                // smtpAddress set.
                new com.pelvevel.biz.AddressBook.NameSuggestion().GetSuggestion(name, offset, pageSize)?.ForEach((l) => { retVal.users.Add(new CvEventUser() { smtpAddress = l }); });
            }
            catch(Exception ex)
            {
                Logger.Write(Severity.Warning, ex);

                // Errors set HTTP 500 and the message as status text on the current
                // WebOperationContext response, while the list built so far is still returned.
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;               
            }

            return retVal;
        }

        public Stream ExportSearchResultsStream(string searchReqStr, int writer)
        {
            Stream respStream = null;
            try
            {
                if (string.IsNullOrEmpty(searchReqStr))
                {
                    throw new Exception("Invalid input. SearchReq is null");
                }

                DM2ContentIndexingMsg.CVSearchReq req = new CVSearchReq();

                // ReadXml fills the given object; a result that is not a CVSearchReq becomes null
                // through as and is rejected.
                req = XMLDecoder.ReadXml(searchReqStr, req) as CVSearchReq;

                if (req == null)
                {
                    throw new Exception("Invalid input. SearchReq cannot be de-serialized from input string");
                }
                
                CvEntitiesMsg.UserEntity userEntity;
                WebSessionInfo.GetLoggedInUserInfo(out userEntity);

                // User information is filled from the session only when the request has none.
                req.userInformation = req.userInformation ?? new UserInfo() { userGuid = userEntity?.userGUID, userName = userEntity?.userName };

                respStream = new SearchImpl().ExportSearchResults(req, writer);                
            }
            catch(System.Exception ex)
            {
                Logger.Write(Severity.Critical, ex);
                
                // Failures answer with HTTP 500 and a null stream.
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
            }

            return respStream;
        }

        public ContainerDO.AnalyticsGroupResp getClientContents(string clientId)
        {
            ContainerDO.AnalyticsGroupResp analyticsResp = null;
            string logMsg = string.Format("Input: clientId [{0}]", clientId);

            Logger.Write(Severity.Debug, logMsg);

            try
            {
                CvEntitiesMsg.UserEntity userEntity;
                GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
                if (userEntity == null)
                {
                    Logger.Write(Severity.Warning, "User information could not be retrieved");
                }
                else if (_Login.GetUserInfoObject(string.Empty, userEntity.userGUID) == null)
                {
                    Logger.Write(Severity.Warning, string.Format("User information could not be retrieved for userguid [{0}]",userEntity.userGUID));
                }
                else
                {
                    FLAHelper flaHelper = new FLAHelper();
                    // Fixed to PST search mode and the GET_PST_CONTENT operation with group "0".
                    analyticsResp = flaHelper.getAnalyticsDetails(userEntity.userGUID, (int)ContainerDO.SiteMode.PSTSearch, (int)ContainerDO.FLAOperationType.GET_PST_CONTENT, clientId, "0");
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return analyticsResp;
        }

        public AppMsg.GenericResp EraseItems(AppMsg.CVCentralIndexItemReq deleteReq)
        {
            AppMsg.GenericResp resp = null;
            try
            {
                resp = new SearchImpl().EraseItems(deleteReq);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return resp;
        }

        public CIServers GetCIServer(CIServerReq request)
        {
            CIServers servers = null;
            try
            {
                // The role defaults to EdgeRole when the request gives none.
                string role = Pelvevel.InfoRetrieval.Constants.CIEngineRole.EdgeRole;
                AppMsg.IndexCoreType coreType = AppMsg.IndexCoreType.INDEX_CORE_TYPE_UNKNOWN;
                if (request != null)
                {
                    if (!string.IsNullOrWhiteSpace(request.role))
                    {
                        role = request.role;
                    }
                    if (!string.IsNullOrWhiteSpace(request.coreType))
                    {
                        // TryParse ignores case and also accepts numeric text; on failure its out
                        // value becomes the enum's zero value, not necessarily
                        // INDEX_CORE_TYPE_UNKNOWN.
                        Enum.TryParse<AppMsg.IndexCoreType>(request.coreType, true, out coreType);
                    }
                    List<CIServer> cis = SearchImpl.GetCIServer(request.subclientId, request.cloudId, role, coreType,
                        request.ciServers, request.includeSearchEngine);
                    if (cis != null)
                    {
                        Logger.Write(Severity.Verbose, "CIServer found, adding to the return list.");
                        // A null server list leaves servers null; otherwise the entries are copied
                        // into a new list.
                        servers = new CIServers() { listOfCIServer = new List<CIServer> { } };
                        foreach (var ci in cis)
                        {
                            servers.listOfCIServer.Add(ci);
                        }
                    }
                }
                else
                {
                    Logger.Write(Severity.Warning, "CIServerReq is null while converting input to object.");
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex.Message);
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
            }
            
            return servers;
        }

        public Stream PITCompareSearchResults(PITCompareSearchReq compareReq, int outputType)
        {
            Stream respStream = null;
            try
            {
                if (compareReq?.searchReq == null)
                {
                    throw new Exception("Invalid input. CompareReq is invalid");
                }               

                CvEntitiesMsg.UserEntity userEntity = null;
                WebSessionInfo.GetLoggedInUserInfo(out userEntity);

                if (userEntity == null || string.IsNullOrEmpty(userEntity.userGUID))
                {
                    throw new Exception("Logged in user information cannot be found");
                }

                // User information is overwritten with the session user's GUID and name.
                compareReq.searchReq.userInformation = new UserInfo() { userGuid = userEntity?.userGUID, userName = userEntity?.userName };

                respStream = new SearchImpl().CompareResults(compareReq, outputType);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Critical, ex);

                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
            }

            return respStream;
        }

        public ApiMsg.GenericResp InvokeDoAnalysis(ContainerDO.CEConfigParam request)
        {
            ApiMsg.GenericResp resp = new ApiMsg.GenericResp() { errorCode = 0 };
            try
            {
                if(request != null)
                {
                    string contentExtrServURL = DM2WebLib.dmConf.GetContentPreviewServiceURL(DM2WebLib.CustomGen.ExtractorServiceCallMode.CIPreview);
                    // The service URL is cut just before "/genPreview/" and the analysis path
                    // appended, so "base/genPreview/x" becomes "base/messagequeue/DoAnalysis".
                    // Without that segment IndexOf returns -1, Substring throws, and the call ends
                    // with HTTP 500.
                    string url = contentExtrServURL.Substring(0, contentExtrServURL.IndexOf("/genPreview/"));
                    url += "/messagequeue/DoAnalysis";

                    System.Collections.Specialized.NameValueCollection options = new System.Collections.Specialized.NameValueCollection();
                    // The whole request travels as one JSON parameter, CEConfigParams, on a GET.
                    string reqStr = XmlManagedMsg.JsonEncoder.encode(request,false,true);
                    options.Add("CEConfigParams", reqStr);

                    Logger.Write(Severity.Trace, string.Format("Caling doanalysis to process the input"));
                    DM2WebLib.HttpUtil.HttpResp httpResp = DM2WebLib.HttpUtil.HttpGet(new DM2WebLib.HttpUtil.HttpReq()
                    {
                        inputUrl = url,
                        urlParams = options,
                        timeOut = DM2WebLib.dmConf.getCIPreviewTimeoutInMS(),
                    });
                    if (httpResp.statusCode == HttpStatusCode.OK && false == string.IsNullOrWhiteSpace(httpResp.responseString))
                    {
                        // On success the response body is placed in errorMessage while errorCode
                        // stays 0.
                        resp.errorMessage = httpResp.responseString;
                        Logger.Write(Severity.Verbose, "Response from DoAnalysis [" + resp.errorMessage + "]");
                    }
                    else
                    {
                        // Otherwise the remote status code and body are copied to the outgoing
                        // response.
                        System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = httpResp.statusCode;
                        System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = httpResp.responseString;
                        Logger.Write(Severity.Warning, "Error [" + httpResp.responseString + "]");
                    }
                }
                else
                {
                    resp.errorCode = COMMON_ERROR_CODES.INVALID_INPUT;
                    resp.errorMessage = "Invalid input passed";
                    Logger.Write(Severity.Warning, "Error [" + resp.errorMessage + "]");
                }
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
            }
            return resp;
        }


        public AppMsg.CITaskMsgResp EndCITask(AppMsg.CITaskMsgReq request)
        {
            // resp is replaced only when EndCITask returns, so in the catch it is still this
            // object with a non-null status.
            AppMsg.CITaskMsgResp resp = new AppMsg.CITaskMsgResp() { status = new AppMsg.GenericResp() };
            try
            {
                resp = com.pelvevel.biz.com.pelvevel.biz.CentralIndex.ContentIndexingTasks.EndCITask(request);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                resp.status.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                resp.status.errorMessage = ("Exception: " + ex.Message);
            }
            return resp;
        }

        /// <summary>
        /// Returns retention days for the user's PST stub subclients, from the per-user cache when
        /// it holds an Int64, otherwise from the database; -1 when user data is missing or on
        /// failure.
        /// </summary>
        public long GetArchiveRule()
        {
            long retDays = -1;
            try
            {
                string userGuid;
                int userId;
                string userName;

                WebSessionInfo.GetLoggedInUserInfo(out userGuid, out userId, out userName);
                
                if (!string.IsNullOrEmpty(userGuid) && !string.IsNullOrEmpty(userName))
                {
                    Object days = DM2WebLib.DM2Cache.CacheImpl.Get("STUB_RETENTION_DAYS_FOR_USER", userGuid);
                    // Only a boxed Int64 is accepted; any other cached type, such as Int32, falls
                    // back to the database.
                    if (days != null && days is Int64)
                    {
                        retDays = (Int64)days;
                        Logger.Write(Severity.Trace, string.Format("Got stub retention days:[{0}] for user:[{1}] from cache", retDays, userGuid));
                    }
                    else
                    {
                        Logger.Write(Severity.Trace, "Could not find stub retention days for user:[" + userGuid + "] in cache. Going to make CS fb call");
                        SearchImpl search = new SearchImpl();
                        // Subclients are listed by user name in CSM_PSTSTUB mode and their prune
                        // details read with the user GUID.
                        List<int> subclientIds = search.GetSubClientListForUser((uint)ComplianceSearchMode.CSM_PSTSTUB, userName);

                        DM2WebDB.dmClient dbObj = new DM2WebDB.dmClient();

                        retDays = dbObj.GetSubClientPruneDetails(subclientIds, userGuid);
                    }
                }
                else
                {
                    Logger.Write(Severity.Warning, "Could not fetch user information. Cannot continue");
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return retDays;
        }
        
        public AppMsg.CVCentralIndexItemResp PollCollectStatus(AppMsg.CVCentralIndexItemReq request)
        {
            // Returns an empty response object when the search layer throws; ProcessCollect and
            // the async task methods below follow the same pattern.
            AppMsg.CVCentralIndexItemResp itemResp = new AppMsg.CVCentralIndexItemResp();

            try
            {
		        SearchImpl searchImpl = new SearchImpl();
                itemResp = searchImpl.PollCollectStatus(request);
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }
            return itemResp;
        }

        public AppMsg.CVCentralIndexItemResp ProcessCollect(AppMsg.CVCentralIndexItemReq indexItems)
        {
            AppMsg.CVCentralIndexItemResp itemResp = new AppMsg.CVCentralIndexItemResp();

            try
            {
                SearchImpl searchImpl = new SearchImpl();
                itemResp = searchImpl.ProcessCollect(indexItems);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return itemResp;

        }

        public AsyncTaskResp BeginAsyncTask(AsyncTaskReq req)
        {
            AsyncTaskResp itemResp = new AsyncTaskResp();

            try
            {
                SearchImpl searchImpl = new SearchImpl();
                itemResp = searchImpl.BeginAsyncTask(req);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning,ex);
            }

            return itemResp;

        }

        public AsyncTaskResp PollAsyncTaskStatus(AsyncTaskReq req)
        {
            AsyncTaskResp itemResp = new AsyncTaskResp();

            try
            {
                SearchImpl searchImpl = new SearchImpl();
                itemResp = searchImpl.PollAsyncTaskStatus(req);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning,ex);
            }

            return itemResp;

        }

        public AsyncTaskResp EndAsyncTask(AsyncTaskReq req)
        {
            AsyncTaskResp itemResp = new AsyncTaskResp();

            try
            {
                SearchImpl searchImpl = new SearchImpl();
                itemResp = searchImpl.EndAsyncTask(req);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning,ex);
            }

            return itemResp;

        }

        public AppMsg.GenericResp PruneDeletedItems(AppMsg.CVCentralIndexItemReq deleteReq)
        {
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            try
            {
                SearchImpl searchImpl = new SearchImpl();
                resp = searchImpl.PruneDeletedItems(deleteReq);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning,ex);
            }

            return resp;

        }

        public AppMsg.CITaskMsgResp DoCITask(AppMsg.CITaskMsgReq request)
        {
            AppMsg.CITaskMsgResp resp = new AppMsg.CITaskMsgResp() { status = new AppMsg.GenericResp() };
            try
            {
                resp = com.pelvevel.biz.com.pelvevel.biz.CentralIndex.ContentIndexingTasks.DoCITask(request);
            }
            catch (System.Exception ex)
            {
                // As in EndCITask, the initial response with its status object is still in place
                // here, so the error fields can be set directly.
                resp.status.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                resp.status.errorMessage = ex.Message;
                Logger.Write(Severity.Warning, ex);
            }
            return resp;
        }

        public string SaveAsyncProcProgress(string jobID, int jobState, int percent, long size, string processName, string exportLocation)
        {
           // attribute and reason come from the query string, not the arguments; a non-numeric
           // attribute throws out of this method, since nothing here catches it.
           int attribute = GetIntegerQueryParam("attribute", 0);
           string reason = GetStringQueryParam("reason", string.Empty);
           bool status = false;            
            // Only defined EDMJobState values are accepted; any other number is logged and "False"
            // is returned.
            if(Enum.IsDefined(typeof(DM2WebDB.EDMJobState), jobState))
            {
                status = ExportSearchResultsHelper.UpdateExportProgress(jobID, (DM2WebDB.EDMJobState)jobState, percent, size, exportLocation, attribute, reason);
                if (!status)
                {
                    Logger.Write(Severity.Warning, "Update export search results progress failed for process:[" + processName + "] jobID:[" + jobID + "] with state:[" + ((DM2WebDB.EDMJobState)jobState).ToString() + "]");
                }
            }
            else
            {
                Logger.Write(Severity.Warning, string.Format("Invalid job state supplied:[{0}] from process:[{1}] for jobID:[{2}]",jobState, processName, jobID));
            }

            return status.ToString();
        }
        public AppMsg.GenericAsyncResp ProcessCIPreviewRetention(AppMsg.CVCentralIndexItemReq req)
        {
            AppMsg.GenericAsyncResp itemResp = new AppMsg.GenericAsyncResp();

            try
            {
                SearchImpl searchImpl = new SearchImpl();
                itemResp = searchImpl.ProcessCIPreviewRetention(req);
            }
            catch (DM2WebLib.CustomException cex)
            {
                Logger.Write(Severity.Warning, cex.Message);
                // CustomException keeps its own code and message; other exceptions below get
                // UNKNOWN_EXCEPTION.
                itemResp.errorCode = cex.ErrorCode;
                itemResp.errorMessage = cex.Message;
            }
            catch (System.Exception ex)
            {
                Logger.Write(Severity.Warning, ex.Message);
                itemResp.errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                itemResp.errorMessage = ex.Message;
            }

            return itemResp;
        }


        /// <summary>
        /// Deletes selected mails of the session user's mailbox by building a LINKS search request
        /// and passing it to DeleteDocuments; only errList is copied back.
        /// </summary>
        protected CVSimpleSearchResp EraseDocumentsNewAgentEmail(CVSearchGroup searchGroup, int subclientId)
        {
            CVSimpleSearchResp resp = new CVSimpleSearchResp();
            try
            {
                CvEntitiesMsg.UserEntity userEntity = null;
                WebSessionInfo.GetLoggedInUserInfo(out userEntity);
                // Without a session GUID, INVALID_USER is returned and nothing is deleted.
                if (string.IsNullOrEmpty(userEntity?.userGUID))
                {
                    resp.errList = new List<Error>();
                    resp.errList.Add(new Error() { errorCode = COMMON_ERROR_CODES.INVALID_USER, errLogMessage = "user information is missing in erase documents request" });
                }
                else
                {
                    CVSearchReq searchReq = FormCVSearchReqForEmailEraseDocs(searchGroup, userEntity?.userGUID, userEntity?.userName, subclientId);
                    // Called without bulk context, so DeleteDocuments also stamps the session user
                    // onto the request.
                    var deleteResp = DeleteDocuments(new CVIndexOperationReq { searchReq = searchReq});
                    if (deleteResp?.errList != null)
                    {
                        resp.errList = deleteResp.errList;
                    }
                }
            }
            catch (DM2WebLib.CustomException dce)
            {
                Logger.Write(Severity.Warning, dce);
                // A request without links raises CustomException INVALID_INPUT in
                // FormCVSearchReqForEmailEraseDocs and arrives here.
                EraseHelper.AddEraseError(resp, dce.ErrorCode, dce.Message);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
                EraseHelper.AddEraseError(resp, COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, ex.Message);
            }
            return resp;
        }

        /// <summary>
        /// Builds a desktop-mode search scoped to the user's mailbox and one subclient, copies the
        /// caller's filters, and targets the documents listed in LINKS values.
        /// </summary>
        protected CVSearchReq FormCVSearchReqForEmailEraseDocs(CVSearchGroup searchGroup, string userGUID, string userName, int subclientId)
        {
            CVSearchReq searchReq = new CVSearchReq()
            {
                mode = SiteMode.Desktop,
                userInformation = new UserInfo()
                {
                    userName = userName
                }
            };
            // Dashes in the GUID become 'X' for the mailbox entity GUID, so "ab-cd" becomes
            // "abXcd".
            searchReq.listOfCIServer = new List<CIServer>() {
                new CIServer() { entityType = CvEntitiesMsg.EntityType.MAILBOX, entityGUID = userGUID.Replace('-', 'X')}
            };

            // Fixed query parameters: emails only and mixed view on; navigation, highlighting and
            // folder browse off.
            searchReq.searchProcessingInfo = new SearchProcessingInfo()
            {
                queryParams = new List<SearchParameters> {
                    new SearchParameters{param =  "SHOW_EMAILS_ONLY",value = "true" },
                    new SearchParameters{param =  "ENABLE_MIXEDVIEWSEARCH",value = "true" },
                    new SearchParameters{param =  "ENABLE_NAVIGATION",value = "off" },
                    new SearchParameters{param =  "ENABLE_HIGHLIGHTING",value = "false" },
                    new SearchParameters{param =  "ENABLE_FOLDERBROWSE",value = "off" }
                }
            };

            searchReq.advSearchGrp = new CvAdvancedSearchGroup()
            {
                galaxyFilter = new List<CVGalaxySecurityGroup>
                {
                    new CVGalaxySecurityGroup()
                    {                        
                        // The galaxy filter limits the search to the given subclient.
                        appIdList = new List<int>(){subclientId}
                    }
                }
            };

            if(searchGroup?.filter?.filters?.Count > 0)
            {
                searchReq.advSearchGrp.commonFilter = new List<CVSearchGroup>()
                {
                    new CVSearchGroup()
                    {
                        filter = new CVSearchFilter()
                        {
                            interFilterOP = IRBooleanOperator.eCVBinaryBooleanOperator_And,
                            filters = new List<FieldValue>()
                        }
                    }
                };
                // The caller's FieldValue objects are added by reference into the new AND group,
                // not copied.
                searchGroup.filter.filters.ForEach(filter => {
                    searchReq.advSearchGrp.commonFilter[0].filter.filters.Add(filter);
                });
            }
            List<string> links = new List<string>();
            // LINKS values are gathered from every group in searchGroup.filters, in order;
            // searchGroup.filter is not searched for them.
            if (searchGroup?.filters?.Count > 0)
            {
                searchGroup.filters.ForEach(innerFilters =>
                {
                    if (innerFilters.filters?.Count > 0)
                    {
                        innerFilters.filters.ForEach(fv =>
                        {
                            if (fv.field == "LINKS")
                            {
                                if (fv.fieldValues?.values?.Count > 0)
                                {
                                    links.AddRange(fv.fieldValues.values);
                                }
                            }
                        });
                    }

                });
            }            

            // At least one LINKS value is required; otherwise INVALID_INPUT is thrown.
            if (links.Count == 0)
            {
                throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Request is missing document information to delete");
            }
            // The collected links become one LINKS condition, typed as container links, in
            // emailFilter.
            searchReq.advSearchGrp.emailFilter = new List<CVSearchGroup>()
            {
                new CVSearchGroup()
                {
                    filter = new CVSearchFilter()
                    {
                        filters = new List<FieldValue>()
                        {
                            new FieldValue()
                            {
                                groupType = (int) CISearchField.CVCentralIndexSearchField_ContainerLinks,
                                field = "LINKS",
                                fieldValues = new Value()
                                {
                                    values = links
                                }
                            }
                        }
                    }
                }
            };
            
            return searchReq;
        }
        public AppMsg.GenericResp ProcessIdxRetentionRules(AppMsg.IdxRetentionReq idxRetentionReq)
        {
            return new SearchImpl().ProcessIdxRetentionRules(idxRetentionReq);
        }

        public AppMsg.GenericResp PopulateIdxStats(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq)
        {
            return new SearchImpl().populateIdxStatsReq(idxDBStatsReq);
        }

        public AppMsg.GenericResp StartSpaceReclamation(IndexingMsg.StartSpaceReclamationReq spaceReclamationReq)
        {
            return new SearchImpl().StartSpaceReclamation(spaceReclamationReq);
        }

        public ContainerDO.Error configureAnalyticsRole(int clientID, string indexPath, int roleType, int memory)
        {
            var webAnalyticsObj = new com.pelvevel.biz.webanalytics.WebAnalytics();
            CvEntitiesMsg.UserEntity userEntity;
            // No try here; the session user's GUID and name are passed with the role settings, and
            // a null user throws.
            GetService<IWebSessionInfoService>().GetLoggedInUserInfo(out userEntity);
            return webAnalyticsObj.configureAnalyticsRole(clientID, indexPath, roleType,
                userEntity.userGUID, userEntity.userName, memory);
        }

        public ContainerDO.EJobStatus GetEmailRestoreStatus(string downloadId)
        {
            // EDJOB_NONE is returned when the lookup fails.
            var jobStatus = ContainerDO.EJobStatus.EDJOB_NONE;
            try
            {
                string sessionGuid; int userId; string userName;
                // The first out value, which other methods name userGuid, is named sessionGuid
                // here and keys the download manager factory.
                WebSessionInfo.GetLoggedInUserInfo(out sessionGuid, out userId, out userName);
                jobStatus =
                    com.pelvevel.biz.restore.EmailXMLDownloadManagerFactory.getDownloadInstance(
                            sessionGuid).GetAndUpdateDownloadStatus(downloadId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Warning, ex);
            }

            return jobStatus;
        }
    }
}
