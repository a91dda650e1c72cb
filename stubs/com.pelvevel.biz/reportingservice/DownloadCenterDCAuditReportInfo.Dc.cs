// Stand-in for com.pelvevel.biz.reportingservice.DownloadCenterDCAuditReportInfo: the Download Center's download report rows.
using System;

namespace com.pelvevel.biz.reportingservice
{
    public static partial class DownloadCenterDCAuditReportInfo
    {
        public static void Add(string sourceServer, string destinationClient, string filePath, int packageId, int platformId, string downloadType)
        {
            throw new NotImplementedException();
        }
    }
}
