// Stand-in for com.pelvevel.biz.sea.DCubeDataContract: search requests and the scopes of report and dynamic federated searches.
using System.Collections.Generic;

namespace com.pelvevel.biz.sea.DCubeDataContract
{
    public enum ReportType
    {
        ClientReport,
        IndexServerReport,
        CommCellReport
    }

    public partial class DCubeSearchRequest
    {
        public List<NameValuePair> searchParams;
    }

    public partial class NameValuePair
    {
        public string key;
        public string value;
    }

    public partial class ReportSearchEntityInfo
    {
        public ReportType reportSearchType;
        public string entityId;
        public int nodeclientId;
    }

    public partial class DynamicEntityInfo
    {
        public int entityType;
        public string entityIds;
        public string handlerName;
        public string DatasourceTypeName;
        public bool applyExtendedFileSecurityFilter;
        public bool isVirtualServerData;
        public bool reportsSearch;
        public List<DM2ContentIndexingMsg.Tag> tags;
    }
}
