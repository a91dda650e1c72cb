// Stand-in for the web server's handler exception with the product's error code.
using System.Net;

namespace GALLANIX.WebServer.Handlers
{
    public partial class HandlerException
    {
        public HandlerException(HttpStatusCode statusCode, int errorCode, string message)
            : this(statusCode, errorCode, message, null)
        {
        }
    }
}
