// Stand-in for the web server's XML message service: message objects written as XML.
namespace GALLANIX.WebServer.Services
{
    public interface IXMLMessageHelperService
    {
        string ConvertToString(object message);
    }

    public class XMLMessageHelperService : IXMLMessageHelperService
    {
        public string ConvertToString(object message)
        {
            return XmlManagedMsg.XMLEncoder.encode(message);
        }
    }
}
