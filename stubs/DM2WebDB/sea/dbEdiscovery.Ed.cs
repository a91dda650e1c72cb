// Stand-in for DM2WebDB.sea.dbEdiscovery: index-server node statistics of eDiscovery.
using System;

namespace DM2WebDB.sea
{
    public partial class dbEdiscovery
    {
        public DM2ContentIndexingMsg.IndexServerNodeDiskResp GetIndexServerNodeStats(int userId, bool fetchStatsByRole, int indexServerClientId)
        {
            throw new NotImplementedException();
        }
    }
}
