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
    }
}
