// Stand-in for DM2WebDB.dmClient: the web server's install folder of a client, from the store's clients rows.
using System.Linq;

namespace DM2WebDB
{
    public partial class dmClient
    {
        /// <summary>The client's web server install folder; null when the client has none.</summary>
        public string GetWebServerInstallPath(int clientId)
        {
            return (string)CommServe.Store.Rows("clients").FirstOrDefault(c => (int?)c["clientId"] == clientId)?["installPath"];
        }
    }
}
