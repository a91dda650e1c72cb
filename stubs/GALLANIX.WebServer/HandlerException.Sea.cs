// Stand-in for the web server's handler exception: status given as a number.
using System.Net;

namespace GALLANIX.WebServer.Handlers
{
    public partial class HandlerException
    {
        public HandlerException(int statusCode, string message)
            : this((HttpStatusCode)statusCode, message)
        {
        }
    }
}
