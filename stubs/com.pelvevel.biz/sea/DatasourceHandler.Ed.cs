// Stand-in for com.pelvevel.biz.sea.DatasourceHandler: eDiscovery data sources and their types.
using System;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        public DCubeDataContract.DataSourceInfo GetDataSourceInfo(int userId, int dataSourceId, bool withProperties)
        {
            throw new NotImplementedException();
        }

        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int datasourceType, int summary, bool retrieveOnlyIfHandlerExists, bool ignoreFedSearch, bool isEdit)
        {
            throw new NotImplementedException();
        }
    }
}
