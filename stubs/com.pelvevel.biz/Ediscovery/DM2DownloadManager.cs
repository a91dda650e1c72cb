// Stand-in for com.pelvevel.biz.Ediscovery.DM2DownloadManager: downloads of a user's items.
namespace com.pelvevel.biz.Ediscovery
{
    public partial class DM2DownloadManager : global::com.pelvevel.biz.restore.DownloadManager
    {
        private readonly CvEntitiesMsg.UserEntity user;

        public DM2DownloadManager(CvEntitiesMsg.UserEntity user)
        {
            this.user = user;
        }
    }
}
