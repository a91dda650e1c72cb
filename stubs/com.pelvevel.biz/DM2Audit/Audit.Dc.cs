// Stand-in for com.pelvevel.biz.DM2Audit.Audit: audit rows of user operations in the store's audits table.
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.DM2Audit
{
    public partial class Audit
    {
        public AppMsg.GenericResp auditDownloadReq(int userId, string sourceServer, string destinationClient, string filePath)
        {
            CommServe.Store.Insert("audits", new JObject
            {
                ["userId"] = userId,
                ["operation"] = "Download",
                ["sourceServer"] = sourceServer,
                ["destinationClient"] = destinationClient,
                ["filePath"] = filePath
            }, "auditId");
            return new AppMsg.GenericResp();
        }
    }
}
