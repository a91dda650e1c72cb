// Stand-in for XmlManagedMsg.XMLEncoder's log form of a message.
namespace XmlManagedMsg
{
    public partial class XMLEncoder
    {
        public static string encodeForLogging(object value)
        {
            return encode(value);
        }
    }
}
