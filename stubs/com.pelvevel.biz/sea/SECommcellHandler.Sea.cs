// Stand-in for com.pelvevel.biz.sea.SECommcellHandler: the registered CommCells (the store's commcells rows) as the search handler lists them.
using System.Linq;
using CommServe;
using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.sea
{
    public partial class SECommcellHandler
    {
        /// <summary>The registered CommCells; the one of that id when given.</summary>
        public SECommcellInfoResp GetSECommcell(int userId, int commcellId)
        {
            return new SECommcellInfoResp { commcellList = Store.Rows("commcells").Where(c => commcellId <= 0 || SeaStore.Int(c, "id") == commcellId).Select(c => c.ToObject<SECommcell>()).ToList() };
        }

        /// <summary>The registered CommCells that have a web console address.</summary>
        public SECommcellInfoResp GetSECommcellWithWebconsoleUrl(int userId, int commcellId)
        {
            SECommcellInfoResp resp = GetSECommcell(userId, commcellId);
            resp.commcellList = resp.commcellList.Where(c => !string.IsNullOrEmpty(c.WebconsoleUrl)).ToList();
            return resp;
        }
    }
}
