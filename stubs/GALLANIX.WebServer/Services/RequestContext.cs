// Stand-in for the web server's ambient request scope: the services of the request being served, or the host's own outside a request.
using System;
using System.Threading;

namespace GALLANIX.WebServer.Services
{
    public static class RequestContext
    {
        private static readonly AsyncLocal<IServiceProvider> current = new AsyncLocal<IServiceProvider>();

        public static IServiceProvider Root { get; set; }

        public static IServiceProvider Services
        {
            get { return current.Value ?? Root; }
            set { current.Value = value; }
        }
    }
}
