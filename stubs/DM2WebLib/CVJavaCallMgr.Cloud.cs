// Stand-in for DM2WebLib.CVJavaCallMgr's time helpers.
using System;

namespace DM2WebLib
{
    public static partial class CVJavaCallMgr
    {
        public static DateTime FromUnixTime(this long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }
    }
}
