// Stand-in for the product's AppMsg message classes: members of the index-ingestion, maintenance and CI-task messages.
using System.Collections.Generic;

namespace AppMsg
{
    public partial class CITaskMsgReq
    {
        public int taskId;
        public string taskType;
        public int clientId;
        public int appId;
        public List<CVCentralIndexItem> items;
    }

    public partial class CITaskMsgResp
    {
        public int taskId;
        public string state;
        public int itemsProcessed;
    }

    public partial class CVExchangeIndexItemReq
    {
        public int clientId;
        public int appId;
        public int retentionDays;
    }

    public partial class ExchangeIdxReparationReq
    {
        public int clientId;
        public int appId;
    }

    public partial class IdxRetentionReq
    {
        public int clientId;
        public int appId;
        public int retentionDays;
    }

    public partial class IndexBasedCIResp
    {
        public List<CVCentralIndexItem> items;
        public GenericResp error;
    }
}

namespace AppMsg
{
    public partial class IndexServerListResp
    {
        public List<DM2ContentIndexingMsg.CIServer> indexServers;
    }
}
