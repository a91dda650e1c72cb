// Stand-in for com.pelvevel.biz.DM2Audit.Audit: audit rows of user operations.
using System;

namespace com.pelvevel.biz.DM2Audit
{
    public partial class Audit
    {
        public AppMsg.GenericResp auditDownloadReq(int userId, string sourceServer, string destinationClient, string filePath)
        {
            throw new NotImplementedException();
        }
    }
}
