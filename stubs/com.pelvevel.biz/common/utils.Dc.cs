// Stand-in for com.pelvevel.biz.common.utils: the directory groups of a domain user, from his users row.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.common
{
    public static partial class utils
    {
        /// <summary>The groups of the domain user in his directory; null when the directory does not know him.</summary>
        public static IEnumerable<string> GetADUserGroups(string userName, string domain)
        {
            JObject user = CommServe.Store.Rows("users").FirstOrDefault(u => string.Equals((string)u["userName"], userName, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)u["domainName"], domain, StringComparison.OrdinalIgnoreCase));
            return user?["adGroups"]?.Values<string>().ToList();
        }
    }
}
