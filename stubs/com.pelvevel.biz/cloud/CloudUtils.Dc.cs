// Stand-in for com.pelvevel.biz.cloud.CloudUtils: creation of analytics clouds.
using System;

namespace com.pelvevel.biz.cloud
{
    public partial class CloudUtils
    {
        public static AppMsg.GenericResp CreateLegacyCloud(int userId, string cloudName, int clientId, int cloudType, string indexPath, int memory, int port)
        {
            throw new NotImplementedException();
        }
    }
}
