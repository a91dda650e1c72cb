// Stand-in for com.pelvevel.biz.sea.SECommcellHandler: the other CommCells registered with this one.
using System;

namespace com.pelvevel.biz.sea
{
    public partial class SECommcellHandler
    {
        public DCubeDataContract.SECommcellInfoResp GetSECommcellWithWebconsoleUrl(int userId)
        {
            throw new NotImplementedException();
        }
    }
}
