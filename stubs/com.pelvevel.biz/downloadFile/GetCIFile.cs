// Stand-in for com.pelvevel.biz.downloadFile.GetCIFile: the bytes of a prepared download.
using System;
using ContainerDO = DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.downloadFile
{
    public partial class GetCIFile
    {
        public bool needAudit;
        public int userId;
        public string downloadDestination;

        public ContainerDO.OpenFileResp getDownloadFile(ContainerDO.OpenFileReq req)
        {
            throw new NotImplementedException();
        }
    }
}
