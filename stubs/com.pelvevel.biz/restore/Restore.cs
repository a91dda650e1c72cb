// Stand-in for com.pelvevel.biz.restore: downloads of search results and their status.
using System;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.restore
{
    public static partial class PostProcessDownloadImpl
    {
        public static DM2ContentIndexingMsg.PostProcessDownloadResp PostProcess(DM2ContentIndexingMsg.PostProcessDownloadReq req)
        {
            throw new NotImplementedException();
        }
    }

    public static partial class RestoreUtilities
    {
        public static ContainerDO.Error ValidateExportInputs(string downLoadSetID, string description, string destinationPath, string fileType)
        {
            throw new NotImplementedException();
        }
    }

    public partial class DownLoad
    {
        public ContainerDO.EJobStatus GetAndUpdateDownloadStatus(string downloadId)
        {
            throw new NotImplementedException();
        }
    }

    public partial class DownloadManager
    {
        public virtual ContainerDO.DownloadResp Download(ContainerDO.DownloadRequest req, string userGuid)
        {
            throw new NotImplementedException();
        }
    }

    public partial class ComplianceDownloadManager : DownloadManager
    {
    }

    public partial class EmailXMLDownloadManager : DownloadManager
    {
    }

    public static partial class EmailXMLDownloadManagerFactory
    {
        public static DownLoad getDownloadInstance(string sessionGuid)
        {
            throw new NotImplementedException();
        }
    }
}
