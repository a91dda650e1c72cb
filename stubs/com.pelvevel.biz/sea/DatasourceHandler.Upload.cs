// Stand-in for com.pelvevel.biz.sea.DatasourceHandler: a data source's facts and upload folder, from the store's datasources rows.
using System.IO;
using System.Linq;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>The data source, when the user holds a permission on it; null otherwise.</summary>
        public DataSourceInfo GetDataSourceInfo(int userId, int dsId)
        {
            return DataSourceOfUser(userId, dsId)?.ToObject<DataSourceInfo>();
        }

        private static JObject DataSourceOfUser(int userId, int dsId)
        {
            JObject row = CommServe.Store.Rows("datasources").FirstOrDefault(r => (int?)r["datasourceId"] == dsId);
            bool allowed = row != null && new DM2WebDB.dmSecurity().GetUserPermissionsOnEntity(userId, CvEntitiesMsg.EntityType.SE_DATASOURCE, dsId).permissions.Count > 0;
            return allowed ? row : null;
        }
    }
}
