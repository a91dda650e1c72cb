// Stand-in for com.pelvevel.biz.restore: restore of all search results, download-job completion and download options.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;
using ContainerDO = DM2ContentIndexingDataContract;
using ContainerStore = global::com.pelvevel.biz.container.ContainerStore;

namespace com.pelvevel.biz.restore
{
    public partial class EventOperation
    {
    }

    public partial class RestoreAll
    {
        /// <summary>Starts the restore job of every item the search matches to the destination; its job id.</summary>
        public CVGuiDataContract.StartPowerRestoreResp restoreAll(ContainerDO.RestoreAllReq req, EventOperation operation)
        {
            if (req?.searchReq == null)
            {
                throw new DM2WebLib.CustomException(1001, "No search request provided");
            }
            List<JObject> hits = IndexServer.Search(req.searchReq).Hits;
            if (hits.Count == 0)
            {
                throw new DM2WebLib.CustomException(3009, "No items to restore");
            }
            int jobId = ContainerStore.StartJob("Restore", new JObject
            {
                ["destinationPath"] = req.destinationPath,
                ["items"] = new JArray(hits.Select(h => IndexServer.Field(h, "CONTENTID")))
            });
            return new CVGuiDataContract.StartPowerRestoreResp { jobId = jobId };
        }
    }

    public partial class DownloadManager
    {
        /// <summary>The CommServe's callback when a download's restore job ends: the job and its download take the job's final status.</summary>
        public static JobManagerMsg.GenericResp OnDownloadJobComplete(JobManagerMsg.JobCompletionCallbackMsg msg, int localeId)
        {
            string status = string.IsNullOrEmpty(msg?.status) ? "Completed" : msg.status;
            lock (Store.Sync)
            {
                JObject job = Store.Table("jobs").FirstOrDefault(j => (int?)j["jobId"] == msg?.jobId);
                JObject download = Store.Table(Downloads.Table).FirstOrDefault(d => (int?)d["jobId"] == msg?.jobId);
                if (job == null || download == null)
                {
                    throw new DM2WebLib.CustomException(3018, "No download for job " + msg?.jobId);
                }
                job["status"] = status;
                job["failureReason"] = msg.failureReason;
                download["status"] = (int)Downloads.Status(status);
            }
            return new JobManagerMsg.GenericResp { errList = new List<JobManagerMsg.Error>() };
        }
    }

    public partial class ComplianceDownloadManager
    {
        public static string BuildDownloadOptions(ContainerDO.DownloadOptions options)
        {
            return JObject.FromObject(options ?? new ContainerDO.DownloadOptions()).ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}

namespace com.pelvevel.biz.container.type
{
    public partial class DownLoadSet
    {
        /// <summary>The owner of the download set, and the users it is shared with, may view and edit its downloads.</summary>
        public bool CheckForDownLoadAccess(string userGuid, int containerId, DM2WebDB.dmContainer.Container_Access access)
        {
            return ContainerStore.CanUse(ContainerStore.Find(containerId, null), userGuid);
        }
    }
}
