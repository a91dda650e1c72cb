// Stand-in for com.pelvevel.biz.dataService.CIServerImpl: the index servers configured on the CommServe (store table `ciservers`).
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.dataService
{
    public partial class CIServerImpl
    {
        /// <summary>The servers shown in a site mode and compliance search mode.</summary>
        public static List<CIServer> getCIServersForDisplay(SiteMode siteMode, string userGuid, ComplianceSearchMode searchMode)
        {
            return CIServerTable.ForDisplay(siteMode.ToString(), searchMode.ToString());
        }
    }
}
