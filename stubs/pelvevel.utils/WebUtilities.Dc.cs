// Stand-in for pelvevel.utils.WebUtilities: the registered directory domains, from the store's domains rows.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace pelvevel.utils
{
    public static partial class WebUtilities
    {
        /// <summary>The directory domains by upper-case name; the host name is the domain's server.</summary>
        public static Dictionary<string, DM2ContentIndexingMsg.DomainInfo> GetDomainMap()
        {
            Dictionary<string, DM2ContentIndexingMsg.DomainInfo> map = new Dictionary<string, DM2ContentIndexingMsg.DomainInfo>();
            foreach (JObject row in CommServe.Store.Rows("domains").Where(d => !((bool?)d["isCS"] ?? false)))
            {
                DM2ContentIndexingMsg.DomainInfo domain = row.ToObject<DM2ContentIndexingMsg.DomainInfo>();
                map[domain.domainName.ToUpper()] = domain;
            }
            return map;
        }
    }
}
