// Stand-in for com.pelvevel.biz.sea.DCubeDataContract: registered CommCells and their web console addresses.
using System.Collections.Generic;

namespace com.pelvevel.biz.sea.DCubeDataContract
{
    public partial class SECommcellInfoResp
    {
        public List<SECommcell> commcellList;
    }

    public partial class SECommcell
    {
        public int id;
        public string WebconsoleUrl;
        public string aliasName;
    }
}
