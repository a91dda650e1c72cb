// Stand-in for com.pelvevel.biz.downloadCenter.DownloadCenterUploadHandler: the upload engine writing a package file into a repository folder.
using System.IO;
using GALLANIX.WebServer.Handlers;

namespace com.pelvevel.biz.downloadCenter
{
    public partial class DownloadCenterUploadHandler : UploadHandlerBase
    {
        public int repositoryId;
        public int serverType;
        public bool isNetworkRepo;
        public int clientId;
        public string browsePath;
        public bool waitForCopy;
        public string networkUserName;
        public string networkPassword;
        public string networkPath;

        /// <summary>
        /// The file goes into the browsed repository folder (under the share for a network repository given a relative folder). A local
        /// repository needs a permission of the user on the repository's client; a network share is reached with its own credentials.
        /// </summary>
        protected override bool GetEntityInfoFromRequest()
        {
            if (string.IsNullOrWhiteSpace(browsePath))
            {
                ErrorCode = 1001;
                ErrorString = "No repository folder given for the upload";
                return false;
            }
            UploadRequest.destFilePath = isNetworkRepo && !Path.IsPathRooted(browsePath) ? Path.Combine(networkPath ?? string.Empty, browsePath) : browsePath;
            EntityType = (int)CvEntitiesMsg.EntityType.CLIENT;
            EntityId = clientId;
            skipAclBasedUpload = isNetworkRepo;
            return true;
        }

        /// <summary>An upload goes into a known repository only.</summary>
        protected override bool CanUserUpload()
        {
            return repositoryId > 0;
        }
    }
}
