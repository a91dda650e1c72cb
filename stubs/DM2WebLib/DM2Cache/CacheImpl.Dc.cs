// Stand-in for the product's web-server cache: removal of an entry kept for one kind of cached data.
using System.Collections.Generic;

namespace DM2WebLib.DM2Cache
{
    public static partial class CacheImpl
    {
        public static int Remove(string key, CacheEntity entity)
        {
            return Remove(new List<string> { key + "|" + entity });
        }
    }
}
