// Stand-in for the web server's CommServe database contexts (job manager, clients), over the store's jobs and subclients rows.
using System;
using System.Collections.Generic;
using System.Linq;
using CommServe;
using JobManagerMsg;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Services
{
    public partial interface IJobManagerDbContext
    {
        JobListResponse GetRunningJobSummary(int userId, JobListRequest request);
        JobDetailResponse GetRunningJobDetails(int userId, JobDetailRequest request);
    }

    public partial interface ICVClientDbContext
    {
        void GetCloudLaptopBackupSetId(int clientId, ref int subclientId);
    }

    /// <summary>A jobs row: jobId, clientId, subclientId, jobType (e.g. SYNTH_FULL), status, startTime, endTime, aged, sizeOfApplication, dataWritten, totalNumOfFiles.</summary>
    public partial class JobManagerDbContext : IJobManagerDbContext
    {
        private static readonly Dictionary<EJobType, string> JobTypes = new Dictionary<EJobType, string> { { EJobType.JOBTYPE_SYNTH_FULL, "SYNTH_FULL" } };

        /// <summary>The client's completed jobs of the listed types and statuses that ended within the look-up time, sorted by start time.</summary>
        public JobListResponse GetRunningJobSummary(int userId, JobListRequest request)
        {
            JobFilter filter = request.jobFilter ?? new JobFilter();
            long since = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - filter.completedJobLookupTime;
            IEnumerable<JObject> jobs = Store.Rows("jobs").Where(j =>
                (filter.client == null || (int?)j["clientId"] == filter.client.clientId)
                && (filter.jobTypeList == null || filter.jobTypeList.Any(t => JobTypes[t] == (string)j["jobType"]))
                && (filter.statusList == null || filter.statusList.Contains((string)j["status"]))
                && (filter.completedJobLookupTime <= 0 || ((long?)j["endTime"] ?? 0) >= since)
                && (filter.showAgedJobs || !((bool?)j["aged"] ?? false)));
            jobs = request.pagingConfig?.sortDirection == SortDir.DESCENDING ? jobs.OrderByDescending(j => (long?)j["startTime"]) : jobs.OrderBy(j => (long?)j["startTime"]);
            List<Job> list = jobs.Select(j => new Job
            {
                isjobSummarySet = true,
                jobSummary = new JobSummary
                {
                    jobId = (long)j["jobId"],
                    jobStartTime = (long?)j["startTime"] ?? 0,
                    sizeOfApplication = (long?)j["sizeOfApplication"] ?? 0,
                    totalNumOfFiles = (long?)j["totalNumOfFiles"] ?? 0
                }
            }).ToList();
            return new JobListResponse { jobs = list, isjobsSet = true, totalRecordsWithoutPaging = list.Count, istotalRecordsWithoutPagingSet = true };
        }

        public JobDetailResponse GetRunningJobDetails(int userId, JobDetailRequest request)
        {
            JObject job = Store.Rows("jobs").FirstOrDefault(j => (long?)j["jobId"] == request.jobId);
            return job == null ? new JobDetailResponse() : new JobDetailResponse
            {
                isjobSet = true,
                job = new JobDetailJob { isjobDetailSet = true, jobDetail = new JobDetail { detailInfo = new JobDetailInfo { dataWritten = (long?)job["dataWritten"] ?? 0 } } }
            };
        }
    }

    public partial class CVClientDbContext : ICVClientDbContext
    {
        /// <summary>The subclient of the client's cloud laptop backup set (its subclients row with cloudLaptop); 0 when it has none.</summary>
        public void GetCloudLaptopBackupSetId(int clientId, ref int subclientId)
        {
            subclientId = (int?)Store.Rows("subclients").FirstOrDefault(s => (int?)s["clientId"] == clientId && ((bool?)s["cloudLaptop"] ?? false))?["subclientId"] ?? 0;
        }
    }
}
