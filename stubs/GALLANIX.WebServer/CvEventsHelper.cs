// Stand-in for the product's events helper: time conversions used by the calendar attachment.
using System;

namespace GALLANIX.WebServer.Handlers
{
    public static class CvEventsHelper
    {
        public static DateTime FromMilliSecondsSinceUnixEpoch(long milliSeconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(milliSeconds).UtcDateTime;
        }
    }
}
