/*
 * Ties an upload to a search datasource and can hold the response until the file reaches its
 * destination. GetEntityInfoFromRequest checks that the datasource belongs to the current user and
 * gets its upload path. It rejects file names that would step outside that path, then fills in the
 * destination client, path and entity on the request. CanUserUpload always allows the upload.
 * After the base post-upload step succeeds, doPostUploadAction can poll the upload cache record
 * every ten seconds until the copy reports failure, completion or an unknown state, or the retry
 * budget runs out. Callers set datasourceId and waitForCopy before calling UploadFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using GALLANIX.WebServer.Services;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.sea;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public class SEDSUploadHandler : UploadHandlerBase
    {
        /// <summary>
        /// Datasource to upload into. Values of 0 or below skip the lookup and fail with error
        /// 10628.
        /// </summary>
        public int datasourceId { get; set; }
        /// <summary>
        /// When true, doPostUploadAction blocks while it polls the copy status instead of returning
        /// right after the base step.
        /// </summary>
        public bool waitForCopy { get; set; }

        /// <summary>
        /// Returns true only from the success branch. Every error branch and any caught exception
        /// falls through to the final log and returns false. Entity types other than SE_DATASOURCE
        /// also return false, without setting an error code.
        /// </summary>
        protected override bool GetEntityInfoFromRequest()
        {
            try
            {
                if (this.UploadRequest.destEntity._type_ == CvEntitiesMsg.EntityType.SE_DATASOURCE)
                {
                    DatasourceHandler handler = new DatasourceHandler();
                    // A non-positive id leaves info null, so the check below reports the
                    // datasource as unavailable for this user.
                    DataSourceInfo info = (this.datasourceId <= 0) ? null : handler.GetDataSourceInfo(this.UserId, this.datasourceId);
                    // The returned id must equal the requested one. A mismatch is handled the same
                    // way as a missing datasource.
                    if (((this.datasourceId > 0) && (info != null)) && (info.dataSourceId == this.datasourceId))
                    {
                        DM2ContentIndexingMsg.SEGetUploadInfoResp resp = handler.GetUploadInfoPath(this.UserId, info.cloudID, this.datasourceId, false);
                        // An error code above zero or a blank upload path both count as failure.
                        // The error's own log message is used as the response text when it has
                        // one.
                        if (((resp.error != null) && (resp.error.errorCode > 0)) || string.IsNullOrWhiteSpace(resp.uploadPath))
                        {
                            base.ErrorCode = 10666;
                            base.ErrorString = base.UploadResponse.errorString = ((resp.error != null) && !string.IsNullOrWhiteSpace(resp.error.errLogMessage)) ? resp.error.errLogMessage : "Failed to get the upload path info.";
                            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                            WebOperationContext.Current.OutgoingResponse.StatusDescription = base.ErrorString;
                            base.Logger.Write(Severity.Error, base.ErrorString, "GetEntityInfoFromRequest", 0x44);
                        }
                        else if (this.UploadRequest.fileContent != null && !IsWithinUploadPath(this.UploadRequest.fileContent.fileName))
                        {
                            // The file name is only checked once the upload path is known. An
                            // absolute or parent-relative name is rejected with 400 before any
                            // destination is set on the request.
                            base.ErrorCode = (int)HttpStatusCode.BadRequest;
                            base.ErrorString = base.UploadResponse.errorString = "Invalid file name in the upload request.";
                            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                            WebOperationContext.Current.OutgoingResponse.StatusDescription = base.ErrorString;
                            base.Logger.Write(Severity.Error, base.ErrorString, "GetEntityInfoFromRequest", 0x44);
                        }
                        else
                        {
                            // The first server returned for the datasource's cloud supplies the
                            // client id. When there are no servers the id stays 0, and the upload
                            // still goes ahead.
                            List<CIServer> list = com.pelvevel.biz.common.AnalyticsEngineImpl.GetServers(info.cloudID);
                            int clientId = ((list != null) && (list.Count > 0)) ? list[0].clientId : 0;
                            base.Logger.Write(Severity.Verbose, string.Format("Info populated. Upload Path [{0}], cloudId [{1}], ClientId [{2}] for datasource [{3}]", new object[] { resp.uploadPath, info.cloudID, clientId, this.datasourceId }), "GetEntityInfoFromRequest", 0x4c);
                            this.UploadRequest.destEntity.clientId = clientId;
                            this.UploadRequest.destFilePath = resp.uploadPath;
                            base.skipAclBasedUpload = true;
                            this.EntityType = (int)this.UploadRequest.destEntity._type_;
                            // EntityId comes from the client id chosen above, not from the
                            // datasource id.
                            this.EntityId = this.UploadRequest.destEntity.clientId;
                            return true;
                        }
                    }
                    else
                    {
                        // Reached when the id is non-positive, the lookup returned nothing, or the
                        // ids differ. The response status is 412.
                        base.ErrorCode = 10628;
                        base.ErrorString = string.Format("Requested datasource [{0}] information is not available for the current user [{1}].", this.datasourceId, this.UserId);
                        WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.PreconditionFailed;
                        WebOperationContext.Current.OutgoingResponse.StatusDescription = base.ErrorString;
                        base.Logger.Write(Severity.Error, base.ErrorString, "GetEntityInfoFromRequest", 53);
                    }
                }
            }
            catch (Exception exception)
            {
                base.Logger.Write(Severity.Error, "UploadFile - Failed to get entity info from request.", "GetEntityInfoFromRequest", 90);
                base.Logger.Write(Severity.Error, exception, "GetEntityInfoFromRequest", 0x5b);
            }
            // Every failure path reaches this line, so this message is also logged for datasource
            // errors, not only for other entity types.
            base.Logger.Write(Severity.Error, "Failed to get entity info from request for non client entity type.", "GetEntityInfoFromRequest", 0x5e);
            return false;
        }

        protected override bool CanUserUpload()
        {
            return true;
        }

        /// <summary>
        /// Null or empty names pass. Names that start with a slash or backslash, or that contain a
        /// colon, fail. Otherwise the name is split on both separators, and it fails if any segment
        /// trims to "..". For example, "a/../b" fails, while "a/..b/c" and "dir\\file.txt" pass.
        /// </summary>
        private static bool IsWithinUploadPath(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return true;
            }
            if (fileName.StartsWith("/") || fileName.StartsWith("\\") || fileName.Contains(":"))
            {
                return false;
            }
            return !fileName.Split('/', '\\').Any(segment => segment.Trim() == "..");
        }

        /// <summary>
        /// Returns false whenever the base step fails. Without waitForCopy, success is reported as
        /// soon as the base step succeeds, and fileGUID holds the base DestPath.
        /// </summary>
        protected override bool doPostUploadAction()
        {
            bool ret = false;
            if (base.doPostUploadAction())
            {
                this.UploadResponse.fileGUID = base.DestPath;
               
                ret = true;
                
                if (this.waitForCopy)
                {
                    Logger.Write(Severity.Verbose, "Performing post opertion , waitForCopy is enabled ", "doPostUploadAction", 121);
                    bool cont = false;
                    //adding logic to retry file copy on failed attempt
                    int retryCount = -1;
                    // retryCount starts at -1. It is loaded from XM_DM_COPY_RETRY_COUNT the first
                    // time a copying or scheduled flag is seen, so the budget counts only waiting
                    // rounds.
                    bool retryCountUpdated = false;
                    do
                    {
                        // Reset each round, so only the copying or scheduled branch with budget
                        // left keeps the loop running.
                        cont = false;
                        int AppId = 0, clientId = 0, flags = 0;
                        string destPath = null, machGUID = null;
                        long fileSize = 0, modTime = 0;
                        // Each round rereads this request's cache record. Its flags field holds
                        // the copy-state bits tested below.
                        base.dmSyncUploadDb.GetCacheInfo(base.RequestId, ref AppId, ref clientId, ref destPath, ref machGUID, ref fileSize, ref modTime, ref flags);

                        if (!string.IsNullOrWhiteSpace(destPath))
                        {// a valid destPath means that copy has been initiated, wait for file to complete on sending machine
                            // Overwrites fileGUID with the cached destination path, which can
                            // differ from the DestPath set earlier.
                            this.UploadResponse.fileGUID = destPath;
                            int result = flags;
                            #region waitLogic 
                            //wait for copy logic
                            bool wait = false;
                            // The tests run in priority order: abort or failure bits first, then
                            // copying or scheduled, then copied. For example, flags that hold both
                            // COPYING and COPIED keep waiting.
                            if ((result & XM_DM_Fs_Write_Flag.XM_DM_FS_ABORT_COPY) == XM_DM_Fs_Write_Flag.XM_DM_FS_ABORT_COPY
                            || (result & XM_DM_Fs_Write_Flag.XM_DM_FS_COPY_FAILED) == XM_DM_Fs_Write_Flag.XM_DM_FS_COPY_FAILED)
                            {
                                // cases when we fail.. set ErrorCode & Reason
                                cont = false;
                                base.ErrorCode = 500;
                                base.ErrorString = "File couldnt be copied to destination place. RequestID : " + base.RequestId + " failed with flag " + result.ToString();
                                Logger.Write(Severity.Debug, $"Retry Count enabled. flag : [{result}], retryCount : [{retryCount}], RequestId : [{base.RequestId}]", "doPostUploadAction", 163);
                            }
                            else if ((result & XM_DM_Fs_Write_Flag.XM_DM_FS_COPYING) == XM_DM_Fs_Write_Flag.XM_DM_FS_COPYING
                            ||         (result & XM_DM_Fs_Write_Flag.XM_DM_FS_SCHEDULED) == XM_DM_Fs_Write_Flag.XM_DM_FS_SCHEDULED)
                            {
                                // cases when we wait .. keep "wait = true"
                                if (!retryCountUpdated) {
                                    retryCountUpdated = true;
                                    retryCount = XM_DM_FS_Copy.XM_DM_COPY_RETRY_COUNT;
                                }
                                // With a budget of N, at most N waiting rounds happen. If the
                                // state is still copying or scheduled when the budget reaches 0,
                                // the loop ends with error 500.
                                if (retryCount > 0)
                                {
                                    Logger.Write(Severity.Debug, $"Retry Count enabled. flag : [{result}], retryCount : [{retryCount}], RequestId : [{base.RequestId}]", "doPostUploadAction", 176);
                                    cont = true;
                                    retryCount--;
                                    wait = true;
                                }
                                else {
                                    base.ErrorCode = 500;
                                    base.ErrorString = "File couldnt be copied to destination place. RequestID : " + base.RequestId + " failed with flag " + result.ToString();
                                }

                            }
                            else if ((result & XM_DM_Fs_Write_Flag.XM_DM_FS_COPIED) == XM_DM_Fs_Write_Flag.XM_DM_FS_COPIED)
                            {
                                // cases when we pass .. 
                                wait = true;
                                // A completed copy still sleeps once for ten seconds, then leaves
                                // the loop without an error.
                                cont = false;
                            }
                            else
                            {
                                // no need to wait because of one of the following cases - flag is blank, something new came up , etc is encountered - default false;
                                cont = false;
                            }

                            // Only rounds that set wait pause. Failure, unknown flags and a blank
                            // destination path end the loop at once.
                            if (wait)
                            {
                                //staggers check for file to complete on sending machine on repitetive loop for caching file
                                System.Threading.Thread.Sleep(10 * 1000);
                            }
                            #endregion


                        }
                        else
                        {//assumes that task may have been completed, since this is the final status check ( so maybe delete from caching table)
                            // A blank destination path ends the loop with no error set, so the
                            // upload is reported as successful.
                            Logger.Write(Severity.Debug, $"Status not returned, assuming file got copied to destination machine", "doPostUploadAction", 210);
                        }

                    } while (cont);
                    // The result depends only on ErrorCode: any positive value makes the method
                    // return false, even though the base step succeeded.
                    if (base.ErrorCode > 0)
                    {
                        Logger.Write(Severity.Debug, $"Some error during processing, returning error. Code [{base.ErrorCode}], message [{base.ErrorString}]", "doPostUploadAction", 216);
                        ret = false;
                    }
                    else
                    {//we assume it is complete due to no terminal error
                        ret = true;
                    }
                }






            }

            return ret;
        }
    }
}
