// Stand-in for the product's CvEntitiesMsg entities named by browse requests and archiving requests.
namespace CvEntitiesMsg
{
    public partial class GenericEntity
    {
        public int applicationId;
        public int backupsetId;
        public int instanceId;
        public int commCellId;
    }

    public partial class SubClientEntity
    {
        public EntityType _type_;
        public int subclientId;
        public string subclientName;
        public string clientName;
        public int backupsetId;
        public int applicationId;
    }

    public partial class BackupSetEntity
    {
        public EntityType _type_;
        public int clientId;
        public int backupsetId;
        public string backupsetName;
        public int applicationId;
    }

    public partial class PlanEntity
    {
        public EntityType _type_;
        public int planId;
    }
}
