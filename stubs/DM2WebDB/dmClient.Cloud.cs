// Stand-in for DM2WebDB.dmClient's client and subclient readers over the store's clients and subclients rows.
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmClient
    {
        public bool GetClientID(string clientName, ref int clientId)
        {
            JObject client = Client(c => string.Equals((string)c["clientName"], clientName, StringComparison.OrdinalIgnoreCase));
            clientId = (int?)client?["clientId"] ?? 0;
            return client != null;
        }

        public string GetClientName(int clientId)
        {
            return (string)Client(c => (int?)c["clientId"] == clientId)?["clientName"];
        }

        public int GetBackupSetIdForSubClient(int subclientId)
        {
            return (int?)Find(subclientId)?["backupsetId"] ?? 0;
        }

        public int GetClientIdBySubclient(int subclientId, bool physical)
        {
            return (int?)Find(subclientId)?["clientId"] ?? 0;
        }

        public bool IsJournal(int subclientId)
        {
            return (bool?)Find(subclientId)?["isJournal"] ?? false;
        }

        public bool IsCaseMgrSubclient(int subclientId)
        {
            return (bool?)Find(subclientId)?["isCaseMgrSubclient"] ?? false;
        }

        public bool IsSubclientValid(int subclientId)
        {
            JObject subclient = Find(subclientId);
            return subclient != null && !((bool?)subclient["deleted"] ?? false);
        }

        /// <summary>Where the content-indexing previews of the subclient (else of the user) are kept: the row's previewLocation.</summary>
        public string GetCIPreviewLocDetails(int subclientId, string userGuid)
        {
            JObject owner = subclientId > 0 ? Find(subclientId) : Store.Rows("users").FirstOrDefault(u => string.Equals((string)u["userGUID"], userGuid, StringComparison.OrdinalIgnoreCase));
            return (string)owner?["previewLocation"];
        }

        private static JObject Client(Func<JObject, bool> match)
        {
            return Store.Rows("clients").FirstOrDefault(match);
        }
    }

    public partial class dmFastServer
    {
        public int getCloudIdForSubClient(int subclientId)
        {
            return getCloudId(subclientId, 0);
        }
    }
}
