// Stand-in for DM2WebDB.dmFastServer: analytics index folders of a client.
using System;

namespace DM2WebDB
{
    public partial class dmFastServer
    {
        public string GetDefaultAnalyticsIndexPath(int clientId)
        {
            throw new NotImplementedException();
        }
    }
}
