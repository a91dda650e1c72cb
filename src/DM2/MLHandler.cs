/*
 * Drives classifier model work on a content analyzer (CA) server for web requests: starting
 * training, cancelling it, deleting trained model artifacts and uploading files. Each public
 * method first resolves the target analyzer from a caller-supplied list through
 * GetContentAnalyzer. The training and delete methods then get an endpoint base URL and a client
 * name from SetupCATppmHelper, read the entity through DatasourceHandler and send the request with
 * HttpUtil. Failures come back as response objects carrying an error code and message, except in
 * InitModelTrainingForClassification, which rethrows as HandlerException. The user id captured at
 * construction is passed to entity lookups, updates, client-name setup, auditing and uploads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using GALLANIX.WebServer.Services;
using GALLANIX.WebServer.Handlers.Common;
using Microsoft.AspNetCore.Http;
using pelvevel.utils;
using DM2WebLib;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;
using System.Net.Mime;
using DM2ContentIndexingMsg;
using Newtonsoft.Json;
using DM2ContentIndexingDataContract;
using DM2EntityType = DM2ContentIndexingMsg.DM2EntityType;
using Newtonsoft.Json.Linq;
using CVGuiMsg;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.DM2Audit;

namespace GALLANIX.WebServer.Handlers.DM2
{
    /// <summary>
    /// Each instance works for the session user that is current when it is constructed, so it
    /// should not be reused across users.
    /// </summary>
    public class MLHandler : CVWebHandlerBase
    {
        IWebSessionInfoService webSessionInfo;
        /// <summary>
        /// Copied once in the constructor. Later changes to the session user do not reach calls
        /// made on this instance.
        /// </summary>
        int LoggedInUserId;
        string LoggedUserGuid;


        /// <summary>
        /// Reads the session user immediately, so the session must already be set up when the
        /// handler is created.
        /// </summary>
        public MLHandler()
        {
            webSessionInfo = GetService<IWebSessionInfoService>();
            LoggedInUserId = WebSessionUser.userId;
            LoggedUserGuid = WebSessionUser.userGUID;

        }


        DM2ContentIndexingDataContract.ContentAnalyzer GetContentAnalyzer(List<DM2ContentIndexingDataContract.ContentAnalyzer> CACloudList, int CACloudID)
        {
            DM2ContentIndexingDataContract.ContentAnalyzer cacloud = null;
            foreach (DM2ContentIndexingDataContract.ContentAnalyzer ca in CACloudList)
            {
                if (ca.cloudId == CACloudID)
                {
                    cacloud = ca;
                    break;
                }
            }
            if (cacloud != null)
            {
                int destinationClientID = WebUtilities.getDestinationClientID(false);

                string caUrl = cacloud.caUrl;
                // A malformed caUrl makes the Uri constructor throw, and nothing in this method
                // catches it.
                Uri CaUri = new Uri(cacloud.caUrl);
                if ((destinationClientID == cacloud.clientId))
                {
                    caUrl = $"{CaUri.Scheme}://localhost:{CaUri.Port}";
                    cacloud.caUrl = caUrl;
                }
            }

            return cacloud;
        }

        /// <summary>
        /// Posts the entity key and id to the cancel endpoint. On HTTP 200 it reads the entity
        /// again, so the caller sees its state after cancellation. If no analyzer matches
        /// CACloudID, an empty EntityDetailsResp with no err set is returned.
        /// </summary>
        public DM2ContentIndexingMsg.EntityDetailsResp CancelTraining(List<DM2ContentIndexingDataContract.ContentAnalyzer> CACloudList, int CACloudID,  int entityID)
        {
            DM2ContentIndexingDataContract.ContentAnalyzer cacloud = GetContentAnalyzer(CACloudList, CACloudID);

            EntityDetailsResp resp = new EntityDetailsResp();

            if (cacloud != null)
            {
                try
                {
                    SetupCATppmHelper ppmHelper = new SetupCATppmHelper();

                    string CAUrl = ppmHelper.GetCAUrl(cacloud.caUrl, cacloud.clientId);
                    String contentIndexingTaskPpm = ppmHelper.SetupCATppm(cacloud, LoggedInUserId);

                    string url = CAUrl + "/CvContentPreviewGenApp/rest/messagequeue/classifier/training/cancel";

                    // The entity is read first because the CA request is keyed by entityKey, which
                    // only the stored entity provides.
                    DM2ContentIndexingMsg.EntityDetailsResp entityDetailsResp = new com.pelvevel.biz.sea.DatasourceHandler().GetEntity(LoggedInUserId, entityID);
                    if (entityDetailsResp != null)
                    {
                        DM2ContentIndexingMsg.EntityDetails entityDetails = entityDetailsResp.entityDetails[0];

                        String entityKey = entityDetails.entityKey;
                        int entityId = entityDetails.entityId;

                        NameValueCollection nvc = new NameValueCollection();
                        nvc.Add("entityKey", entityKey);
                        nvc.Add("entityId", entityID.ToString());

                        // The timeout comes from configuration. The client name built by
                        // SetupCATppm identifies the target CA client for the ServerLookup network
                        // client.
                        HttpUtil.HttpResp httpResp = HttpUtil.HttpPostCollection(new HttpUtil.HttpReq() { inputUrl = url, timeOut = dmConf.getCIPreviewTimeoutInMS(), urlParams = nvc, clientName = contentIndexingTaskPpm, networkClientType = NetworkClientType.ServerLookup });

                        // A non-200 reply with a body maps to its HTTP status and exceptionStr. A
                        // non-200 reply without a body, or a missing entity, maps to code 1013
                        // with a fixed message.
                        if (httpResp.statusCode == HttpStatusCode.OK)
                        {
                            resp = new com.pelvevel.biz.sea.DatasourceHandler().GetEntity(LoggedInUserId, entityID);
                        }
                        else if (!string.IsNullOrWhiteSpace(httpResp.responseString))
                        {
                            resp = GetErrorMessage((int)httpResp.statusCode, httpResp.exceptionStr);
                        }
                        else
                        {
                            resp = GetErrorMessage(1013, "Unable to recieve response from CA server.");
                        }
                    }
                    else
                    {
                        resp = GetErrorMessage(1013, "Unable to recieve response from CA server.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(Severity.Error, ex, nameof(CancelTraining), 117);
                    // Any exception from the lookup, URL helpers or HTTP call ends up here and
                    // becomes an UNKNOWN_EXCEPTION response instead of propagating.
                    resp = GetErrorMessage(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, ex.Message);
                }
            }
            return resp;
        }

        /// <summary>
        /// Sends DELETE for the entity's model to the chosen analyzer. Only if that call returns
        /// 200 does it repeat the delete on each analyzer listed as synced in the entity's
        /// classifier details. Replica results never change the returned response. With no matching
        /// analyzer, an empty GenericResp is returned.
        /// </summary>
        public CVGuiMsg.GenericResp DeleteTrainingArtifacts(List<DM2ContentIndexingDataContract.ContentAnalyzer> CACloudList, int CACloudID, int entityID)
        {
            DM2ContentIndexingDataContract.ContentAnalyzer cacloud = GetContentAnalyzer(CACloudList, CACloudID);


            CVGuiMsg.GenericResp resp = new CVGuiMsg.GenericResp();

            if (cacloud != null)
            {
                try
                {
                    SetupCATppmHelper ppmHelper = new SetupCATppmHelper();

                    string CAUrl = ppmHelper.GetCAUrl(cacloud.caUrl, cacloud.clientId);
                    String contentIndexingTaskPpm = ppmHelper.SetupCATppm(cacloud, LoggedInUserId);

                    // The two placeholders take the entity key and id. For key "abc" and id 42 the
                    // path ends in "/classifier/model/abc/42".
                    string deleteUrl = CAUrl + "/CvContentPreviewGenApp/rest/messagequeue/classifier/model/{0}/{1}";


                    DM2ContentIndexingMsg.EntityDetailsResp entityDetailsResp = new com.pelvevel.biz.sea.DatasourceHandler().GetEntity(LoggedInUserId, entityID);
                    if (entityDetailsResp != null)
                    {
                        DM2ContentIndexingMsg.EntityDetails entityDetails = entityDetailsResp.entityDetails[0];

                        String entityKey = entityDetails.entityKey;
                        int entityId = entityDetails.entityId;

                        string url = String.Format(deleteUrl, entityKey, entityId);


                        // The replica list is read from the stored entity before the primary
                        // delete, so it is the set of analyzers the model was synced to at lookup
                        // time.
                        DM2ContentIndexingMsg.ContentAnalyzerDetails replicationCloud = entityDetails.entityXML.classifierDetails.syncedContentAnalyzers;




                        HttpUtil.HttpResp httpResp = HttpUtil.HttpDelete(new HttpUtil.HttpReq() { inputUrl = url, timeOut = dmConf.getCIPreviewTimeoutInMS(), clientName = contentIndexingTaskPpm, networkClientType = NetworkClientType.ServerLookup });

                        if (httpResp.statusCode == HttpStatusCode.OK)
                        {
                            // Success is recorded from the primary delete alone, before the
                            // replicas are contacted. Failed replica deletes are only logged.
                            resp.errorCode = 0;

                            if (replicationCloud != null)
                            {
                                try
                                {

                                    List<DM2ContentIndexingMsg.ContentAnalyzer> replicationCloudList = replicationCloud.contentAnalyzerList;
                                    if (replicationCloudList != null && replicationCloudList.Any())
                                    {
                                        foreach (DM2ContentIndexingMsg.ContentAnalyzer ca in replicationCloudList)
                                        {
                                            // Per-replica try, so one failing analyzer does not
                                            // stop deletes on the remaining ones.
                                            try
                                            {

                                                // Each replica gets its own client name and base URL
                                                // from its own caUrl and clientId. The localhost
                                                // rewrite in GetContentAnalyzer is not applied to
                                                // these entries. The HTTP result is overwritten on
                                                // each pass and not checked.
                                                contentIndexingTaskPpm = ppmHelper.SetupCATppm(ca, LoggedInUserId);

                                                deleteUrl = ppmHelper.GetCAUrl(ca.caUrl, ca.clientId) + "/CvContentPreviewGenApp/rest/messagequeue/classifier/model/{0}/{1}";

                                                url = String.Format(deleteUrl, entityKey, entityId);
                                                httpResp = HttpUtil.HttpDelete(new HttpUtil.HttpReq() { inputUrl = url, timeOut = dmConf.getCIPreviewTimeoutInMS(), clientName = contentIndexingTaskPpm, networkClientType = NetworkClientType.ServerLookup });
                                            }
                                            catch (Exception replicationCloudException)
                                            {
                                                Logger.Write(Severity.Error, replicationCloudException, nameof(DeleteTrainingArtifacts), 185);

                                            }
                                        }
                                    }

                                }
                                catch (Exception replicationCloudException)
                                {
                                    Logger.Write(Severity.Error, replicationCloudException, nameof(DeleteTrainingArtifacts), 192);

                                }
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(httpResp.responseString))
                        {
                            // Failure responses here use the generic GuiMsg shape via Util rather
                            // than GetErrorMessage, matching this method's return type.
                            resp = Util.GetGenericErrorMessage((int)httpResp.statusCode, httpResp.exceptionStr);
                        }
                        else
                        {
                            resp = Util.GetGenericErrorMessage(1013, "Unable to recieve response from CA server.");
                        }
                    }
                    else
                    {
                        resp = Util.GetGenericErrorMessage(1013, "Unable to recieve response from CA server.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(Severity.Error, ex, nameof(DeleteTrainingArtifacts), 213);
                    resp = Util.GetGenericErrorMessage(COMMON_ERROR_CODES.UNKNOWN_EXCEPTION, ex.Message);
                }
            }
            return resp;
        }

        /// <summary>
        /// Accepts the entity directly, or loads it by id when entityDetails is null and entityID
        /// is positive. It then posts the training request and stores STARTED or FAILED as the
        /// training status. On success it audits the modification and returns the entity as re-read
        /// from storage. Exceptions are rethrown as HandlerException with status 500 rather than
        /// returned as error responses.
        /// </summary>
        public DM2ContentIndexingMsg.EntityDetailsResp InitModelTrainingForClassification(List<DM2ContentIndexingDataContract.ContentAnalyzer> CACloudList, int CACloudID, int entityID, DM2ContentIndexingMsg.EntityDetails entityDetails)
        {
            try
            {
                DM2ContentIndexingDataContract.ContentAnalyzer cacloud = GetContentAnalyzer(CACloudList, CACloudID);

                if (entityDetails == null && entityID > 0)
                {
                    DM2ContentIndexingMsg.EntityDetailsResp entityDetailsResp = new com.pelvevel.biz.sea.DatasourceHandler().GetEntity(LoggedInUserId, entityID);
                    if (entityDetailsResp != null)
                    {
                        entityDetails = entityDetailsResp.entityDetails[0];
                    }
                }

                String entityName = entityDetails.entityName;
                String entityKey = entityDetails.entityKey;
                string uploadPath = entityDetails.entityXML.classifierDetails.uploadPath;

                int entityId = entityDetails.entityId;

                SetupCATppmHelper ppmHelper = new SetupCATppmHelper();

                string CAUrl = ppmHelper.GetCAUrl(cacloud.caUrl, cacloud.clientId);
                String contentIndexingTaskPpm = ppmHelper.SetupCATppm(cacloud, LoggedInUserId);

                // The form sent to the train endpoint carries entityKey, entityName, entityId and
                // delete=true.
                string url = $"{CAUrl}/CvContentPreviewGenApp/rest/messagequeue/classifier/train/model";

                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("entityKey", entityKey);
                nvc.Add("entityName", entityName);
                nvc.Add("entityId", entityId.ToString());
                nvc.Add("delete", "true");


                HttpUtil.HttpResp httpResp = HttpUtil.HttpPostCollection(new HttpUtil.HttpReq() { inputUrl = url, timeOut = dmConf.getCIPreviewTimeoutInMS(), urlParams = nvc, clientName = contentIndexingTaskPpm, networkClientType = NetworkClientType.ServerLookup });

                int statusCode = 0;
                string errorMessage = "";


                EntityDetailsXml entityXML = entityDetails.entityXML;
                // The status is set on the entity's classifier details before either
                // UpdateEntityById call, and each of those calls receives entityDetails.
                entityXML.classifierDetails.trainingStatus = ModelTrainingStatus.STARTED;

                // Both a 200 status and a non-blank body are required. A 200 with an empty body
                // takes the failure branch and stores FAILED.
                if (httpResp.statusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(httpResp.responseString))
                {
                    Logger.Write(Severity.Debug, "Response from InitModelTrainingForClassification [" + httpResp.responseString + "]", nameof(InitModelTrainingForClassification), 272);

                    new com.pelvevel.biz.sea.DatasourceHandler().UpdateEntityById(LoggedInUserId, entityDetails.entityId, entityDetails, 0, ref statusCode, ref errorMessage);
                    // A positive statusCode from the update means the stored status could not be
                    // saved. The error is returned and no audit entry is written.
                    if (statusCode > 0)
                    {
                        return GetErrorMessage(statusCode, errorMessage);
                    }
                    else
                    {
                        // The audit runs only after the update succeeds, so audited modifications
                        // match what was stored.
                        AuditEEEnityModifications(entityId, entityName);
                        return new com.pelvevel.biz.sea.DatasourceHandler().GetEntity(LoggedInUserId, entityDetails.entityId);
                    }
                }
                else
                {
                    entityXML.classifierDetails.trainingStatus = ModelTrainingStatus.FAILED;

                    // The result of this update is not checked. The CA error below is returned
                    // either way.
                    new com.pelvevel.biz.sea.DatasourceHandler().UpdateEntityById(LoggedInUserId, entityDetails.entityId, entityDetails, 0, ref statusCode, ref errorMessage);


                    // Only bodies whose first non-space character is "{" are parsed, so HTML or
                    // plain-text error pages fall back to the default message. A body that starts
                    // with "{" but is not valid JSON makes JObject.Parse throw, which surfaces as
                    // the HandlerException below.
                    JObject jsonResp = string.IsNullOrWhiteSpace(httpResp.responseString) || !httpResp.responseString.TrimStart().StartsWith("{") ? null : JObject.Parse(httpResp.responseString);
                    string _errorMessage = "Error occured in starting training process.";
                    int _statusCode = (int)httpResp.statusCode;

                    if (jsonResp != null)
                    {
                        // Each field is taken from the CA's JSON if present. A body of
                        // {"ErrorCode":5,"ErrorMessage":"x"} yields code 5 and message "x", while
                        // a body without those fields keeps the HTTP status and default text.
                        _errorMessage = jsonResp["ErrorMessage"] != null ? (string)jsonResp["ErrorMessage"] : _errorMessage;
                        _statusCode = jsonResp["ErrorCode"] != null ? (int)jsonResp["ErrorCode"] : _statusCode;

                        Logger.Write(Severity.Error, "Error occured in starting training process. [" + _errorMessage + "], entityName [" + entityName + "]", nameof(InitModelTrainingForClassification), 296);
                    }
                    return GetErrorMessage(_statusCode, _errorMessage);
                }
            }
            catch (Exception ex)
            {
                throw new HandlerException(System.Net.HttpStatusCode.InternalServerError, "Exception occurred while processing the request.", ex, nameof(InitModelTrainingForClassification), 305);

            }
        }

        /// <summary>
        /// Builds an EntityDetailsResp carrying only err, with the given code and message. Its
        /// entity list is left unset, so callers must check err before reading entities.
        /// </summary>
        DM2ContentIndexingMsg.EntityDetailsResp GetErrorMessage(int errorCode, String errorMessage)
        {
            DM2ContentIndexingMsg.EntityDetailsResp resp = new DM2ContentIndexingMsg.EntityDetailsResp();

            resp.err = new DM2ContentIndexingMsg.Error()
            {
                errorCode = errorCode,
                errLogMessage = errorMessage
            };
            return resp;
        }

        /// <summary>
        /// Writes a MODIFY audit record for an entity of type EE. It carries three message
        /// parameters: the entity id, the entity name and a fixed description.
        /// </summary>
        void AuditEEEnityModifications(int entityId, string entityName)
        {
            string auditMessage = "Data classification custom entity got updated.";

            List<DM2ContentIndexingMsg.AuditParamDetails> auditParamsDetails = new List<DM2ContentIndexingMsg.AuditParamDetails>
            {
                new DM2ContentIndexingMsg.AuditParamDetails()
                {
                    paramMsgId = 1612,
                    paramDatas = new List<string>{ entityId.ToString() },
                },
                new DM2ContentIndexingMsg.AuditParamDetails()
                {
                    paramMsgId = 1613,
                    paramDatas = new List<string>{ entityName },
                },
                new DM2ContentIndexingMsg.AuditParamDetails()
                {
                    paramMsgId = 1614,
                    paramDatas = new List<string>{ auditMessage },
                }
            };

            new EDiscoveryAudit().Audit(LoggedInUserId, auditParamsDetails, Convert.ToInt32(DM2EntityType.EE), entityId, EDiscoveryAudit.EDiscoveryOperationType.MODIFY);
        }

        /// <summary>
        /// Resolves the analyzer and hands the upload to CAUploadHandler together with the session
        /// user. If CACloudID is not in the list, CACloud is passed as null. The entity id stays a
        /// string here, unlike the other methods.
        /// </summary>
        public DM2ContentIndexingMsg.UploadFileResp uploadFileToCA(List<DM2ContentIndexingDataContract.ContentAnalyzer> CACloudList, int CACloudID, string entityId, string entityKey, bool waitForCopy, byte[] payload)
        {
            DM2ContentIndexingDataContract.ContentAnalyzer cacloud = GetContentAnalyzer(CACloudList, CACloudID);
            return new CAUploadHandler() { CACloud = cacloud, entityID = entityId, entityKey = entityKey, waitForCopy = waitForCopy, userID = LoggedInUserId }.UploadFile(payload);
        }

    }
}
