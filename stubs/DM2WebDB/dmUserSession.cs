// Stand-in for DM2WebDB.dmUserSession: web sessions read from the store's sessions rows.
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace DM2WebDB
{
    public partial class dmUserSession
    {
        /// <summary>The session of that id; an empty session when there is none.</summary>
        public DM2ContentIndexingMsg.SessionDetail SelectSession(string sessionGuid)
        {
            JObject session;
            lock (Store.Sync)
            {
                session = Store.Table("sessions").FirstOrDefault(s => string.Equals((string)s["sessionID"], sessionGuid, StringComparison.OrdinalIgnoreCase));
            }
            return session?.ToObject<DM2ContentIndexingMsg.SessionDetail>() ?? new DM2ContentIndexingMsg.SessionDetail();
        }
    }
}
