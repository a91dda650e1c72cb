// Stand-in for the native EvExternalCppSharp wrappers: work-queue requests to clients (the store's messages rows) and the workflow controller.
using CommServe;
using Newtonsoft.Json.Linq;

namespace EvExternalCppSharp
{
    public enum WorkToken
    {
        WQ_TOKEN_CVMGR = 14,
        WQ_TOKEN_WEBSERVER = 57
    }

    public partial class WorkQueueRequestManagedCppSharp
    {
        /// <summary>Queues the request XML for the client under the token; 0 when queued.</summary>
        public int SendWorkQueueMessageManaged(string xml, int clientId, int token)
        {
            if (clientId <= 0 || string.IsNullOrEmpty(xml))
            {
                return 1;
            }
            Store.Insert("messages", new JObject { ["messageType"] = "WorkQueue", ["clientId"] = clientId, ["token"] = token, ["xml"] = xml }, "messageId");
            return 0;
        }

        /// <summary>Submits the work to the client: a WorkQueue job; its id.</summary>
        public int SubmitWorkQueueRequestManaged(WorkToken token, int clientId, int clientGroupId, string sentInfo)
        {
            if (clientId <= 0 && clientGroupId <= 0)
            {
                return 0;
            }
            return Store.Insert("jobs", new JObject { ["jobType"] = "WorkQueue", ["token"] = (int)token, ["clientId"] = clientId, ["clientGroupId"] = clientGroupId, ["sentInfo"] = sentInfo, ["status"] = "Running" }, "jobId");
        }
    }

    public partial class WorkflowControlerManagedCppSharp
    {
    }
}
