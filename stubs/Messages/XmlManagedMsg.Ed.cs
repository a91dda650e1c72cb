// Stand-in for the product's XmlManagedMsg decoder: the message type named by an XML's root tag.
using System;

namespace XmlManagedMsg
{
    public static partial class XMLDecoder
    {
        public static Enum getTagType(string xml)
        {
            throw new NotImplementedException();
        }
    }
}
