// Stand-in for the product's DM2ContentIndexingDataContract classes of eDiscovery requests: job states of a task and export errors.
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public partial class JobStatusResponse
    {
        public List<Error> errList;
        public List<JobStatusInfo> jobs;
    }

    public partial class JobStatusInfo
    {
        public long jobId;
        public string jobType;
        public string status;
    }
}
