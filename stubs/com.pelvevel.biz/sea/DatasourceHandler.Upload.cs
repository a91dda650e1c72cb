// Stand-in for com.pelvevel.biz.sea.DatasourceHandler: the basic facts of a data source the user may use, from the store's datasources rows.
using System.Linq;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>The data source, when the user owns it or holds a permission on it; null otherwise.</summary>
        public DataSourceInfo GetDataSourceInfo(int userId, int dsId)
        {
            return Usable(userId).FirstOrDefault(d => SeaStore.Int(d, "datasourceId") == dsId)?.ToObject<DataSourceInfo>();
        }
    }
}
