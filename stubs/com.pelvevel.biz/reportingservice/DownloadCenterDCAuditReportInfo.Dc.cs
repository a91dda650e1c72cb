// Stand-in for com.pelvevel.biz.reportingservice.DownloadCenterDCAuditReportInfo: the Download Center's download report, rows of packagedownloads.
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.reportingservice
{
    public static partial class DownloadCenterDCAuditReportInfo
    {
        public static void Add(string sourceServer, string destinationClient, string filePath, int packageId, int platformId, string downloadType)
        {
            CommServe.Store.Insert("packagedownloads", new JObject
            {
                ["sourceServer"] = sourceServer,
                ["destinationClient"] = destinationClient,
                ["filePath"] = filePath,
                ["packageId"] = packageId,
                ["platformId"] = platformId,
                ["downloadType"] = downloadType
            });
        }
    }
}
