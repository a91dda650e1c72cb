// Stand-in for the web server's handler exception with the product's error code and the entity it concerns.
using System.Net;

namespace GALLANIX.WebServer.Handlers
{
    public partial class HandlerException
    {
        public int ErrorCode { get; private set; }
        public CvEntitiesMsg.GenericEntity Entity { get; private set; }

        public HandlerException(HttpStatusCode statusCode, int errorCode, string message, CvEntitiesMsg.GenericEntity entity)
            : base(message)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
            Entity = entity;
        }
    }
}
