// Stand-in for the Active Directory sign-in: a directory user is a users row of that domain, with its password and SIDs.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DM2WebLib.Security
{
    public partial class Authenticator
    {
        public string ADServerName { get; set; }
        public string SearchUserName { get; set; }
        public string UserSID { get; private set; }
        public string[] SIDList { get; private set; }

        /// <summary>Signs the user of the domain in; gives his SID and those of his groups.</summary>
        public bool AuthenticateAgainstAD(string userName, string password, string domain)
        {
            JObject user = CommServe.Store.Rows("users").FirstOrDefault(u => string.Equals((string)u["userName"], userName, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)u["domainName"], domain, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["password"] != password)
            {
                return false;
            }
            UserSID = (string)user["sid"];
            SIDList = user["groupSids"]?.Values<string>().ToArray() ?? new string[0];
            return true;
        }
    }
}
