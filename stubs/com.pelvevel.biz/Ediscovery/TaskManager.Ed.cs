// Stand-in for com.pelvevel.biz.Ediscovery.TaskManager: eDiscovery and GDPR requests (the store's tasks rows), their items, actions and jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    public enum RespStatusCode
    {
        CM_RESP_SUCCESS = 0,
        CM_RESP_ERROR = 1,
        CM_RESP_ERR_UNEXPECTED = 2,
        CM_RESP_ERR_BAD_REQUEST = 3,
        CM_RESP_ERR_DB_ACCESS_EXCEPTION = 4,
        CM_RESP_DATASOURCE_NAME_EXISTS = 5,
        CM_RESP_ERR_EXCEPTION = 6,
        CM_RESP_ERR_INVALID_SUBCLIENT = 7,
        CM_RESP_ERR_DENIED_BY_OWNERSHIP = 8
    }

    public enum WorkToken
    {
        CVMGR,
        CVWEBSERVER
    }

    public enum GdprRequestType
    {
        GdprSubmit,
        GdprConfigure
    }

    public partial class CreateTaskException : Exception
    {
        public CreateTaskException(int errorCode, string message)
            : base(message)
        {
            this.errorCode = errorCode;
        }

        public int errorCode { get; private set; }

        public string errorMessage
        {
            get { return Message; }
        }
    }

    public static partial class eDiscovery
    {
        /// <summary>The HTTP status that answers a request-manager exit code.</summary>
        public static HttpStatusCode GetHttpErrorCodeFromExitCode(int exitCode)
        {
            switch ((RespStatusCode)exitCode)
            {
                case RespStatusCode.CM_RESP_SUCCESS:
                    return HttpStatusCode.OK;
                case RespStatusCode.CM_RESP_ERR_BAD_REQUEST:
                case RespStatusCode.CM_RESP_DATASOURCE_NAME_EXISTS:
                    return HttpStatusCode.BadRequest;
                case RespStatusCode.CM_RESP_ERR_DENIED_BY_OWNERSHIP:
                    return HttpStatusCode.Forbidden;
                default:
                    return HttpStatusCode.InternalServerError;
            }
        }
    }

    public partial class SendWorkQueueEventArgs : EventArgs
    {
        public int ClientId { get; set; }
        public string WQReqXML { get; set; }
        public WorkToken WorkToken { get; set; }
        public int EventResult { get; set; }
    }

    public partial class SubmitWorkflowEventArgs : EventArgs
    {
        public string WorkflowName { get; set; }
        public int UserId { get; set; }
        public string WorkflowInput { get; set; }
        public bool WaitForResponse { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public long JobId { get; set; }
    }

    public partial class ShareFileEventArgs : EventArgs
    {
        public GALLANIX.WebServer.Handlers.Edge.ShareFileReq ShareFileReq { get; set; }
        public GALLANIX.WebServer.Handlers.Edge.ShareFileResp ShareFileResp { get; set; }
    }

    public partial class TaskManager
    {
        public const string TaskTable = "tasks";
        private readonly CvEntitiesMsg.UserEntity user;
        private readonly int localeId;

        public TaskManager(CvEntitiesMsg.UserEntity user, int localeId)
        {
            this.user = user;
            this.localeId = localeId;
        }

        public event EventHandler<SendWorkQueueEventArgs> SendWorkQueue;
        public event EventHandler<SubmitWorkflowEventArgs> SubmitWorkflow;
        public event EventHandler<ShareFileEventArgs> ShareFile;

        /// <summary>Creates a request (GdprSubmit) or configures an existing one (GdprConfigure) from the request's name, type, items and properties.</summary>
        public WebReportMsg.CommcellProfileResp ProcessTaskRequest(AppMsg.EDiscoveryCreateTaskReq request, GdprRequestType type, bool validate)
        {
            JObject task;
            lock (Store.Sync)
            {
                if (type == GdprRequestType.GdprSubmit)
                {
                    if (string.IsNullOrWhiteSpace(request.taskName))
                    {
                        throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "Request name is missing");
                    }
                    if (Store.Table(TaskTable).Any(t => string.Equals((string)t["taskName"], request.taskName, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "A request named [" + request.taskName + "] exists");
                    }
                    task = new JObject { ["taskName"] = request.taskName, ["ownerId"] = user.userId, ["ownerName"] = user.userName, ["status"] = "Created", ["properties"] = new JObject() };
                    Store.Insert(TaskTable, task, "taskId");
                }
                else
                {
                    task = Find(request.taskId);
                    task["status"] = "Configured";
                }
                task["description"] = request.description ?? (string)task["description"];
                task["type"] = request.type ?? (string)task["type"];
                if (request.items != null)
                {
                    task["items"] = new JArray(request.items);
                }
                foreach (AppMsg.NameValueMap property in request.properties?.nameValues ?? new List<AppMsg.NameValueMap>())
                {
                    task["properties"][property.name] = property.value;
                }
            }
            return Profile(task);
        }

        public WebReportMsg.CommcellProfileResp DeleteTask(string taskId)
        {
            JObject task = Find(ParseId(taskId));
            lock (Store.Sync)
            {
                Store.Table(TaskTable).Remove(task);
            }
            return new WebReportMsg.CommcellProfileResp { msg = new AppMsg.GenericResp { errorCode = 0, errorMessage = "Request [" + taskId + "] deleted" } };
        }

        /// <summary>Sets the named values on the request: "status", "description" and "type" are its own fields, other names its properties.</summary>
        public ApiMsg.GenericResp UpdateTask(string taskId, AppMsg.NameValueMaps values)
        {
            JObject task = Find(ParseId(taskId));
            lock (Store.Sync)
            {
                foreach (AppMsg.NameValueMap value in values?.nameValues ?? new List<AppMsg.NameValueMap>())
                {
                    if (value.name == "status" || value.name == "description" || value.name == "type")
                    {
                        task[value.name] = value.value;
                    }
                    else
                    {
                        task["properties"][value.name] = value.value;
                    }
                }
            }
            return new ApiMsg.GenericResp { errorCode = 0 };
        }

        public int GetTaskOwnerId(int taskId)
        {
            return (int)Find(taskId)["ownerId"];
        }

        /// <summary>Sends the export of the request's items to the web server's work queue and shares the export folder with the owner.</summary>
        public DM2ContentIndexingDataContract.DownloadResp ExportByTaskId(string taskId)
        {
            JObject task = Find(ParseId(taskId));
            string folder = "/exports/request-" + task["taskId"];
            Send(task, WorkToken.CVWEBSERVER, "<EDiscoveryExportReq taskId=\"" + task["taskId"] + "\" exportFolder=\"" + folder + "\" items=\"" + string.Join(",", Items(task)) + "\"/>");
            ShareFileEventArgs share = new ShareFileEventArgs
            {
                ShareFileReq = new GALLANIX.WebServer.Handlers.Edge.ShareFileReq { path = folder, userId = (int)task["ownerId"] }
            };
            ShareFile?.Invoke(this, share);
            if (share.ShareFileResp == null || share.ShareFileResp.errorCode != 0)
            {
                throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERROR, "Failed to share the export folder: " + share.ShareFileResp?.errorMessage);
            }
            SetStatus(task, "ExportSubmitted");
            return new DM2ContentIndexingDataContract.DownloadResp { errList = new List<DM2ContentIndexingDataContract.Error>() };
        }

        /// <summary>Sends the deletion of the request's items to the CommServe's work queue.</summary>
        public AppMsg.EDiscoveryDeleteItemResp DeleteByTaskId(string taskId)
        {
            JObject task = Find(ParseId(taskId));
            Send(task, WorkToken.CVMGR, "<EDiscoveryDeleteItemsReq taskId=\"" + task["taskId"] + "\" items=\"" + string.Join(",", Items(task)) + "\"/>");
            SetStatus(task, "DeleteSubmitted");
            return new AppMsg.EDiscoveryDeleteItemResp { errorCode = 0, errorMessage = string.Empty };
        }

        /// <summary>Runs the request's action: the workflow named by its "workflowName" property.</summary>
        public AppMsg.EDiscoveryActionResp ProceedByTaskId(int taskId)
        {
            JObject task = Find(taskId);
            string workflowName = (string)task["properties"]?["workflowName"];
            if (string.IsNullOrEmpty(workflowName))
            {
                throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "Request [" + taskId + "] has no action workflow");
            }
            AppMsg.EDiscoveryActionResp resp = RunWorkflow(task, workflowName);
            SetStatus(task, "ActionSubmitted");
            return resp;
        }

        public AppMsg.EDiscoveryActionResp InvokeWorkflow(string taskId, string workflowName)
        {
            return RunWorkflow(Find(ParseId(taskId)), workflowName);
        }

        /// <summary>The states of the jobs started for the request.</summary>
        public DM2ContentIndexingDataContract.JobStatusResponse GetBulkJobOperationStatus(string taskId)
        {
            JObject task = Find(ParseId(taskId));
            List<long> jobIds = task["jobIds"]?.Values<long>().ToList() ?? new List<long>();
            return new DM2ContentIndexingDataContract.JobStatusResponse
            {
                errList = new List<DM2ContentIndexingDataContract.Error>(),
                jobs = Store.Rows("jobs").Where(j => jobIds.Contains((long)j["jobId"]))
                    .Select(j => new DM2ContentIndexingDataContract.JobStatusInfo { jobId = (long)j["jobId"], jobType = (string)j["jobType"], status = (string)j["status"] }).ToList()
            };
        }

        /// <summary>Starts an action job on the search results of a subclient.</summary>
        public AppMsg.EDiscoveryActionResp PerformEDiscoveryActionLaunchTask(DM2ContentIndexingMsg.EDiscoveryActionReq req)
        {
            return LaunchJob(req, "EDiscoveryAction");
        }

        public AppMsg.EDiscoveryActionResp PerformEDiscoveryRequest(DM2ContentIndexingMsg.EDiscoveryActionReq req)
        {
            return LaunchJob(req, "EDiscoveryRequest");
        }

        /// <summary>Sets the given fields on the data source's documents of the index.</summary>
        public ApiMsg.GenericResp UpdateDocuments(string datasourceId, AppMsg.CVCentralIndexItemReq request)
        {
            int updated = 0;
            lock (Store.Sync)
            {
                foreach (AppMsg.CVCentralIndexItem item in request?.items ?? new List<AppMsg.CVCentralIndexItem>())
                {
                    JObject document = Store.Table(IndexServer.Table).FirstOrDefault(d => (string)d["CONTENTID"] == item.contentId && (string)d["DATASOURCEID"] == datasourceId);
                    if (document == null)
                    {
                        continue;
                    }
                    foreach (AppMsg.NameValueMap field in item.fields ?? new List<AppMsg.NameValueMap>())
                    {
                        document[field.name] = field.value;
                    }
                    updated++;
                }
            }
            if (updated == 0)
            {
                return new ApiMsg.GenericResp { errorCode = (int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, errorMessage = "No document of data source [" + datasourceId + "] matched" };
            }
            return new ApiMsg.GenericResp { errorCode = 0, errorMessage = updated + " documents updated" };
        }

        private AppMsg.EDiscoveryActionResp LaunchJob(DM2ContentIndexingMsg.EDiscoveryActionReq req, string jobType)
        {
            if (req == null || req.subClientId <= 0 || DM2WebDB.dmClient.Find(req.subClientId) == null)
            {
                throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "Invalid subclient [" + req?.subClientId + "]");
            }
            if (string.IsNullOrEmpty(req.searchRequest) && string.IsNullOrEmpty(req.files))
            {
                throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "No search request or files given");
            }
            JObject job = new JObject
            {
                ["jobType"] = jobType, ["subclientId"] = req.subClientId, ["searchRequest"] = req.searchRequest, ["files"] = req.files,
                ["userId"] = user.userId, ["status"] = "Running"
            };
            long jobId = Store.Insert("jobs", job, "jobId");
            return new AppMsg.EDiscoveryActionResp { errorCode = 0, errorMsg = string.Empty, jobId = jobId };
        }

        private AppMsg.EDiscoveryActionResp RunWorkflow(JObject task, string workflowName)
        {
            SubmitWorkflowEventArgs args = new SubmitWorkflowEventArgs
            {
                WorkflowName = workflowName, UserId = user.userId, WaitForResponse = false,
                WorkflowInput = "<inputs><taskId>" + task["taskId"] + "</taskId><items>" + string.Join(",", Items(task)) + "</items></inputs>"
            };
            SubmitWorkflow?.Invoke(this, args);
            if (args.ErrorCode != 0 || args.JobId <= 0)
            {
                throw new CreateTaskException(args.ErrorCode != 0 ? args.ErrorCode : (int)RespStatusCode.CM_RESP_ERROR, args.ErrorMessage ?? "Workflow [" + workflowName + "] was not started");
            }
            lock (Store.Sync)
            {
                if (task["jobIds"] == null)
                {
                    task["jobIds"] = new JArray();
                }
                ((JArray)task["jobIds"]).Add(args.JobId);
            }
            return new AppMsg.EDiscoveryActionResp { errorCode = 0, errorMsg = args.ErrorMessage, jobId = args.JobId };
        }

        private void Send(JObject task, WorkToken token, string xml)
        {
            List<string> items = Items(task);
            if (items.Count == 0)
            {
                throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "Request [" + task["taskId"] + "] has no items");
            }
            JObject document = IndexServer.Document(items[0]);
            SendWorkQueueEventArgs args = new SendWorkQueueEventArgs { ClientId = (int?)document?["CLIENTID"] ?? 0, WQReqXML = xml, WorkToken = token };
            SendWorkQueue?.Invoke(this, args);
            if (args.EventResult != 0)
            {
                throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERROR, "Work queue request failed with [" + args.EventResult + "]");
            }
        }

        private static List<string> Items(JObject task)
        {
            return task["items"]?.Values<string>().ToList() ?? new List<string>();
        }

        private static void SetStatus(JObject task, string status)
        {
            lock (Store.Sync)
            {
                task["status"] = status;
            }
        }

        private static int ParseId(string taskId)
        {
            return int.TryParse(taskId, out int id) ? id : 0;
        }

        private static JObject Find(int taskId)
        {
            return Store.Rows(TaskTable).FirstOrDefault(t => (int?)t["taskId"] == taskId)
                ?? throw new CreateTaskException((int)RespStatusCode.CM_RESP_ERR_BAD_REQUEST, "Request [" + taskId + "] not found");
        }

        /// <summary>The request as the task profile the request lists show.</summary>
        public static WebReportMsg.TaskBasicProp ToTaskProp(JObject task)
        {
            List<WebReportMsg.TaskProp> props = new List<WebReportMsg.TaskProp>();
            foreach (string name in new[] { "status", "type", "description" })
            {
                props.Add(new WebReportMsg.TaskProp { attrName = name, attrVal = (string)task[name] });
            }
            props.AddRange(((JObject)task["properties"] ?? new JObject()).Properties().Select(p => new WebReportMsg.TaskProp { attrName = p.Name, attrVal = (string)p.Value }));
            return new WebReportMsg.TaskBasicProp
            {
                taskInfo = new WebReportMsg.TaskInfo { taskId = (int)task["taskId"], taskName = (string)task["taskName"], ownerId = (int)task["ownerId"], ownerName = (string)task["ownerName"] },
                taskProps = props
            };
        }

        private static WebReportMsg.CommcellProfileResp Profile(JObject task)
        {
            return new WebReportMsg.CommcellProfileResp
            {
                msg = new AppMsg.GenericResp { errorCode = 0 },
                taskDetail = new List<WebReportMsg.TaskBasicProp> { ToTaskProp(task) }
            };
        }
    }
}
