// Stand-in for com.pelvevel.biz.sea.CollectionHandler: access nodes and engine statistics of the data-cube engine.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class CollectionHandler
    {
        public GenericEntityResp GetSEAccessNodes(int userId, int clientId, SEDSType type, DCubeCrawlType crawlType)
        {
            throw new NotImplementedException();
        }

        public SEEngineStatsInfo GetEngineStatsInfo(int cloudId, int userId, string datasource)
        {
            throw new NotImplementedException();
        }
    }
}
