// Stand-in for the web server's session service: the Authtoken header names a row of the CommServe store's "sessions" table.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Services
{
    public class WebSessionInfoService : IWebSessionInfoService
    {
        private readonly HttpContext context;
        private readonly JObject session;

        public WebSessionInfoService(HttpContext context)
        {
            this.context = context;
            string token = Token;
            if (!string.IsNullOrEmpty(token))
            {
                session = CommServe.Store.Table("sessions").FirstOrDefault(row => (string)row["token"] == token);
            }
        }

        public IEnumerable<KeyValuePair<string, StringValues>> Parameters
        {
            get { return context == null ? Enumerable.Empty<KeyValuePair<string, StringValues>>() : context.Request.Query; }
        }

        public string Token
        {
            get { return GetWebRequestHeaderValue("Authtoken"); }
        }

        public string ClientIP
        {
            get { return context?.Connection.RemoteIpAddress?.ToString() ?? "127.0.0.1"; }
        }

        public uint LocaleId
        {
            get { return (uint?)session?["localeId"] ?? 0; }
        }

        public string SessionGuid
        {
            get { return (string)session?["sessionID"]; }
        }

        public string GetWebRequestHeaderValue(string headerName)
        {
            if (context != null && context.Request.Headers.TryGetValue(headerName, out StringValues value))
            {
                return value.ToString();
            }
            return null;
        }

        public bool GetLoggedInUserInfo(out CvEntitiesMsg.UserEntity user)
        {
            user = new CvEntitiesMsg.UserEntity();
            if (session == null)
            {
                return false;
            }
            user.userId = (int?)session["userId"] ?? 0;
            user.userName = (string)session["userName"];
            user.userGUID = (string)session["userGUID"];
            return user.userId > 0;
        }

        public bool GetLoggedInUserInfo(out string userGuid, out int userId, out string userName)
        {
            bool loggedIn = GetLoggedInUserInfo(out CvEntitiesMsg.UserEntity user);
            userGuid = user.userGUID;
            userId = user.userId;
            userName = user.userName;
            return loggedIn;
        }

        public bool GetLoggedInUserInfo(out Guid userGuid, out int userId, out string userName)
        {
            bool loggedIn = GetLoggedInUserInfo(out string guid, out userId, out userName);
            Guid.TryParse(guid, out userGuid);
            return loggedIn;
        }
    }
}
