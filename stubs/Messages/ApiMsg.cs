// Stand-in for the product's ApiMsg message classes.
using System.Collections.Generic;

namespace ApiMsg
{
    public class GenericResp
    {
        public int errorCode;
        public string errorMessage;
    }

    public class ClearCacheRequest
    {
        public List<string> keys;
    }
}
