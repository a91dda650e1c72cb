// Stand-in for DM2WebLib pieces of the data-cube search: message ids, string helpers, dynamic-field switch and status pings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DM2WebLib
{
    public static partial class MSGCommonId
    {
        public const int IDS_OPERATION_FAILED = 10001;
        public const int IDS_SE_INPUT_REQUEST_EMPTY = 10551;
    }

    public static partial class MSGEDCommonId
    {
        public const int IDS_SE_AUDIT_INVALID_CLIENT_SUBCLIENT_ID = 11601;
        public const int IDS_SE_AUDIT_EMPTY_AUDIT_URL = 11602;
    }

    public static partial class dmConf
    {
        /// <summary>Dynamic fields are left out of schemas when the "DCubeDynamicFieldDisabled" setting is on.</summary>
        public static bool IsDCubeDynamicFieldDisabled()
        {
            return GetGenericBoolVal("DCubeDynamicFieldDisabled", false);
        }

        /// <summary>The web console's address ("WebConsoleURL" setting).</summary>
        public static string GetWebConsoleURL()
        {
            return CommServe.Store.Setting("WebConsoleURL");
        }
    }

    public partial class HttpUtil
    {
        /// <summary>A GET of the URL; its status (ServiceUnavailable when the server cannot be reached).</summary>
        public static HttpResp PingCheckWithStatus(string url)
        {
            return HttpGet(new HttpReq { inputUrl = url, timeOut = 5000, supressExceptionStack = true });
        }
    }
}

namespace DM2WebLib.Utils
{
    public static partial class StringUtil
    {
        public static string ToCommaSepValue<T>(List<T> items, Func<T, string> value)
        {
            return string.Join(",", (items ?? new List<T>()).Select(value));
        }
    }
}
