/*
 * Wraps DCube search and CSV export calls for web handlers, turning exceptions into internal-error
 * Error objects, and builds the entity descriptors that search requests carry. CommonSearchImpl
 * picks a search form by type and gives it the session user, view, query string and JSON request.
 * It then returns the form's output together with the HTTP status and server list. The two
 * CommonExportImpl overloads differ only in whether the export target comes from a handler and
 * search type or from an explicit Solr URL and core. The session service fetched in the
 * constructor is the only state the methods share.
 */
using System;
using System.Collections.Generic;

using com.pelvevel.biz.sea;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.DM2;
using ManagementAgent;
using pelvevel.utils;

using DM2ContentIndexingMsg;
using DCubeDataContract = com.pelvevel.biz.sea.DCubeDataContract;
using ExportHandler = com.pelvevel.biz.sea.ExportHandler;
using dmClient = DM2WebDB.dmClient;

namespace GALLANIX.WebServer.Handlers
{
    class SeaCommonImpl : CVWebHandlerBase
    {
        /// <summary>
        /// Supplies the query string and logged-in user to CommonSearchImpl.
        /// </summary>
        IWebSessionInfoService webSessionInfo = null;

        public SeaCommonImpl()
        {
            webSessionInfo = GetService<IWebSessionInfoService>();
        }

        /// <summary>
        /// Runs one search and reports errors in the returned object rather than throwing. The form
        /// is created before the try, so a failure there propagates to the caller.
        /// </summary>
        public SeaMessagesHandler.DcubeSearchResp CommonSearchImpl
            (string functionName
            ,string viewId
            , string handler
            , bool urlContext
            , string jsonDataStream
            , DCubeSearch.DCubeSearchType searchType
            , object dataObject = null
            , bool buildQueryOnly = false
            )
        {
            Error errObj = null;
            string result = null;
            string strSolrQuery = string.Empty;
            ProcessingInfoBase procInfo = new ProcessingInfoBase();
            System.Net.HttpStatusCode status = System.Net.HttpStatusCode.OK;
            DCubeSearch.BaseSearch form = new DCubeSearch().getInstance(searchType);
            string queryString;
            DCubeDataContract.DCubeSearchRequest request;
            int loggedInUserId = 0;
            System.Guid loggedInUserGuid = System.Guid.Empty;
            string loggedInUserName = null;
            try
            {
                queryString = string.Empty;
                request = null;

                // The page query string is used only when urlContext is set; otherwise the form
                // gets an empty string.
                if (urlContext)
                {
                    queryString = webSessionInfo.QueryString;
                }

                // An empty body leaves request null for the form.
                if (!string.IsNullOrEmpty(jsonDataStream))
                {
                    request = Newtonsoft.Json.JsonConvert.DeserializeObject<DCubeDataContract.DCubeSearchRequest>(jsonDataStream);
                }

                // Get user session info
                webSessionInfo.GetLoggedInUserInfo(out loggedInUserGuid, out loggedInUserId, out loggedInUserName);
                int iViewID = 0;
                // A non-numeric viewId leaves iViewID at 0.
                int.TryParse(viewId, out iViewID);

                // init runs before the build or search call, so the form has dataObject when it
                // works.
                form.init(dataObject);

                // buildQueryOnly stops after producing the query text; otherwise the search runs.
                // In both cases the form writes its output into strSolrQuery through ref, and the
                // form's own status code becomes the reply status.
                if (buildQueryOnly == true)
                {
                    errObj = form.BuildQuery(loggedInUserId, iViewID, handler, queryString, request, ref strSolrQuery);
                }
                else
                {
                    errObj = form.PerformSearch(loggedInUserId, iViewID, handler, queryString, request, ref strSolrQuery);
                }
                status = form.HttpStatusCode;
            }
            catch (Exception ex)
            {
                // Any exception becomes status 500 with an internal-error Error that carries the
                // exception message and functionName.
                status = System.Net.HttpStatusCode.InternalServerError;
                errObj = com.pelvevel.biz.common.utils.AddMsgError((int)ManagementAgent.CVErrorCode.CV_BIZ_INTERNAL_ERROR, ex.Message, functionName);
                Logger.Level2(ex);
            }

            try
            {
                // Response is filled only when there is no error or its code is 0. Otherwise it
                // stays null, and ErrorInfo and the status carry the failure.
                if (errObj == null || errObj.errorCode == 0)
                {
                    result = strSolrQuery;
                }
            }
            catch (Exception ex)
            {
                status = System.Net.HttpStatusCode.InternalServerError;
                Logger.Level2(ex);
            }

            // SolrServers is read from the form even when the search failed.
            return new SeaMessagesHandler.DcubeSearchResp
            {
                ErrorInfo = errObj,
                Response = result,
                Statuscode = status,
                SolrServers = form.SolrServers
            };
        }

