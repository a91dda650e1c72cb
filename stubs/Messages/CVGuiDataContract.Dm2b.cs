// Stand-in for the product's CVGuiDataContract classes: the answer to a restore request.
using System.Collections.Generic;

namespace CVGuiDataContract
{
    public partial class StartPowerRestoreResp
    {
        public int jobId;
        public List<ErrorInfo> errList;
    }

    public partial class ErrorInfo
    {
        public uint errorCode;
        public string errorString;
    }
}
