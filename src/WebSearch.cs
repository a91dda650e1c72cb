/*
 * Exposes web-service operations for listing analytics servers, suggesting client names, running
 * saved-template searches and adding items to legal hold and review set containers. Template
 * searches and review-set additions share one path: a stored template's XML has its placeholders
 * replaced by escaped request values, is checked against a set of allowed parameter names and is
 * read into a search request carrying the session user. Review-set and legal-hold additions end in
 * ContainerManagement.PerformContainerItemOperation. SOAP payloads are first reduced to a bare
 * data-contract XML document by ExtractSoapBody and Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Xml;
using AppMsg;
using com.pelvevel.biz.common;
using com.pelvevel.biz.container;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.search;
using com.pelvevel.biz.security;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.DM2;
using CvEntitiesMsg;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using XmlManagedMsg;
using GenericResp = DM2ContentIndexingDataContract.GenericResp;
using GetContainerItemReq = DM2ContentIndexingDataContract.GetContainerItemReq;
using GetContainerItemResp = DM2ContentIndexingDataContract.GetContainerItemResp;
using SiteMode = DM2ContentIndexingMsg.SiteMode;

namespace GALLANIX.WebServer.Handlers
{
    public class WebSearch : GALLANIX.WebServer.Handlers.CVWebHandlerBase
    {
        /// <summary>
        /// Returns a list of all the endpoints (analytics server) configured
        /// </summary>
        public GetCIServerResp GetAnalyticsServers()
        {
            // Passing no arguments leaves every filter at its default, so the helper reaches its
            // unfiltered GetServers() branch.
            return GetAnalyticsServersInternal();
        }

        /// <summary>
        /// Gets analytics server for specific cloud id
        /// </summary>
        public GetCIServerResp GetAnalyticsServerById(int cloudId)
        {
            // A null role name with a positive cloud id selects the cloud-only lookup in the
            // helper.
            return GetAnalyticsServersInternal(null, cloudId);

        }

        /// <summary>
        /// Gets analytics server for specific index server client id
        /// </summary>
        public GetCIServerResp GetAnalyticsServerByIndexServerClientId(int indexserverClientId)
        {
            // The cloud id is passed as 0 so the helper resolves it from the index server client
            // id before filtering.
            return GetAnalyticsServersInternal(null, 0, indexserverClientId);
        }

        /// <summary>
        /// Gets analytics server for specific role and cloud id
        /// </summary>
        public GetCIServerResp GetAnalyticsServerByRoleAndId(string rolename, int cloudId)
        {
            return GetAnalyticsServersInternal(rolename, cloudId);

        }

        /// <summary>
        /// Returns a list of all the endpoints (analytics server) configured
        /// </summary>
        private GetCIServerResp GetAnalyticsServersInternal(string rolename = null, int cloudId = 0, int indexserverClientId = 0)
        {
            // The response is created before the try so that a failure still returns an object,
            // with ErrList filled in and listOfCIServer unset.
            GetCIServerResp _resp = new GetCIServerResp();
            try
            {
                List<CIServer> servers = null;

                // A whitespace-only role name counts as no role name, so "  " falls through to the
                // cloud-only or unfiltered lookup.
                bool hasRoleName = rolename != null && !string.IsNullOrWhiteSpace(rolename);
                // An explicit positive cloud id wins over the index server client id, which is
                // only looked up when cloudId is zero or negative. For example (null, 0, 42)
                // resolves client 42 to its cloud id first; if that lookup gives 0 or less, the
                // unfiltered branch runs.
                if (cloudId <= 0 && indexserverClientId > 0)
                {
                    cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(indexserverClientId);
                }

                bool hasCloudId = cloudId > 0;

                // Branches from most to least specific: role and cloud, cloud only, role only,
                // then all servers.
                if (hasRoleName && hasCloudId)
                {
                    servers = AnalyticsEngineImpl.GetServers(rolename, cloudId);
                }
                else if (hasCloudId)
                {
                    servers = AnalyticsEngineImpl.GetServers(cloudId);
                }
                else if (hasRoleName)
                {
                    servers = AnalyticsEngineImpl.GetServers(rolename);
                }
                else
                {
                    servers = AnalyticsEngineImpl.GetServers();
                }

                _resp.listOfCIServer = servers;


            }
            catch (Exception ex)
            {

                // The exception text goes to the caller in errLogMessage, and the full exception
                // is written to the log.
                _resp.ErrList = new List<DM2ContentIndexingMsg.Error>
                {
                    new DM2ContentIndexingMsg.Error
                    {
                        errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION,
                        errLogMessage = ex.Message
                    }
                };
                this.Logger.Write(Severity.L3_ERROR, ex, "GetAnalyticsServersInternal", 77);
            }
            return _resp;
        }

        /// <summary>
        /// Returns null when no logged-in user is found, since the dmClient call only runs for a
        /// known user; errors set HTTP 500 instead of filling an error list.
        /// </summary>
        public AppMsg.IndexServerListResp AnalyticsServersWithPermission(int permissionId, int cloudId, int cloudType, string roleIds, string roleOp)
        {
            AppMsg.IndexServerListResp response = null;
            try
            {
                IWebSessionInfoService service = GetService<IWebSessionInfoService>();
                CvEntitiesMsg.UserEntity usr = null;
                // The user id from the web session is passed to the backend call, so a caller
                // cannot choose which user's permissions are checked.
                service.GetLoggedInUserInfo(out usr);
                if (usr != null)
                {
                    dmClient client = new dmClient();
                    response = client.AnalyticsServersWithPermission(
                          usr.userId
                        , permissionId
                        , cloudId
                        , cloudType
                        , roleIds
                        , roleOp);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.L3_ERROR, string.Format("Exception occurred: [{0}]", ex.ToString()), "AnalyticsServersWithPermission", 97);
                // The exception message becomes the HTTP status description and the method returns
                // whatever response was assigned before the failure, normally null.
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
            }
            return response;
        }

        #region XML SOAP Adapter Service to DM2Service
        /// <summary>
        /// Returns null when the SOAP body cannot be parsed or deserialized; the exception is
        /// logged and not rethrown.
        /// </summary>
        public object convertSOAPXml(string payload)
        {
            object reqObj = null;

            try
            {
                string rootElementName = "CVSearchReq";
                // The extracted body is wrapped in a CVSearchReq root so DataContractSerializer
                // can map it onto the data-contract type.
                reqObj = Deserialize(ExtractSoapBody(payload, rootElementName), typeof(DM2ContentIndexingDataContract.CVSearchReq));
            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.L3_ERROR, ex, "convertSOAPXml", 114);
            }
            return reqObj;
        }

        /// <summary>
        /// Unwraps a SOAP envelope into a document whose root is rootElementName and whose children
        /// are those of the request element inside the body. Input without a matching body element
        /// is returned unchanged; malformed XML makes LoadXml throw to the caller.
        /// </summary>
        public string ExtractSoapBody(string soapXML, string rootElementName)
        {
            this.Logger.Write(Severity.DEBUG, "Input Soap XML: [" + soapXML + "]", "ExtractSoapBody", 123);

            XmlDocument doc = new XmlDocument();
            // Clearing the resolver keeps LoadXml from fetching external resources the input
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(soapXML);
            // GetElementsByTagName matches on the qualified name, so only a body element written
            // with the soapenv prefix is found.
            XmlNodeList nodes = doc.GetElementsByTagName("soapenv:Body");
            if (nodes != null && nodes.Count > 0)
            {
                this.Logger.Write(Severity.L2_INFO, "Found soap envelope body from input xml", "ExtractSoapBody", 132);

                XmlNode bodyNode = nodes[0];
                // The body must hold an operation element that in turn holds the request element;
                // the request element's children are what get kept.
                if (bodyNode != null && bodyNode.FirstChild != null && bodyNode.FirstChild.FirstChild != null)
                {

                    this.Logger.Write(Severity.L2_INFO, "Found inner xml of grand child element of soap envelope body.", "ExtractSoapBody", 138);
                    XmlDocument searchReqDoc = new XmlDocument();
                    XmlElement root = searchReqDoc.CreateElement(rootElementName);
                    searchReqDoc.AppendChild(root);

                    // Declaring the data-contract namespace on the new root lets
                    // DataContractSerializer match it against its expected namespace.
                    root.SetAttribute("xmlns", "http://schemas.datacontract.org/2004/07/DM2ContentIndexingDataContract");

                    // For example <soapenv:Body><op><req><a/></req></op></soapenv:Body> yields a
                    // CVSearchReq root containing <a/>; the op and req elements themselves are
                    // dropped.
                    root.InnerXml = bodyNode.FirstChild.FirstChild.InnerXml;

                    soapXML = root.OuterXml;
                    this.Logger.Write(Severity.L2_INFO, "Successfully formulated expected XML for data contract serialization. Output Soap XML: [" + soapXML + "]", "ExtractSoapBody", 147);

                }
            }
            return soapXML;
        }

        /// <summary>
        /// Reads an object of toType from an XML string using DataContractSerializer; errors from
        /// ReadObject reach the caller.
        /// </summary>
        public static object Deserialize(string xml, System.Type toType)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream())
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
                stream.Write(data, 0, data.Length);
                // The stream is rewound after writing, otherwise ReadObject would start at the end
                // and find no data.
                stream.Position = 0;

                DataContractSerializer serializer = new DataContractSerializer(toType);

                return serializer.ReadObject(stream);
            }
        }
        #endregion

        #region Suggestor services
        /// <summary>
        /// Looks up client names for a suggestion box; unknown site mode values fall back to
        /// SiteMode.DM and failures are turned into an HTTP 500 with a null result.
        /// </summary>
        public CustodianAssetInfo getClientNameSuggestions(int siteModeVal, string name, int offset, int pageSize, int exactMatch)
        {
            SiteMode mode = SiteMode.DM;
            CustodianAssetInfo results = null;
            try
            {
                // Checking IsDefined first keeps an out-of-range integer from being cast into an
                // undefined SiteMode value.
                if (Enum.IsDefined(typeof(SiteMode), siteModeVal))
                {
                    mode = (SiteMode)Enum.ToObject(typeof(SiteMode), siteModeVal);
                }
                // The name arrives URL-encoded, so it is decoded before the lookup and before
                // being written to the log.
                name = HttpUtility.UrlDecode(name);
                // Any positive exactMatch asks for an exact match; 0 or a negative value asks for
                // a partial one.
                results = new ClientItemImpl().GetClientsInfo(mode, name, offset, pageSize, (exactMatch > 0));

                // Log the number of suggestions found
                this.Logger.Write(
                    Severity.L5_DEBUG,
                    string.Format("Number of suggestions for term [{0}] is [{1}]", name, results.galaxyEntity != null ? results.galaxyEntity.Count : 0),
                    "getClientNameSuggestions");
            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.L3_ERROR, ex, "getClientNameSuggestions");

                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
            }
            return results;
        }

        #endregion

        #region Legal Hold - Add items to Legal Hold Container
        /// <summary>
        /// Validates a legal hold request and passes it to ContainerManagement; validation failures
        /// come back as entries in errList. There is no try/catch here, so exceptions from the
        /// container operation reach the caller.
        /// </summary>
        public GenericResp submitLegalHoldJob(ContainerItemOpearationReq requestObject)
        {
            GenericResp _resp = new GenericResp
            {
                errList = new List<DM2ContentIndexingDataContract.Error>()
            };

            this.Logger.Write(Severity.L4_FUNCTION, "Processing..", "submitLegalHoldJob");

            // A request must carry either a search request or at least one result item; a
            // resultItems list that is empty counts as missing.
            if (requestObject != null && ((requestObject.searchRequest != null) || (requestObject.resultItems != null && requestObject.resultItems.resultItem != null && requestObject.resultItems.resultItem.Count > 0)))
            {
                if (requestObject.searchRequest != null)
                {
                    this.Logger.Write(Severity.L4_FUNCTION, "Search request found in the input.", "submitLegalHoldJob");
                }
                else
                {
                    this.Logger.Write(Severity.L4_FUNCTION, "Input items found in request submitted.", "submitLegalHoldJob");
                }

                // The container, its legal hold and a non-empty legal hold id are all required
                // before any operation runs; otherwise error 5007 is returned.
                if (requestObject.container == null || requestObject.container.legalHold == null || string.IsNullOrEmpty(requestObject.container.legalHold.id))
                {
                    this.Logger.Write(Severity.L3_ERROR, "Legal hold for which job need to be submitted is not specified", "submitLegalHoldJob");
                    _resp.errList.Add(new DM2ContentIndexingDataContract.Error
                    {
                        errorCode = 5007,
                        errLogMessage = "Legal hold not specified"
                    });
                }
                else
                {
                    this.Logger.Write(Severity.L4_FUNCTION, "Basic validation successful.. continue processing..", "submitLegalHoldJob");
                    ContainerManagement _container = new ContainerManagement();
                    // The response built above is replaced by the one from the container
                    // operation, so its errors are whatever that call reports.
                    _resp = _container.PerformContainerItemOperation(requestObject);
                }
            }
            else
            {
                this.Logger.Write(Severity.L3_ERROR, "Input request is invalid.", "submitLegalHoldJob");
                _resp.errList.Add(new DM2ContentIndexingDataContract.Error
                {
                    errorCode = COMMON_ERROR_CODES.INVALID_INPUT,
                    errLogMessage = "Invalid input provided"
                });
            }

            this.Logger.Write(Severity.L4_FUNCTION, "Completed processing request.", "submitLegalHoldJob");

            return _resp;

        }

        /// <summary>
        /// Adds items to ReviewSet by executing query corresponding to the template name
        /// </summary>
        /// <param name="templatename">template name</param>
        /// <param name="keyword">keyword to interpolate in the template</param>
        /// <param name="containerName">name of the ReviewSet</param>
        public GenericResp addItemsToReviewSet(string templatename, string keyword, string containerName, string rawquery, string cloudname, NameValueCollection requestParam)
        {
            // An empty raw search request means the helper builds the search from the template
            // only.
            return this.addItemsToReviewSetHelper(templatename, keyword, containerName, rawquery, cloudname, requestParam, string.Empty);
        }

        /// <summary>
        /// When the operation is logged in directly from the browser, this function will prepare user information from session
        /// </summary>
        public DM2ContentIndexingMsg.UserInfo getLoggedInUserInfo()
        {
            // Returns null both when no session can be resolved and when the session resolved has
            // no user information attached.
            UserSessionInfo _userSessionInfo = this.getLoggedInUserFromContext();
            if (_userSessionInfo != null)
                return _userSessionInfo.userInformation;
            else
                return null;

        }

        /// <summary>
        /// Resolves the session from the current auth token and attaches user information to it,
        /// using a cache keyed by session id before building the information from the session's
        /// user name and GUID. May return a session object whose userInformation is still null.
        /// </summary>
        public UserSessionInfo getLoggedInUserFromContext()
        {
            DM2ContentIndexingMsg.UserInfo userInfo = null;
            UserSessionInfo usrSessionInfo = null;
            try
            {
                string token = TokenHelper.GetCurrentToken();
                if (!string.IsNullOrEmpty(token))
                {
                    string clientName = string.Empty;
                    string tokenData = string.Empty;
                    // The token is split into a client name and token data; only the token data is
                    // used to find the session.
                    TokenHelper.GetTokenParts(token, ref clientName, ref tokenData);
                    usrSessionInfo = LogInInfo.GetUserSessionInfo(tokenData);
                    if (usrSessionInfo != null && usrSessionInfo.sessionDetail != null
                            && !string.IsNullOrEmpty(usrSessionInfo.sessionDetail.sessionID))
                    {
                        this.Logger.Write(Severity.L5_DEBUG, string.Format("Able to obtain session information with session id:[{0}]", usrSessionInfo.sessionDetail.sessionID), "getLoggedInUserFromContext");

                        // A cached UserInfo for this session id is used first so it is not rebuilt
                        // on every request.
                        userInfo = SearchUtils.GetUserInfo(usrSessionInfo.sessionDetail.sessionID);
                        if (userInfo != null)
                        {
                            usrSessionInfo.userInformation = userInfo;
                        }
                        else
                        {
                            // On a cache miss the user information is built from the session's
                            // user name and GUID and stored under the session id for later calls.
                            usrSessionInfo.userInformation = global::_Login.GetUserInfoObject(usrSessionInfo.sessionDetail.userName, usrSessionInfo.sessionDetail.userGUID);
                            this.Logger.Write(Severity.L5_DEBUG, string.Format("Determined user information using session information. UserInfo object has user guid:[{0}] and user name:[{1}]", usrSessionInfo.userInformation.userGuid, usrSessionInfo.userInformation.userName), "getLoggedInUserFromContext");
                            userInfo = usrSessionInfo.userInformation;
                            SearchUtils.SetUserInfo(usrSessionInfo.sessionDetail.sessionID, userInfo);
                        }

                    }
                    else
                    {
                        this.Logger.Write(Severity.L3_ERROR, "Unable to obtain session information from authtoken.", "getLoggedInUserFromContext");
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.L3_ERROR, ex, "getLoggedInUserFromContext");
            }
            // Errors are logged rather than thrown, so callers have to check the returned session
            // and its userInformation themselves.
            if (userInfo == null)
            {
                this.Logger.Write(Severity.L3_ERROR, "Unable to fetch user information based on current user session. Invoked operation might fail.", "getLoggedInUserFromContext");
            }

            return usrSessionInfo;
        }

        /// <summary>
        /// Builds a container ADD operation for the review set named containerName, filling the
        /// search from a template when templatename is given or from rawSearchRequest otherwise,
        /// then runs it through ContainerManagement. All failures come back as errList entries.
        /// </summary>
        private GenericResp addItemsToReviewSetHelper(string templatename, string keyword, string containerName, string rawquery, string cloudname, NameValueCollection requestParam, string rawSearchRequest)
        {

            string function = "CVWebSvc:addItemsToReviewSetHelper";
            string errMsg = string.Empty;
            int errCode = 0;

            GenericResp _resp = new GenericResp();
            try
            {
                this.Logger.Write(Severity.L2_INFO, string.Format("Request received to add items to review set. Keyword = [{0}], ReviewSet = [{1}]", keyword, containerName), "addItemsToReviewSetHelper");
                IWebSessionInfoService infoService = GetService<IWebSessionInfoService>();
                UserEntity user = null;

                // If no user is found, user stays null and the user.userGUID access below throws,
                // which the catch turns into an UNKNOWN_EXCEPTION response.
                infoService.GetLoggedInUserInfo(out user);

                ContainerItemOpearationReq _req = new ContainerItemOpearationReq
                {
                    userInfo = new DM2ContentIndexingDataContract.UserInfo
                    {
                        userGuid = user.userGUID
                    }
                };

                // The review set container is created for, or looked up by, the current user's
                // GUID and the given name before items are added.
                _req.container = new ExportSearchResultsHelper().createContainerHelper(DM2ContentIndexingMsg.DM2EntityType.Q_CONTAINER_REVIEWSET, user.userGUID, containerName);
                _req.operationType = ContainerItemOpType.ADD;

                HashSet<string> knownParams = new HashSet<string>();
                // reviewsetname is added to the allowed request parameters because this
                // operation's own callers may send it alongside the template parameters.
                knownParams.Add("reviewsetname");

                bool hasTemplate = !string.IsNullOrEmpty(templatename);
                // Template searches are fixed to offset 0 and page size 100 here. Without a
                // template no search is prepared and errCode stays 0, so the raw request path is
                // taken.
                DM2ContentIndexingMsg.CVSearchReq searchReq = hasTemplate ? this.prepareSearchRequest(function, templatename, keyword, 0, 100, knownParams, rawquery, cloudname, requestParam, out errCode, out errMsg) : null;
                if (errCode == 0)
                {
                    // The template search is serialized to XML with XMLHelper.encode; on the raw
                    // path the caller's string is used as given.
                    _req.searchRequest = hasTemplate ? DM2WebLib.XMLHelper.encode(searchReq) : rawSearchRequest;

                    ContainerManagement _container = new ContainerManagement();
                    this.Logger.Write(Severity.L2_INFO, "Necessary request preparation successful to perform the operation", "addItemsToReviewSetHelper");
                    _resp = _container.PerformContainerItemOperation(_req);


                    if (_resp.errList != null && _resp.errList.Count > 0)
                    {

                        // Only the first error with code 9999 is inspected for an embedded job id.
                        DM2ContentIndexingDataContract.Error error = _resp.errList.Find(ec => { return ec.errorCode == 9999; });

                        if (error != null && error.errLogMessage != null)
                        {
                            // The log message is split on the literal delimiter "CV0X12"; for
                            // example "9901CV0X1212345" gives ["9901", "12345"].
                            string[] split = error.errLogMessage.Split(new string[] { "CV0X12" }, StringSplitOptions.RemoveEmptyEntries);
                            // When the first part parses to 9901, the whole response is replaced
                            // by one error entry whose customMap holds JobId with the second part,
                            // e.g. JobId = "12345", and errorCode left at its default.
                            if (split != null && split.Length >= 2 && Int32.TryParse(split[0], out errCode) && errCode == 9901)
                            {
                                _resp = new GenericResp();
                                _resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                                NameValueMap customMap = new NameValueMap();
                                customMap.name = "JobId";
                                customMap.value = split[1];
                                _resp.errList.Add(new DM2ContentIndexingDataContract.Error() { customMap = customMap });
                            }
                        }
                    }

                }
                else
                {
                    // Preparation errors from prepareSearchRequest, such as an unknown template or
                    // illegal parameters, are returned with their own code and message.
                    _resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                    _resp.errList.Add(new DM2ContentIndexingDataContract.Error
                    {
                        errorCode = errCode,
                        errLogMessage = errMsg
                    });
                }




            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.L3_ERROR, ex, "addItemsToReviewSetHelper");

                // A fresh response is built so that partial results from before the failure are
                // not returned.
                _resp = new GenericResp();
                _resp.errList = new List<DM2ContentIndexingDataContract.Error>();
                DM2ContentIndexingDataContract.Error err = new DM2ContentIndexingDataContract.Error
                {
                    errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION,
                    errLogMessage = ex.Message
                };
                _resp.errList.Add(err);
            }

            return _resp;
        }

        /// <summary>
        /// Escapes text for insertion into template XML: SecurityElement.Escape turns &lt;, &gt;,
        /// &amp;, " and ' into entities (e.g. "R&amp;D" becomes "R&amp;amp;D"), and XMLEncoder then
        /// processes characters not allowed in XML.
        /// </summary>
        public static string EscapeDataForCvXML(string input)
        {
            return XMLEncoder.EncodeInvalidXMLChar(System.Security.SecurityElement.Escape(input));
        }

        /// <summary>
        /// Reads the comma-separated parameter names from the template's TEMPLATE_PARAMS query
        /// parameter and adds each to knownParams so they are accepted as request keys. Returns
        /// null when the template has no such entry or cannot be parsed.
        /// </summary>
        private string[] getTemplateParamNames(string queryXml, string templateName, HashSet<string> knownParams, out int errCode, out string errMsg)
        {
            string[] _tmplParamNames = null;
            XmlDocument xmltmpl = new XmlDocument();
            errCode = 0;
            errMsg = string.Empty;
            try
            {
                xmltmpl.XmlResolver = null;
                // The XML parsed here already has $keyword$ and $rawquery$ substituted, so bad
                // characters in those values could surface as a parse failure here.
                xmltmpl.LoadXml(queryXml);
            }
            catch
            {
                // On a parse failure xmltmpl is still the empty document created above, so the
                // XPath below finds nothing and null is returned with errCode 3026.
                errCode = 3026;
                errMsg = string.Format("Template [{0}] is not stored in valid XML format in database.", templateName);
                this.Logger.Write(Severity.L3_ERROR, errMsg, "getTemplateParamNames");
            }

            if (xmltmpl != null)
            {
                // Selects the value attribute of the queryParams entry whose param attribute is
                // TEMPLATE_PARAMS, under searchProcessingInfo of the
                // DM2ContentIndexing_CVSearchReq root.
                XmlNode paramNamesNode = xmltmpl.SelectSingleNode("/DM2ContentIndexing_CVSearchReq/searchProcessingInfo/queryParams[@param='TEMPLATE_PARAMS']/@value");

                if (paramNamesNode != null)
                {
                    // For value="custodian,dept" the names are "custodian" and "dept"; names are
                    // not trimmed, so "custodian, dept" yields " dept" with a leading space.
                    _tmplParamNames = paramNamesNode.Value.Split(',');
                    if (_tmplParamNames != null && _tmplParamNames.Length > 0)
                    {
                        //add template params to known params
                        foreach (string _tmplParamName in _tmplParamNames)
                        {
                            knownParams.Add(_tmplParamName);
                        }
                    }
                }
            }

            return _tmplParamNames;
        }

        /// <summary>
        /// Turns a stored template into a search request: checks the cloud name, finds the template
        /// row, substitutes keyword, raw query and template parameters, rejects request keys not in
        /// the allowed set and fills in user, paging and server details. Errors are reported
        /// through errCode and errMsg, and the returned request is only fully populated when
        /// errCode is 0.
        /// </summary>
        private DM2ContentIndexingMsg.CVSearchReq prepareSearchRequest(string function, string templateName, string keyword, int offset, uint pagesize, HashSet<string> clientKnownParams, string rawquery, string cloudname, NameValueCollection allQueryParameters, out int errCode, out string errMsg)
        {
            errMsg = string.Empty;
            errCode = 0;
            //number of params a caller should know
            HashSet<string> knownParams = new HashSet<string>() { templateName, "q", "start", "rows", "rawquery", "searchengine", "templatename", "keyword", "offset", "pagesize", "cloudname", "containerName" };

            //merge client params with method params
            if (clientKnownParams != null && clientKnownParams.Count > 0)
            {
                foreach (string clientParam in clientKnownParams)
                {
                    knownParams.Add(clientParam);
                }
            }

            // The session user is fetched up front but only checked after the template has been
            // read, so template errors are reported before authentication errors.
            DM2ContentIndexingMsg.UserInfo userInfo = this.getLoggedInUserInfo();
            CIServer server = null;

            DM2ContentIndexingMsg.CVSearchReq searchRequest = null;

            // Both values arrive URL-encoded; they are decoded before logging, engine lookup and
            // substitution.
            rawquery = System.Web.HttpUtility.UrlDecode(rawquery);
            cloudname = System.Web.HttpUtility.UrlDecode(cloudname);

            StringBuilder additionalParams = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(cloudname))
                additionalParams.AppendFormat("Engine = [{0}].", cloudname);

            if (!String.IsNullOrWhiteSpace(rawquery))
                additionalParams.AppendFormat("Raw query = [{0}].", rawquery);

            this.Logger.Write(Severity.L5_DEBUG, string.Format("Request received with keyword = [{0}]. Other params: [{1}]", keyword, additionalParams.ToString()), "prepareSearchRequest");


            bool hasCloudName = !string.IsNullOrWhiteSpace(cloudname);
            if (hasCloudName)
                server = CIServerImpl.getCIServerByEngineName(cloudname);

            // A cloud name that matches no engine stops the request with 3028; an absent cloud
            // name skips the lookup and no server is added to the request.
            if (hasCloudName && server == null)
            {
                errCode = 3028;
                errMsg = string.Format("Requested cloud = [{0}] is invalid.", cloudname);
                this.Logger.Write(Severity.L3_ERROR, errMsg, "prepareSearchRequest");
            }
            else
            {
                string nullGuid = Convert.ToString(new Guid());
                DataTable dt = new dmQuery().Select(nullGuid, dmQuery.DMQueryAttributes.noAttributes, nullGuid);
                // Having no template rows at all and having no row with the requested name both
                // report 3025, with different messages.
                if (dt == null || dt.Rows.Count == 0)
                {
                    errCode = 3025;
                    errMsg = string.Format("No templates found in database.");
                    this.Logger.Write(Severity.L3_ERROR, errMsg, "prepareSearchRequest");
                }
                else
                {
                    // Single quotes are doubled for the DataTable filter expression, so a template
                    // named O'Brien is matched as 'O''Brien'. A null name becomes an empty string,
                    // which matches no named row. Only the first matching row is used.
                    DataRow[] dtr = dt.Select(string.Format("QueryName = '{0}'", (templateName ?? string.Empty).Replace("'", "''")));
                    DataRow dr = dtr != null && dtr.Length > 0 ? dtr[0] : null;
                    if (dr == null)
                    {
                        errCode = 3025;
                        errMsg = string.Format("Template {0} not found.", templateName);
                        this.Logger.Write(Severity.L3_ERROR, errMsg, "prepareSearchRequest");
                    }
                    else
                    {

                        #region handle query params
                        //replace keyword
                        string[] _tmplParamNames = null;
                        string tmplXml = Convert.ToString(dr[dmQuery.Columns.QueryXml.ToString()]);
                        string clnKeyword = string.Empty;
                        clnKeyword = EscapeDataForCvXML(keyword);
                        // $keyword$ is replaced with the escaped keyword before the XML is parsed,
                        // so characters like < in a keyword do not break the document.
                        tmplXml = tmplXml.Replace("$keyword$", clnKeyword);

                        // A missing raw query replaces $rawquery$ with an empty string rather than
                        // leaving the placeholder in the XML.
                        rawquery = rawquery ?? string.Empty;
                        clnKeyword = EscapeDataForCvXML(rawquery);
                        tmplXml = tmplXml.Replace("$rawquery$", clnKeyword);

                        // This call adds the template's parameter names to knownParams, so it has
                        // to run before the illegal-parameter check below.
                        _tmplParamNames = getTemplateParamNames(tmplXml, templateName, knownParams, out errCode, out errMsg);

                        if (errCode == 0)
                        {
                            // Any request key not in the allowed set is illegal; for example
                            // ?keyword=x&foo=1 on a template with no parameter named foo gives
                            // error 3027 naming foo.
                            List<string> unknownParams = allQueryParameters.AllKeys.Except(knownParams).ToList();
                            if (unknownParams != null && unknownParams.Count > 0)
                            {
                                errCode = 3027;
                                errMsg = string.Format("Following illegal parameters in request: [{0}]", string.Join(",", unknownParams));
                                this.Logger.Write(Severity.L3_ERROR, errMsg, "prepareSearchRequest");
                                // Besides the error code, the HTTP response is marked 400 with the
                                // message as its status description.
                                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = errMsg;
                                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                            }
                            if (_tmplParamNames != null && _tmplParamNames.Length > 0)
                            {
                                // Each template parameter name found in the template text is
                                // replaced by the escaped value of the request parameter with that
                                // name. Replacement matches the bare name, not a delimited
                                // placeholder.
                                foreach (string _param in _tmplParamNames)
                                {
                                    clnKeyword = EscapeDataForCvXML(Convert.ToString(allQueryParameters[_param]));
                                    tmplXml = tmplXml.Replace(_param, clnKeyword);
                                }
                            }

                            #endregion
                            //construct query request                         
                            searchRequest = new DM2ContentIndexingMsg.CVSearchReq();
                            try
                            {
                                // A failure to read the substituted XML as a search request is
                                // logged and reported as 3026 instead of being thrown.
                                searchRequest = (DM2ContentIndexingMsg.CVSearchReq)DM2WebLib.XMLHelper.ReadXml(tmplXml, searchRequest);
                            }
                            catch (Exception ex)
                            {
                                this.Logger.Write(Severity.L3_ERROR, ex, "prepareSearchRequest");
                                errMsg = string.Format("Failed to deserialize request XML for template [{0}]", templateName);
                                errCode = 3026;
                            }

                            // Runs only if no earlier step set an error; a missing user or user
                            // GUID fails with 3029.
                            if (errCode == 0 && (userInfo == null || string.IsNullOrEmpty(userInfo.userGuid)))
                            {
                                errMsg = "Rest API not invoked using expected authentication mechanism";
                                this.Logger.Write(Severity.L3_ERROR, errMsg, "prepareSearchRequest");
                                errCode = 3029;
                            }
                            else if (errCode == 0)
                            {
                                searchRequest.userInformation = userInfo;
                                // Paging, mode and the server list are always overwritten here, so
                                // values set inside the stored template for these are not used.
                                searchRequest.mode = SiteMode.DM;
                                searchRequest.listOfCIServer = new List<CIServer>();
                                searchRequest.searchProcessingInfo.resultOffset = offset;
                                searchRequest.searchProcessingInfo.pageSize = pagesize;
                                // A template that carries a raw query is switched to raw querying
                                // mode.
                                if (!string.IsNullOrWhiteSpace(searchRequest.advSearchGrp.rawQuery))
                                {
                                    searchRequest.advSearchGrp.modeOfQuerying = SearchMode.RAW;
                                }
                                //Remove application search criteria if application filter is specified
                                if (searchRequest.advSearchGrp.galaxyFilter != null && searchRequest.advSearchGrp.galaxyFilter.Count > 0)
                                {
                                    // Only the first galaxy filter's application id list is
                                    // cleared; other filters are left as stored.
                                    searchRequest.advSearchGrp.galaxyFilter[0].appIdList = null;

                                }
                                if (server != null)
                                    searchRequest.listOfCIServer.Add(server);
                            }
                        }
                    }
                }
            }

            return searchRequest;
        }

        /// <summary>
        /// Adds search results of a review set by executing identified search query to the ReviewSet
        /// </summary>
        /// <param name="containerName">name of the ReviewSet</param>
        /// <param name="isSoapXML">boolean that indicates whether the input payload is SOAP XML or data contract XML</param>
        /// <param name="payload">SOAP XML or data contract XML</param>
        public GenericResp addSearchResultsToReviewSet(string containerName, bool isSoapXML, string payload, string rawquery, string cloudname, NameValueCollection requestParam)
        {
            // Starting from the payload keeps the data-contract XML case unchanged when isSoapXML
            // is false.
            string request = payload;
            this.Logger.Write(Severity.L2_INFO, string.Format("Request received to add items to review set. SearchRequestXML length = {0}, ReviewSet = [{1}], isSoapXML = {2}", request != null ? request.Length : 0, containerName, isSoapXML), "addSearchResultsToReviewSet");

            GenericResp _resp = new GenericResp();
            _resp.errList = new List<DM2ContentIndexingDataContract.Error>();

            if (isSoapXML)
            {
                try
                {
                    // The SOAP body is unwrapped, read into the data-contract CVSearchReq and
                    // encoded again with XMLHelper.encode, so the helper receives the same XML
                    // form as the template path produces.
                    request = this.ExtractSoapBody(request, "CVSearchReq");
                    request = DM2WebLib.XMLHelper.encode(
                     Deserialize(
                       request,
                       typeof(DM2ContentIndexingDataContract.CVSearchReq)));
                }
                catch (Exception ex)
                {
                    // The log records the request text as it was when the failure happened, which
                    // may be the unwrapped body rather than the original envelope.
                    this.Logger.Write(Severity.L3_ERROR, string.Format("Unable to deserialize input request: [{0}]. Exception: [{1}]", request, ex.ToString()), "addSearchResultsToReviewSet");
                    _resp.errList.Add(new DM2ContentIndexingDataContract.Error
                    {
                        errorCode = COMMON_ERROR_CODES.INVALID_INPUT,
                        errLogMessage = "Deserializing input request failed."
                    });
                }

            }

            this.Logger.Write(Severity.DEBUG, string.Format("Search request received: [{0}]", request), "addSearchResultsToReviewSet");

            // When deserialization has failed, the container operation is skipped and the
            // INVALID_INPUT error is returned.
            if (_resp.errList.Count == 0)
            {
                // Empty template and keyword make the helper skip template preparation and use
                // this request string as the search request.
                _resp = this.addItemsToReviewSetHelper(string.Empty, string.Empty, containerName, rawquery, cloudname, requestParam, request);
            }

            return _resp;

        }


        #endregion
        #region Container Operation

        /// <summary>
        /// Fetches container items for the logged-in user; the user's GUID is written into the
        /// request, overriding any value the caller set. Failures are returned in errList with
        /// generic codes.
        /// </summary>
        public GetContainerItemResp GetContainerItems(GetContainerItemReq req)
        {
            GetContainerItemResp _resp = new GetContainerItemResp
            {
                errList = new List<DM2ContentIndexingDataContract.Error>()
            };

            try
            {
                if (req != null && req.containerOpReq != null)
                {
                    IWebSessionInfoService infoService = this.GetService<IWebSessionInfoService>();
                    UserEntity user = null;

                    infoService.GetLoggedInUserInfo(out user);
                    // A missing user or an empty user GUID returns error 1137 without calling
                    // ContainerManagement.
                    if (user != null && !string.IsNullOrEmpty(user.userGUID))
                    {
                        req.containerOpReq.userGuid = user.userGUID;
                        ContainerManagement _container = new ContainerManagement();
                        // The response is replaced by the one from ContainerManagement, including
                        // its own error list.
                        _resp = _container.GetItems(req);
                    }
                    else
                    {
                        this.Logger.Write(Severity.L3_ERROR, "Unable to determine logged-in user.", "GetContainerItems");
                        _resp.errList.Add(new DM2ContentIndexingDataContract.Error
                        {
                            errorCode = 1137,
                            errLogMessage = "Logged in user information not found"
                        });
                    }


                }
                else
                {
                    this.Logger.Write(Severity.L3_ERROR, "Input request is invalid.", "GetContainerItems");
                    _resp.errList.Add(new DM2ContentIndexingDataContract.Error
                    {
                        errorCode = COMMON_ERROR_CODES.INVALID_INPUT,
                        errLogMessage = "Invalid input provided"
                    });
                }
            }
            catch (Exception ex)
            {
                _resp.errList.Add(new DM2ContentIndexingDataContract.Error
                {
                    errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION,
                    errLogMessage = "Error processing request"
                });
                // The exception detail is logged at DEBUG only; the caller receives the fixed text
                // "Error processing request".
                this.Logger.Write(Severity.DEBUG, string.Format("Exception occurred: [{0}]", ex.ToString()), "GetContainerItems");
            }


            return _resp;
        }
        #endregion

        /// <summary>
        /// Public entry point for template searches; any exception from preparation or search
        /// becomes a response with one UNKNOWN_EXCEPTION error carrying the exception message.
        /// </summary>
        public CVSearchResp TemplateSearch(string templatename, string keyword, int offset, uint pagesize, string rawquery, string cloudname, NameValueCollection requestParam)
        {
            this.Logger.Write(Severity.L2_INFO, "Search request successfully built and processing will continue.", "TemplateSearch");

            CVSearchResp _resp = null;

            try
            {
                // The function label is passed on to prepareSearchRequest along with the paging
                // values.
                _resp = doTemplateSearch("CVWebSvc:TemplateSearch()", templatename, keyword, offset, pagesize, rawquery, cloudname, requestParam);
            }
            catch (Exception ex)
            {
                this.Logger.Write(Severity.L3_ERROR, ex, "TemplateSearch");
                _resp = new CVSearchResp();

                _resp.errList = new List<DM2ContentIndexingMsg.Error>();
                DM2ContentIndexingMsg.Error err = new DM2ContentIndexingMsg.Error
                {
                    errorCode = COMMON_ERROR_CODES.UNKNOWN_EXCEPTION,
                    errLogMessage = ex.Message
                };
                _resp.errList.Add(err);
            }

            return _resp;

        }

        /// <summary>
        /// Prepares the search from the template and runs it, or returns a response holding the
        /// single preparation error. No extra known parameters are passed, so only the template's
        /// own parameters and the standard names are allowed.
        /// </summary>
        private CVSearchResp doTemplateSearch(string function, string templateName, string keyword, int offset, uint pagesize, string rawquery, string cloudname, NameValueCollection requestParam)
        {

            string errMsg = string.Empty;
            int errCode = 0;
            CVSearchResp _template_srch_resp = new CVSearchResp();
            DM2ContentIndexingMsg.CVSearchReq searchRequest = this.prepareSearchRequest(function, templateName, keyword, offset, pagesize, null, rawquery, cloudname, requestParam, out errCode, out errMsg);

            if (errCode == 0)
            {
                if (searchRequest != null)
                {
                    // The search runs only when preparation reported no error, so unfinished
                    // request objects from failed steps are never searched.
                    _template_srch_resp = new SearchImpl().Search(searchRequest);
                    if (_template_srch_resp != null)
                    {
                        //unset raw query
                        _template_srch_resp.rawQuery = string.Empty;
                        //unset query string
                        if (_template_srch_resp.proccessingInfo != null)
                            _template_srch_resp.proccessingInfo.queryString = string.Empty;
                    }
                }
            }
            else
            {
                // The preparation error code and message are returned as the only entry in
                // errList.
                _template_srch_resp = new CVSearchResp()
                {
                    errList = new DM2ContentIndexingMsg.Error[] {
                        new DM2ContentIndexingMsg.Error {
                            errorCode = errCode,
                            errLogMessage = errMsg
                        }
                    }.ToList()
                };
            }

            return _template_srch_resp;

        }
    }
}
