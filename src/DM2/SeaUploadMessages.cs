/*
 * Offers two upload entry points that pass bytes to an SEDSUploadHandler. SimpleUploadToDatasource
 * reads the file name, size, modified time and EOF flag from request headers. It then picks a
 * request type from the upload type and the restart or resume inputs, and builds either an encoded
 * upload request or a resume id. It wraps that with the payload through CreateUploadMessageChunk
 * and maps the handler's error codes to HTTP statuses. UploadToDataSource passes a non-empty
 * payload straight to the handler. The constructor captures the session service and the logged-in
 * user once for each instance.
 */
using System;
using System.Collections.Specialized;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using GALLANIX.WebServer.Services;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebLib;
using System.Net;
using XmlManagedMsg;
using System.Data.Common;
using GALLANIX.WebServer.Handlers.Edge;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public class SeaUploadMessages : CVWebHandlerDrive
    {
        IWebSessionInfoService webSessionInfo;
        int LoggedInUserId;
        string LoggedUserGuid;
        /// <summary>
        /// Copies the session parameters into a new collection. Assigning by key means a repeated
        /// key keeps its last value, and the cast throws if a value is not a string.
        /// </summary>
        protected NameValueCollection GetQueryParameters()
        {
            var Parameters = new NameValueCollection();
            foreach (var item in webSessionInfo.Parameters)
            {
                Parameters[item.Key] = Convert.ToString((string)item.Value);

            }
            return Parameters;
        }

        SeaCommonImpl commonImpl = new SeaCommonImpl();
        public SeaUploadMessages()
        {
            webSessionInfo = GetService<IWebSessionInfoService>();
            LoggedInUserId = WebSessionUser.userId;
            LoggedUserGuid = WebSessionUser.userGUID;
        }

        /// <summary>
        /// Uplaods a single file in piped mode
        /// </summary>
        /// <param name="datasourceIdStr"></param>
        /// <param name="type"></param>
        /// <param name="requestId"></param>
        /// <param name="forceRestart"></param>
        /// <param name="waitForCopy"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public DM2ContentIndexingMsg.UploadFileResp SimpleUploadToDatasource(string datasourceIdStr, string type, string requestId, string forceRestart, bool waitForCopy, byte[] payload)
        {
            UploadFileResp resp = new UploadFileResp();
            // Whatever code and description hold at the end overwrite resp's error fields, so a
            // successful upload returns errorCode 200 with an empty errorString.
            var code = HttpStatusCode.OK;
            var description = string.Empty;
            try
            {
                DM2ContentIndexingMsg.UploadFileReq uploadRequest = new DM2ContentIndexingMsg.UploadFileReq();
                var userId = LoggedInUserId;

                // Header - FileName
                var fileName = webSessionInfo.GetWebRequestHeaderValue("FileName");

                // Header - FileSize
                var fileSizeHeader = webSessionInfo.GetWebRequestHeaderValue("FileSize");

                // Header - FileModifiedtime
                var fileModifiedTimeHeader = webSessionInfo.GetWebRequestHeaderValue("FileModifiedtime");

                // Header - FileEOF
                var isEOFStr = webSessionInfo.GetWebRequestHeaderValue("FileEOF");

                // Content Type
                var contentType = webSessionInfo.GetWebRequestHeaderValue("Content-Type");

                string guid = string.Empty; ;

                long fileSize = 0;
                int modifiedTime = 0;
                int datasourceId = 0;
                byte isEOF = 0;
                uint requestType = 1;    // default is single file stream
                
                byte[] reqBytes = null;

                // A failed parse leaves the value at 0. Missing headers therefore give size 0,
                // time 0 and EOF 0 without an error here. A datasourceId of 0 later fails in the
                // handler's lookup.
                byte.TryParse(isEOFStr, out isEOF);
                long.TryParse(fileSizeHeader, out fileSize);
                int.TryParse(fileModifiedTimeHeader, out modifiedTime);

                int.TryParse(datasourceIdStr, out datasourceId);
                bool IsFullFile = "fullFile".Equals(type, StringComparison.CurrentCultureIgnoreCase);
                SEDSUploadHandler handler = new SEDSUploadHandler();
                Logger.Write(Severity.Error, string.Format("Request received for datasourceId [{0}] and file [{1}] with size [{2}] and modifiedTime [{3}] with type [{4}] requestId [{5}] eof [{6}] forceRestart [{7}] content Type [{8}]",
                    datasourceIdStr,fileName,fileSizeHeader,fileModifiedTimeHeader,type,requestId,isEOF,forceRestart,contentType), "SimpleUploadToDatasource",
                    97);
                // Request types: fullFile gives 1, or 3 when forceRestart is "true" in any case.
                // chunkedFile gives 1 without a requestId and 2 with one. Any other type gets a
                // 400. For example, type "ChunkedFile" with requestId "abc" gives 2.
                if (IsFullFile)
                {
                    // A full-file upload is always marked as the final chunk, whatever the FileEOF
                    // header says.
                    isEOF = 1;
                    if (!string.IsNullOrEmpty(forceRestart) && "true".Equals(forceRestart, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Start a fresh request of type restart. 
                        requestType = 3;
                    }
                }
                else if ("chunkedFile".Equals(type, StringComparison.CurrentCultureIgnoreCase))
                {
                    //request contains folder information. 
                    if (!string.IsNullOrEmpty(requestId))
                    {
                        requestType = 2;    // resume
                    }
                }
                else
                {
                    code = HttpStatusCode.BadRequest;
                    description = "Unupported upload type.";
                    WebOperationContext.Current.OutgoingResponse.StatusCode = code;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = description;
                    Logger.Write(Severity.Error, description, "SimpleUploadToDatasource", 124);
                    resp.errorCode = (int)code;
                    resp.errorString = description;
                    return resp;
                }
                // New and restarted requests encode a full upload request that carries the header
                // file name. A resumed request sends only the requestId bytes and leaves the
                // handler's datasourceId and waitForCopy at their defaults, so no copy wait
                // happens on resume.
                if (requestType == 1 || requestType == 3)
                {
                    uploadRequest.destEntity = new GenericEntity();
                    uploadRequest.destEntity._type_ = EntityType.SE_DATASOURCE;
                    uploadRequest.fileContent = new FileData();
                    uploadRequest.fileContent.fileSize = fileSize;
                    uploadRequest.fileContent.fileName = fileName;
                    uploadRequest.fileMetaData = new AppMsg.FileMetaData();
                    uploadRequest.fileMetaData.modifiedTime = modifiedTime;
                    uploadRequest.fileMetaData.dataType = 1;   //Volume type
                    var reqXml = XMLEncoder.encode(uploadRequest);
                    reqBytes = Encoding.ASCII.GetBytes(reqXml);
                    handler.datasourceId = datasourceId;
                    handler.waitForCopy = waitForCopy;

                }
                else if (requestType == 2)
                {
                    //Request contains caching work id to resume the request
                    //work id is sent in requestId field
                    reqBytes = Encoding.ASCII.GetBytes(requestId);
                }

                // A null result means the message could not be built, and it is reported as 500.
                var requestBytes = CreateUploadMessageChunk(IsFullFile, reqBytes, fileSize, requestType, isEOF, payload, false);
                if (requestBytes == null)
                {
                    code = HttpStatusCode.InternalServerError;
                    description = "Failed to create the upload message.";
                    WebOperationContext.Current.OutgoingResponse.StatusCode = code;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = description;
                    resp.errorCode = (int)code;
                    resp.errorString = description;
                    return resp;
                }
                handler.localeId = (uint)WebSessionLocale.localeId;
                // The handler's response replaces resp, but its errorCode and errorString are
                // overwritten at the end by the HTTP code and description.
                resp = handler.UploadFile(requestBytes);
                // Handler codes map to HTTP statuses: 2002 gives 409, 2003 gives 403, 412 stays
                // 412, and anything else gives 500. For example, a handler code of 2002 reaches
                // the caller as errorCode 409.
                if (resp.errorCode > 0)
                {
                    //Create siutable HTTPstatuscode based on the error codes and write in outgoingResponse
                    switch (resp.errorCode)
                    {
                        // 2002 = No Disk space on the virtual drive
                        case 2002:
                            code = HttpStatusCode.Conflict;
                            break;
                        // Permission error
                        case 2003:
                            code = HttpStatusCode.Forbidden;
                            break;
                        // Concurrently modified
                        // 412-PreconditionFailed
                        case (int)HttpStatusCode.PreconditionFailed:
                            code = HttpStatusCode.PreconditionFailed;
                            break;
                        default:
                            code = HttpStatusCode.InternalServerError;
                            break;


                    }
                    WebOperationContext.Current.OutgoingResponse.StatusCode = code;
                    WebOperationContext.Current.OutgoingResponse.StatusDescription = resp.errorString;

                    description = resp.errorString;

                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from the handler, reaches the caller only as this
                // generic message with 500. The details go to the log.
                code = HttpStatusCode.InternalServerError;
                description = "Exception occurred when processing the request.";
                Logger.Write(Severity.Error, ex, "SimpleUploadToDatasource", 193);

                WebOperationContext.Current.OutgoingResponse.StatusCode = code;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = description;
                Logger.Write(Severity.Error, description, "SimpleUploadToDatasource", 196);
            }

            // Runs on every path that does not return early, so the caller's errorCode is always
            // an HTTP status rather than the handler's own code.
            resp.errorCode = (int)code;
            resp.errorString = description;
            return resp;
        }

        /// <summary>
        /// Upload file to datasource in full file mode
        /// </summary>
        /// <param name="datasourceIdStr"></param>
        /// <param name="waitForCopy"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public DM2ContentIndexingMsg.UploadFileResp UploadToDataSource(string datasourceIdStr, bool waitForCopy, byte[] payload)
        {
            {
                // The payload is passed through as it is, so it has to be a complete upload
                // message already. No headers are read, and handler errors come back without the
                // HTTP status mapping used above.
                Logger.Write(Severity.Information, "UploadToDataSource - request received!", "UploadToDataSource", 209);

                if (payload == null || payload.Length == 0)
                {
                    // An empty or null payload throws INVALID_INPUT instead of returning an error
                    // response.
                    throw new DM2WebLib.CustomException(COMMON_ERROR_CODES.INVALID_INPUT, "Upload data is empty");
                }

                int id = 0;
                // A non-numeric id becomes 0, which the handler reports as an unavailable
                // datasource with error 10628.
                int.TryParse(datasourceIdStr, out id);
                SEDSUploadHandler handler = new SEDSUploadHandler();
                handler.datasourceId = id;
                handler.waitForCopy = waitForCopy;
                handler.localeId = (uint)WebSessionLocale.localeId;
                return handler.UploadFile(payload);
            }

        }
    }
}
