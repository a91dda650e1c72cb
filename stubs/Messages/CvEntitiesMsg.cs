// Stand-in for the product's CvEntitiesMsg message classes.
namespace CvEntitiesMsg
{
    public class UserEntity
    {
        public int userId;
        public string userName;
        public string userGUID;
    }

    public class LocaleEntity
    {
        public int localeId;
    }
}
