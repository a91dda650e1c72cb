// Stand-in for com.pelvevel.biz.Ediscovery.EdiscoveryHelper's path check.
using System;

namespace com.pelvevel.biz.Ediscovery
{
    public static partial class EdiscoveryHelper
    {
        public static bool isWindowsPath(string path)
        {
            throw new NotImplementedException();
        }
    }
}
