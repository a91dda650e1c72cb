// Stand-in for com.pelvevel.biz.search.SearchWrapper: the content-indexing states of a result type (store table `cistates`).
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public partial class SearchWrapper
    {
        /// <summary>The CI states counted in the result type, comma separated.</summary>
        public string GetCIState(CIResultType resultType)
        {
            lock (Store.Sync)
            {
                return string.Join(",", Store.Table("cistates").Where(r => (string)r["resultType"] == resultType.ToString()).Select(r => (string)r["state"]));
            }
        }
    }
}
