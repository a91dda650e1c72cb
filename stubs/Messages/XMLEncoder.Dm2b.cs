// Stand-in for the product's XmlManagedMsg encoder: dropping characters that XML cannot hold.
using System.Linq;
using System.Xml;

namespace XmlManagedMsg
{
    public partial class XMLEncoder
    {
        public static string EncodeInvalidXMLChar(string text)
        {
            return text == null ? null : new string(text.Where(XmlConvert.IsXmlChar).ToArray());
        }
    }
}
