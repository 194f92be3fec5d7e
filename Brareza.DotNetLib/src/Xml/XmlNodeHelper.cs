using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// Attribute reading for XmlNode and XmlReader. An instance wraps a node that may be missing, and then
    /// answers every attribute with its default.
    /// </summary>
    public class XmlNodeHelper
    {
        private readonly XmlNode _node;

        public XmlNodeHelper(XmlNode node)
        {
            _node = node;
        }

        #region Instance members

        public string GetAttribute(string name)
        {
            return GetAttribute(name, string.Empty);
        }

        public string GetAttribute(string name, string defaultValue)
        {
            return GetAttr(_node, name, defaultValue);
        }

        public int GetIntAttribute(string name, int defaultValue = 0)
        {
            string value = GetAttr(_node, name, null);
            return value == null ? defaultValue : XmlConvert.ToInt32(value);
        }

        public bool GetBoolAttribute(string name, bool defaultValue = false)
        {
            string value = GetAttr(_node, name, null);
            return value == null ? defaultValue : ToBool(value);
        }

        public Guid GetGuidAttribute(string name)
        {
            string value = GetAttr(_node, name, null);
            return string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value);
        }

        #endregion

        #region XmlNode

        public static XmlNode SelectSingleNode(string xpath, XmlNode node)
        {
            return node == null ? null : node.SelectSingleNode(xpath);
        }

        public static XmlNodeHelper SelectSingleNode(XmlNode node, string xpath)
        {
            return new XmlNodeHelper(SelectSingleNode(xpath, node));
        }

        /// <summary>
        /// Null when the node or the attribute is missing.
        /// </summary>
        public static string GetAttr(XmlNode node, string name)
        {
            return GetAttr(node, name, null);
        }

        public static string GetAttr(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attr = node == null || node.Attributes == null ? null : node.Attributes[name];
            return attr == null ? defaultValue : attr.Value;
        }

        /// <summary>
        /// A required attribute that is missing throws an XmlItemNotFoundException.
        /// </summary>
        public static string GetAttr(XmlNode node, string name, bool required)
        {
            string value = GetAttr(node, name, null);
            if (value == null && required)
            {
                throw MissingAttribute(node == null ? null : node.Name, name);
            }
            return value;
        }

        public static int GetAttrInt(XmlNode node, string name)
        {
            return XmlConvert.ToInt32(GetAttr(node, name, true));
        }

        public static int GetAttrInt(XmlNode node, string name, int defaultValue)
        {
            string value = GetAttr(node, name, null);
            return value == null ? defaultValue : XmlConvert.ToInt32(value);
        }

        public static bool GetAttrBool(XmlNode node, string name)
        {
            return ToBool(GetAttr(node, name, true));
        }

        public static bool GetAttrBool(XmlNode node, string name, bool defaultValue)
        {
            string value = GetAttr(node, name, null);
            return value == null ? defaultValue : ToBool(value);
        }

        public static Guid GetAttrGuid(XmlNode node, string name)
        {
            return new Guid(GetAttr(node, name, true));
        }

        public static void UpdateXmlNodeAttribute(XmlDocument xmlDoc, XmlNode node, string name, string value)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr == null)
            {
                attr = xmlDoc.CreateAttribute(name);
                node.Attributes.Append(attr);
            }
            attr.Value = value;
        }

        public static void UpdateXmlNodeAttributes(XmlDocument xmlDoc, XmlNode node, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                UpdateXmlNodeAttribute(xmlDoc, node, attribute.Key, attribute.Value);
            }
        }

        /// <summary>
        /// Drops every element whose name is not in tagWhiteList and every attribute whose name is not in
        /// attributeWhiteList (comma-separated, case-insensitive), and returns what is left.
        /// </summary>
        public static string SanitizeXml(string xml, string attributeWhiteList, string tagWhiteList)
        {
            var tags = new HashSet<string>(tagWhiteList.Split(','), StringComparer.OrdinalIgnoreCase);
            var attributes = new HashSet<string>(attributeWhiteList.Split(','), StringComparer.OrdinalIgnoreCase);

            var xmlDoc = new XmlDocument { XmlResolver = null };
            xmlDoc.LoadXml(xml);
            if (!tags.Contains(xmlDoc.DocumentElement.Name))
            {
                return string.Empty;
            }

            foreach (XmlNode node in xmlDoc.DocumentElement.SelectNodes("descendant-or-self::node()").Cast<XmlNode>().ToList())
            {
                if (node.NodeType == XmlNodeType.Element && !tags.Contains(node.Name)
                    || node.NodeType == XmlNodeType.ProcessingInstruction || node.NodeType == XmlNodeType.Comment)
                {
                    node.ParentNode.RemoveChild(node);
                }
                else if (node.Attributes != null)
                {
                    foreach (XmlAttribute attr in node.Attributes.Cast<XmlAttribute>().Where(a => !attributes.Contains(a.Name)).ToList())
                    {
                        node.Attributes.Remove(attr);
                    }
                }
            }
            return xmlDoc.DocumentElement.OuterXml;
        }

        #endregion

        #region XmlReader

        public static string GetAttr(XmlReader r, string name)
        {
            string value = r.GetAttribute(name);
            if (value == null)
            {
                throw MissingAttribute(r.LocalName, name);
            }
            return value;
        }

        public static bool TryGetAttr(XmlReader r, string name, out string value)
        {
            value = r.GetAttribute(name);
            return value != null;
        }

        public static bool GetAttrBool(XmlReader r, string name)
        {
            return ToBool(GetAttr(r, name));
        }

        public static bool GetAttrBool(XmlReader r, string name, bool defaultValue)
        {
            string value;
            return TryGetAttr(r, name, out value) ? ToBool(value) : defaultValue;
        }

        public static Guid GetAttrGuid(XmlReader r, string name)
        {
            return new Guid(GetAttr(r, name));
        }

        public static bool TryGetAttrGuid(XmlReader r, string name, out Guid value)
        {
            string text;
            value = Guid.Empty;
            return TryGetAttr(r, name, out text) && Guid.TryParse(text, out value);
        }

        #endregion

        private static bool ToBool(string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static XmlException MissingAttribute(string element, string name)
        {
            return new XmlItemNotFoundException("The attribute \"" + name + "\" is missing on element \"" + element + "\".");
        }
    }
}
