// Stand-in for the native network-share connection: the share is reached as a folder of this machine, so nothing is mounted.
using System;
using System.Net;

namespace DM2WebLib.UnManagedWrappers
{
    public partial class NetworkConnection : IDisposable
    {
        public NetworkConnection(string networkName, NetworkCredential credentials)
        {
        }

        public void Dispose()
        {
        }
    }
}
