// Stand-in for the product's JobManagerMsg message classes: the job-completion callback and its answer.
using System.Collections.Generic;

namespace JobManagerMsg
{
    public partial class JobCompletionCallbackMsg
    {
        public int jobId;
        public string status;
        public string failureReason;
    }

    public partial class GenericResp
    {
        public List<Error> errList;
    }

    public partial class Error
    {
        public int errorCode;
        public string errLogMessage;
    }
}
