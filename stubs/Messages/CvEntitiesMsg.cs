// Stand-in for the product's CvEntitiesMsg message classes.
namespace CvEntitiesMsg
{
    public enum EntityType
    {
        CLIENT = 3,
        SUBCLIENT = 7,
        MAILBOX = 37,
        BACKUPSET = 6,
        PLAN = 38,
        DM2_SUBCLIENT_TYPE = 39,
        APPTYPE_ENTITY = 4,
        BACKUPSET_ENTITY = 6,
        TASK_ENTITY = 69,
        CLIENT_ENTITY = 1003,
        SE_DATASOURCE = 1132,
        SEARe = 4001
    }

    public partial class UserEntity
    {
        public int userId;
        public string userName;
        public string userGUID;
    }

    public partial class LocaleEntity
    {
        public int localeId;
    }

    public partial class ClientEntity
    {
        public int clientId;
        public string clientName;
        public string hostName;
    }

    public partial class GenericEntity
    {
        public EntityType _type_;
        public int clientId;
        public int subclientId;
    }
}
