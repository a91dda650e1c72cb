// Stand-in for com.pelvevel.biz.sea.SECommcellHandler: the other CommCells registered with this one.
using System.Linq;

namespace com.pelvevel.biz.sea
{
    /// <summary>A `commcells` row is a registered CommCell: id (2 is this one), aliasName, WebconsoleUrl (ending in "/").</summary>
    public partial class SECommcellHandler
    {
        public DCubeDataContract.SECommcellInfoResp GetSECommcellWithWebconsoleUrl(int userId)
        {
            return new DCubeDataContract.SECommcellInfoResp
            {
                commcellList = CommServe.Store.Rows("commcells").Select(c => c.ToObject<DCubeDataContract.SECommcell>()).ToList()
            };
        }
    }
}
