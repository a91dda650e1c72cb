/*
 * Exposes the search, schema, datasource, entity and analytics web operations for one logged-in
 * session. Each public method parses its string route values, hands the work to a business handler
 * such as DatasourceHandler, SearchHandler, SchemaConfigHandler or SeaCommonImpl, and turns
 * failures into either an error object on the response or a HandlerException that carries an HTTP
 * status. The constructor takes the session service, user id and user GUID once, and nearly every
 * delegated call passes that id as the acting user. Search calls go through
 * SeaCommonImpl.CommonSearchImpl and return DcubeSearchResp. TagOperation and IndexingStats build
 * on those searches: one turns the resolved query into a tagging update, the other feeds a min/max
 * facet result into a second range-facet query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AppMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using com.pelvevel.biz.common;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.ExportHandler;
using static com.pelvevel.biz.sea.DCubeSearch;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.search;
using com.pelvevel.biz.DM2Audit;
using System.Collections.Specialized;
using TMMsgMsg;
using Newtonsoft.Json;
using DM2ContentIndexingMsg;
using DM2ContentIndexingDataContract;
using System.Text.RegularExpressions;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using DM2Audit.DM2AuditMsg;
using static com.pelvevel.biz.common.utils;
using Error = DM2ContentIndexingMsg.Error;
using GenericResp = DM2ContentIndexingMsg.GenericResp;
using DM2EntityType = DM2ContentIndexingMsg.DM2EntityType;
using ContentAnalyzer = DM2ContentIndexingDataContract.ContentAnalyzer;


namespace GALLANIX.WebServer.Handlers.DM2
{
    /// <summary>
    /// A request-scoped handler: it keeps no state beyond the three session values captured at
    /// construction and the shared SeaCommonImpl, so each method stands alone. Methods follow one
    /// of two error styles: most return a response whose error field is filled, while search,
    /// tagging, entity, sharing and posting calls throw HandlerException so the web layer sets the
    /// HTTP status.
    /// </summary>
    public class SeaMessagesHandler : DcubeBaseHandler
    {

        /// <summary>
        /// Resolved once in the constructor. GetQueryParameters reads its Parameters map, and
        /// PerformSearch and PerformLukeHandler read its raw QueryString, so it must be set before
        /// any of those run.
        /// </summary>
        private IWebSessionInfoService webSessionInfo;
        /// <summary>
        /// A snapshot of WebSessionUser.userId taken at construction and passed as the acting user
        /// to almost every handler call. SyncDataSource treats a value above zero as a call that
        /// comes from the UI rather than from an auth-code caller.
        /// </summary>
        private int LoggedInUserId;
        /// <summary>
        /// Session user GUID, also a construction-time snapshot. TagOperation hands it to the
        /// tagging job, and the export methods pass its string form to CommonExportImpl.
        /// </summary>
        private string LoggedUserGuid;
        /// <summary>
        /// Copies the session's request parameters into a NameValueCollection for handlers that
        /// expect one (PostCsvData, PostJsonData, DeleteDataSourceData). Each value is cast to
        /// string, so a parameter holding any other type would fail the cast. The indexer
        /// assignment replaces any earlier value under the same key instead of appending to it.
        /// </summary>
        protected NameValueCollection GetQueryParameters()
        {
            var nvc = new NameValueCollection();
            foreach (var item in webSessionInfo.Parameters)
            {
                nvc[item.Key] = Convert.ToString((string)item.Value);
            }
            return nvc;
        }

        /// <summary>
        /// Shared SeaCommonImpl that the search, tagging and export methods use.
        /// GetDynamicFederatedSchema and PerformHandlerSearch declare a local instance under the
        /// same name, which hides this field inside those two methods.
        /// </summary>
        private SeaCommonImpl commonImpl = new SeaCommonImpl();
        /// <summary>
        /// Order matters here: the session service is fetched first so that later calls to
        /// GetQueryParameters have it, then the user id and GUID are copied. Later changes to
        /// WebSessionUser are not seen through these fields, though a few methods read
        /// WebSessionUser directly at call time.
        /// </summary>
        public SeaMessagesHandler()
        {
            webSessionInfo = GetService<IWebSessionInfoService>();
            LoggedInUserId = WebSessionUser.userId;
            LoggedUserGuid = WebSessionUser.userGUID;

        }

        #region Public_method

        /// <summary>
        /// Runs a report search for one entity or for all of them. The report type must name a
        /// ReportType member, matched without regard to case. The entity id must be "*", "ALL" or
        /// an integer, so "42" and "*" pass while "abc" is rejected with code 11501. The original
        /// entityId string, not the parsed integer, goes to BuildReportSearchEntityInfo, and the
        /// JSON body is forwarded unchanged.
        /// </summary>
        public DcubeSearchResp PerformReportSearch(string reportType, string entityId, string jsonData, int nodeClientId)
        {
            DcubeSearchResp dcubeResp = null;
            try
            {
                ReportType type;
                // Enum.TryParse with ignoreCase set, so "summary" and "SUMMARY" resolve to the
                // same member. It also accepts a numeric string and converts it to that underlying
                // value.
                if (!Enum.TryParse(reportType, true, out type))
                {
                    throw new CustomException(10556, $"Invalid Report Search Operation Type [{reportType}]");
                }

                int entityIdInt = -1;
                // The "*" and "ALL" checks are ordinal and case-sensitive: "all" fails them, then
                // fails the integer parse, and is rejected. A null entityId throws on the first
                // Equals call and ends up in the catch below like any other failure. entityIdInt
                // is only used to validate the input.
                if ((!entityId.Equals("*")) && !entityId.Equals("ALL") && !Int32.TryParse(entityId, out entityIdInt))
                {
                    throw new CustomException(11501, $"Invalid Entity Id [{entityId}]");
                }
                var info = commonImpl.BuildReportSearchEntityInfo(type, entityId, nodeClientId);
                // The report search always uses DCubeSearchType.Report, with the entity info built
                // above and empty handler id and name strings, because the entity info names the
                // target.
                dcubeResp = commonImpl.CommonSearchImpl("PerformReportSearch", string.Empty, string.Empty, true, jsonData, DCubeSearchType.Report, info);
            }
            catch (Exception e)
            {
                dcubeResp = new DcubeSearchResp{ ErrorInfo = AddMsgError( MSGCommonId.IDS_OPERATION_FAILED, e.Message,  "PerformReportSearch")};
                Logger.Write(Severity.Error, e, "PerformReportSearch");
                // Every failure, including the two validation CustomExceptions above, reaches the
                // caller as an HTTP 500 with a generic message. The specific reason is written
                // only to the log.
                throw new HandlerException(500, "Exception occurred while processing the request.");
            }
            return dcubeResp;
        }
        /// <summary>
        /// Splits a comma-separated tag list into numeric ids and GUID-like strings, then asks the
        /// database to resolve them for the current user. For example "12,abc,7" yields ids "12,7"
        /// and guids "abc". A null input sends two empty strings. The returned tags end up in the
        /// search entity info and in the job's TagGuids.
        /// </summary>
        private List<DM2ContentIndexingMsg.Tag> validateTags(string tagids)
        {
            string[] ids = tagids?.Split(",".ToCharArray());
            List<int> convertedIds = new List<int>();
            List<string> guids = new List<string>();

            string msg = string.Empty;

            if (ids != null && ids.Length > 0)
            {
                int id = 0;
                foreach (var i in ids)
                {
                    id = 0;

                    // Int32.TryParse with default styles accepts surrounding whitespace, so " 7"
                    // counts as id 7. An empty token from "1,,2" fails the parse and is added to
                    // the GUID list as an empty string.
                    if (Int32.TryParse(i, out id))
                    {
                        convertedIds.Add(id);
                    }
                    else
                    {
                        guids.Add(i);
                    }
                }
            }

            bool componentsDisabled = false;
            bool accessIssue = false;
            // Each list is joined only when it has entries. An empty list gives String.Empty, so
            // the database call always receives two non-null strings.
            string sConvertedIds = convertedIds.Count > 0 ?
                        StringUtil.ToCommaSepValue<int>(convertedIds, id => id.ToString())
                        : String.Empty;
            string sGuidIds = guids.Count > 0 ?
                        StringUtil.ToCommaSepValue<string>(guids, g => g.ToString())
                        : String.Empty;

            DM2WebDB.dmTagging dbTagging = new DM2WebDB.dmTagging();
            // The database call returns the resolved tags and reports two conditions through the
            // ref flags. Both flags start false, so they stay false unless the call sets them.
            List<DM2ContentIndexingMsg.Tag> tags = dbTagging.validateTagInformation(LoggedInUserId, sConvertedIds, sGuidIds, ref accessIssue, ref componentsDisabled);

            // A permission problem on any requested tag stops the whole request with 403, before
            // the access flag for disabled components is checked.
            if (accessIssue)
            {
                msg = "User does not have necessary permission on some or all of requested tags. See DM2Web.log for details.";
                Logger.Write(Severity.Error, msg);
                throw new HandlerException(HttpStatusCode.Forbidden, msg);
            }
            // The request goes on only when the database call set componentsDisabled to true. If
            // the flag is still false, the call ends with 400 and a message that points to the
            // log.
            if (!componentsDisabled)
            {
                msg = "See DM2Web.log for invalid tags specified in the request";
                Logger.Write(Severity.Error, msg);
                throw new HandlerException(HttpStatusCode.BadRequest, msg);
            }

            return tags;
        }

        /// <summary>
        /// Applies a tag operation (link by default) to every document matched by a dynamic
        /// federated query. Tags are validated first, the query is resolved through
        /// CommonSearchImpl, and the resolved query text plus index servers are given to a
        /// SearchAndUpdateJobManager. With isAsync the work is submitted as a job and its id is
        /// returned. Otherwise the update runs in process. There is no outer try, so
        /// HandlerExceptions from validateTags and any other exceptions reach the caller unchanged.
        /// </summary>
        public DcubeSearchResp TagOperation(string entityType, string entityId, string handler, int dsTypeId,
            bool applyExtendedFileSecurityFilter, string jsonData, string tagids, CommonMsg.OperationType tagOpType = CommonMsg.OperationType.link, bool isAsync = true)
        {
            string msg = string.Empty;

            var info = commonImpl.BuildDynamicEntityInfo(entityType, entityId, handler, dsTypeId, applyExtendedFileSecurityFilter);
            // Validation runs before the search, so a forbidden or rejected tag list ends the
            // request with 403 or 400 before any query is built.
            info.tags = validateTags(tagids);

            // The returned Response holds the resolved query string, not search results. It is
            // later copied into jobManager.Query, so the same CommonSearchImpl call serves both as
            // the permission check and as the query builder.
            DcubeSearchResp dcubeResp = commonImpl.CommonSearchImpl("TagOperation", string.Empty, string.Empty, true, jsonData, DCubeSearchType.DynamicFederated, info);

            // Only an OK status goes on to tagging. Any other status is mapped in the else branch
            // to 403 or 500.
            if (dcubeResp.Statuscode == HttpStatusCode.OK)
            {
                List<DM2ContentIndexingMsg.CIServer> ciServers = dcubeResp.SolrServers;
                // A fresh job manager is built for every call, bound to the logged-in user id, and
                // then filled field by field before it is launched or turned into a task.
                com.pelvevel.biz.sea.SearchAndUpdateJobManager jobManager = new SearchAndUpdateJobManager(LoggedInUserId);
                
                jobManager.SolrServers = ciServers;
                jobManager.UserGuid = LoggedUserGuid;
                jobManager.TagOpType = tagOpType;
                // Looks for an index-gateway client among the returned servers. The async branch
                // treats 0 as not found and falls back to the web server's own client id.
                jobManager.DestinationClientId = new DM2WebDB.dmClient().findIndexgatewayClient(jobManager.SolrServers);
                jobManager.Query = dcubeResp.Response;
                // TagGuids come from the ids of the validated tag objects, not from the raw tagids
                // input, so the database-resolved values are what the job applies.
                jobManager.TagGuids = info.tags.Select(t => t.id).ToList();

				Logger.Write(Severity.Info, "Tagging job request query=[" + jobManager.Query + "]");
				// The server URL list is logged only when at least one index server came back,
				// because joining a null list would not be meaningful.
				if (ciServers != null && ciServers.Count > 0)
				{
					Logger.Write(Severity.Info, "Tagging job to be submitted to solr URLs: [" 
                        + StringUtil.ToCommaSepValue<DM2ContentIndexingMsg.CIServer>(ciServers, s => s.cIServerURL) + "]");
				}

				CreateTaskResp resp = null;
				// Async is the default. The job runs in the background and the caller gets a job
				// id in dcubeResp.JobId instead of a completed update.
				if (isAsync)
                {
					// With no index gateway found, the job is directed to the web server's own
					// client. The chosen id and the server URLs are logged so that placement can
					// be traced.
					if (jobManager.DestinationClientId == 0)
					{
						jobManager.DestinationClientId = pelvevel.utils.WebUtilities.getDestinationClientID(false);
						msg = String.Format("Tag Operation job submitted on Web Server {0} as indexgateway not found on any of these servers: [{1}]"
							, jobManager.DestinationClientId
							, StringUtil.ToCommaSepValue<DM2ContentIndexingMsg.CIServer>(jobManager.SolrServers, s => s.cIServerURL));
						Logger.Write(Severity.Information, msg);
					}
					// Only the first returned job id is used. If it is missing or not numeric,
					// JobId stays 0.
					resp = jobManager.LauchJob();
					if (resp?.jobIds?.Count > 0)
					{
						int jobId = 0;
						if (int.TryParse(resp.jobIds[0], out jobId))
						{
							dcubeResp.JobId = jobId;
						}
					}
					// A missing job id is only logged as an error. The method still returns
					// normally with JobId 0, so callers must check JobId to know whether a job
					// started.
					if (dcubeResp.JobId > 0)
					{
						Logger.Write(Severity.Information, $"Tagging job # {dcubeResp.JobId} submitted successfully.");
					}
					else
					{
						Logger.Write(Severity.Error, "Unable to get job id for tagging job submission.");
					}
				}
                else
                {
                    // The synchronous path builds the job's task without launching it and digs the
                    // search-and-update request out of the first subtask's options. The
                    // null-conditional chain makes any missing level produce a null request
                    // instead of throwing.
                    var task = jobManager.GetTask();
                    DM2ContentIndexingMsg.SearchAndUpdateReq request = task?.taskInfo?.subTasks?.Count > 0 ? task.taskInfo.subTasks[0].options?.adminOpts?.analyticsRequestOption?.searchAndUpdateOptions : null;
                    if (request == null)
                    {
                        Logger.Write(Severity.Error, "Failed to get request object from task options built for tagging operation.");
                        // A missing request raises a plain Exception, not a HandlerException, so
                        // how it maps to HTTP depends on the caller's handling of general
                        // exceptions.
                        throw new Exception("Unexpected failure in building necessary request to update search server index.");
                    }
                    var searchObj = new SearchImpl();
                    // Runs the search-and-update in this process with the request taken from the
                    // task, so the caller waits for the whole index update.
                    DM2ContentIndexingMsg.AnalyticsResponse anRes = searchObj.DoSearchAndUpdate(request);
                    // Success needs a non-null response with a non-null, empty errors list. If
                    // anRes or errors is null, the lifted comparison null == 0 is false, so a
                    // missing response is treated as failure and becomes a 500.
                    if (anRes?.errors?.Count == 0)
                    {
                        Logger.Write(Severity.Error, "INFO: Sucessfully completed processing tagging request for tagids input: " + tagids);
                    }
                    else
                    {
                        throw new HandlerException(HttpStatusCode.InternalServerError, "Error updating specified tags: " + tagids);
                    }
                }
            }
            else
            {
                // A non-OK search status is split into two outcomes: Forbidden keeps 403, and
                // every other status, such as a query build failure, becomes 500.
                if(HttpStatusCode.Forbidden == dcubeResp.Statuscode)
                {
                    msg = "User not permitted to perform this operation.";
                    Logger.Write(Severity.Error, msg);
                    throw new HandlerException(HttpStatusCode.Forbidden, msg);
                }
                else
                {
                    msg = "Tag operation cannot continue due to query build error";
                    Logger.Write(Severity.Error, msg);
                    throw new HandlerException(HttpStatusCode.InternalServerError, msg);
                }
            }
            return dcubeResp;
        }

        /// <summary>
        /// Runs a search across the entities that the entity type and id resolve to, using the
        /// named handler and datasource type. The isVirtualServerData and reportsSearch flags are
        /// forwarded to BuildDynamicEntityInfo. IndexingStats calls this with reportsSearch set to
        /// true. As in PerformReportSearch, every failure becomes a generic HTTP 500, and the
        /// detail goes only to the log.
        /// </summary>
        public DcubeSearchResp PerformDynamicFederatedSearch(string entityType, string entityId, string handler, int dsTypeId,
            bool applyExtendedFileSecurityFilter, bool isVirtualServerData, string jsonData, bool reportsSearch = false)
        {
            DcubeSearchResp dcubeResp = null;
            try
            {
                var info = commonImpl.BuildDynamicEntityInfo(entityType, entityId, handler, dsTypeId, applyExtendedFileSecurityFilter, isVirtualServerData, reportsSearch);
                // DynamicFederated search type with empty handler id and name, because the entity
                // info built on the previous line carries the handler and scope.
                dcubeResp = commonImpl.CommonSearchImpl("CVWebSvc:PerformDynamicFederatedSearch", string.Empty, string.Empty, true, jsonData, DCubeSearchType.DynamicFederated, info);
            }
            catch (Exception e)
            {
                dcubeResp = new DcubeSearchResp{ ErrorInfo = AddMsgError( MSGCommonId.IDS_OPERATION_FAILED, e.Message,  "CVWebSvc:PerformDynamicFederatedSearch")};
                Logger.Write(Severity.Error, e, "PerformDynamicFederatedSearch");
                throw new HandlerException(500, "Exception occurred while processing the request.");
            }
            return dcubeResp;
        }

        /// <summary>
        /// Creates a custom entity. The key is derived from the display name: lowercased, spaces
        /// turned into underscores, then every character outside a-z, 0-9 and underscore removed.
        /// For example "Credit Card #" becomes "credit card #", then "credit_card_#", then
        /// "credit_card_". On success the entity is audited and read back. A handler error code
        /// comes back as an err response, not an exception.
        /// </summary>
        public EntityDetailsResp AddEntity(EntityDetails entityDetails)
        {
            int entityId = 0;
            int errorCode = 0;
            string errorMessage = "";

            try
            {
                if (entityDetails == null)
                {
                    throw new Exception("Entity Details xml is empty.");
                }

                // A null or whitespace-only name leaves entityKey as the caller sent it. ToLower
                // uses the current culture, so the letters kept by the regex can depend on the
                // server locale.
                if (!string.IsNullOrWhiteSpace(entityDetails.entityName))
                {
                    entityDetails.entityKey = entityDetails.entityName;
                    entityDetails.entityKey = entityDetails.entityKey.ToLower().Replace(" ", "_");
                    entityDetails.entityKey = Regex.Replace(entityDetails.entityKey, "[^a-z0-9_]", "");
                }

                // The shared UpdateEntityById is called with entity id 0 and a final argument of
                // 0. UpdateEntityById below passes the real id, and DeleteEntity passes 1. The
                // returned id is the new entity's id, used for the audit and the read-back.
                entityId = new DatasourceHandler().UpdateEntityById(LoggedInUserId, 0, entityDetails, 0,  ref errorCode, ref errorMessage);
                // A positive error code returns early with the code and message, and with no audit
                // record, so a rejected add leaves no audit trail.
                if (errorCode > 0)
                {
                    EntityDetailsResp resp = new EntityDetailsResp();
                    resp.err = new DM2ContentIndexingMsg.Error();
                    resp.err.errorCode = errorCode;
                    resp.err.errLogMessage = errorMessage;
                    return resp;
                }
                // Audit happens only after a successful write, with the new id and name. The
                // response is then rebuilt from storage, so the caller sees the stored entity, not
                // the input.
                AuditCustomEntityOperations(LoggedInUserId, entityId, entityDetails.entityName, EDiscoveryAudit.EDiscoveryOperationType.CUSTOM_ENTITY_ADD);
                return new DatasourceHandler().GetEntity(LoggedInUserId, entityId);
            }
            catch (Exception ex)
            {
                // Every exception, including the null-input check above, becomes a 500 with the
                // original exception attached as the inner exception.
                throw new HandlerException(HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex);
            }
        }

        /// <summary>
        /// Updates an existing custom entity by id. Unlike AddEntity, it does not recompute
        /// entityKey, so the key is whatever the caller sends. A positive handler error code comes
        /// back in resp.err. Otherwise the change is audited and the stored entity is returned.
        /// </summary>
        public EntityDetailsResp UpdateEntityById(string entityIdStr, EntityDetails entityDetails)
        {
            EntityDetailsResp resp;
            int entityId = 0;
            int errorCode = 0;
            string errorMessage = "";

            try
            {
                int entId = 0;
                // A non-numeric id leaves entId at 0, and that 0 is still passed to the handler.
                // Id 0 is the value AddEntity uses, so a bad id string reaches the handler as 0.
                int.TryParse(entityIdStr, out entId);

                if (entityDetails == null)
                {
                    throw new Exception("Entity Details xml is empty.");
                }

                entityId = new DatasourceHandler().UpdateEntityById(LoggedInUserId, entId, entityDetails, 0, ref errorCode, ref errorMessage);
                if (errorCode > 0)
                {
                    resp = new EntityDetailsResp();
                    resp.err = new Error();
                    resp.err.errorCode = errorCode;
                    resp.err.errLogMessage = errorMessage;
                }
                else
                {
                    // The audit record uses the parsed request id, while the response is read back
                    // using the id the handler returned.
                    AuditCustomEntityOperations(LoggedInUserId, entId, entityDetails.entityName, EDiscoveryAudit.EDiscoveryOperationType.CUSTOM_ENTITY_MODIFY);
                    resp = new DatasourceHandler().GetEntity(LoggedInUserId, entityId);
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex);
            }

            return resp;
        }

        /// <summary>
        /// Deletes a custom entity in two stages. First, for classifier entities, it tries to
        /// remove ML training artifacts, and any failure there is only logged. Then it marks the
        /// entity deleted through UpdateEntityById with a final argument of 1. The returned Error
        /// carries the handler's code and message, and code 0 means the delete succeeded.
        /// </summary>
        public Error DeleteEntity(string entityIdStr)
        {
            EntityDetails entityDetails = new EntityDetails();
            Error error = new Error();
            int errorCode = 0;
            string errorMessage = "";
            try
            {
                int entId = 0;
                int.TryParse(entityIdStr, out entId);
                entityDetails.entityId = entId;

                try
                {
                    // The entity is looked up in CLASSIFIER mode, so the artifact cleanup runs
                    // only when that lookup returns at least one entity.
                    EntityDetailsResp edRes = new DatasourceHandler().GetEntity(LoggedInUserId, entId, true, (int)EntityEnum.EntityMode.CLASSIFIER);
                    if (edRes != null && edRes.entityDetails!=null && edRes.entityDetails.Any())
                    {
                        // Reads the cloud id from the first entity's nested classifier details. A
                        // missing level throws, and the inner catch absorbs it.
                        int cloudId = edRes.entityDetails[0].entityXML.classifierDetails.CAUsedInTraining.cloudId;
                        List<ContentAnalyzer> caList = new DM2MessagesHandler().getContentAnalyzerCloud().contentAnalyzerList;

                        CVGuiMsg.GenericResp resp = new MLHandler().DeleteTrainingArtifacts(caList, cloudId, entId);
                        // An artifact cleanup error is logged as a warning and does not stop the
                        // delete.
                        if (resp.errorCode > 0)
                        {
                            Logger.Write(Severity.Warning, "Unable to delete training artifacts for entityid [" + entId + "], reason [" + resp.errorMessage + "]");
                        }
                        else
                        {
                            Logger.Write(Severity.Verbose, "Successfully deleted training artifacts.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Swallowing the exception here keeps artifact cleanup best-effort: the entity
                    // row is still deleted even if training artifacts could not be removed.
                    Logger.Write(Severity.Error, ex, "DeleteEntity");
                }

                // The returned id is not used. Only errorCode and errorMessage, filled through
                // ref, decide the outcome.
                new DatasourceHandler().UpdateEntityById(LoggedInUserId, entId, entityDetails, 1, ref errorCode, ref errorMessage);
                // The delete is audited only on success, with an empty entity name because the
                // name was never loaded into entityDetails.
                if (errorCode == 0)
                {
                    AuditCustomEntityOperations(LoggedInUserId, entId, string.Empty, EDiscoveryAudit.EDiscoveryOperationType.CUSTOM_ENTITY_DELETE);
                }
                error.errorCode = errorCode;
                error.errLogMessage = errorMessage;
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex);
            }
            return error;
        }

        /// <summary>
        /// Writes one audit record for a custom entity change. The operation type selects a usage
        /// sentence, and any type other than add, modify or delete leaves it empty. Three parameter
        /// entries (id, name, usage) are sent with entity type CUSTOM_ENTITY and the entity id, so
        /// all three operations share one message layout.
        /// </summary>
        private void AuditCustomEntityOperations(int userId, int entityId, string entityName, EDiscoveryAudit.EDiscoveryOperationType operationType)
        {
            string usageType = string.Empty;
            if (operationType == EDiscoveryAudit.EDiscoveryOperationType.CUSTOM_ENTITY_ADD)
            {
                usageType = "Data classification custom entity got added.";
            }
            else if (operationType == EDiscoveryAudit.EDiscoveryOperationType.CUSTOM_ENTITY_MODIFY)
            {
                usageType = "Data classification custom entity got updated.";
            }
            else if (operationType == EDiscoveryAudit.EDiscoveryOperationType.CUSTOM_ENTITY_DELETE)
            {
                usageType = "Data classification custom entity got deleted.";
            }
            // The same three message ids are used for add, modify and delete. Only the usage
            // sentence and the operation type passed to Audit tell them apart.
            List<AuditParamDetails> auditParamDetailsList = new List<AuditParamDetails>
                {
                    new AuditParamDetails { paramMsgId = (int)(AuditMessagesNumericId.IDS_CUSTOM_ENTITY_AUDIT_ADD_ENTITY_ID), paramDatas = new List<string> { entityId.ToString() } },
                    new AuditParamDetails { paramMsgId = (int)(AuditMessagesNumericId.IDS_CUSTOM_ENTITY_AUDIT_ADD_ENTITY_NAME), paramDatas = new List<string> { entityName } },
                    new AuditParamDetails { paramMsgId = (int)(AuditMessagesNumericId.IDS_CUSTOM_ENTITY_AUDIT_ADD_ENTITY_USEAGE_TYPE), paramDatas = new List<string> { usageType } },
                };
            new EDiscoveryAudit().Audit(userId, auditParamDetailsList, Convert.ToInt32(DM2EntityType.CUSTOM_ENTITY), entityId, operationType);
        }

        /// <summary>
        /// Federated search in the GET style: the boolean argument is true, there is no JSON body
        /// and no entity info. There is no try/catch here, so any exception from CommonSearchImpl
        /// reaches the caller as thrown.
        /// </summary>
        public DcubeSearchResp PerformFederatedSearch(string handlerIdStr, string handler)
        {
            string logonUserInfo = "CVWebSvc:PerformFederatedSearch";

            return commonImpl.CommonSearchImpl(logonUserInfo, handlerIdStr, handler, true, null, DCubeSearchType.Federated, null);
        }
        /// <summary>
        /// POST counterpart of PerformFederatedSearch. It passes false for the boolean and forwards
        /// the request body, so search parameters come from JSON instead of the URL.
        /// </summary>
        public DcubeSearchResp PerformFederatedSearchByPost(string handlerIdStr, string handler, string jsonDataStream)
        {
            string logonUserInfo = "CVWebSvc:PerformFederatedSearchByPost";

            return commonImpl.CommonSearchImpl(logonUserInfo, handlerIdStr, handler, false, jsonDataStream, DCubeSearchType.Federated, null);
        }
        /// <summary>
        /// Lets a handler be addressed by id alone by passing a null handler name to
        /// PerformHandlerSearchByPost.
        /// </summary>
        public DcubeSearchResp PerformHandlerSearchByPostById(string handlerIdStr, string jsonDataStream)
        {
            return this.PerformHandlerSearchByPost(handlerIdStr, null, jsonDataStream);
        }
        /// <summary>
        /// Handler-scoped POST search. It differs from PerformFederatedSearchByPost only in using
        /// DCubeSearchType.Handler and its log label.
        /// </summary>
        public DcubeSearchResp PerformHandlerSearchByPost(string handlerIdStr, string handler, string jsonDataStream)
        {

            string logonUserInfo = "CVWebSvc:PerformHandlerSearchByPost";

            return commonImpl.CommonSearchImpl(logonUserInfo, handlerIdStr, handler, false, jsonDataStream, DCubeSearchType.Handler, null);
        }

        /// <summary>
        /// Runs a raw datasource search and returns the response text as a string. The JSON body is
        /// deserialized into DCubeSearchRequest, and the query-string argument is empty. If an
        /// Error with a positive code results, from the handler or from the catch, it is serialized
        /// to JSON and returned instead. Otherwise the handler's raw output is returned.
        /// </summary>
        public string PerformSearchByPost(string datasourceIdStr, string handler, string jsonDataStream)
        {
            Helper objHelper = new Helper();
            string logonUserInfo = "CVWebSvc:PerformSearchByPost";

            string response = string.Empty, responseActual = string.Empty;
            DM2ContentIndexingMsg.Error error = null;

            try
            {
                int datasourceId = 0;
                // A non-numeric datasource id becomes 0 and is still passed on.
                Int32.TryParse(datasourceIdStr, out datasourceId);

                // A null body makes JsonConvert throw an ArgumentNullException, and malformed JSON
                // throws a reader exception. The catch turns both into an operation-failed error
                // that is returned as JSON.
                DCubeSearchRequest searchRequest = (DCubeSearchRequest)JsonConvert.DeserializeObject(jsonDataStream, typeof(DCubeSearchRequest));
                error = new DatasourceHandler().PerformSearch(LoggedInUserId, datasourceId, handler, string.Empty, searchRequest, out responseActual);
            }
            catch (Exception searchEx)
            {
                error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, searchEx.Message, logonUserInfo);
                Logger.Write(Severity.Error, searchEx, "PerformSearchByPost");
            }

            // An error with code 0 or below is not treated as a failure, so the raw response is
            // returned, and it may be an empty string if nothing was filled.
            if (error != null && error.errorCode > 0)
            {
                response = objHelper.CreateJsonString(logonUserInfo, error);
            }
            else
            {
                response = responseActual;
            }
            return response;
        }
        /// <summary>
        /// Lists the access nodes usable for a datasource type and crawl type on an index server
        /// client. The crawl type defaults to FULL when it is omitted. Failures come back in
        /// resp.error. A CustomException keeps its own code, and any other exception uses
        /// IDS_OPERATION_FAILED.
        /// </summary>
        public GenericEntityResp GetSEAccessNodes(string indexServerClientId, string datasourceType, string datasourceCrawlType) {
            GenericEntityResp resp = new GenericEntityResp();
            try 
            {
                // The negated comparison also catches a null WebSessionUser: null > 0 is false, so
                // a missing session fails the same way as a non-positive id.
                if (!(WebSessionUser?.userId > 0)) {
                    throw new CustomException( 1137, "Logged in user information not found");
                }
                int clientId = 0;
                int.TryParse(indexServerClientId, out clientId);
                // Datasource Type
                SEDSType dsType = DatasourceHandler.ParseDataSourceType(datasourceType);
                DCubeCrawlType crawlType = DCubeCrawlType.FULL;
                if (!String.IsNullOrEmpty(datasourceCrawlType)) {
                    // The crawl type is parsed as a plain integer and cast, so any number is
                    // accepted even without a matching enum member. A non-numeric value throws
                    // FormatException and becomes an operation-failed error.
                    crawlType = (DCubeCrawlType) Int32.Parse(datasourceCrawlType);
                }
                resp = new CollectionHandler().GetSEAccessNodes (WebSessionUser.userId, clientId, dsType, crawlType);

            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "GetSEAccessNodes");
                // Only a CustomException carries a specific error code. Every other exception
                // falls back to IDS_OPERATION_FAILED with its message.
                CustomException customEx = e as CustomException;
                resp.error = AddMsgError ((customEx != null?customEx.ErrorCode:MSGCommonId.IDS_OPERATION_FAILED) , e.Message, "CVWebSvc:GetSEAccessNodes");
            }
            return resp;
        }

        /// <summary>
        /// Creates or updates a datasource connection. A null request or a missing session user
        /// becomes a CustomException whose code is copied into the returned error. On failure the
        /// result is a new, otherwise empty GetConnectionPropertyResp with only error set.
        /// </summary>
        public GetConnectionPropertyResp CreateConnection(SEConnectionProperty request)
        {

            GetConnectionPropertyResp res = null;
            string logonUserInfo = "CVWebSvc:CreateConnection";
            try {
                if (request == null) {
                    throw new CustomException( MSGCommonId.IDS_SE_INPUT_REQUEST_EMPTY, "Input request is null");
                }

                if (!(WebSessionUser?.userId > 0)) {
                    throw new CustomException( 1137, "Logged in user information not found");
                }
                // The user id is read from WebSessionUser at call time, not from the constructor's
                // LoggedInUserId field, matching the session check just above.
                res = new DatasourceHandler().UpdateConnection(request, WebSessionUser.userId);
            } catch (Exception e) {
				Logger.Write (Severity.Error, e, "CreateConnection");
				res = new GetConnectionPropertyResp ();
                CustomException customEx = e as CustomException;
                res.error = AddMsgError ((customEx != null?customEx.ErrorCode:MSGCommonId.IDS_OPERATION_FAILED) , e.Message, logonUserInfo);
            }
            return res;
        }
        /// <summary>
        /// Creates a datasource with the same guard and error mapping as CreateConnection. On
        /// failure the result is an empty GetCollectionsResp with only error filled.
        /// </summary>
        public GetCollectionsResp CreateDataSource(CreateDataSourceReq request)
        {
            string logonUserInfo = "CVWebSvc:CreateDataSource";
            GetCollectionsResp res = null;
            try {
                if (request == null) {
                    throw new CustomException( MSGCommonId.IDS_SE_INPUT_REQUEST_EMPTY, "Input request is null");
                }

                if (!(WebSessionUser?.userId > 0)) {
                    throw new CustomException( 1137, "Logged in user information not found");
                }
                res = new DatasourceHandler().CreateDatasource(request, WebSessionUser.userId);

            } catch (Exception e) {
				Logger.Write (Severity.Error, e, "CreateDataSource");
				res = new GetCollectionsResp ();
				CustomException customEx = e as CustomException;
				res.error = AddMsgError ((customEx != null?customEx.ErrorCode:MSGCommonId.IDS_OPERATION_FAILED) , e.Message, logonUserInfo);
            }

            return res;
        }

        /// <summary>
        /// Looks up a datasource id by cloud and one property name/value pair. It returns the id as
        /// a string when one is found, "0" when the handler returns 0 or less, and null when an
        /// exception was logged, so callers can tell "not found" from "failed".
        /// </summary>
        public string GetDataSourceByCloudId(string cloudIdStr, string propName, string propValue)
        {
            string datasourceId = null;
            try {
                int cloudId = 0;
                Int32.TryParse (cloudIdStr, out cloudId);

                int id = new DatasourceHandler ().GetDataSourceByCloudId(cloudId, propName, propValue);
                datasourceId = (id > 0) ? id.ToString () : "0";
            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "GetDataSourceByCloudId");
            }
            return datasourceId;

        }

        /// <summary>
        /// Lists datasources. The three string flags count as true only when they equal "True"
        /// ignoring case, so "TRUE" enables a flag while "1", "yes" or null do not.
        /// </summary>
        public GetCollectionsResp GetDataSources(int datasourceId, int coreId, int datasourcetype, int summary, string retrieveOnlyIfHandlerExists, string ignoreFedSearch, string isEditStr)
        {
            string logonUserInfo = "GetDataSources";
            GetCollectionsResp res = null;
            try {
                res = new DatasourceHandler().GetDataSources(LoggedInUserId, datasourceId, coreId, datasourcetype, summary,
                    string.Equals(retrieveOnlyIfHandlerExists, System.Boolean.TrueString, System.StringComparison.InvariantCultureIgnoreCase),
                    string.Equals(ignoreFedSearch, System.Boolean.TrueString, System.StringComparison.InvariantCultureIgnoreCase),
                    string.Equals(isEditStr, System.Boolean.TrueString, System.StringComparison.InvariantCultureIgnoreCase));
            } catch (Exception e) {
				// Because res is assigned only by the single handler call, a failure always
				// produces a fresh response with only error set. It is logged at Debug severity.
				if (res == null)
					res = new GetCollectionsResp ();
				res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetDataSources");
            }

            return res;
        }

        /// <summary>
        /// Returns the default search handler for a datasource. A non-numeric id becomes 0, and
        /// failures return a new response carrying only the error.
        /// </summary>
        public SearchHandlerInfoResp GetDefaultHandler(string datasourceIdStr)
        {
            string logonUserInfo = "CVWebSvc:GetDefaultHandler";
            SearchHandlerInfoResp res = null;
            try {
                int datasourceId = 0;
                Int32.TryParse (datasourceIdStr, out datasourceId);

                res = new SearchHandler().GetDefaultHandler(LoggedInUserId, datasourceId);
            } catch (Exception e) {
                if (res == null)
                    res = new SearchHandlerInfoResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetDefaultHandler");
            }

            return res;
        }

        /// <summary>
        /// Returns schema fields for one datasource. Dynamic fields are included unless
        /// configuration disables them, and internal copy fields only when the flag string equals
        /// "True" ignoring case.
        /// </summary>
        public GetCollectionsResp GetDataSourceSchema(string datasourceIdStr, string retrieveInternalCopyFieldStr)
        {
            string logonUserInfo = "GetDataSourceSchema";
            GetCollectionsResp res = null;
            try {
                bool retrieveInternalCopyFields = false;
                int datasourceId = 0;

                var hideDynamicFileds = dmConf.IsDCubeDynamicFieldDisabled();

                if (!String.IsNullOrWhiteSpace (retrieveInternalCopyFieldStr)) {
                    retrieveInternalCopyFields = string.Equals (retrieveInternalCopyFieldStr, System.Boolean.TrueString, System.StringComparison.InvariantCultureIgnoreCase);
                }
                Int32.TryParse (datasourceIdStr, out datasourceId);

                // The config value means "hide", so it is negated into the handler's "include
                // dynamic fields" argument.
                res = new SchemaConfigHandler ().GetSchemaFieldForDataSource (LoggedInUserId, datasourceId, !hideDynamicFileds, retrieveInternalCopyFields);
            } catch (Exception e) {
                if (res == null)
                    res = new GetCollectionsResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetDataSourceSchema");
            }
            return res;
        }

        /// <summary>
        /// Builds the federated schema for a dynamic entity selection. It resolves entity info,
        /// turns it into federated search infos, then asks for the schema fields of those sources.
        /// There is no try/catch, so any exception reaches the caller as thrown.
        /// </summary>
        public GetCollectionsResp GetDynamicFederatedSchema(string entityType, string entityId, string handler, bool retrieveInternalCopyField, int dsTypeId,
                bool applyExtendedFileSecurityFilter, bool isVirtualServerData)
        {
            var hideDynamicFileds = dmConf.IsDCubeDynamicFieldDisabled();
            var commonImpl = new SeaCommonImpl();

            var federatedSearch = commonImpl.BuildDynamicEntityInfo(entityType,entityId, handler, dsTypeId, applyExtendedFileSecurityFilter, isVirtualServerData);

            var searchHandlerObj =new SearchHandler();

            FederatedSearchInfos fedSearchInfos = searchHandlerObj.getFederatedSearchInfos(LoggedInUserId, federatedSearch);

            return new SchemaConfigHandler().getFederatedSchemaFields(LoggedInUserId, !hideDynamicFileds, retrieveInternalCopyField, fedSearchInfos);
        }


        /// <summary>
        /// Returns the list of dynamic variable names. On failure the returned object is the Error
        /// from AddMsgError instead of a ListOfString, so callers must check the runtime type to
        /// know which one they got.
        /// </summary>
        public ProcessingInfoBase GetDynamicParams()
        {
            string logonUserInfo = "CVWebSvc:GetDynamicParams";
            ProcessingInfoBase response = new ProcessingInfoBase();
            try {
                List<string> dynamicVars = DynamicVariableConsts.GetDynamicVariable();
                ListOfString listOfString = new ListOfString();
                listOfString.row.AddRange (dynamicVars);
                response = listOfString;
            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "GetDynamicParams");
                response = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
            }
            return response;
        }

        /// <summary>
        /// Returns federated search infos with the final flag set to true. GetFederatedHandlers
        /// below makes the same call with false. The log text the handler produces through logData
        /// is not used.
        /// </summary>
        public FederatedSearchInfos GetFederatedBasicInfos(int datasourceId, int handlerId)
        {
            string logonUserInfo = "CVWebSvc:GetFederatedBasicInfos";
            FederatedSearchInfos res = null;
            try {
                string logData = string.Empty;
                res = new SearchHandler().getFederatedSearchInfos(LoggedInUserId, datasourceId, handlerId, out logData, true);
            } catch (Exception e) {
                if (res == null)
                    res = new FederatedSearchInfos();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetFederatedBasicInfos");
            }

            return res;
        }

        /// <summary>
        /// Same lookup as GetFederatedBasicInfos but with the final flag false. The two methods
        /// differ only in that flag and their log labels.
        /// </summary>
        public FederatedSearchInfos GetFederatedHandlers(int datasourceId, int handlerId)
        {
            string logonUserInfo = "CVWebSvc:GetFederatedHandlers";
            FederatedSearchInfos res = null;
            try {
                string logData = string.Empty;
                res = new SearchHandler().getFederatedSearchInfos(LoggedInUserId, datasourceId, handlerId, out logData, false);
            } catch (Exception e) {
                if (res == null)
                    res = new FederatedSearchInfos();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetFederatedHandlers");
            }

            return res;
        }
        /// <summary>
        /// Federated counterpart of GetDataSourceSchema. It uses the same flag parsing, but the id
        /// names a federated search and the fields come from GetSchemaFieldForFederated.
        /// </summary>
        public GetCollectionsResp GetFederatedSchema(string federatedIdStr, string retrieveInternalCopyFieldStr)
        {
            string logonUserInfo = "GetFederatedSchema";
            GetCollectionsResp res = null;
            try {
                bool retrieveInternalCopyFields = false;
                int federatedId = 0;

                var hideDynamicFileds = dmConf.IsDCubeDynamicFieldDisabled();

                if (!String.IsNullOrWhiteSpace (retrieveInternalCopyFieldStr)) {
                    retrieveInternalCopyFields = string.Equals (retrieveInternalCopyFieldStr, System.Boolean.TrueString, System.StringComparison.InvariantCultureIgnoreCase);
                }
                Int32.TryParse (federatedIdStr, out federatedId);

                res = new SchemaConfigHandler ().GetSchemaFieldForFederated (LoggedInUserId, federatedId, !hideDynamicFileds, retrieveInternalCopyFields);
            } catch (Exception e) {
                if (res == null)
                    res = new GetCollectionsResp ();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetFederatedSchema");
            }

            return res;
        }
        /// <summary>
        /// Returns federated search parameters. It has no inputs, and on failure it returns an
        /// empty SearchParams carrying the error.
        /// </summary>
        public SearchParams GetFederatedSearchParams()
        {
            string logonUserInfo = "CVWebSvc:GetFederatedSearchParams";
            SearchParams res = null;
            try {
                res = new SearchHandler().GetFederatedSearchParams();
            } catch (Exception e) {
                if (res == null)
                    res = new SearchParams();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetFederatedSearchParams");
            }

            return res;
        }
        /// <summary>
        /// Lists handlers for a datasource with paging. The trailing 0 is passed as the permission
        /// argument, while GetHandlersBasicInfo passes an explicit mask there.
        /// </summary>
        public SearchHandlerInfoResp GetHandlers(int datasourceId, int searchViewId, int start, int offset)
        {
            string logonUserInfo = "CVWebSvc:GetHandlers";
            SearchHandlerInfoResp res = null;
            try {
                res = new SearchHandler().GetHandlers (LoggedInUserId, datasourceId, searchViewId, start, offset, 0);
            } catch (Exception e) {
                if (res == null)
                    res = new SearchHandlerInfoResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetHandlers");
            }

            return res;
        }

        /// <summary>
        /// Finds one handler by name within a datasource. A non-numeric datasource id becomes 0 and
        /// is still passed to the handler.
        /// </summary>
        public SESearchViewGenericResp GetHandlerByHandlerName(string dsIdStr, string handlerName)
        {
            string logonUserInfo = "CVWebSvc:GetHandlerByHandlerName";
            SESearchViewGenericResp res = null;

            try
            {
                int dsId = 0;
                Int32.TryParse(dsIdStr, out dsId);
                res = new DatasourceHandler().GetHandlerByHandlerName(LoggedInUserId, dsId, handlerName);
            }
            catch (Exception e)
            {
                if (res == null)
                    res = new SESearchViewGenericResp();
				res.error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Debug, e, "GetHandlerByHandlerName");
            }

            return res;
        }

        /// <summary>
        /// Lists handlers in basic form. A permission of 0 or below is replaced by a default mask,
        /// and a type of 0 or below is sent as SEDSType value 0. The final true asks the handler
        /// for the basic variant of GetHandlers.
        /// </summary>
        public SearchHandlerInfoResp GetHandlersBasicInfo(int datasourceId, int handlerId, int start, int offset, int permission, int type)
        {
            string logonUserInfo = "CVWebSvc:GetHandlersBasicInfo";
            SearchHandlerInfoResp res = null;
            try {
                if (permission <= 0) {
                    // The default mask ORs the write, read and execute flags, so with no explicit
                    // permission a handler must allow all three to be listed.
                    permission = (int) CVFileSecurity.CV_GENERIC_WRITE| (int)CVFileSecurity.CV_GENERIC_READ| (int) CVFileSecurity.CV_EXECUTE;
                }
                // The type is clamped before the cast: -3 and 0 both become 0, while 5 stays 5
                // even if no SEDSType member has that value.
                res = new SearchHandler().GetHandlers (LoggedInUserId, datasourceId, handlerId, start, offset, permission, (SEDSType) (type > 0? type : 0), true);
            } catch (Exception e) {
                if (res == null)
                    res = new SearchHandlerInfoResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetHandlersBasicInfo");
            }

            return res;
        }

        /// <summary>
        /// Handler counterpart of GetDataSourceSchema. The trailing null is the last argument to
        /// GetSchemaFieldForHandler, and it gets the same dynamic-field and copy-field handling.
        /// </summary>
        public GetCollectionsResp GetHandlerSchema(string handlerIdStr, string retrieveInternalCopyFieldStr)
        {
            string logonUserInfo = "GetHandlerSchema";
            GetCollectionsResp res = null;
            try {
                bool retrieveInternalCopyFields = false;
                int handlerId = 0;

                var hideDynamicFileds = dmConf.IsDCubeDynamicFieldDisabled();

                if (!String.IsNullOrWhiteSpace (retrieveInternalCopyFieldStr)) {
                    retrieveInternalCopyFields = string.Equals (retrieveInternalCopyFieldStr, System.Boolean.TrueString, System.StringComparison.InvariantCultureIgnoreCase);
                }
                Int32.TryParse (handlerIdStr, out handlerId);

                res = new SchemaConfigHandler ().GetSchemaFieldForHandler (LoggedInUserId, handlerId, !hideDynamicFileds, retrieveInternalCopyFields, null);
            } catch (Exception e) {
                if (res == null)
                    res = new GetCollectionsResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetHandlerSchema");
            }
            return res;
        }

        /// <summary>
        /// Returns the history of a datasource. A non-numeric id becomes 0, and failures return an
        /// empty response carrying only the error.
        /// </summary>
        public DataSourceHistoryResp GetDataSourceHistory(string datasourceIdStr)
        {
            string logonUserInfo = "CVWebSvc:GetDataSourceHistory";
            DataSourceHistoryResp res = null;

            try
            {
                int datasourceId = 0;
                Int32.TryParse(datasourceIdStr, out datasourceId);

                res = new DatasourceHandler().GetDataSourceHistory(LoggedInUserId, datasourceId);
            }
            catch (Exception e)
            {
                if (res == null)
                    res = new DataSourceHistoryResp();
				res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Debug, e, "GetDataSourceHistory");
            }

            return res;
        }
        
        /// <summary>
        /// Returns the available JDBC drivers for a cloud. It is the only schema call here that
        /// does not pass the logged-in user id.
        /// </summary>
        public GetJDBCDriversResp GetJDBCDrivers(string cloudIdStr)
        {
            string logonUserInfo = "CVWebSvc:GetJDBCDrivers";
            GetJDBCDriversResp res = null;
            try {
                int cloudId = 0;
                Int32.TryParse (cloudIdStr, out cloudId);
                res = new SchemaConfigHandler().GetJDBCDrivers(cloudId);
            } catch (Exception e) {
                if (res == null)
                    res = new GetJDBCDriversResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetJDBCDrivers");
            }

            return res;
        }

        /// <summary>
        /// Returns the datasource push counter inside an Error object. The new Error created up
        /// front is always replaced, either by the handler's result or by the failure error.
        /// </summary>
        public Error GetPushCounter(string datasourceIdStr)
        {
            Error res = new Error();
            try
            {
                int datasourceId = 0;
                Int32.TryParse(datasourceIdStr, out datasourceId);
                res = new DatasourceHandler().GetPushCounter(LoggedInUserId, datasourceId);
            }
            catch (Exception e)
            {
                res = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, "CVWebSvc:GetPushCounter");
                Logger.Write(Severity.Debug, e, "GetPushCounter");
            }
            return res;
        }

        /// <summary>
        /// Lists report views with paging. The trailing 0 matches the argument GetSearchViews
        /// passes in the same position.
        /// </summary>
        public SESearchViewGenericResp GetReportViews(int datasourceId, int reportsViewId, int start, int offset)
        {
            string logonUserInfo = "CVWebSvc:GetReportViews";
            SESearchViewGenericResp res = null;

            try
            {
                res = new SearchHandler().GetReportsViews(LoggedInUserId, datasourceId, reportsViewId, start, offset, 0);
            }
            catch (Exception e)
            {
                if (res == null)
                    res = new SESearchViewGenericResp();
				res.error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Debug, e, "GetReportViews");
            }

            return res;
        }

        /// <summary>
        /// Returns the non-federated search parameters, the counterpart of
        /// GetFederatedSearchParams.
        /// </summary>
        public SearchParams GetSearchParams()
        {
            string logonUserInfo = "CVWebSvc:GetSearchParams";
            SearchParams res = null;
            try {
                res = new SearchHandler().GetSearchParams();
            } catch (Exception e) {
                if (res == null)
                    res = new SearchParams();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetSearchParams");
            }

            return res;
        }

        /// <summary>
        /// Lists search views with paging for one datasource, with the same failure mapping as
        /// GetReportViews.
        /// </summary>
        public SESearchViewGenericResp GetSearchViews(int datasourceId, int searchViewId, int start, int offset)
        {
            string logonUserInfo = "CVWebSvc:GetSearchViews";
            SESearchViewGenericResp res = null;
            try {
                res = new SearchHandler().GetSearchViews(LoggedInUserId, datasourceId, searchViewId, start, offset, 0);
            } catch (Exception e) {
                if (res == null)
                    res = new SESearchViewGenericResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "GetSearchViews");
            }

            return res;
        }

        /// <summary>
        /// Removes a schema field from a datasource. The handler's Error is returned as it is, so a
        /// field name that does not exist is reported by the handler, not here.
        /// </summary>
        public Error DeleteField(string datasourceIdstr, string fieldName)
        {
            string logonUserInfo = "SeaMessagesHandler:DeleteField";
            Error res = null;
            try {
                int datasourceId = 0;
                Int32.TryParse (datasourceIdstr, out datasourceId);
                res = new SchemaConfigHandler().DeleteField(LoggedInUserId, datasourceId, fieldName);
            } catch (Exception e) {
                res = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Error, e, "DeleteField");
            }
            return res;
        }

        /// <summary>
        /// Deletes a handler through the shared DeleteSESearchView. DeleteReportView and
        /// DeleteSearchView below differ only in the view status type they pass.
        /// </summary>
        public Error DeleteHandlers(string handlerIdStr)
        {
            string logonUserInfo = "SeaMessagesHandler:DeleteHandlers";
            Error res = null;
            try {
                int handlerId = 0;
                Int32.TryParse (handlerIdStr, out handlerId);
                res = new SearchHandler().DeleteSESearchView (LoggedInUserId, DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.SEAH_Handler, handlerId);

            } catch (Exception e) {
                res = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Error, e, "DeleteHandlers");
            }

            return res;
        }

        /// <summary>
        /// Deletes a report view with status type SEAH_Report. A non-numeric id becomes 0 before
        /// the call.
        /// </summary>
        public Error DeleteReportView(string reportViewIdStr)
        {
            string logonUserInfo = "SeaMessagesHandler:DeleteReportView";
            Error res = null;
            try {
                int reportViewId = 0;
                Int32.TryParse (reportViewIdStr, out reportViewId);
                res = new SearchHandler().DeleteSESearchView (LoggedInUserId, DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.SEAH_Report, reportViewId);

            } catch (Exception e) {
                res = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Error, e, "DeleteReportView");
            }

            return res;
        }

        /// <summary>
        /// Deletes a search view with status type SEAH_Search. The failure mapping is the same as
        /// DeleteHandlers.
        /// </summary>
        public Error DeleteSearchView(string searchViewIdStr)
        {
            string logonUserInfo = "SeaMessagesHandler:DeleteSearchView";
            Error res = null;
            try {
                int searchViewId = 0;
                Int32.TryParse (searchViewIdStr, out searchViewId);
                res = new SearchHandler().DeleteSESearchView (LoggedInUserId, DM2WebDB.sea.dbSearchHandler.SESearchViewStatusTypes.SEAH_Search, searchViewId);

            } catch (Exception e) {
                res = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Error, e, "DeleteSearchView");
            }

            return res;
        }

        /// <summary>
        /// Prepares the file-system crawler download for a datasource. The web console URL is
        /// passed along for the crawler's use, and the outcome comes back as an Error.
        /// </summary>
        public Error DownloadFSCrawler(string datasourceIdStr)
        {
            string logonUserInfo = "SeaMessagesHandler:DownloadFSCrawler";
            Error res = null;
            try
            {
                int datasourceId = 0;
                Int32.TryParse(datasourceIdStr, out datasourceId);
                res = new DCubeDownloadCrawler().getInstance(DCubeDownloadCrawlerType.FileSystemCrawler).DoDownload(LoggedInUserId, datasourceId, new Helper().getWebConsoleURL());
            }
            catch (Exception e)
            {
                res = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Error, e, "DownloadFSCrawler");
            }

            return res;
        }

        /// <summary>
        /// Returns index engine statistics for a cloud and datasource name. Failures are logged at
        /// Error severity, not Debug, and come back in res.error.
        /// </summary>
        public SEEngineStatsInfo GetEngineStatsInfo(int cloudId, string datasource)
        {
            string logonUserInfo = "SeaMessagesHandler:GetEngineStatsInfo";
            SEEngineStatsInfo res = null;
            try
            {
                res = new CollectionHandler().GetEngineStatsInfo(cloudId, LoggedInUserId, datasource);
            }
            catch (Exception e)
            {
                if (res == null)
                    res = new SEEngineStatsInfo();
                res.error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Error, e, "GetEngineStatsInfo");
            }

            return res;
        }
        /// <summary>
        /// Returns entities grouped by sensitivity. On failure it returns null with no error
        /// object, so a null result is the only failure signal.
        /// </summary>
        public EntitiesBySensitivity GetEntitiesBySensitivity()
        {
            EntitiesBySensitivity res = null;
            try
            {
                res = new DatasourceHandler().GetEntitiesBySensitivity();
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetEntitiesBySensitivity");
            }
            return res;
        }
        /// <summary>
        /// Returns all custom entities: id 0 selects every entity and mode 0 applies no mode
        /// filter. getDisabled controls whether disabled ones are included. Failures give null.
        /// </summary>
        public EntityDetailsResp GetAllEntities(bool getDisabled)
        {
            EntityDetailsResp res = null;
            try
            {
                res = new DatasourceHandler().GetEntity(LoggedInUserId, 0, getDisabled, 0);
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetAllEntities");
            }
            return res;
        }
        /// <summary>
        /// Same query as GetAllEntities but limited to CLASSIFIER mode, the same mode DeleteEntity
        /// uses to find training artifacts.
        /// </summary>
        public EntityDetailsResp GetClassifiers(bool getDisabled)
        {
            EntityDetailsResp res = null;
            try
            {
                res = new DatasourceHandler().GetEntity(LoggedInUserId, 0 , getDisabled, (int) EntityEnum.EntityMode.CLASSIFIER);
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetClassifiers");
            }
            return res;
        }
        /// <summary>
        /// Returns one entity by id. A non-numeric id becomes 0, which GetAllEntities uses to mean
        /// all entities.
        /// </summary>
        public EntityDetailsResp GetEntityById(string entityIdStr)
        {
            EntityDetailsResp res = null;
            try
            {
                int id = 0;
                Int32.TryParse(entityIdStr, out id);
                res = new DatasourceHandler().GetEntity(LoggedInUserId, id);
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetEntityById");
            }
            return res;
        }

        /// <summary>
        /// Lists analytics engines. "True" (ignoring case) returns every server, while any other
        /// value, including null or empty, returns only the servers available to the logged-in
        /// user. Entry and exit are logged at Error severity, and exceptions become a 500 with the
        /// cause attached.
        /// </summary>
        public GetCIServerResp GetAllAnalyticsEngine(string retrieveAllEngine)
        {
            GetCIServerResp resp = new GetCIServerResp();
            Logger.Write(Severity.Error,"GetAllAnalyticsEngine Entering" );
            try
            {
                if (string.IsNullOrWhiteSpace(retrieveAllEngine) || !string.Equals(retrieveAllEngine, System.Boolean.TrueString, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    resp.listOfCIServer = SEACommonUtils.getListOfSEAServersForUser(LoggedInUserId);
                }
                else
                {
                    resp.listOfCIServer = SEACommonUtils.getListOfSEAServers();
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex);
            }

            Logger.Write(Severity.Error, "GetAllAnalyticsEngine Exiting");
            return resp;
        }
        /// <summary>
        /// Returns a connection by id. Failures give an empty response carrying the error.
        /// </summary>
        public GetConnectionPropertyResp GetConnection(int connectionId)
        {
            string logonUserInfo = "SeaMessagesHandler:GetConnection";
            GetConnectionPropertyResp res = null;
            try {
                res = new DatasourceHandler().Getconnections(LoggedInUserId, connectionId);
            } catch (Exception e) {
                if (res == null)
                    res = new GetConnectionPropertyResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Error, e, "GetConnection");
            }

            return res;
        }
        /// <summary>
        /// Returns CommServe information. The request flag picks the variant that also includes a
        /// web console URL. Failures are only logged and return null.
        /// </summary>
        public SECommcellInfoResp GetSECommcell(int commcellId, bool isFLAReq)
        {
            SECommcellInfoResp res = null;
            try
            {
                if (isFLAReq)
                    res = new SECommcellHandler().GetSECommcellWithWebconsoleUrl(LoggedInUserId, commcellId);
                else
                    res = new SECommcellHandler().GetSECommcell(LoggedInUserId, commcellId);
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetSECommcell");
            }

            return res;
        }

        /// <summary>
        /// Returns basic datasource information. A blank type leaves SEDSType.None, and
        /// DCubeCapability.None is passed as the capability argument.
        /// </summary>
        public DataSourceBasicInfo GetDataSourcesBasicInfo(int datasourceId, int coreId, string type, int cloudId,
            bool retrieveSolrUrl, bool retrieveOnlyIfHandlersExist)
        {
            string logonUserInfo = "GetDataSourcesBasicInfo";
            DataSourceBasicInfo res = null;
            try
            {
                SEDSType dsType = SEDSType.None;
                if (!string.IsNullOrWhiteSpace(type))
                {
                    dsType = DatasourceHandler.ParseDataSourceType(type);
                }
                res = new DatasourceHandler().GetDataSourcesBasicInfo(LoggedInUserId, datasourceId, coreId, dsType, cloudId, retrieveSolrUrl,
                    DCubeCapability.None,
                    retrieveOnlyIfHandlersExist);
            }
            catch (Exception e)
            {
                if (res == null)
                    res = new DataSourceBasicInfo();
				res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Error, e, "GetDataSourcesBasicInfo");
            }
            return res;
        }

        /// <summary>
        /// Returns application details for a datasource type. A blank type is logged and returns
        /// null without calling the handler, and failures also return null.
        /// </summary>
        public SEDataSource GetApplicationDetails(string datasourceType) {
            SEDataSource res = null;

            try {
                if (!String.IsNullOrWhiteSpace(datasourceType)) {
                    res = new DatasourceHandler().GetApplicationDetails(datasourceType);
                } else {
                    Logger.Write (Severity.Information, "DatasourceType cannot be empty","GetApplicationDetails");
                }
            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "GetApplicationDetails");
            }
            return res;
        }

        /// <summary>
        /// Checks the status of an earlier export using the handler id and the token that export
        /// produced.
        /// </summary>
        public Error GetExportStatus(string handlerIdStr, string token)
        {
            string logonUserInfo = "CVWebSvc:getExportStatus";
            Error res = null;
            try
            {
                int handlerId = 0;
                Int32.TryParse(handlerIdStr, out handlerId);
                res = new ExportHandler().getExportStatus(LoggedInUserId, handlerId, token);
            }
            catch (Exception e)
            {
                res = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Error, e, "GetExportStatus");
            }

            return res;
        }

        /// <summary>
        /// Starts a CSV export for a handler. A search type that does not parse falls back to
        /// DCubeSearchType.Handler, so an unknown value is handled as a handler export. There is no
        /// try/catch, so exceptions from CommonExportImpl reach the caller as thrown.
        /// </summary>
        public Error ExportCSV(string handlerIdStr, string searchType, string jsonData) {
            string logonUserInfo = "CVWebSvc:ExportCSV";
            int handlerId = 0;
            Int32.TryParse(handlerIdStr, out handlerId);
            DCubeSearchType type;
            if(!Enum.TryParse(searchType, true, out type)) {
                type = DCubeSearchType.Handler;
            }

            return commonImpl.CommonExportImpl(logonUserInfo, LoggedInUserId, LoggedUserGuid.ToString(), handlerId, type, jsonData);
        }

        /// <summary>
        /// Exports a dynamic federated selection. The handler id is 0 because the entity info built
        /// inline names the sources, mirroring PerformDynamicFederatedSearch.
        /// </summary>
        public Error ExportDynamicFederatedCSV(string entityType, string entityId, string handler, int dsTypeId,
            bool applyExtendedFileSecurityFilter, bool isVirtualServerData, string jsonData)
        {
            return commonImpl.CommonExportImpl("CVWebSvc:ExportDynamicFederatedCSV", LoggedInUserId, LoggedUserGuid.ToString(), 0, 
                DCubeSearchType.DynamicFederated, jsonData, commonImpl.BuildDynamicEntityInfo(entityType, entityId, handler, dsTypeId, applyExtendedFileSecurityFilter, isVirtualServerData));
        }

        /// <summary>
        /// Deletes a datasource. forceDelete is passed by name to DeleteDatasource, and failures
        /// come back as an operation-failed Error.
        /// </summary>
        public Error DeleteDatasource(string datasourceIdStr, bool forceDelete)
        {
            string logonUserInfo = "CVWebSvc:DeleteDatasource";
            Error resp = null;

            try
            {
                int datasourceId = 0;
                Int32.TryParse(datasourceIdStr, out datasourceId);
                resp = new DatasourceHandler().DeleteDatasource(LoggedInUserId, datasourceId, forceDelete: forceDelete);
            }
            catch (Exception e)
            {
                resp = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
				Logger.Write (Severity.Error, e, "DeleteDatasource");
			}

            return resp;
        }

        /// <summary>
        /// Deletes data from a datasource using a delete query. The deleteByDataSource query
        /// parameter, when it parses as a boolean, switches the handler to deleting by datasource
        /// id.
        /// </summary>
        public Error DeleteDataSourceData(string datasourceIdStr, string deleteQuery)
        {
            string logonUserInfo = "CVWebSvc:DeleteDataSourceData";
            Error resp = null;

            try {
                int datasourceId = 0;
                var queryParameters = GetQueryParameters();
                // A missing parameter becomes an empty string. Boolean.TryParse accepts "true" or
                // "false" in any case, with surrounding whitespace allowed. "1", "yes" or empty
                // leave deleteByDataSourceId false.
                string deleteByDataSourceStr = queryParameters.Get("deleteByDataSource");
                if (deleteByDataSourceStr == null) {
                    deleteByDataSourceStr = string.Empty;
                }

                bool deleteByDataSourceId = false;
                Int32.TryParse (datasourceIdStr, out datasourceId);
                Boolean.TryParse (deleteByDataSourceStr, out deleteByDataSourceId);

                resp = new DatasourceHandler().DeleteDatasourceData(LoggedInUserId, datasourceId, deleteQuery, deleteByDataSourceId);
            } catch (Exception e) {
                resp = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Error, e, "DeleteDataSourceData");
            }

            return resp;
        }

        /// <summary>
        /// Returns the status of a job on a datasource. The job id stays a string and is passed on
        /// unparsed.
        /// </summary>
        public SEJobResp GetStatus(string datasourceIdStr, string jobId)
        {
            string logonUserInfo = "CVWebSvc:GetStatus";
            SEJobResp res = null;

            try
            {
                int datasourceId = 0;
                Int32.TryParse(datasourceIdStr, out datasourceId);

                res = new DatasourceHandler().GetStatus(LoggedInUserId, datasourceId, jobId);
            }
            catch (Exception e)
            {
                if (res == null)
                    res = new SEJobResp();
                res.error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Debug, e, "GetStatus");
            }

            return res;
        }
        /// <summary>
        /// Handler search by id only: it forwards with a null handler name.
        /// </summary>
        public DcubeSearchResp PerformHandlerSearchById(string handlerId)
        {
            return PerformHandlerSearch(handlerId, null);
        }

        /// <summary>
        /// GET-style handler search with no body and no entity info. It uses a local SeaCommonImpl,
        /// and exceptions reach the caller as thrown.
        /// </summary>
        public DcubeSearchResp PerformHandlerSearch(string handlerIdStr, string handler)
        {
            string logonUserInfo = "CVWebSvc:PerformHandlerSearch";
            SeaCommonImpl commonImpl = new SeaCommonImpl();
            return commonImpl.CommonSearchImpl(logonUserInfo, handlerIdStr, handler, true, null, DCubeSearchType.Handler);
        }

        /// <summary>
        /// Checks whether a datasource name is already taken. The answer comes back in the returned
        /// Error, not as a boolean.
        /// </summary>
        public Error isDataSourceNameExists(string datasourceName)
        {
            string logonUserInfo = "CVWebSvc:isDataSourceNameExists";
            Error stat = null;
            try
            {
                stat = new DatasourceHandler().isDataSourceNameExists(LoggedInUserId, datasourceName);
            }
            catch (Exception e)
            {
                stat = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Debug, e, "isDataSourceNameExists");
            }
            return stat;
        }

        /// <summary>
        /// Creates a math analytics job. A null request is logged and returns null. Exceptions are
        /// logged at Debug and also return null, so callers cannot tell rejected input from a
        /// failed call.
        /// </summary>
        public SEMathAnalyticsResp MathAnalyticsJobCreation(AnalyticsJobRequest jobRequest)
        {
            SEMathAnalyticsResp resp = null;  
            try
            {
                if((jobRequest != null && jobRequest is AnalyticsJobRequest))
                {
                    resp = new DatasourceHandler().CreateMathAnalyticsJob(LoggedInUserId, jobRequest);
                }
                else
                {
                    Logger.Write(Severity.Error, "Input message not of expected type AnalyticsJobRequest" );
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Debug, ex, "MathAnalyticsJobCreation");
            }
            return resp;
        }

        /// <summary>
        /// Deletes a math analytics job. An empty datasource id returns null early. A non-empty,
        /// non-numeric id becomes 0 and is still passed to the handler.
        /// </summary>
        public SEMathAnalyticsResp MathAnalyticsDeleteJob(string datasourceIdstr, string jobIdstr)
        {
            SEMathAnalyticsResp resp = null;
            try
            {
                if (string.IsNullOrEmpty(datasourceIdstr))
                {
                    Logger.Write(Severity.Error, "Empty datasourceId is not allowed.");
                    return resp;
                }
                int datasourceId = 0;
                Int32.TryParse(datasourceIdstr, out datasourceId);
                resp = new DatasourceHandler().DeleteMathAnalyticsJob(LoggedInUserId, datasourceId, jobIdstr);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Debug, ex, "MathAnalyticsDeleteJob");
            }
            return resp;
        }

        /// <summary>
        /// Edits a math analytics job configuration, with the same null handling and error behavior
        /// as MathAnalyticsJobCreation.
        /// </summary>
        public SEMathAnalyticsResp MathAnalyticsEditJobConfig(AnalyticsJobRequest jobRequest)
        {
            SEMathAnalyticsResp resp = null;
            try
            {
                if ((jobRequest != null && jobRequest is AnalyticsJobRequest))
                {
                    resp = new DatasourceHandler().EditMathAnalyticsJob(LoggedInUserId, jobRequest);
                }
                else
                {
                    Logger.Write(Severity.Error, "Input message not of expected type AnalyticsJobRequest");
                }
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Debug, ex, "MathAnalyticsEditJobConfig");
            }
            return resp;
        }

        /// <summary>
        /// Returns one math analytics job's configuration. An empty datasource id returns null
        /// without calling the handler.
        /// </summary>
        public SEMathAnalyticsResp MathAnalyticsGetJobConfig(string datasourceIdstr, string jobIdstr)
        {
            SEMathAnalyticsResp resp = null;
            try
            {
                if(string.IsNullOrEmpty(datasourceIdstr))
                {
                    Logger.Write(Severity.Error, "Empty datasourceId is not allowed.");
                    return resp;
                }
                int datasourceId = 0;
                Int32.TryParse(datasourceIdstr, out datasourceId);
                resp =  new DatasourceHandler().GetMathAnalyticsJobConfig(LoggedInUserId, datasourceId, jobIdstr);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Debug, ex, "MathAnalyticsGetJobConfig");
            }
            return resp;
        }
        
        /// <summary>
        /// Returns the details of the math analytics jobs for a datasource, with the same empty-id
        /// early return as its sibling methods.
        /// </summary>
        public SEMathAnalyticsResp MathAnalyticsGetJobDetails(string datasourceIdstr)
        {
            SEMathAnalyticsResp resp = null;
            try
            {
                if (string.IsNullOrEmpty(datasourceIdstr))
                {
                    Logger.Write(Severity.Error, "Empty datasourceId is not allowed.");
                    return resp;
                }
                int datasourceId = 0;
                Int32.TryParse(datasourceIdstr, out datasourceId);
                resp = new DatasourceHandler().GetMathAnalyticsJobDetails(LoggedInUserId, datasourceId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Debug, ex, "MathAnalyticsGetJobDetails");
            }
            return resp;
        }

        /// <summary>
        /// Returns a math analytics job's status. Null is returned for an empty id, for an
        /// exception and when the handler returns nothing.
        /// </summary>
        public SEMathAnalyticsResp MathAnalyticsGetJobStatus(string datasourceIdStr, string jobIdStr)
        {
            SEMathAnalyticsResp resp = null;
            try
            {
                if (string.IsNullOrEmpty(datasourceIdStr))
                {
                    Logger.Write(Severity.Error, "Empty datasourceIdStr is not allowed.");
                    return resp;
                }
                int datasourceId = 0;
                Int32.TryParse(datasourceIdStr, out datasourceId);
                resp = new DatasourceHandler().GetMathAnalyticsJobStatus(LoggedInUserId, datasourceId, jobIdStr);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Debug, ex, "MathAnalyticsGetJobStatus");
            }
            return resp;
        }

        /// <summary>
        /// Starts a math analytics job on a datasource. Failures are logged at Debug and give null.
        /// </summary>
        public SEMathAnalyticsResp MathAnalyticsStartJob(string datasourceIdstr, string jobIdstr)
        {
            SEMathAnalyticsResp resp = null;
            try
            {
                if (string.IsNullOrEmpty(datasourceIdstr))
                {
                    Logger.Write(Severity.Error, "Empty datasourceIdStr is not allowed.");
                    return resp;
                }
                int datasourceId = 0;
                Int32.TryParse(datasourceIdstr, out datasourceId);
                resp = new DatasourceHandler().StartMathAnalyticsJob(LoggedInUserId, datasourceId, jobIdstr);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Debug, ex, "MathAnalyticsStartJob");
            }
            return resp;
        }

        /// <summary>
        /// Fills metadata for the given request object through SEMetaInfoHandler. Failures return
        /// an empty SEGenericMetaInfo carrying the error.
        /// </summary>
        public SEGenericMetaInfo PopulateMetaInfoInfo(SEGenericMetaInfo request)
        {
            string logonUserInfo = "CVWebSvc:PopulateMetaInfoInfo";
            SEGenericMetaInfo res = null;
            try
            {
                res = new SEMetaInfoHandler().getInfo(LoggedInUserId, request);
            }
            catch (Exception e)
            {
                if (res == null)
                    res = new SEGenericMetaInfo();
                res.error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Debug, e, "PopulateMetaInfoInfo");
            }

            return res;
        }
        /// <summary>
        /// Ingests CSV text into a datasource. The request's query parameters are passed along as
        /// options. On failure the operation-failed Error is attached to a 500 HandlerException, so
        /// the error detail reaches the client with the status.
        /// </summary>
        public Error PostCsvData(string datasourceIdStr, string csvDataStream)
        {
            string logonUserInfo = "CVWebSvc:PostCsvData";
            Error resp = null;

            try {
                int datasourceId = 0;
                Int32.TryParse (datasourceIdStr, out datasourceId);

                PostDataHandler postDataHandler = new PostDataHandler ();
                resp = postDataHandler.PostCSVData (LoggedInUserId, datasourceId, csvDataStream, GetQueryParameters());
            } catch (Exception e) {
                resp = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "PostCsvData");
                throw new HandlerException (HttpStatusCode.InternalServerError, resp, "Exception occurred while processing the request.");
            }

            return resp;
        }
        /// <summary>
        /// JSON counterpart of PostCsvData. Only the error part of the handler's response is
        /// returned, so other fields of that response are not passed back.
        /// </summary>
        public Error PostJsonData(string datasourceIdStr, string reqMsgStr)
        {
            string logonUserInfo = "CVWebSvc:PostJsonData";
            Error resp = null;

            try {
                int datasourceId = 0;
                Int32.TryParse (datasourceIdStr, out datasourceId);

                PostDataHandler postDataHandler = new PostDataHandler ();
                resp = postDataHandler.PostJSONData (LoggedInUserId, datasourceId, reqMsgStr, GetQueryParameters()).error;


            } catch (Exception e) {
                resp = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "PostJsonData");
                throw new HandlerException (HttpStatusCode.InternalServerError, resp, "Exception occurred while processing the request.");
            }

            return resp;
        }

        /// <summary>
        /// Saves federated search information from a JSON body. A null body makes DeserializeObject
        /// throw, which is caught and returned as an error on an empty FederatedSearchInfo.
        /// </summary>
        public FederatedSearchInfo UpdateFederatedInfo(string reqMsgStr)
        {
            string logonUserInfo = "CVWebSvc:UpdateFederatedInfo";
            FederatedSearchInfo res = null;
            try {
                FederatedSearchInfo info = JsonConvert.DeserializeObject<FederatedSearchInfo>(reqMsgStr);
                res = new SearchHandler().saveFederatedInfo(LoggedInUserId, info);
            } catch (Exception e) {
                if (res == null)
                    res = new FederatedSearchInfo();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "UpdateFederatedInfo");
            }

            return res;
        }
        /// <summary>
        /// Saves handler information from a JSON body, with the same deserialize-then-save flow and
        /// error handling as UpdateFederatedInfo.
        /// </summary>
        public SearchHandlerInfoResp UpdateHandlers(string reqMsgStr)
        {
            string logonUserInfo = "CVWebSvc:UpdateHandlers";
            SearchHandlerInfoResp res = null;
            try {
                SearchHandlerInfo searchInfo = JsonConvert.DeserializeObject<SearchHandlerInfo>(reqMsgStr);
                res = new SearchHandler().saveHandlerInfo(LoggedInUserId, searchInfo);
            } catch (Exception e) {
                if (res == null)
                    res = new SearchHandlerInfoResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "UpdateHandlers");
            }

            return res;
        }
        /// <summary>
        /// Saves a report view. The request object is already deserialized and is passed on as it
        /// is.
        /// </summary>
        public SESearchViewGenericResp UpdateReportView(SESearchView request)
        {
            string logonUserInfo = "CVWebSvc:UpdateReportView";
            SESearchViewGenericResp res = null;
            try {
                res = new SearchHandler().UpdateReportView(LoggedInUserId, request);
            } catch (Exception e) {
                if (res == null)
                    res = new SESearchViewGenericResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "UpdateReportView");
            }

            return res;
        }
        /// <summary>
        /// Saves a search view, the search counterpart of UpdateReportView.
        /// </summary>
        public SESearchViewGenericResp UpdateSearchView(SESearchView request)
        {
            string logonUserInfo = "CVWebSvc:UpdateSearchView";
            SESearchViewGenericResp res = null;
            try {
                res = new SearchHandler().UpdateSearchView(LoggedInUserId, request);
            } catch (Exception e) {
                if (res == null)
                    res = new SESearchViewGenericResp();
                res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "UpdateSearchView");
            }

            return res;
        }

        /// <summary>
        /// Updates a datasource schedule from the given SEDataSource. Failures come back in the
        /// response's error field.
        /// </summary>
        public GetCollectionsResp UpdateSchedule(SEDataSource request)
        {
            string logonUserInfo = "CVWebSvc:UpdateSchedule";
            GetCollectionsResp res = null;
            try {
                res = new DatasourceHandler().UpdateSchedule(LoggedInUserId, request);
            } catch (Exception e) {
                if (res == null)
                    res = new GetCollectionsResp();
				res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "UpdateSchedule");
            }
            return res;
        }

        /// <summary>
        /// Adds field types to a datasource schema from a JSON name/value list. A blank body, or a
        /// body of the JSON literal null, gives an input-empty error without calling the handler.
        /// Malformed JSON becomes an operation-failed error.
        /// </summary>
        public Error UpdateSchemaAddFieldTypes(string datasourceIdStr, string jsonDataStream)
        {
            string logonUserInfo = "CVWebSvc:UpdateSchemaAddFieldTypes";
            Error res = null;
            try {
                NameValuePairsLst nvpLst = string.IsNullOrWhiteSpace(jsonDataStream) ? null : JsonConvert.DeserializeObject<NameValuePairsLst>(jsonDataStream);
                if (nvpLst != null) {
                    int datasourceId = 0;
                    Int32.TryParse (datasourceIdStr, out datasourceId);

                    res = new SchemaConfigHandler().UpdateSchemaAddFieldType(LoggedInUserId, datasourceId, nvpLst);
                } else {
                    res = AddMsgError (MSGCommonId.IDS_SE_INPUT_REQUEST_EMPTY, String.Format("Input is empty"), logonUserInfo);
                }
            } catch (Exception e) {
                res = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Debug, e, "UpdateSchemaAddFieldTypes");
            }
            return res;
        }

        /// <summary>
        /// Forwards the request's raw query string to the datasource's index inspection handler and
        /// returns its raw output. The leading '?' is removed, so "?a=1&amp;b=2" is sent as
        /// "a=1&amp;b=2". An error with a positive code is returned as JSON instead of the output.
        /// </summary>
        public string PerformLukeHandler(string datasourceIdStr)
        {
            string logonUserInfo = "CVWebSvc:PerformLukeHandler";
            string response = string.Empty, responseActual = string.Empty;
            DM2ContentIndexingMsg.Error error = null;
            try
            {
                int datasourceId = 0;

                string query = (webSessionInfo.QueryString ?? string.Empty).TrimStart('?');
                Int32.TryParse(datasourceIdStr, out datasourceId);

                error = new DatasourceHandler().PerformLukeHandler(LoggedInUserId, datasourceId, query, out responseActual);
            }
            catch (Exception searchEx)
            {
                error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, searchEx.Message, logonUserInfo);
                Logger.Write(Severity.Error, searchEx, "PerformLukeHandler");
            }

            Helper objHelper = new Helper();
            if (error != null && error.errorCode > 0)
            {
                response = objHelper.CreateJsonString(logonUserInfo, error);
            }
            else
            {
                response = responseActual;
            }
            return response;
        }

        /// <summary>
        /// Runs a GET-style datasource search. The raw query string, without its leading '?', is
        /// sent with a null search request object. It is the URL counterpart of
        /// PerformSearchByPost.
        /// </summary>
        public string PerformSearch(string datasourceIdStr, string handler)
        {
            string logonUserInfo = "CVWebSvc:PerformSearch";
            string response = string.Empty, responseActual = string.Empty;
            DM2ContentIndexingMsg.Error error = null;
            try
            {
                string query = (webSessionInfo.QueryString ?? string.Empty).TrimStart('?');
                int datasourceId = 0;

                Int32.TryParse(datasourceIdStr, out datasourceId);
                error = new DatasourceHandler().PerformSearch(LoggedInUserId, datasourceId, handler, query, null, out responseActual);
            }
            catch (Exception searchEx)
            {
                error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, searchEx.Message, logonUserInfo);
                Logger.Write(Severity.Error, searchEx, "PerformSearch");
            }

            if (error != null && error.errorCode > 0)
            {
                Helper objHelper = new Helper();
                response = objHelper.CreateJsonString(logonUserInfo, error);
            }
            else
            {
                response = responseActual;
            }
            return response;
        }

        /// <summary>
        /// Sets a datasource status from a JSON body and also sets the outgoing HTTP status
        /// directly. An empty body gives 400. Handler error codes 10551 and 10627 give 400, and
        /// other results give 200. Any unexpected exception gives 500 with the cause attached.
        /// </summary>
        public Error SetStatus(string datasourceIdStr, string jsonDataStream)
        {
            string logonUserInfo = "CVWebSvc:SetStatus";
            Error res = null;

            HttpStatusCode statusCode = HttpStatusCode.OK;

            try {
                if (!string.IsNullOrEmpty(jsonDataStream)) {
                    int datasourceId = 0;
                    Int32.TryParse (datasourceIdStr, out datasourceId);
                    res = new DatasourceHandler().SetStatus(datasourceId, LoggedInUserId, jsonDataStream);

                    // res is dereferenced without a null check, so a null handler result throws
                    // here and ends up as a 500 through the generic catch.
                    if (res.errorCode == 10551 || res.errorCode == 10627)
                    {
                        statusCode = HttpStatusCode.BadRequest;
                    }
                    // The status is written to the ambient WCF WebOperationContext. Outside a WCF
                    // operation Current is null, the write throws, and the request becomes a 500.
                    System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = statusCode;

                } else {
                    Logger.Write (Severity.Error, "Input received is empty");
                    res = AddMsgError (MSGCommonId.IDS_SE_INPUT_REQUEST_EMPTY, String.Format("Input is empty"), logonUserInfo);
                    throw new HandlerException (HttpStatusCode.BadRequest, "Input received is empty.");
                }
            } catch (HandlerException) {
                // This clause rethrows HandlerException as it is, so the empty-input 400 thrown
                // above is not rewrapped as a 500 by the generic catch that follows.
                throw;
            } catch (Exception e) {
                statusCode = HttpStatusCode.InternalServerError;
                res = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write (Severity.Error, "ex");
                throw new HandlerException (statusCode, "Exception occurred while processing the request.", e);
            }
            return res;
        }

        /// <summary>
        /// Updates sharing for a CV app. The handler's per-entity results are wrapped in a
        /// GenericResponse, and any exception becomes a 500.
        /// </summary>
        public GenericResponse ShareCVApp(UpdateSecurityAssociationRequest secReq)
        {
            List<GenericEntityResponse> resp = new List<GenericEntityResponse> ();
            GenericResponse cvAppSecurityAssociation = new GenericResponse ();
            try {
                resp = new DatasourceHandler().SharingCVApp(LoggedInUserId, secReq);
                cvAppSecurityAssociation.response = resp;
            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "ShareCVApp");
                throw new HandlerException (HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", e);
            }

            return cvAppSecurityAssociation;
        }

        /// <summary>
        /// Datasource variant of the sharing calls. It has the same wrapping and 500 mapping as
        /// ShareCVApp.
        /// </summary>
        public GenericResponse ShareDatasource(UpdateSecurityAssociationRequest secReq) {
            List<GenericEntityResponse> resp = new List<GenericEntityResponse>();
            GenericResponse dsSecurityAssociation = new GenericResponse();
            try {
                resp = new DatasourceHandler().SharingDataSource(LoggedInUserId, secReq);
                dsSecurityAssociation.response = resp;	
            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "ShareDatasource");
                throw new HandlerException (HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", e);
            }

            return dsSecurityAssociation;
        }

        /// <summary>
        /// Handler variant of the sharing calls, using SharingHandler with the same request type.
        /// </summary>
        public GenericResponse ShareHandler(UpdateSecurityAssociationRequest secReq)
        {
            List<GenericEntityResponse> resp = new List<GenericEntityResponse>();
            GenericResponse handlerSecurityAssociation = new GenericResponse();
            try {
                resp = new DatasourceHandler().SharingHandler(LoggedInUserId, secReq);
                handlerSecurityAssociation.response = resp;	
            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "ShareHandler");
                throw new HandlerException (HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", e);
            }

            return handlerSecurityAssociation;
        }

        /// <summary>
        /// Report variant of the sharing calls. It returns the per-entity results from
        /// SharingReport.
        /// </summary>
        public GenericResponse ShareReport(UpdateSecurityAssociationRequest secReq)
        {
            List<GenericEntityResponse> resp = new List<GenericEntityResponse>();
            GenericResponse reportSecurityAssociation = new GenericResponse();
            try {
                resp = new DatasourceHandler().SharingReport(LoggedInUserId, secReq);
                reportSecurityAssociation.response = resp;	
            } catch (Exception e) {
                Logger.Write (Severity.Error, e, "ShareReport");
                throw new HandlerException (HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", e);
            }

            return reportSecurityAssociation;
        }

        /// <summary>
        /// Starts or continues a datasource job. An optional JSON body is deserialized into
        /// JobRequestParams and stays null when the body is empty. The call passes isJobStop false
        /// along with the job id and operation. Failures give an SEJobResp carrying only the error.
        /// </summary>
        public SEJobResp StartJob(string datasourceIdStr, string jsonDataStream, int jobId, string jobOp) {
            string logonUserInfo = "CVWebSvc:StartJob";
            SEJobResp res = null;
            try {
                JobRequestParams jobRequestParams = null;

                if (!string.IsNullOrEmpty(jsonDataStream))
                {
                    jobRequestParams = (JobRequestParams)JsonConvert.DeserializeObject(jsonDataStream, typeof(JobRequestParams));
                }

                int datasourceId = 0;

                Int32.TryParse(datasourceIdStr, out datasourceId);
                res = new DatasourceHandler().JobOperation(LoggedInUserId, datasourceId, isJobStop: false, jobRequestParams: jobRequestParams, jobId: jobId, jobOp: jobOp);
            }
			catch (Exception e) {
				if(res == null)
				{
					res = new SEJobResp();
				}
				res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
				Logger.Write (Severity.Error, "ex");
            }

            return res;
        }

        /// <summary>
        /// Stops a job. The positional true is the isJobStop argument that StartJob names
        /// explicitly as false, and no request parameters are sent.
        /// </summary>
        public SEJobResp StopJob(string datasourceIdStr, int jobId, string jobOp) {
            string logonUserInfo = "CVWebSvc:StopJob";

            SEJobResp res = null;
            try {
                int datasourceId = 0;

                Int32.TryParse (datasourceIdStr, out datasourceId);
                res = new DatasourceHandler().JobOperation (LoggedInUserId, datasourceId, true, jobId, jobOp);
            } catch (Exception e) {
				if(res == null)
				{
					res = new SEJobResp();
				}
				res.error = AddMsgError (MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
				Logger.Write (Severity.Error, "ex");
            }

            return res;
        }

        /// <summary>
        /// Synchronizes datasource status in one of three ways. A logged-in caller with
        /// isRefreshCall syncs only that user's datasources, and without the flag nothing happens.
        /// A caller with no session must supply an auth code equal to the CommServe GUID (ignoring
        /// case) to run a full sync. A missing or wrong code returns an error entry whose message
        /// is the Forbidden status name.
        /// </summary>
        public GenericResp SyncDataSource(string authCode, bool isRefreshCall)
        {                       
            string logonUserInfo = "CVWebHandler.DM2.SeaMessages:SyncDataSource";
            GenericResp response = new GenericResp();
            List<Error> errList = new List<Error>();

            try {

                // A positive user id sends the call down the UI branch, so the auth code is never
                // checked for logged-in callers.
                if(LoggedInUserId > 0) //coming from UI
                {
                    //Refresh status triggerd from UI
                    if(isRefreshCall)
                    {
                        response = new DatasourceStatusSync().StatusSyncForUserDatasource(LoggedInUserId);
                    } else {
                        Logger.Write (Severity.Information, "Refresh param not set");
                    }
                } else if (string.IsNullOrWhiteSpace (authCode)) {
                     Logger.Write (Severity.Information, "AuthToken not supplied");
                     // Both rejection branches use the input-empty error code with "Forbidden" as
                     // the message text and return normally. No HTTP status is thrown.
                     Error err = AddMsgError(MSGCommonId.IDS_SE_INPUT_REQUEST_EMPTY, HttpStatusCode.Forbidden.ToString(), logonUserInfo);
                     errList.Add(err);
                     response.errList = errList;
                 } else if (!authCode.Equals (DM2WebDB.dmSecurity.GetCommServerGuid(), StringComparison.InvariantCultureIgnoreCase)) {
                     Logger.Write (Severity.Information, "AuthToken provided is invalid");
                     Error err = AddMsgError(MSGCommonId.IDS_SE_INPUT_REQUEST_EMPTY, HttpStatusCode.Forbidden.ToString(), logonUserInfo);
                     errList.Add(err);
                     response.errList = errList;
                 } else {
                     //Datasource Status Sync Call
                     if (new DatasourceStatusSync().StatusSync() == HttpStatusCode.OK)
                     {
                         //Consuming some messages for backward compatibility
                         response.messageName = "true";
                     }
                 }
			} catch (Exception e) {
                Logger.Write(Severity.Error, e, "SyncDataSource");
                // Unexpected failures are reported as INTERNAL_SERVER_PROBLEM in errList and the
                // method still returns normally, unlike the throwing methods.
                Error err = AddMsgError(COMMON_ERROR_CODES.INTERNAL_SERVER_PROBLEM, HttpStatusCode.InternalServerError.ToString(), logonUserInfo);
                errList.Add(err);
                response.errList = errList;
            }
            return response;
        }

        /// <summary>
        /// Updates a datasource schema. The edit flag must be exactly "true" or "false" ignoring
        /// case. A null or other value makes Boolean.Parse throw, which is returned as an
        /// operation-failed Error.
        /// </summary>
        public Error UpdateSchema(ManageSchemaReq request, string isEditStr)
        {
            string logonUserInfo = "CVWebSvc:UpdateSchema";
            Error resp = null;
            try
            {
                bool isEdit = Boolean.Parse(isEditStr);
                resp = new SchemaConfigHandler().UpdateSchema(LoggedInUserId, request, isEdit);
            }
            catch (Exception e)
            {
                resp = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, logonUserInfo);
                Logger.Write(Severity.Error, "ex");
            }
            return resp;
        }

        /// <summary>
        /// Returns upload path information for a cloud and datasource. parentFolder is passed
        /// through, and failures give an empty response carrying the error.
        /// </summary>
        public SEGetUploadInfoResp GetUploadInfoPath(int cloudId, int datasourceId, bool parentFolder)
        {
            string logonUserInfo = "CVWebSvc:GetUploadInfoPath";
            SEGetUploadInfoResp res = null;
            try
            {
                res = new DatasourceHandler().GetUploadInfoPath(LoggedInUserId, cloudId, datasourceId, parentFolder);
            }
            catch (Exception ex)
            {
                if (res == null)
                    res = new SEGetUploadInfoResp();
                res.error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, ex.Message, logonUserInfo);
                Logger.Write(Severity.Error, "ex");
            }

            return res;
        }
        
        /// <summary>
        /// Ping Check/url Check for Engines' Core URLS
        /// </summary>
        /// <param name="cloudId">Cloud Id for fetching index servers to be pinged</param>
        /// <returns></returns>
        public IndexUtilOp PingCheckAnalyticsEngine (int cloudId, string coreNames)
        {
            // The result has cloudId and the status list set only after at least one server was
            // found. With no servers, an IndexUtilOp with default fields is returned.
            IndexUtilOp pingStatus = new IndexUtilOp();
            List<IndexServerStatus> indexServers = new List<IndexServerStatus>();
            List<CIServer> ciServers = AnalyticsEngineImpl.GetServers(cloudId);
            List<string> coreNamesList = null;
            string restBaseURL = null;

            if (ciServers == null)
            {
                return pingStatus;
            }

            // Servers that share a URL are reduced to the first one, so a list A, A, B pings A and
            // B once each.
            ciServers = ciServers.Count > 1 ? ciServers.GroupBy(x => x.cIServerURL).Select(x => x.First()).ToList() : ciServers;
            if (!string.IsNullOrEmpty(coreNames))
            {
                // Core names are split on commas without trimming, so "core1, core2" produces "
                // core2" with a leading space.
                coreNamesList = new List<string>(from s in coreNames.Split(',') select s);
            }

            // With no core names, every distinct server is pinged at its REST base URL plus
            // "/ping". An empty coreNames string takes this branch.
            if ( coreNamesList == null || !coreNamesList.Any() )
            {
                foreach (CIServer ciServer in ciServers)
                {
                    restBaseURL = SEACommonUtils.getRestBaseURL(ciServer.cIServerURL);
                    IndexServerStatus indexServerStatus = new IndexServerStatus();
                    indexServerStatus.serverUrl = restBaseURL;
                    HttpUtil.HttpResp httpResp = HttpUtil.PingCheckWithStatus(restBaseURL + "/ping");
                    // The HTTP status is stored as an int so each entry records the raw code for
                    // its URL.
                    indexServerStatus.statusCode = (int)httpResp.statusCode;
                    indexServers.Add(indexServerStatus);
                }
            }
            else
            {
                // With core names, only the first server is used, and its stored URL is taken as
                // it is instead of going through getRestBaseURL. Each core then gets its own entry
                // with the core name filled in.
                restBaseURL = ciServers.First().cIServerURL;
                foreach(string s in coreNamesList)
                {
                   IndexServerStatus indexServerStatus = new IndexServerStatus();
                   indexServerStatus.serverUrl = restBaseURL;
                   indexServerStatus.coreName = s;
                   HttpUtil.HttpResp httpResp = HttpUtil.PingCheckWithStatus(SEACommonUtils.getSolrCoreAdminPingURL(restBaseURL, s));
                   indexServerStatus.statusCode = (int) httpResp.statusCode;
                    indexServers.Add(indexServerStatus);
                }
            }
            pingStatus.cloudId = cloudId;
            pingStatus.indexServerStatus = indexServers;

            return pingStatus;
        }

        /// <summary>
        /// Returns the handler ids used by a report. An id that is non-numeric or not positive
        /// returns an empty list without any lookup, and exceptions are logged and also give an
        /// empty list.
        /// </summary>
        public List<int> GetReportHandlers(string reportIdStr)
        {
            int reportId = 0;
            List<int> handlers = new List<int>();

            try
            {
                Int32.TryParse(reportIdStr, out reportId);
                if (reportId > 0)
                {
                    handlers = new DatasourceHandler().GetReportHandlers(reportId);
                }
            }
            catch (Exception e)
            {
                Logger.Write(Severity.Error, e, "GetReportHandlers");
            }

            return handlers;
        }

        /// <summary>
        /// Exports audit records for a datasource. The datasource is resolved to a client and
        /// subclient, then to its audit core URL and name. The URL is cut just before "/solr" and
        /// handed to CommonExportImpl with the core name. An empty client, subclient or URL gives
        /// its own audit error code.
        /// </summary>
        public Error ExportAuditDetails(string datasourceIdStr, string jsonData)
        {
            Error res = null;
            try
            {
                int datasourceId = 0;
                Int32.TryParse(datasourceIdStr, out datasourceId);

                string clientId = null, subClisentId = null;
                DatasourceHandler sHandler = new DatasourceHandler();
                sHandler.GetCvEntityFromAuditDS(datasourceId, out clientId, out subClisentId);
                if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(subClisentId))
                {
                    res = AddMsgError(MSGEDCommonId.IDS_SE_AUDIT_INVALID_CLIENT_SUBCLIENT_ID, "Client Id or Subclient Id is empty", "CVWebSvc:ExportAuditDetails");
                    Logger.Write(Severity.Error, res.errLogMessage, "ExportAuditDetails");
                    return res;
                }

                // The audit core details are looked up with the resolved client and subclient. A
                // null auditResp would throw on the next line and become an operation-failed
                // error.
                var auditResp = sHandler.GetAuditCoreDetails(LoggedInUserId, clientId, subClisentId);
                if (auditResp.auditServerInfo != null && !string.IsNullOrEmpty(auditResp.auditServerInfo.auditURL))
                {
                    int cloudId = auditResp.auditServerInfo.cloudId;
                    string auditCoreName = auditResp.auditServerInfo.auditCoreName;
                    string auditURL = auditResp.auditServerInfo.auditURL;

                    // Everything from "/solr" onward is removed, so a URL of the form base +
                    // "/solr/..." becomes just base. If "/solr" is absent, IndexOf returns -1,
                    // Substring throws, and the catch returns an operation-failed error.
                    auditURL = auditURL.Substring(0, auditURL.IndexOf("/solr"));

                    // The success path returns the export result directly. res is used only for
                    // the error branches.
                    return commonImpl.CommonExportImpl("CVWebSvc:ExportAuditDetails", LoggedInUserId, LoggedUserGuid.ToString(), auditURL, auditCoreName, jsonData);
                }
                else
                {
                    res = AddMsgError(MSGEDCommonId.IDS_SE_AUDIT_EMPTY_AUDIT_URL, "Audit core URL is empty.", "CVWebSvc:ExportAuditDetails");
                    Logger.Write(Severity.Error, res.errLogMessage, "ExportAuditDetails");
                }
            }
            catch (Exception e)
            {
                res = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, e.Message, "CVWebSvc:ExportAuditDetails");
                Logger.Write(Severity.Error, e, "ExportAuditDetails");
            }
            return res;
        }

        /// <summary>
        /// Queries the datasource's audit core using a JSON search request and returns the raw
        /// response text. It has the same error handling as PerformSearchByPost: an error with a
        /// positive code is returned as JSON instead.
        /// </summary>
        public string PopulateAuditCoreDetails(string datasourceIdStr, string jsonData)
        {
            Helper objHelper = new Helper();
            string logonUserInfo = "CVWebSvc:PopulateAuditCoreDetails";
            string response = string.Empty, responseActual = string.Empty;
            DM2ContentIndexingMsg.Error error = null;
            try
            {
                int datasourceId = 0;

                Int32.TryParse(datasourceIdStr, out datasourceId);

                DCubeSearchRequest searchRequest = (DCubeSearchRequest)JsonConvert.DeserializeObject(jsonData, typeof(DCubeSearchRequest));
                error = new DatasourceHandler().PopulateAuditCoreDetails(LoggedInUserId, datasourceId, searchRequest, out responseActual);
            }
            catch (Exception searchEx)
            {
                error = AddMsgError(MSGCommonId.IDS_OPERATION_FAILED, searchEx.Message, logonUserInfo);
                Logger.Write(Severity.Error, searchEx, "PopulateAuditCoreDetails");
            }

            if (error != null && error.errorCode > 0)
            {
                response = objHelper.CreateJsonString(logonUserInfo, error);
            }
            else
            {
                response = responseActual;
            }
            return response;
        }

        /// <summary>
        /// Synchronizes statistics for one index server client. No try/catch, so exceptions reach
        /// the caller as thrown.
        /// </summary>
        public Error SyncIndexServerStats(int indexServerClientId)
        {
            return new IndexServerStatsSync().SyncIndexServerStats(indexServerClientId);
        }

        /// <summary>
        /// Produces a time histogram of indexed items for one app entity in two searches. The first
        /// finds the minimum and maximum of the range field. Those bounds and the requested
        /// interval set the range gap for a second faceted search, whose response then gets
        /// grouping info added. A missing entity id or unknown entity type gives 400, and other
        /// failures give 500.
        /// </summary>
        public string IndexingStats(string cvApp, string cvEntityType, string cvEntityIdStr, string mode, string interval, string filterQuery)
        {
            string logonUserInfo = "IndexingStats";
            DCubeSearchRequest dcubeSearchRequest = new DCubeSearchRequest();
            DcubeSearchResp dCubeResp = new DcubeSearchResp();
            try
            {
                DCubeQueryBuilder builder = new DCubeQueryBuilder();
                NameValueCollection nvc = new NameValueCollection();
                // The source tuple is resolved from the app name, and its third item, together
                // with mode, picks the field to bucket on.
                var source = builder.GetSourceType(cvApp);
                string rangeField = builder.GetRangeField(mode, source.Item3);

                // Both an entity id and a resolvable entity type are needed. Otherwise the code
                // skips to the 400 after the block.
                if (!string.IsNullOrEmpty(cvEntityIdStr) && !(builder.GetCvEntityType(cvApp, cvEntityType) == null))
                {
                    // The keyword filter matches all documents, so only the filter queries added
                    // next narrow the set.
                    builder.BuildKeywordFilter(nvc, "*:*");

                    // Filter queries are split on commas, and each piece becomes one filter query.
                    // A whitespace-only filterQuery is skipped.
                    if (!string.IsNullOrEmpty(filterQuery) && !string.IsNullOrWhiteSpace(filterQuery))
                    {
                        List<string> FQParams = new List<string>(from s in filterQuery.Split(',') select s);
                        builder.BuildFiterQuery(nvc, FQParams);
                    }

                    #region minMax
                    DCubeQueryBuilder.JSONFacet jsonFacetMinMax = new DCubeQueryBuilder.JSONFacet();
                    // The builder fills jsonFacetMinMax with the min/max facet and returns the
                    // dictionary later used to read its result.
                    var minMaxDict = builder.BuildMinMaxQuery(jsonFacetMinMax, rangeField);
                    // Only the facet's flexible part is serialized as the first request's JSON
                    // facet.
                    var jsonFacetMinMaxSerialized = JsonConvert.SerializeObject(jsonFacetMinMax.flexible);
                    dcubeSearchRequest.searchParams = builder.CreateSearchParams(nvc, jsonFacetMinMaxSerialized);
                    string searchReqJson = JsonConvert.SerializeObject(dcubeSearchRequest);

                    Logger.Write(Severity.Verbose, "Submitting DataCube Search Request (Min/Max query) # " + searchReqJson + " for " + logonUserInfo + ".");
                    // First pass: a dynamic federated search with handler "default", dsTypeId 0
                    // and reportsSearch true. Any failure here becomes a 500 HandlerException,
                    // which the HandlerException catch passes on unchanged.
                    dCubeResp = PerformDynamicFederatedSearch(builder.GetCvEntityType(cvApp, cvEntityType), cvEntityIdStr, "default", 0, false, false, searchReqJson, true);
                    Logger.Write(Severity.Verbose, "DataCube Search Response (Min/Max query) # " + dCubeResp.Response + " recieved for " + logonUserInfo + ".");
                    // The min/max values read here feed both the gap calculation and the range
                    // bounds of the second facet.
                    var minMaxFacetResponse = builder.ParseFacetResponse(dCubeResp.Response, minMaxDict);
                    #endregion

                    #region JSON Facet
                    DCubeQueryBuilder.JSONFacet jsonFacet = new DCubeQueryBuilder.JSONFacet();
                    DCubeQueryBuilder.JSONFacetWrapper jsonFacetWrapper = new DCubeQueryBuilder.JSONFacetWrapper();
                    jsonFacetWrapper.jsonFacet = new Dictionary<string, DCubeQueryBuilder.JSONFacet>();

                    // The gap is chosen from the requested interval and the observed min/max.
                    // Item2 is the interval actually used. If gap is null, updatedInterval is null
                    // too, and PrepareJsonFacetQuery receives that null.
                    var gap = builder.GetRangeGap(interval, minMaxFacetResponse);
                    string updatedInterval = gap?.Item2;

                    builder.PrepareJsonFacetQuery(jsonFacet, rangeField, interval, updatedInterval, minMaxFacetResponse);
                    // The range facet is keyed by the range field's name, so the response nests
                    // the buckets under that name.
                    jsonFacetWrapper.jsonFacet.Add(rangeField, jsonFacet);
                    jsonFacetMinMaxSerialized = JsonConvert.SerializeObject(jsonFacetWrapper.jsonFacet);
                    // The same nvc, holding the match-all keyword and the filter queries, is
                    // reused, so both passes search the same document set.
                    dcubeSearchRequest.searchParams = builder.CreateSearchParams(nvc, jsonFacetMinMaxSerialized);
                    searchReqJson = JsonConvert.SerializeObject(dcubeSearchRequest);

                    Logger.Write(Severity.Verbose, "Submitting DataCube Search Request # " + searchReqJson + " submitted successfully for " + logonUserInfo + ".");
                    dCubeResp = PerformDynamicFederatedSearch(builder.GetCvEntityType(cvApp, cvEntityType), cvEntityIdStr, "default", 0, false, false, searchReqJson, true);
                    Logger.Write(Severity.Verbose, "DataCube Search Response # " + dCubeResp.Response + " recieved for " + logonUserInfo + ".");

                    // A search error is only logged. The response text, possibly empty, is still
                    // returned to the caller.
                    if (dCubeResp.ErrorInfo != null && dCubeResp.ErrorInfo.errorCode > 0)
                    {
                        Logger.Write(Severity.Error, dCubeResp.ErrorInfo.errLogMessage);
                    }

                    #endregion JSON Facet
                    if (!string.IsNullOrEmpty(dCubeResp.Response))
                    {
                        // Grouping info from the gap tuple is merged into the raw facet response
                        // before it is returned. An empty response is returned as it is.
                        dCubeResp.Response = builder.ParseSearchRespAndAddGroupingInfo(dCubeResp.Response, gap);
                    }
                    return dCubeResp.Response;
                }
                throw new HandlerException(HttpStatusCode.BadRequest, "Invalid request.");
            }
            catch (HandlerException)
            {
                // HandlerExceptions, the 400 above and the 500s from the two searches, pass
                // through with their status. Every other exception is logged and wrapped as a 500.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, logonUserInfo);
                throw new HandlerException(HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex);
            }
        }

        /// <summary>
        /// Result of the DataCube search calls. Response holds raw response text (for TagOperation,
        /// the resolved query). ErrorInfo, JobId and SolrServers carry the error, tagging job id
        /// and index servers used. Statuscode defaults to OK, and SolrServers starts as an empty
        /// list.
        /// </summary>
        public class DcubeSearchResp
        {
            public string Response { get; set; }
            public Error ErrorInfo { get; set; }
            public int JobId { get; set; }
            /// <summary>
            /// Defaults to OK, so a producer that never sets it looks successful to TagOperation,
            /// the only method here that branches on this value.
            /// </summary>
            public HttpStatusCode Statuscode { get; set; } = HttpStatusCode.OK;
            /// <summary>
            /// A public field, not a property, created non-null. TagOperation copies it into the
            /// job manager and logs its URLs when it is not empty.
            /// </summary>
            public List<CIServer> SolrServers = new List<CIServer>();
        }
        #endregion
    }
}
