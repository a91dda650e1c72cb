// Stand-in for com.pelvevel.biz.downloadFile.GetCIFile: the bytes of a prepared download, chunk by chunk.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.downloadFile
{
    public partial class GetCIFile
    {
        public const int ChunkSize = 1024 * 1024;
        public bool needAudit;
        public int userId;
        public string downloadDestination;

        /// <summary>From offset, up to length bytes (one chunk when 0) of the user's download file; endFile tells that the file ends there.</summary>
        public ContainerDO.OpenFileResp getDownloadFile(ContainerDO.OpenFileReq req)
        {
            JObject download = global::com.pelvevel.biz.restore.Downloads.Find(req.downloadId);
            string userGuid = (string)DM2WebDB.UserDirectory.UserById(userId)?["userGUID"];
            if (download == null || !string.Equals((string)download["userGuid"], userGuid, StringComparison.OrdinalIgnoreCase) || !File.Exists((string)download["filePath"]))
            {
                return new ContainerDO.OpenFileResp { errList = new List<ContainerDO.Error> { new ContainerDO.Error { errorCode = 3018, errLogMessage = "Download file not found" } } };
            }
            string path = (string)download["filePath"];
            using (FileStream file = File.OpenRead(path))
            {
                long offset = Math.Min(Math.Max(0, req.offset), file.Length);
                byte[] data = new byte[Math.Min(req.length > 0 ? req.length : ChunkSize, file.Length - offset)];
                file.Seek(offset, SeekOrigin.Begin);
                file.ReadExactly(data);
                return new ContainerDO.OpenFileResp
                {
                    filePath = path,
                    errList = new List<ContainerDO.Error>(),
                    fileContent = new ContainerDO.FileContent
                    {
                        offset = offset,
                        endFile = offset + data.Length >= file.Length,
                        data = data,
                        fileName = Path.GetFileName(path),
                        fileSize = file.Length,
                        requestId = req.downloadId
                    }
                };
            }
        }
    }
}
