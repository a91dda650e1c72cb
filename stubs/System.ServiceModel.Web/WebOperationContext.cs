// Stand-in for WCF's WebOperationContext: the outgoing status of the current request, which the host applies to the response.
using System.Net;
using System.Threading;

namespace System.ServiceModel.Web
{
    public class WebOperationContext
    {
        private static readonly AsyncLocal<WebOperationContext> current = new AsyncLocal<WebOperationContext>();

        public static WebOperationContext Current
        {
            get { return current.Value ?? (current.Value = new WebOperationContext()); }
        }

        public static WebOperationContext Begin()
        {
            return current.Value = new WebOperationContext();
        }

        public OutgoingWebResponseContext OutgoingResponse { get; } = new OutgoingWebResponseContext();
    }

    public class OutgoingWebResponseContext
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string StatusDescription { get; set; }
    }
}
