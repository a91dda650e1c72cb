// Stand-in for the web server's upload engine: reads an upload message, stages its chunks in a cache folder and moves the whole file to its destination.
using System;
using System.IO;
using System.Text;
using DM2ContentIndexingMsg;
using DM2WebDB;
using GALLANIX.WebServer.Services;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers
{
    public abstract partial class UploadHandlerBase : CVWebHandlerBase
    {
        public int ClientId;

        public uint localeId { get; set; }

        protected UploadFileReq UploadRequest { get; private set; }
        protected UploadFileResp UploadResponse { get; } = new UploadFileResp();
        protected int ErrorCode { get; set; }
        protected string ErrorString { get; set; }
        protected bool skipAclBasedUpload { get; set; }
        protected int EntityType { get; set; }
        protected int EntityId { get; set; }
        protected string FileName { get; private set; }
        protected int UserId { get; private set; }
        protected string UserGUID { get; private set; }
        protected string DestPath { get; private set; }
        protected long RequestId { get; private set; }
        protected string directorySeparator { get { return Path.DirectorySeparatorChar.ToString(); } }
        protected dmSyncUploadDb dmSyncUploadDb { get; } = new dmSyncUploadDb();

        protected abstract bool GetEntityInfoFromRequest();

        protected abstract bool CanUserUpload();

        /// <summary>The folder where the request's chunks are staged: [restore folder]/SyncUploadCache/[user GUID]/[request id].</summary>
        protected virtual string CreateCacheBasePath()
        {
            string path = Path.Combine(Edge.Helpers.ConfigurationHelper.GetRestoreFolderPath(), "SyncUploadCache", UserGUID ?? string.Empty, RequestId.ToString());
            Directory.CreateDirectory(path);
            return path;
        }

        protected virtual bool doPostUploadAction()
        {
            return ErrorCode == 0 && File.Exists(DestPath);
        }

        /// <summary>
        /// Takes one upload message (UploadMessage framing): a new request (type 1, 3 restart) carries the UploadFileReq XML,
        /// a resumed one (type 2) the request id of the first chunk. The payload is appended to the staged file; at EOF the file
        /// is moved to UploadRequest.destFilePath and doPostUploadAction runs.
        /// </summary>
        public UploadFileResp UploadFile(byte[] message)
        {
            try
            {
                if (!UploadMessage.TryRead(message, out uint requestType, out bool isEOF, out string request, out int payloadStart))
                {
                    return Fail(400, "The upload message is not valid.");
                }
                CvEntitiesMsg.UserEntity user = WebSessionUser;
                UserId = user?.userId ?? 0;
                UserGUID = user?.userGUID;

                JObject row;
                if (requestType == 2)
                {
                    row = long.TryParse(request, out long requestId) ? dmSyncUploadDb.GetCacheRow(requestId) : null;
                    if (row == null)
                    {
                        return Fail(404, "Upload request [" + request + "] is not known.");
                    }
                    if ((int)row["userId"] != UserId)
                    {
                        return Fail(2003, "Upload request [" + request + "] belongs to another user.");
                    }
                    RequestId = requestId;
                    UploadRequest = (UploadFileReq)XmlManagedMsg.XMLDecoder.ReadXml((string)row["request"], new UploadFileReq());
                    UploadRequest.destFilePath = (string)row["destPath"];
                    FileName = UploadRequest.fileContent?.fileName;
                    EntityType = (int)row["appId"];
                    EntityId = (int)row["clientId"];
                }
                else
                {
                    UploadRequest = (UploadFileReq)XmlManagedMsg.XMLDecoder.ReadXml(request, new UploadFileReq());
                    FileName = UploadRequest.fileContent?.fileName;
                    if (!GetEntityInfoFromRequest())
                    {
                        return Fail(ErrorCode > 0 ? ErrorCode : 400, ErrorString ?? "Failed to get the destination of the upload.");
                    }
                    if (!CanUserUpload() || (!skipAclBasedUpload && !HasUploadPermission()))
                    {
                        return Fail(2003, "User [" + UserId + "] may not upload [" + FileName + "].");
                    }
                    row = new JObject
                    {
                        ["userId"] = UserId,
                        ["appId"] = EntityType,
                        ["clientId"] = EntityId,
                        ["destPath"] = UploadRequest.destFilePath,
                        ["request"] = request,
                        ["fileSize"] = UploadRequest.fileContent?.fileSize ?? 0,
                        ["uploadedBytes"] = 0L,
                        ["completedPass"] = 0,
                        ["operationStart"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                        ["flags"] = 0
                    };
                    RequestId = dmSyncUploadDb.AddCacheInfo(row);
                    row["cachePath"] = CreateCacheBasePath();
                }

                string cacheFile = Path.Combine((string)row["cachePath"], Path.GetFileName(FileName));
                using (FileStream stream = new FileStream(cacheFile, FileMode.Append))
                {
                    stream.Write(message, payloadStart, message.Length - payloadStart);
                }
                row["uploadedBytes"] = (long)row["uploadedBytes"] + message.Length - payloadStart;
                row["completedPass"] = (int)row["completedPass"] + 1;
                UploadResponse.requestId = RequestId;
                if (!isEOF)
                {
                    return UploadResponse;
                }

                DestPath = Path.Combine(UploadRequest.destFilePath, FileName);
                Directory.CreateDirectory(Path.GetDirectoryName(DestPath));
                File.Move(cacheFile, DestPath, true);
                Directory.Delete((string)row["cachePath"], true);
                dmSyncUploadDb.CloseCacheInfo(RequestId);
                Logger.Write(Severity.Debug, $"Request [{RequestId}] uploaded [{FileName}] to [{DestPath}]", "UploadFile");
                if (!doPostUploadAction())
                {
                    return Fail(ErrorCode > 0 ? ErrorCode : 500, ErrorString ?? "Post-upload action failed for [" + DestPath + "].");
                }
                return UploadResponse;
            }
            catch (Exception ex)
            {
                Logger.Write(Severity.Error, ex, "UploadFile");
                return Fail(500, ex.Message);
            }
        }

        private bool HasUploadPermission()
        {
            return new dmSecurity().GetUserPermissionsOnEntity(UserId, (CvEntitiesMsg.EntityType)EntityType, EntityId).permissions?.Count > 0;
        }

        private UploadFileResp Fail(int code, string message)
        {
            Logger.Write(Severity.Error, message, "UploadFile");
            ErrorCode = UploadResponse.errorCode = code;
            ErrorString = UploadResponse.errorString = message;
            return UploadResponse;
        }
    }

    /// <summary>Flags of a sync-upload cache row while its file is copied to the destination client.</summary>
    public static partial class XM_DM_Fs_Write_Flag
    {
        public const int XM_DM_FS_COPYING = 1;
        public const int XM_DM_FS_COPIED = 2;
        public const int XM_DM_FS_COPY_FAILED = 4;
        public const int XM_DM_FS_SCHEDULED = 8;
        public const int XM_DM_FS_ABORT_COPY = 16;
    }

    public static partial class XM_DM_FS_Copy
    {
        public const int XM_DM_COPY_RETRY_COUNT = 5;
    }

    /// <summary>
    /// The upload message: a header line "requestType isEOF requestLength\n" in ASCII, the request (UploadFileReq XML, or the
    /// request id when resuming) of requestLength bytes, then the payload.
    /// </summary>
    public static partial class UploadMessage
    {
        public static byte[] Build(uint requestType, byte isEOF, byte[] request, byte[] payload)
        {
            byte[] header = Encoding.ASCII.GetBytes($"{requestType} {isEOF} {request.Length}\n");
            byte[] message = new byte[header.Length + request.Length + (payload?.Length ?? 0)];
            header.CopyTo(message, 0);
            request.CopyTo(message, header.Length);
            payload?.CopyTo(message, header.Length + request.Length);
            return message;
        }

        public static bool TryRead(byte[] message, out uint requestType, out bool isEOF, out string request, out int payloadStart)
        {
            requestType = 0;
            isEOF = false;
            request = null;
            payloadStart = 0;
            int end = message == null ? -1 : Array.IndexOf(message, (byte)'\n', 0, Math.Min(message.Length, 64));
            string[] header = end < 0 ? new string[0] : Encoding.ASCII.GetString(message, 0, end).Split(' ');
            if (header.Length != 3 || !uint.TryParse(header[0], out requestType) || requestType < 1 || requestType > 3
                || !byte.TryParse(header[1], out byte eof) || !int.TryParse(header[2], out int length) || length < 0 || end + 1 + length > message.Length)
            {
                return false;
            }
            isEOF = eof != 0;
            request = Encoding.UTF8.GetString(message, end + 1, length);
            payloadStart = end + 1 + length;
            return true;
        }
    }
}
