// Stand-in for the product's JobManagerMsg message classes: job lists, job details and their filters.
using System.Collections.Generic;

namespace JobManagerMsg
{
    public enum SortDir
    {
        ASCENDING = 0,
        DESCENDING = 1
    }

    public enum EJobType
    {
        JOBTYPE_SYNTH_FULL = 1
    }

    public enum JobListScope
    {
        LIST_COMPLETED_ONLY = 1
    }

    public enum JobListCategory
    {
        LIST_ALL = 1
    }

    public partial class JobListRequest
    {
        public JobListScope scope;
        public JobListCategory category;
        public JobFilter jobFilter;
        public PagingConfig pagingConfig;
        public int localeId;
    }

    public partial class JobFilter
    {
        public int completedJobLookupTime;
        public List<EJobType> jobTypeList;
        public CvEntitiesMsg.ClientEntity client;
        public bool showAgedJobs;
        public List<string> statusList;
    }

    public partial class PagingConfig
    {
        public string sortField;
        public SortDir sortDirection;
    }

    public partial class JobListResponse
    {
        public List<Job> jobs;
        public List<GenericResp> errors;
        public long totalRecordsWithoutPaging;
        public bool istotalRecordsWithoutPagingSet;
        public bool isjobsSet;
    }

    public partial class Job
    {
        public bool isjobSummarySet;
        public JobSummary jobSummary;
    }

    public partial class JobSummary
    {
        public long jobId;
        public long jobStartTime;
        public string jobStartTimeString;
        public long sizeOfApplication;
        public long dataWritten;
        public long totalNumOfFiles;
    }

    public partial class JobDetailRequest
    {
        public long jobId;
        public CvEntitiesMsg.CommCellEntity commcell;
        public int locale;
    }

    public partial class JobDetailResponse
    {
        public bool isjobSet;
        public JobDetailJob job;
    }

    public partial class JobDetailJob
    {
        public bool isjobDetailSet;
        public JobDetail jobDetail;
    }

    public partial class JobDetail
    {
        public JobDetailInfo detailInfo;
    }

    public partial class JobDetailInfo
    {
        public long dataWritten;
    }
}
