// Stand-in for the web server's session service: the request's query string.
using System;
using System.Linq;

namespace GALLANIX.WebServer.Services
{
    public partial interface IWebSessionInfoService
    {
        /// <summary>The query string of the request, with its leading '?', rebuilt from the request's parameters.</summary>
        string QueryString
        {
            get
            {
                string query = string.Join("&", Parameters.SelectMany(p => p.Value.Select(v => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(v ?? string.Empty))));
                return query.Length == 0 ? string.Empty : "?" + query;
            }
        }
    }
}
