// Stand-in for the product's XmlManagedMsg encoder: a message written as XML, with or without declaration and indentation.
using System.Xml.Linq;

namespace XmlManagedMsg
{
    public partial class XMLEncoder
    {
        /// <summary>The message as XML; with an XML declaration and indented when asked. The encoder writes no namespaces.</summary>
        public string write(object value, bool declaration, bool indentXml, bool namespaces)
        {
            XElement root = MessageXml.ToElement(value.GetType().Name, value);
            string xml = root.ToString(indentXml ? SaveOptions.None : SaveOptions.DisableFormatting);
            return declaration ? new XDeclaration("1.0", "utf-8", null) + xml : xml;
        }
    }
}
