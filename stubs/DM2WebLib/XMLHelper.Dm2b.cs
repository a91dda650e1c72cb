// Stand-in for DM2WebLib.XMLHelper: message objects to and from XML (the XmlManagedMsg encoders).
namespace DM2WebLib
{
    public static partial class XMLHelper
    {
        public static string encode(object message)
        {
            return XmlManagedMsg.XMLEncoder.encode(message);
        }

        public static object ReadXml(string xml, object target)
        {
            return XmlManagedMsg.XMLDecoder.ReadXml(xml, target);
        }
    }
}
