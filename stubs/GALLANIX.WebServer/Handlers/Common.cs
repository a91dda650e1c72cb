// Stand-in for GALLANIX.WebServer.Handlers.Common: mail sending (rows of the store's mails table) and generic error messages.
using System.Collections.Generic;
using CommServe;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Handlers.Common
{
    public partial class EmailHelper
    {
        /// <summary>Sends the mail (adds it to the mails table); 0 on success.</summary>
        public int sendMail(AppMsg.EmailInfo emailInfo, out string output)
        {
            Store.Insert("mails", JObject.FromObject(emailInfo));
            output = string.Empty;
            return 0;
        }

        /// <summary>The mail address of the user of that name, as a one-item list; null when the user has none.</summary>
        public static List<AppMsg.Email> GetEmailList(string userName)
        {
            JObject user = DM2WebDB.UserDirectory.UserByName(userName);
            string email = (string)user?["email"];
            return string.IsNullOrEmpty(email) ? null
                : new List<AppMsg.Email> { new AppMsg.Email { displayName = (string)user["userName"], emailAddress = email } };
        }
    }

    public static partial class Util
    {
        public static CVGuiMsg.GenericResp GetGenericErrorMessage(int errorCode, string errorMessage)
        {
            return new CVGuiMsg.GenericResp { errorCode = errorCode, errorMessage = errorMessage };
        }
    }
}
