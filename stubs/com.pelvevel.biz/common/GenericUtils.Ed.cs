// Stand-in for com.pelvevel.biz.common's generic helpers: deep copies and conversions between message classes of the same shape.
using System;
using Newtonsoft.Json;

namespace com.pelvevel.biz.common
{
    public static partial class GenericUtils
    {
        public static T DeepClone<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }
    }

    public static partial class GenericConverter
    {
        public static object Convert(object value, Type from, Type to)
        {
            return value == null ? null : JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value, from, null), to);
        }
    }
}
