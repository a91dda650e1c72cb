// Stand-in for the web server's session service: the logged-in user, locale, token and request values of the current request.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;

namespace GALLANIX.WebServer.Services
{
    public partial interface IWebSessionInfoService
    {
        IEnumerable<KeyValuePair<string, StringValues>> Parameters { get; }
        string Token { get; }
        string ClientIP { get; }
        uint LocaleId { get; }
        string SessionGuid { get; }
        string GetWebRequestHeaderValue(string headerName);
        bool GetLoggedInUserInfo(out CvEntitiesMsg.UserEntity user);
        bool GetLoggedInUserInfo(out string userGuid, out int userId, out string userName);
        bool GetLoggedInUserInfo(out Guid userGuid, out int userId, out string userName);
    }
}
