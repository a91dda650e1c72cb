// Stand-in for the product's XmlManagedMsg encoders.
using Newtonsoft.Json;

namespace XmlManagedMsg
{
    public static class JsonEncoder
    {
        public static string encode(object value, bool indent, bool ignoreNulls = false)
        {
            return JsonConvert.SerializeObject(value, indent ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include });
        }
    }
}
