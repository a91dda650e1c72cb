// Stand-in for the web handlers' XMLHelper: a message object written as XML.
namespace GALLANIX.WebServer.Handlers
{
    public static partial class XMLHelper
    {
        public static string encode(object message)
        {
            return XmlManagedMsg.XMLEncoder.encode(message);
        }
    }
}
