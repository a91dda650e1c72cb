// Stand-in for com.pelvevel.biz.restore: downloads of search results (the store's `downloads` rows, restore jobs in `jobs`) and their files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;
using ContainerStore = global::com.pelvevel.biz.container.ContainerStore;

namespace com.pelvevel.biz.restore
{
    internal static partial class Downloads
    {
        public const string Table = "downloads";

        /// <summary>The folder of download and export files: the DownloadCachePath setting, else a folder under the temp folder.</summary>
        public static string Folder()
        {
            string folder = Store.Setting("DownloadCachePath") ?? Path.Combine(Path.GetTempPath(), "dm2downloads");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static JObject Find(string downloadId)
        {
            return Store.Rows(Table).FirstOrDefault(d => (string)d["downLoadID"] == downloadId);
        }

        /// <summary>The user's container of that type (created, with the default name, when he has none); its GUID.</summary>
        public static string UserContainer(DM2ContentIndexingMsg.ContainerType type, string userGuid, string name)
        {
            lock (Store.Sync)
            {
                JObject row = ContainerStore.Named(type, string.IsNullOrEmpty(name) ? null : name, userGuid)
                    ?? ContainerStore.Create(type, string.IsNullOrEmpty(name) ? type.ToString() : name, null, userGuid);
                return (string)row["containerGuid"];
            }
        }

        public static ContainerDO.EJobStatus Status(string jobStatus)
        {
            switch (jobStatus)
            {
                case "Running":
                    return ContainerDO.EJobStatus.EDJOB_RUNNING;
                case "Completed":
                    return ContainerDO.EJobStatus.EDJOB_COMPLETED;
                case "Failed":
                    return ContainerDO.EJobStatus.EDJOB_FAILED;
                default:
                    return ContainerDO.EJobStatus.EDJOB_NONE;
            }
        }
    }

    public static partial class PostProcessDownloadImpl
    {
        /// <summary>Moves the finished download's file to "name.zip" beside it and marks the download post-processed.</summary>
        public static DM2ContentIndexingMsg.PostProcessDownloadResp PostProcess(DM2ContentIndexingMsg.PostProcessDownloadReq req)
        {
            JObject download = Downloads.Find(req?.downloadId) ?? throw new DM2WebLib.CustomException(3018, "Download not found");
            if (new DownLoad().GetAndUpdateDownloadStatus(req.downloadId) != ContainerDO.EJobStatus.EDJOB_COMPLETED)
            {
                throw new DM2WebLib.CustomException(1001, "Download is not complete");
            }
            lock (Store.Sync)
            {
                string path = (string)download["filePath"];
                if ((bool?)download["postProcessed"] != true)
                {
                    string target = Path.Combine(Path.GetDirectoryName(path), (string)download["name"] + ".zip");
                    File.Move(path, target, true);
                    download["filePath"] = path = target;
                    download["postProcessed"] = true;
                }
                return new DM2ContentIndexingMsg.PostProcessDownloadResp { filePath = path };
            }
        }
    }

    public static partial class RestoreUtilities
    {
        /// <summary>The download set must exist, the destination be a plain path, the file type a known one; error code 0 when all hold.</summary>
        public static ContainerDO.Error ValidateExportInputs(string downLoadSetID, string description, string destinationPath, string fileType)
        {
            if (ContainerStore.Find(0, downLoadSetID) == null)
            {
                return new ContainerDO.Error { errorCode = 3018, errLogMessage = "Download set not found" };
            }
            if (string.IsNullOrWhiteSpace(destinationPath) || destinationPath.Contains("..") || destinationPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return new ContainerDO.Error { errorCode = 1001, errLogMessage = "Invalid destination path" };
            }
            if (!Enum.TryParse(fileType, true, out DM2WebDB.EDMDownloadFileType type) || !Enum.IsDefined(typeof(DM2WebDB.EDMDownloadFileType), type))
            {
                return new ContainerDO.Error { errorCode = 1001, errLogMessage = "Invalid file type" };
            }
            return new ContainerDO.Error { errorCode = 0 };
        }
    }

    public partial class DownLoad
    {
        /// <summary>The download's status: that of its restore job when it has one (kept on the download row), else the row's own.</summary>
        public ContainerDO.EJobStatus GetAndUpdateDownloadStatus(string downloadId)
        {
            JObject download = Downloads.Find(downloadId);
            if (download == null)
            {
                return ContainerDO.EJobStatus.EDJOB_NONE;
            }
            JObject job = Store.Rows("jobs").FirstOrDefault(j => download["jobId"] != null && (int?)j["jobId"] == (int)download["jobId"]);
            if (job != null)
            {
                download["status"] = (int)Downloads.Status((string)job["status"]);
            }
            return (ContainerDO.EJobStatus)((int?)download["status"] ?? 0);
        }
    }

    public partial class DownloadManager
    {
        /// <summary>
        /// Starts the restore job of the listed items into the user's download set; the restore writes each item's text (CONTENT) into a zip
        /// named by its FILE_NAME. Returns the download and job ids.
        /// </summary>
        public virtual ContainerDO.DownloadResp Download(ContainerDO.DownloadRequest req, string userGuid)
        {
            List<JObject> docs = req.listOfItems.resultItem.Select(i => IndexServer.Document(i.ResultItemID)).Where(d => d != null).ToList();
            if (docs.Count == 0)
            {
                return new ContainerDO.DownloadResp { errList = new List<ContainerDO.Error> { new ContainerDO.Error { errorCode = 3009, errLogMessage = "No items to download" } } };
            }
            string downloadId = Guid.NewGuid().ToString();
            string path = Path.Combine(Downloads.Folder(), downloadId + ".zip");
            int jobId = ContainerStore.StartJob("Restore", new JObject { ["downLoadID"] = downloadId, ["items"] = new JArray(docs.Select(d => d["CONTENTID"])) });
            JObject download = new JObject
            {
                ["downLoadID"] = downloadId,
                ["userGuid"] = userGuid,
                ["containerGuid"] = Downloads.UserContainer(DM2ContentIndexingMsg.ContainerType.DOWNLOADSET, userGuid, null),
                ["name"] = "Download-" + jobId,
                ["jobId"] = jobId,
                ["filePath"] = path,
                ["status"] = (int)ContainerDO.EJobStatus.EDJOB_RUNNING
            };
            lock (Store.Sync)
            {
                Store.Table(Downloads.Table).Add(download);
            }
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (JObject doc in docs)
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(IndexServer.Text(IndexServer.Field(doc, "FILE_NAME")) ?? (string)doc["CONTENTID"]).Open()))
                    {
                        writer.Write(IndexServer.Text(IndexServer.Field(doc, "CONTENT")) ?? string.Empty);
                    }
                }
            }
            download["size"] = new FileInfo(path).Length;
            ContainerStore.EndJob(jobId);
            download["status"] = (int)ContainerDO.EJobStatus.EDJOB_COMPLETED;
            return new ContainerDO.DownloadResp { downloadId = downloadId, jobId = jobId };
        }
    }

    public partial class ComplianceDownloadManager : DownloadManager
    {
    }

    public partial class EmailXMLDownloadManager : DownloadManager
    {
    }

    public static partial class EmailXMLDownloadManagerFactory
    {
        public static DownLoad getDownloadInstance(string sessionGuid)
        {
            return new DownLoad();
        }
    }
}
