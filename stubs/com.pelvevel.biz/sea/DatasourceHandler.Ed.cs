// Stand-in for com.pelvevel.biz.sea.DatasourceHandler: eDiscovery data sources (the store's datasources rows) and their types.
using System.Linq;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        public DCubeDataContract.DataSourceInfo GetDataSourceInfo(int userId, int dataSourceId, bool withProperties)
        {
            JObject row = CommServe.Store.Rows("datasources").FirstOrDefault(d => (int?)d["datasourceId"] == dataSourceId);
            return row == null ? null : new DCubeDataContract.DataSourceInfo { dataSourceType = row["datasourceType"].ToObject<SEDSType>() };
        }

        /// <summary>The data sources, one or of a type when given, as one collection.</summary>
        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int datasourceType, int summary, bool retrieveOnlyIfHandlerExists, bool ignoreFedSearch, bool isEdit)
        {
            return Ediscovery.EDiscoverySvc.Collections(CommServe.Store.Rows("datasources").Where(d => (datasourceId <= 0 || (int)d["datasourceId"] == datasourceId)
                && (datasourceType <= 0 || (int)d["datasourceType"].ToObject<SEDSType>() == datasourceType)));
        }
    }
}
