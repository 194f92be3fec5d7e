using System.Xml;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// XmlNodeHelper's attribute readers as extensions of XmlNode.
    /// </summary>
    public static class XmlNodeExtensions
    {
        public static string GetAttr(this XmlNode node, string name)
        {
            return XmlNodeHelper.GetAttr(node, name);
        }

        public static string GetAttr(this XmlNode node, string name, bool required)
        {
            return XmlNodeHelper.GetAttr(node, name, required);
        }

        public static int GetAttrInt(this XmlNode node, string name)
        {
            return XmlNodeHelper.GetAttrInt(node, name);
        }

        public static int GetAttrInt(this XmlNode node, string name, int defaultValue)
        {
            return XmlNodeHelper.GetAttrInt(node, name, defaultValue);
        }

        public static bool GetAttrBool(this XmlNode node, string name, bool defaultValue)
        {
            return XmlNodeHelper.GetAttrBool(node, name, defaultValue);
        }
    }
}
