// Stand-in for DM2WebLib.XMLHelper: message objects written as XML.
namespace DM2WebLib
{
    public static partial class XMLHelper
    {
        public static string encode(object message)
        {
            return XmlManagedMsg.XMLEncoder.encode(message);
        }
    }
}