        /// <summary>
        /// Runs a CSV export for the given handler and search type. The JSON is first deserialized
        /// into a search request. A null or malformed payload, like any other exception, comes back
        /// as an internal-error Error instead of being thrown.
        /// </summary>
        public Error CommonExportImpl
            ( string functionName
            , int loggedInUserId
            , string loggedInUserGuid
            , int handlerId
            , DCubeSearch.DCubeSearchType searchType
            , string jsonData
            , object dataObject = null
            )
        {
            Error errObj = null;

            try
            {
                DCubeDataContract.DCubeSearchRequest request = Newtonsoft.Json.JsonConvert.DeserializeObject<DCubeDataContract.DCubeSearchRequest>(jsonData);

                errObj = (new ExportHandler.ExportHandler()).exportCSV(loggedInUserId, loggedInUserGuid, handlerId, request, searchType, dataObject);
            }
            catch (Exception ex)
            {
                errObj = com.pelvevel.biz.common.utils.AddMsgError((int)ManagementAgent.CVErrorCode.CV_BIZ_INTERNAL_ERROR, ex.Message, functionName);
                Logger.Level2(ex);
            }

            return errObj;
        }

        /// <summary>
        /// Same as the other overload, but the export targets the given Solr URL and core name
        /// instead of a handler and search type.
        /// </summary>
        public Error CommonExportImpl
            ( string functionName
            , int loggedInUserId
            , string loggedInUserGuid
            , string solrUrl
            , string coreName
            , string jsonData
            , object dataObject = null
            )
        {
            Error errObj = null;

            try
            {
                DCubeDataContract.DCubeSearchRequest request = Newtonsoft.Json.JsonConvert.DeserializeObject<DCubeDataContract.DCubeSearchRequest>(jsonData);

                errObj = (new ExportHandler.ExportHandler()).exportCSV(loggedInUserId, loggedInUserGuid, solrUrl, coreName, request, dataObject);
            }
            catch (Exception ex)
            {
                errObj = com.pelvevel.biz.common.utils.AddMsgError((int)ManagementAgent.CVErrorCode.CV_BIZ_INTERNAL_ERROR, ex.Message, functionName);
                Logger.Level2(ex);
            }

            return errObj;
        }

        /// <summary>
        /// Client and index server reports use the given entityId. A CommCell report ignores it and
        /// uses WebUtilities.getDestinationClientID() instead. Any other report type returns null.
        /// </summary>
        public DCubeDataContract.ReportSearchEntityInfo BuildReportSearchEntityInfo
        (
            DCubeDataContract.ReportType optype, 
            string entityId,
            int nodeClientId
        )
        {
            DCubeDataContract.ReportSearchEntityInfo reportsSearchEntity = null;
            if (optype == DCubeDataContract.ReportType.ClientReport || optype == DCubeDataContract.ReportType.IndexServerReport)
            {
                reportsSearchEntity = new DCubeDataContract.ReportSearchEntityInfo()
                {
                    reportSearchType = optype,
                    entityId = entityId,
                    nodeclientId = nodeClientId
                };
            }
            else if (optype == DCubeDataContract.ReportType.CommCellReport) {
                reportsSearchEntity = new DCubeDataContract.ReportSearchEntityInfo()
                {
                    reportSearchType = optype,
                    entityId = WebUtilities.getDestinationClientID().ToString(),
                    nodeclientId = nodeClientId
                };
            }
            return reportsSearchEntity;
        }

