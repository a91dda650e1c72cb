/*
 * Serves download operations for web requests: restoring every item, listing container items,
 * taking job completion callbacks, reading result metadata and changing a download's options. Each
 * method hands the work to a business or data class and shapes failures into the reply. RestoreAll
 * and GetDownloads put CustomException details into the response's error list and turn any other
 * exception into an HTTP 500 HandlerException. OnDownloadJobCompleted and EditDownload report
 * every exception inside the response. The class has no fields of its own; the session locale and
 * user come from the base handler.
 */
using DM2ContentIndexingDataContract;
using System;
using System.Collections.Generic;
using System.Net;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using CVGuiDataContract;
using DM2WebLib;
using com.pelvevel.biz.restore;
using com.pelvevel.biz.container;
using JobManagerMsg;
using System.Web;
using com.pelvevel.biz.container.type;
using com.pelvevel.biz.search;
using AppMsg;
using System.Security;
using System.Security.Principal;
using DM2WebDB;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public class DM2DownloadHandler : CVWebHandlerBase
    {
        public CVGuiDataContract.StartPowerRestoreResp RestoreAll(DM2ContentIndexingDataContract.RestoreAllReq req)
        {
            StartPowerRestoreResp restoreResp = null;
            try
            {
                restoreResp = new com.pelvevel.biz.restore.RestoreAll().restoreAll(req, null);
            }
            catch (CustomException ex)
            {
                Logger.Write(Severity.ERROR, ex, "RestoreAll", 26);
                // If restoreAll threw, the assignment never happened and restoreResp is still
                // null, so a new response is made to carry the error.
                restoreResp = restoreResp ?? new StartPowerRestoreResp();
                restoreResp.errList = restoreResp.errList ?? new List<ErrorInfo>();
                restoreResp.errList.Add(new ErrorInfo
                {
                    errorCode = (uint)ex.ErrorCode,
                    errorString = ex.Message
                });
            }
            catch (Exception ex)
            {
                // Exceptions other than CustomException do not go into errList; they reach the
                // caller as an HTTP 500 that keeps the original exception as its inner cause.
                throw new HandlerException(HttpStatusCode.InternalServerError,
                    "Exception occurred while processing the request.", ex, "RestoreAll", 32);
            }
            return restoreResp;
        }

        public DM2ContentIndexingDataContract.GetContainerItemResp GetDownloads(DM2ContentIndexingDataContract.GetContainerItemReq req)
        {
            GetContainerItemResp values = null;
            try
            {
                // Failures follow the same split as RestoreAll: a CustomException becomes an entry
                // in the response's error list, and anything else becomes an HTTP 500.
                values = new ContainerManagement().GetItems(req);
            }
            catch (CustomException e)
            {
                Logger.Write(Severity.ERROR, e, "GetDownloads", 46);
                values = values ?? new GetContainerItemResp();
                // A newly built response has no error list, so one is created before the error is
                // added.
                values.errList = values.errList ?? new List<DM2ContentIndexingDataContract.Error>();
                values.errList.Add(new DM2ContentIndexingDataContract.Error
                {
                    errorCode = e.ErrorCode,
                    errLogMessage = e.Message
                });
            }
            catch (Exception ex)
            {
                throw new HandlerException(HttpStatusCode.InternalServerError, 
                    "Exception occurred while processing the request.", ex, "GetDownloads", 52);
            }
            return values;
        }

        public JobManagerMsg.GenericResp OnDownloadJobCompleted(JobManagerMsg.JobCompletionCallbackMsg callbackMsg)
        {
            // The response is built before the call so the catch block has an object to add errors
            // to; if the callback processing throws, this empty response goes back with only the
            // error entry.
            JobManagerMsg.GenericResp result = new JobManagerMsg.GenericResp();
            try
            {
                result = DownloadManager.OnDownloadJobComplete(callbackMsg, base.WebSessionLocale.localeId);
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.ERROR, ex, "OnDownloadJobCompleted", 66);
                result.errList = result.errList ?? new List<JobManagerMsg.Error>();
                result.errList.Add(new JobManagerMsg.Error
                {
                    errorCode = ex is CustomException ? ((CustomException)ex).ErrorCode : COMMON_ERROR_CODES.UNKNOWN_EXCEPTION,
                    errLogMessage = ex.Message
                });
            }
            return result;
        }

        public DM2ContentIndexingDataContract.GResultItems GetDataContractResultItemsMetaData(DM2ContentIndexingDataContract.GetResultItemsMetaDataReq req)
        {
            SearchUtils searchUtils = new SearchUtils();
            // Nothing is caught here, so any exception from the search utility goes straight to
            // the caller.
            return searchUtils.GetDataContractResultItemsMetaData(req);
        }

        public AppMsg.GenericResp EditDownload(string downloadId, DM2ContentIndexingDataContract.EditDownloadReq req)
        {
            AppMsg.GenericResp genericResp = new AppMsg.GenericResp();
            try
            {
                // This check throws inside the try, so the caller gets INVALID_INPUT in the
                // response and not an exception.
                if ((string.IsNullOrEmpty(downloadId)) || (req == null))
                {
                    throw new CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Req or DownloadId is null");
                }

                dmDownload dmDownload = new dmDownload();
                int? containerId = req?.downloadContainer?.containerId;
                // A container id of 0 counts as unset, just like null, so the lookup falls back to
                // the container GUID when one is given.
                if (containerId == null || containerId == 0)
                {
                    if (!string.IsNullOrEmpty(req.downloadContainer?.containerGuid))
                    {
                        containerId = new dmContainer().GetContainerId(req.downloadContainer.containerGuid);
                    }
                }

                // This is the last fallback: the download set's own container. For example, a
                // request with containerId 0 and no GUID resolves through
                // GetDownloadsetContainerId(downloadId).
                containerId = (containerId == null || containerId == 0) ? dmDownload.GetDownloadsetContainerId(downloadId) : containerId;
                if (containerId == null || containerId == 0)
                {
                    throw new CustomException(4503, $"Unable to get containerId for download [{downloadId}]");
                }

                // The session user must hold Edit access on the resolved container; the cast is
                // safe because null and 0 were rejected just above.
                if (!new DownLoadSet().CheckForDownLoadAccess(base.WebSessionUser.userGUID, (int)containerId, dmContainer.Container_Access.Edit))
                {
                    throw new CustomException(4003, string.Format("User [{0}] does not have Edit previllage on the download set [{1}]", base.WebSessionUser.userName, containerId));
                }

                // The request options are serialized into one string, which is then stored against
                // the download id.
                string options = ComplianceDownloadManager.BuildDownloadOptions(req.options);

                dmDownload.InsertDownloadOptions(downloadId, options);
            }
            catch (Exception exception)
            {
                Logger.Write(Severity.ERROR, exception, "EditDownload", 113);
                // On success errorCode and errorMessage keep their defaults; on failure a
                // CustomException supplies its code and any other exception maps to
                // UNKNOWN_EXCEPTION.
                genericResp.errorCode = exception is CustomException ? (exception as CustomException).ErrorCode : COMMON_ERROR_CODES.UNKNOWN_EXCEPTION;
                genericResp.errorMessage = exception.Message;
            }
            return genericResp;
        }
    }
}
