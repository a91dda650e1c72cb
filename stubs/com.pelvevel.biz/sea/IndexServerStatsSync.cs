// Stand-in for com.pelvevel.biz.sea.IndexServerStatsSync: statistics of an index server's cores.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class IndexServerStatsSync
    {
        public Error SyncIndexServerStats(int clientId)
        {
            throw new NotImplementedException();
        }
    }
}
