// Stand-in for the product's workflow and GUI message classes (WorkflowMsg, EVGuiMsg and their data contracts) and the WebReportMsg request lists.
using System.Collections.Generic;

namespace WorkflowMsg
{
    public enum OutputFormat
    {
        Xml = 0
    }

    public partial class StartWorkflow
    {
        public CvEntitiesMsg.WorkflowEntity workflow;
        public CvEntitiesMsg.ClientEntity client;
        public OutputFormat outputFormat;
        public string options;
        public CvEntitiesMsg.ProcessingInstructionInfo processinginstructioninfo;
        public bool waitForResponse;
    }

    public partial class StartWorkflowResponse
    {
        public long jobId;
    }

    public partial class WorkflowCompletionResponse : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
        public long jobId;
    }

    public partial class GetClientForWorkflowResp
    {
        public CvEntitiesMsg.ClientEntity client;
    }
}

namespace EVGuiMsg
{
    public partial class GenericResp : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
    }
}

namespace EVGuiDataContract
{
    public partial class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }
}

namespace WorkflowDataContract
{
    public partial class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }
}

namespace JobManagerDataContract
{
    public partial class EDiscoveryArchClientInfoResponse
    {
        public List<CvEntitiesMsg.ClientEntity> clients;
    }
}

namespace WebReportMsg
{
    public partial class CommcellProfileResp
    {
        public AppMsg.GenericResp msg;
        public List<TaskBasicProp> taskDetail;
    }

    public partial class GetCommcellProfileReq
    {
        public TaskBasicProp taskBasicprop;
    }

    public partial class TaskBasicProp
    {
        public TaskInfo taskInfo;
        public List<TaskProp> taskProps;
    }

    public partial class TaskInfo
    {
        public int taskId;
        public string taskName;
        public int ownerId;
        public string ownerName;
    }

    public partial class TaskProp
    {
        public string attrName;
        public string attrVal;
    }
}
