// Stand-in for com.pelvevel.biz.security: the request's auth token and the session it names (the store's `sessions` rows).
using System.Linq;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.security
{
    public static partial class TokenHelper
    {
        /// <summary>The Authtoken header of the request being served.</summary>
        public static string GetCurrentToken()
        {
            return RequestContext.Services?.GetService<IWebSessionInfoService>()?.Token;
        }

        /// <summary>Splits "CLIENT data" into the client name and the token data.</summary>
        public static void GetTokenParts(string token, ref string clientName, ref string tokenData)
        {
            int space = token.IndexOf(' ');
            clientName = space > 0 ? token.Substring(0, space) : string.Empty;
            tokenData = token.Substring(space + 1);
        }
    }

    public static partial class LogInInfo
    {
        /// <summary>The session whose token carries the token data; null when there is none.</summary>
        public static UserSessionInfo GetUserSessionInfo(string tokenData)
        {
            JObject session = CommServe.Store.Rows("sessions").FirstOrDefault(s => ((string)s["token"] ?? string.Empty).Split(' ').Last() == tokenData);
            if (session == null)
            {
                return null;
            }
            return new UserSessionInfo
            {
                sessionDetail = new SessionDetail
                {
                    sessionID = (string)session["sessionID"],
                    userName = (string)session["userName"],
                    userGUID = (string)session["userGUID"],
                    siteMode = (uint?)session["siteMode"] ?? 0
                }
            };
        }
    }
}
