using System;
using System.ComponentModel;
using System.Xml;

namespace Alvovio.Installation.Xml.Extensions
{
    /// <summary>
    /// Looks up elements and attributes of a listing document; a required one that is absent, or
    /// text that is not of the asked type, ends in an XmlValidationException.
    /// </summary>
    public static class Validator
    {
        public static XmlNode GetRequiredElement(XmlNode node, string xpath, bool allowMissing = false)
        {
            XmlNode element = node.SelectSingleNode(xpath);
            if (element == null && !allowMissing)
                throw XmlValidationException.ElementIsMissingChildElement(node.Name, xpath);
            return element;
        }

        public static XmlNode GetOptionalElement(XmlNode node, string xpath)
        {
            return node.SelectSingleNode(xpath);
        }

        public static XmlNodeList GetRequiredElements(XmlNode node, string xpath, bool allowEmpty = false)
        {
            XmlNodeList elements = node.SelectNodes(xpath);
            if (elements.Count == 0 && !allowEmpty)
                throw XmlValidationException.ElementIsMissingChildElement(node.Name, xpath);
            return elements;
        }

        public static XmlNodeList GetOptionalElements(XmlNode node, string xpath)
        {
            return node.SelectNodes(xpath);
        }

        public static XmlNode GetRequiredAttribute(XmlNode node, string name)
        {
            XmlNode attribute = GetOptionalAttribute(node, name);
            if (attribute == null)
                throw XmlValidationException.ElementIsMissingAttribute(node.Name, name);
            return attribute;
        }

        public static XmlNode GetOptionalAttribute(XmlNode node, string name)
        {
            return node.Attributes == null ? null : node.Attributes[name];
        }

        /// <summary>
        /// Converts the node's text to T (enums by member names, case ignored). A missing node
        /// gives defaultValue when optional, and throws otherwise.
        /// </summary>
        public static T GetInnerTextType<T>(XmlNode node, bool optional, T defaultValue)
        {
            if (node == null)
            {
                if (optional)
                    return defaultValue;
                throw new XmlValidationException(string.Format("A required {0} value is missing.", typeof(T).Name));
            }
            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(node.InnerText);
            }
            catch (Exception e)
            {
                throw new XmlValidationException(string.Format("'{0}' has invalid value '{1}' (expected {2}).", node.Name, node.InnerText, typeof(T).Name), e);
            }
        }
    }
}
