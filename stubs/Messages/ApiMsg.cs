// Stand-in for the product's ApiMsg message classes.
using System.Collections.Generic;

namespace ApiMsg
{
    public partial class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }

    public partial class ClearCacheRequest
    {
        public List<string> keys;
    }
}
