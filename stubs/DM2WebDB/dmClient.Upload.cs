// Stand-in for DM2WebDB.dmClient: the GUID of a client, from the store's clients rows.
using System.Linq;

namespace DM2WebDB
{
    public partial class dmClient
    {
        public string GetClientGUID(int clientId)
        {
            return (string)CommServe.Store.Rows("clients").FirstOrDefault(c => (int?)c["clientId"] == clientId)?["clientGUID"];
        }
    }
}
