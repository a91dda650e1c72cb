// Stand-in for the product's web server: the wrapped body of a call that takes several complex parameters.
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Host
{
    public static partial class WebServerHost
    {
        /// <summary>When more than one parameter is read from the body, a JSON body is an object whose members are named as those parameters.</summary>
        private static JObject WrappedBody(ParameterInfo[] parameters, byte[] body, string contentType)
        {
            string text = System.Text.Encoding.UTF8.GetString(body).TrimStart();
            bool xml = contentType != null && contentType.Contains("xml", StringComparison.OrdinalIgnoreCase);
            return parameters.Count(p => !IsSimple(p.ParameterType) && !IsContext(p.ParameterType)) > 1 && !xml && text.StartsWith("{") ? JObject.Parse(text) : null;
        }
    }
}
