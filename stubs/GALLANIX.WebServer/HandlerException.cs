// Stand-in for the web server's handler exception: the host answers with its status code and body.
using System;
using System.Net;

namespace GALLANIX.WebServer.Handlers
{
    public partial class HandlerException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }
        public object Body { get; private set; }

        public HandlerException(HttpStatusCode statusCode, string message, Exception inner = null, string function = null, int line = 0)
            : base(message, inner)
        {
            StatusCode = statusCode;
        }

        public HandlerException(HttpStatusCode statusCode, object body, string message, string function = null)
            : base(message)
        {
            StatusCode = statusCode;
            Body = body;
        }
    }
}
