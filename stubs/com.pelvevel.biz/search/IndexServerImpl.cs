// Stand-in for com.pelvevel.biz.search.IndexServerImpl: tells index-server clouds from search-engine clouds (store table `ciservers`).
using global::com.pelvevel.biz.dataService;

namespace com.pelvevel.biz.search
{
    public partial class IndexServerImpl
    {
        public static bool IsIndexServer(int cloudId)
        {
            return CIServerTable.IsIndexServer(cloudId);
        }
    }
}
