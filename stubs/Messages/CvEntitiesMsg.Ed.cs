// Stand-in for the product's CvEntitiesMsg entities used by eDiscovery: processing instructions and workflows.
namespace CvEntitiesMsg
{
    public partial class ProcessingInstructionInfo
    {
        public UserEntity user;
        public LocaleEntity locale;
    }

    public partial class WorkflowEntity
    {
        public string workflowName;
        public int workflowId;
    }
}

namespace CvEntitiesMsg
{
    public partial class ClientEntity
    {
        public EntityType _type_;
    }

    public partial class PlanEntity
    {
        public string planName;
    }
}
