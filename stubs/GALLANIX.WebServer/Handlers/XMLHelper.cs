// Stand-in for the web handlers' XMLHelper: message objects written as XML.
namespace GALLANIX.WebServer.Handlers
{
    public static partial class XMLHelper
    {
        public static string ConvertToString(object message)
        {
            return XmlManagedMsg.XMLEncoder.encode(message);
        }
    }
}
