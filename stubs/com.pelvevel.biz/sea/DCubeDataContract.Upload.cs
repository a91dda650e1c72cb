// Stand-in for com.pelvevel.biz.sea.DCubeDataContract: the basic facts of a data source.
namespace com.pelvevel.biz.sea.DCubeDataContract
{
    public partial class DataSourceInfo
    {
        public int dataSourceId;
        public int cloudID;
    }
}
