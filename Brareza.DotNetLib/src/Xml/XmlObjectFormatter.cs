using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// Writes one value as a &lt;value type="..."&gt; element and reads it back: simple values as text,
    /// dictionaries as key/value pairs, lists as items, anything else through XmlSerializer.
    /// </summary>
    public static class XmlObjectFormatter
    {
        private const string ValueElement = "value";
        private const string EntryElement = "entry";
        private const string TypeAttribute = "type";
        private const string NullTypeName = "null";

        public static void ToXml(XmlWriter wr, object value)
        {
            wr.WriteStartElement(ValueElement);
            if (value == null)
            {
                wr.WriteAttributeString(TypeAttribute, NullTypeName);
                wr.WriteEndElement();
                return;
            }
            Type type = value.GetType();
            wr.WriteAttributeString(TypeAttribute, TypeName(type));
            string text;
            if (TryToText(value, out text))
            {
                wr.WriteString(text);
            }
            else if (value is IDictionary)
            {
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    wr.WriteStartElement(EntryElement);
                    ToXml(wr, entry.Key);
                    ToXml(wr, entry.Value);
                    wr.WriteEndElement();
                }
            }
            else if (value is IList && !(value is IXmlSerializable))
            {
                foreach (object item in (IList)value)
                {
                    ToXml(wr, item);
                }
            }
            else
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                new XmlSerializer(type).Serialize(wr, value, ns);
            }
            wr.WriteEndElement();
        }

        /// <summary>
        /// Reads the next value element; the reader is left after its end tag.
        /// </summary>
        public static object FromXml(XmlReader r)
        {
            XmlTextReaderHelper.MoveToExpectedNode(r, ValueElement);
            string typeName = r.GetAttribute(TypeAttribute);
            if (string.IsNullOrEmpty(typeName) || typeName == NullTypeName)
            {
                r.Skip();
                return null;
            }
            Type type = ResolveType(typeName);
            if (IsText(type))
            {
                return FromText(type, r.ReadElementString());
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                IDictionary dict = (IDictionary)Activator.CreateInstance(type);
                ReadChildren(r, () =>
                {
                    r.Read();
                    object key = FromXml(r);
                    object value = FromXml(r);
                    dict[key] = value;
                    r.MoveToContent();
                    r.Read();
                });
                return dict;
            }
            if (typeof(IList).IsAssignableFrom(type) && !typeof(IXmlSerializable).IsAssignableFrom(type))
            {
                List<object> items = new List<object>();
                ReadChildren(r, () => items.Add(FromXml(r)));
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                {
                    list.Add(item);
                }
                return list;
            }
            object result = null;
            bool empty = r.IsEmptyElement;
            using (XmlReader content = r.ReadSubtree())
            {
                content.Read();
                while (!empty && content.Read())
                {
                    if (content.NodeType == XmlNodeType.Element)
                    {
                        result = new XmlSerializer(type).Deserialize(content);
                        break;
                    }
                }
            }
            r.Read();
            return result;
        }

        /// <summary>
        /// Calls readChild for each child element of the element the reader stands on (each call must
        /// consume its element) and leaves the reader after the parent's end tag.
        /// </summary>
        internal static void ReadChildren(XmlReader r, Action readChild)
        {
            if (r.IsEmptyElement)
            {
                r.Read();
                return;
            }
            r.Read();
            while (!r.EOF)
            {
                r.MoveToContent();
                if (r.NodeType == XmlNodeType.EndElement)
                {
                    r.Read();
                    return;
                }
                if (r.NodeType == XmlNodeType.Element)
                    readChild();
                else
                    r.Read();
            }
        }

        internal static string TypeName(Type type)
        {
            return type.Assembly == typeof(object).Assembly ? type.FullName : type.FullName + ", " + type.Assembly.GetName().Name;
        }

        internal static Type ResolveType(string typeName)
        {
            return Type.GetType(typeName, true);
        }

        internal static bool IsText(Type type)
        {
            return Type.GetTypeCode(type) != TypeCode.Object || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]);
        }

        internal static bool TryToText(object value, out string text)
        {
            text = null;
            if (value == null || !IsText(value.GetType()))
            {
                return false;
            }
            if (value is byte[])
                text = Convert.ToBase64String((byte[])value);
            else if (value is DateTime)
                text = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            else if (value is TimeSpan)
                text = XmlConvert.ToString((TimeSpan)value);
            else if (value is Enum)
                text = value.ToString();
            else
                text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return true;
        }

        internal static object FromText(Type type, string text)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            if (type == typeof(Guid))
                return new Guid(text);
            if (type == typeof(TimeSpan))
                return XmlConvert.ToTimeSpan(text);
            if (type == typeof(DateTime))
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(DBNull))
                return DBNull.Value;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