        /// <summary>
        /// Normalizes the entity inputs into a DynamicEntityInfo. It throws when the entity type
        /// does not resolve to a positive ID or when the entity ID ends up empty.
        /// </summary>
        public DCubeDataContract.DynamicEntityInfo BuildDynamicEntityInfo(string entityType,
            string entityId,
            string handler,
            int dsTypeId,
            bool applyExtendedFileSecurityFilter,
            bool isVirtualServerData = false,
            bool reportsSearch = false)
        {
            // Null becomes empty and whitespace is trimmed. * or ALL in any case becomes all,
            // which is logged as a global search.
            entityId = entityId == null ? string.Empty : entityId.Trim();
            if (string.Equals(entityId, "*") || string.Equals(entityId, "ALL", StringComparison.InvariantCultureIgnoreCase))
            {
                entityId = "all";
                Logger.Level20($"Global search request received for entityType = [{entityType}]");
            }
            else if (entityId != null && entityId.Contains(","))
                {

                //validate for multiple entity id should for the un-numeric inputs
                string[] strIdList = entityId.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Keeps only the tokens that int.TryParse accepts, in their original text: "3,
                // 5,abc" becomes "3, 5", because the leading space is allowed. If no token is
                // numeric, entityId stays as it was. An ID without a comma is not checked here.
                List<string> validList = new List<string>();
                int cleanIntId = 0;
                if (strIdList != null && strIdList.Length > 0)
                {
                    for (int index = 0; index < strIdList.Length; index++)
                    {
                        if (int.TryParse(strIdList[index], out cleanIntId))
                        {
                            validList.Add(strIdList[index]);
                        }
                    }
                    if (validList.Count > 0)
                    {
                        entityId = string.Join(",", validList.ToArray());
                    }
                }
            }
            int entityTypeId = 0;
            // A numeric string is taken as the type ID directly; a name is looked up through
            // dmClient.
            if (!int.TryParse(entityType, out entityTypeId))
            {
                entityTypeId = new dmClient().GetEntityTypeId(entityType);
            }
            string errorToLog = null;
            // The entityId check runs only when the type is valid, so the type error is the one
            // reported when both inputs are wrong.
            if (entityTypeId <= 0)
            {
                errorToLog = $"Invalid entityType input value [{entityType}] supplied.";
            }
            else if (string.IsNullOrEmpty(entityId))
            {
                errorToLog = "Cannot proceed due to missing entityId input.";
            }

            if (!string.IsNullOrEmpty(errorToLog))
            {
                Logger.Level20(errorToLog);
                throw new Exception(errorToLog);
            }

            string dsType = string.Empty;
            // Enum.TryParse accepts any numeric string, so an ID with no matching SEDSType member
            // still succeeds and yields the number itself as the name. An ID of 0 or less leaves
            // the name empty.
            if (dsTypeId > 0)
            {
                SEDSType seDsType;
                dsType = Enum.TryParse(dsTypeId.ToString(), out seDsType) ? seDsType.ToString() : string.Empty;
            }

            Logger.Level99($"Datasource type: [{dsType}]");

            return new DCubeDataContract.DynamicEntityInfo()
            {
                entityType = entityTypeId,
                entityIds = entityId,
                handlerName = handler,
                DatasourceTypeName = dsType,
                applyExtendedFileSecurityFilter = applyExtendedFileSecurityFilter,
                isVirtualServerData = isVirtualServerData,
                reportsSearch = reportsSearch
            };
        }
    }
}
