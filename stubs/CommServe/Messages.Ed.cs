// Stand-in for the CommServe's message processing: requests sent to the CommServe act on the store; others are recorded as messages rows.
using System;
using Newtonsoft.Json.Linq;

namespace CommServe
{
    public static partial class Messages
    {
        /// <summary>Processes a request sent to the CommServe: an error code (0 on success) and the response.</summary>
        public static (int errorCode, object resp) Handle(object message, int userId, int localeId)
        {
            switch (message)
            {
                case null:
                    return (1, null);
                case WorkflowMsg.StartWorkflow start:
                    return (0, StartWorkflow(start, userId));
                default:
                    Store.Insert("messages", new JObject
                    {
                        ["messageType"] = message.GetType().Name, ["userId"] = userId, ["xml"] = XmlManagedMsg.XMLEncoder.encode(message), ["time"] = DateTime.UtcNow
                    }, "messageId");
                    return (0, null);
            }
        }

        /// <summary>Starts the workflow on its engine client: a Workflow job.</summary>
        private static WorkflowMsg.WorkflowCompletionResponse StartWorkflow(WorkflowMsg.StartWorkflow start, int userId)
        {
            long jobId = Store.Insert("jobs", new JObject
            {
                ["jobType"] = "Workflow", ["workflowName"] = start.workflow?.workflowName, ["clientId"] = start.client?.clientId,
                ["userId"] = start.processinginstructioninfo?.user?.userId ?? userId, ["options"] = start.options, ["status"] = "Running"
            }, "jobId");
            return new WorkflowMsg.WorkflowCompletionResponse { errorCode = 0, errorMessage = string.Empty, jobId = jobId };
        }
    }
}
