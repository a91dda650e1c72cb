// Stand-in for the product's XmlManagedMsg encoders: message objects to and from XML (simple members as attributes, others as child elements) and JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace XmlManagedMsg
{
    public static class JsonEncoder
    {
        public static string encode(object value, bool indent, bool ignoreNulls = false)
        {
            return JsonConvert.SerializeObject(value, indent ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None,
                new JsonSerializerSettings { NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include });
        }
    }

    public partial class XMLEncoder
    {
        private bool indent = true;

        public void SetNoIndent()
        {
            indent = false;
        }

        public string encodeObject(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            XElement root = MessageXml.ToElement(value.GetType().Name, value);
            return root.ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        public static string encode(object value)
        {
            return new XMLEncoder().encodeObject(value);
        }
    }

    public static class XMLDecoder
    {
        /// <summary>
        /// Fills target from the XML message and returns it.
        /// </summary>
        public static object ReadXml(string xml, object target)
        {
            if (target == null || string.IsNullOrWhiteSpace(xml))
            {
                return target;
            }
            XElement root = XElement.Parse(xml.Trim());
            MessageXml.Fill(root, target);
            return target;
        }
    }

    internal static class MessageXml
    {
        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static Type ItemType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static IEnumerable<MemberInfo> Members(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                yield return field;
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    yield return property;
                }
            }
        }

        private static Type MemberType(MemberInfo member)
        {
            return member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static object GetValue(MemberInfo member, object target)
        {
            return member is FieldInfo field ? field.GetValue(target) : ((PropertyInfo)member).GetValue(target);
        }

        private static void SetValue(MemberInfo member, object target, object value)
        {
            if (member is FieldInfo field)
            {
                field.SetValue(target, value);
            }
            else
            {
                ((PropertyInfo)member).SetValue(target, value);
            }
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "true" : "false";
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                case DateTime time:
                    return time.ToString("o", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return value.GetType().IsEnum ? value.ToString() : formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static object FromText(string text, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }
                type = underlying;
            }
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text.Trim(), true);
            }
            if (type == typeof(bool))
            {
                string t = text.Trim();
                return t == "1" || string.Equals(t, "true", StringComparison.OrdinalIgnoreCase);
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }

        internal static XElement ToElement(string name, object value)
        {
            XElement element = new XElement(XmlConvert.EncodeLocalName(name));
            Type type = value.GetType();
            if (IsSimple(type))
            {
                element.Value = ToText(value);
                return element;
            }
            foreach (MemberInfo member in Members(type))
            {
                object memberValue = GetValue(member, value);
                if (memberValue == null)
                {
                    continue;
                }
                Type memberType = MemberType(member);
                if (IsSimple(memberType))
                {
                    element.SetAttributeValue(XmlConvert.EncodeLocalName(member.Name), ToText(memberValue));
                }
                else if (ItemType(memberType) != null)
                {
                    foreach (object item in (IEnumerable)memberValue)
                    {
                        if (item != null)
                        {
                            element.Add(ToElement(member.Name, item));
                        }
                    }
                }
                else
                {
                    element.Add(ToElement(member.Name, memberValue));
                }
            }
            return element;
        }

        private static object FromElement(XElement element, Type type)
        {
            if (IsSimple(type))
            {
                return FromText(element.Value, type);
            }
            object target = Activator.CreateInstance(type);
            Fill(element, target);
            return target;
        }

        internal static void Fill(XElement element, object target)
        {
            foreach (MemberInfo member in Members(target.GetType()))
            {
                string name = XmlConvert.EncodeLocalName(member.Name);
                Type memberType = MemberType(member);
                XAttribute attribute = element.Attributes().FirstOrDefault(a => a.Name.LocalName == name)
                    ?? element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
                List<XElement> children = element.Elements().Where(e => e.Name.LocalName == name).ToList();
                if (children.Count == 0)
                {
                    children = element.Elements().Where(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                if (IsSimple(memberType))
                {
                    if (attribute != null)
                    {
                        SetValue(member, target, FromText(attribute.Value, memberType));
                    }
                    else if (children.Count > 0)
                    {
                        SetValue(member, target, FromText(children[0].Value, memberType));
                    }
                }
                else if (ItemType(memberType) != null)
                {
                    if (children.Count == 0)
                    {
                        continue;
                    }
                    Type itemType = ItemType(memberType);
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                    foreach (XElement child in children)
                    {
                        list.Add(FromElement(child, itemType));
                    }
                    if (memberType.IsArray)
                    {
                        Array array = Array.CreateInstance(itemType, list.Count);
                        list.CopyTo(array, 0);
                        SetValue(member, target, array);
                    }
                    else
                    {
                        SetValue(member, target, list);
                    }
                }
                else if (children.Count > 0 && !memberType.IsAbstract && !memberType.IsInterface && memberType != typeof(object))
                {
                    SetValue(member, target, FromElement(children[0], memberType));
                }
            }
        }
    }
}
