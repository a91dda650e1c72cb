// Stand-in for the web handlers' XMLHelper: XML read into message objects.
namespace GALLANIX.WebServer.Handlers
{
    public static partial class XMLHelper
    {
        public static T ConvertToObject<T>(string xml, bool ignoreErrors, string callerName) where T : new()
        {
            return (T)XmlManagedMsg.XMLDecoder.ReadXml(xml, new T());
        }
    }
}
