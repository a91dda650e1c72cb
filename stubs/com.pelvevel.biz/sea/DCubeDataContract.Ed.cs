// Stand-in for com.pelvevel.biz.sea.DCubeDataContract: the type of a data source.
namespace com.pelvevel.biz.sea.DCubeDataContract
{
    public partial class DataSourceInfo
    {
        public DM2ContentIndexingMsg.SEDSType dataSourceType;
    }
}
