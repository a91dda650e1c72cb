// Stand-in for com.pelvevel.biz.sea.CollectionHandler: access nodes and engine statistics of the data-cube engine.
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class CollectionHandler
    {
        /// <summary>The clients that serve as access nodes of the index server's client (clients rows whose accessNodeFor lists it).</summary>
        public GenericEntityResp GetSEAccessNodes(int userId, int clientId, SEDSType type, DCubeCrawlType crawlType)
        {
            return new GenericEntityResp
            {
                entities = Store.Rows("clients").Where(c => c["accessNodeFor"]?.Values<int>().Contains(clientId) ?? false)
                    .Select(c => new NameValue { name = SeaStore.Str(c, "clientName"), value = SeaStore.Str(c, "clientId") }).ToList()
            };
        }

        /// <summary>Documents and their total Size in the data sources (one when named) on the cloud that the user may use.</summary>
        public SEEngineStatsInfo GetEngineStatsInfo(int cloudId, int userId, string datasource)
        {
            List<int> sources = Store.Rows("datasources").Where(d => SeaStore.Int(d, "cloudId") == cloudId && SeaStore.CanUse(userId, d)
                && (string.IsNullOrEmpty(datasource) || SeaStore.Str(d, "datasourceName") == datasource)).Select(d => SeaStore.Int(d, "datasourceId")).ToList();
            List<JObject> docs = Store.Rows(IndexServer.Table).Where(d => sources.Contains(SeaStore.Int(d, "SourceId"))).ToList();
            return new SEEngineStatsInfo { cloudId = cloudId, datasource = datasource, numDocs = docs.Count, sizeInKB = docs.Sum(d => (long?)IndexServer.Field(d, "Size") ?? 0) };
        }
    }
}
