// Stand-in for the product's smaller message namespaces used by the data-cube search handler: CommonMsg, TMMsgMsg, DM2Audit.DM2AuditMsg, ManagementAgent.
using System.Collections.Generic;

namespace CommonMsg
{
    public enum OperationType
    {
        OP_CREATE = 1,
        OP_EDIT = 2,
        OP_DELETE = 3,
        link = 4,
        unlink = 5
    }
}

namespace TMMsgMsg
{
    public partial class CreateTaskResp
    {
        public List<string> jobIds = new List<string>();
    }

    public partial class TaskInfo
    {
        public TaskInfoDetail taskInfo;
    }

    public partial class TaskInfoDetail
    {
        public List<SubTask> subTasks = new List<SubTask>();
    }

    public partial class SubTask
    {
        public TaskOptions options;
    }

    public partial class TaskOptions
    {
        public AdminOpts adminOpts;
    }

    public partial class AdminOpts
    {
        public AnalyticsRequestOption analyticsRequestOption;
    }

    public partial class AnalyticsRequestOption
    {
        public DM2ContentIndexingMsg.SearchAndUpdateReq searchAndUpdateOptions;
    }
}

namespace DM2Audit.DM2AuditMsg
{
    public enum AuditMessagesNumericId
    {
        IDS_CUSTOM_ENTITY_AUDIT_ADD_ENTITY_ID = 1612,
        IDS_CUSTOM_ENTITY_AUDIT_ADD_ENTITY_NAME = 1613,
        IDS_CUSTOM_ENTITY_AUDIT_ADD_ENTITY_USEAGE_TYPE = 1614
    }
}

namespace ManagementAgent
{
    public enum CVErrorCode
    {
        CV_BIZ_INTERNAL_ERROR = 1013
    }
}
