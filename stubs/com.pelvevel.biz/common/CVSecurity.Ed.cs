// Stand-in for com.pelvevel.biz.common.CVSecurity: the ids of a named backup set of a client's agent.
using System;
using System.Linq;
using CommServe;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.common
{
    public partial class CVSecurity
    {
        /// <summary>The backup set of that name on the client (its backupsets row); null when there is none.</summary>
        public CvEntitiesMsg.GenericEntity GetEntityId(string clientName, string agent, object instance, string backupSetName)
        {
            JObject client = Store.Rows("clients").FirstOrDefault(c => string.Equals((string)c["clientName"], clientName, StringComparison.OrdinalIgnoreCase));
            JObject backupset = client == null ? null : Store.Rows("backupsets").FirstOrDefault(b => (int)b["clientId"] == (int)client["clientId"] && (string)b["backupsetName"] == backupSetName);
            return backupset == null ? null : new CvEntitiesMsg.GenericEntity { clientId = (int)client["clientId"], backupsetId = (int)backupset["backupsetId"] };
        }
    }
}
