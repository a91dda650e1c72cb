// Stand-in for com.pelvevel.biz.dataService client lookups: client-name suggestions from the store's `clients` table, servers by engine name.
using System;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.dataService
{
    public partial class ClientItemImpl
    {
        /// <summary>The clients whose name begins with the text (or equals it when exact), ordered by name and paged.</summary>
        public CustodianAssetInfo GetClientsInfo(SiteMode mode, string name, int offset, int pageSize, bool exactMatch)
        {
            name = name ?? string.Empty;
            var found = Store.Rows("clients").Where(c => exactMatch ? string.Equals((string)c["clientName"], name, StringComparison.OrdinalIgnoreCase)
                    : ((string)c["clientName"] ?? string.Empty).StartsWith(name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(c => (string)c["clientName"], StringComparer.OrdinalIgnoreCase).ToList();
            var page = found.Skip(Math.Max(0, offset));
            return new CustodianAssetInfo
            {
                totalCount = found.Count,
                galaxyEntity = (pageSize > 0 ? page.Take(pageSize) : page).Select(c => c.ToObject<CvEntitiesMsg.ClientEntity>()).ToList()
            };
        }
    }

    public partial class CIServerImpl
    {
        public static CIServer getCIServerByEngineName(string engineName)
        {
            JObject row = Store.Rows("ciservers").FirstOrDefault(r => string.Equals((string)r["engineName"], engineName, StringComparison.OrdinalIgnoreCase));
            return row == null ? null : IndexServer.ToMessage<CIServer>(row);
        }
    }
}
