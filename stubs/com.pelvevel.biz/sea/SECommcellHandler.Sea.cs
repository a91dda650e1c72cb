// Stand-in for com.pelvevel.biz.sea.SECommcellHandler: the registered CommCells as the search handler lists them.
using System;

namespace com.pelvevel.biz.sea
{
    public partial class SECommcellHandler
    {
        public DCubeDataContract.SECommcellInfoResp GetSECommcell(int userId, int commcellId)
        {
            throw new NotImplementedException();
        }

        public DCubeDataContract.SECommcellInfoResp GetSECommcellWithWebconsoleUrl(int userId, int commcellId)
        {
            throw new NotImplementedException();
        }
    }
}
