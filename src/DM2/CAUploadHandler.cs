using CvEntitiesMsg;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using ContentAnalyzer = DM2ContentIndexingDataContract.ContentAnalyzer;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using GALLANIX.WebServer.Handlers.DM2;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.DM2
{

    /// <summary>
    /// Upload handler that sends a file to a content analyzer's training upload location. When
    /// waitForCopy is set, it also polls the copy status before it answers.
    /// </summary>
    public class CAUploadHandler : UploadHandlerBase
    {
        public ContentAnalyzer CACloud { get; set; }
        public bool waitForCopy { get; set; }
        public string entityKey { get; set; }
        public string entityID { get; set; }
        public int userID { get; set; }

        /// <summary>
        /// Every read of this property runs a tppm setup and a blocking HTTP GET, so read it once
        /// per request.
        /// </summary>
        private string GetUploadPath
        {
            get
            {
                SetupCATppmHelper caHelper = new SetupCATppmHelper();

                string caHost = caHelper.GetCAUrl(CACloud.caUrl, CACloud.clientId);
                // used to do setup for checking our ac will be put into session
                string tppmName = caHelper.SetupCATppm(CACloud, userID);

                // Example: entityKey k and entityID 12 give
                // {caHost}/CvContentPreviewGenApp/rest/messagequeue/upload/getinfo/k/12.
                string uploadPath = string.Format(caHost + "/CvContentPreviewGenApp/rest/messagequeue/upload/getinfo/{0}/{1}", entityKey, entityID);

                // clientName must be the name SetupCATppm returned, so that call has to run first.
                HttpUtil.HttpResp resp = HttpUtil.HttpGet(new HttpUtil.HttpReq()
                {
                    inputUrl = uploadPath,
                    timeOut = dmConf.getCIPreviewTimeoutInMS(),
                    clientName = tppmName,
                    networkClientType = NetworkClientType.Continuous
                });

                JObject json = string.IsNullOrWhiteSpace(resp.responseString) ? null : JObject.Parse(resp.responseString);
                // A body without a "response" key yields an empty upload path.
                string uploadLocation = (json["response"] != null ? (string)json["response"] : string.Empty);
                Logger.Write(Severity.Debug, $"Training dataset upload location [{uploadLocation}]", "GetUploadPath");
                return uploadLocation;
            }
        }

        /// <summary>
        /// Accepts only SEARe destinations. Every other type, and any failure while fetching the
        /// upload path, returns false. On success the destination client becomes the analyzer's
        /// clientId and ACL-based upload checks are skipped.
        /// </summary>
        protected override bool GetEntityInfoFromRequest()
        {
            try
            {
                if (this.UploadRequest.destEntity._type_ == CvEntitiesMsg.EntityType.SEARe)
                {
                    this.UploadRequest.destEntity.clientId = CACloud.clientId;
                    this.UploadRequest.destFilePath = GetUploadPath;
                    this.EntityType = (int)this.UploadRequest.destEntity._type_;
                    this.EntityId = CACloud.clientId;
                    this.skipAclBasedUpload = true;
                    return true;  //  with this, deviceID will be considered as upload client id 
                }
            }
            catch(Exception ex)
            {
                Logger.Write(Severity.Info, "UploadFile - Failed to get entity info from request.", "GetEntityInfoFromRequest");
                Logger.Write(Severity.Info, ex, "GetEntityInfoFromRequest");
            }
            return false;
        }

        /// <summary>
        /// Every user may upload here; the destination check is in GetEntityInfoFromRequest.
        /// </summary>
        protected override bool CanUserUpload()
        {
            return true;
        }

        /// <summary>
        /// Runs the base post-upload step first. Without waitForCopy, success depends only on that
        /// step.
        /// </summary>
        protected override bool doPostUploadAction()
        {
            bool success = false;

            if (base.doPostUploadAction())
            {
                // Default result. It is replaced at 106 whenever the cache returns a path.
                base.UploadResponse.fileGUID = this.DestPath;
                success = true; //  if dest path valid, return true..  
                if (waitForCopy == true) //  if true then poll for dm2 for copy complete status, else just break off and let the copy progress and asynch cleanup
                {
                    Logger.Write(Severity.Info, "Performing post opertion , waitForCopy is enabled ", "doPostUploadAction");
                    bool poll = false;
                    // Stays -1 until the first bit-1 status. initialCheck stops later passes from
                    // reloading it, so they keep counting down.
                    int retryCount = -1;
                    bool initialCheck = false;
                    
                    do
                    {
                        poll = false;
                        int flag = 0;
                        long uploadedBytes = 0, operationStart = 0;
                        int totalPass = 0, completedPass = 0;
                        string path = null;

                        //  this will even update requestId table
                        this.dmSyncUploadDb.GetCacheInfo(this.RequestId, out flag, out totalPass, out path, out completedPass, out uploadedBytes, out operationStart, out this.ClientId);

                        if (!string.IsNullOrWhiteSpace(path))
                        {
                            base.UploadResponse.fileGUID = path;
                            bool shouldWait = false;
                            // Bit 4 alone decides this branch, and it is tested before bit 1. So
                            // flag 4 or 5 fails at once, with no wait and no retry.
                            if ((flag & (1 | 4)) == (1 | 4) || (flag & (4)) == (4)) //  for backup copy with dest machine not found or user dont have right accessing it
                            {
                                poll = false;
                                base.ErrorCode = (int)DM2.CVDM2ErrCode.FILE_WRITE_ERROR; // set it to file write error, since windows dont return proper eror code all the time and just sites as general error
                                this.ErrorString = "File couldnt be copied to destination place. RequestID : " + this.RequestId + " failed with flag " + flag.ToString();  //   pick this message on client side and dispose  
                                Logger.Write(Severity.Info, string.Format("Retry Count enabled. flag : [{0}], retryCount : [{1}], RequestId : [{2}]", flag, retryCount, RequestId));
                            }
                            else if ((flag & (2 | 1)) == (2 | 1) || (flag & (1)) == (1)) //  for backup copy with no copy complete executed, always wait till basic backup copy completed
                            {
                                // Reached when bit 1 is set and bit 4 is clear, as with flag 1 or
                                // 3. The retry budget is loaded only on the first such pass, so a
                                // budget of N allows at most N sleeps here before the upload
                                // fails.
                                if (initialCheck == false)
                                {
                                    retryCount = XM_DM_FS_Copy.XM_DM_COPY_RETRY_COUNT; //  retry atm length
                                    initialCheck = true;
                                }

                                if (retryCount > 0)
                                {
                                    Logger.Write(Severity.Info, string.Format("Retry Count enabled. flag : [{0}], retryCount : [{1}], RequestId : [{2}]", flag, retryCount, RequestId));
                                    poll = true;
                                    retryCount = retryCount - 1;
                                    shouldWait = true;
                                }
                                else
                                {
                                    base.ErrorCode = (int)DM2.CVDM2ErrCode.FILE_WRITE_ERROR; // set it to file write error, since windows dont return proper eror code all the time and just sites as general error
                                    this.ErrorString = "File couldnt be copied to destination place. RequestID : " + this.RequestId + " failed with flag " + flag.ToString();  //   pick this message on client side and dispose  
                                }
                            }
                            else if ((flag & 2) == 2) //  for backup copy with complete 
                            {
                                // Bit 2 without bits 1 and 4 (flag 2) keeps polling with no retry
                                // limit. The loop ends only when the stored flag changes.
                                shouldWait = true;
                                poll = true;
                            }
                            else
                            {
                                // A flag without bits 1, 2 and 4, such as 0, ends the loop with no
                                // error.
                                poll = false;
                            }

                            if (shouldWait)
                            {
                                // Each pass blocks the request thread for 10 s. A budget of 6
                                // holds the response for at least a minute before
                                // FILE_WRITE_ERROR.
                                Thread.Sleep(10000);
                            }
                        }
                        else
                        {
                            Logger.Write(Severity.Info, "Status not returned, assuming file got copied to destination machine");
                        }

                    } while (poll);

                    // Any error code above zero fails the upload, including one left by the base
                    // class.
                    if (base.ErrorCode > 0)
                    {
                        Logger.Write(Severity.Info, $"Some error during processing, returning error. Code [{base.ErrorCode}], message [{base.ErrorString}]");
                        success = false;
                    }
                    else
                    {
                        // update the last upload time of the classifier
                        int numericEntityID = 0;
                        try
                        {
                            // A non-numeric entityID leaves 0, and that 0 is what GetEntity
                            // receives.
                            int.TryParse(this.entityID, out numericEntityID);

                            // NOTE : caller of this api needs CV_COMPLIANCE_VIEWER_ACCESS permission to invoke this api
                            DM2ContentIndexingMsg.EntityDetails entityDetails = AuthenticatedAppHelper.SAppHelper.DataSourceHandler.GetEntity(userID, numericEntityID).entityDetails[0];
                            // Unix seconds, UTC.
                            entityDetails.entityXML.classifierDetails.lastUploadTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                            int ret = 0;
                            string errMsg = null;
                            AuthenticatedAppHelper.SAppHelper.DataSourceHandler.UpdateEntityById(userID, entityDetails.entityId, entityDetails, 0, ref ret, ref errMsg);
                        }
                        catch(Exception ex)
                        {
                            Logger.Write(Severity.Info, "Unable to update last upload time for the classfier. entityId [" + entityID + "] message [" + ex.Message + "]");
                        }

                        // all good return true
                        success = true;
                    }

                }

            }


            return success;
        }
    }
}
