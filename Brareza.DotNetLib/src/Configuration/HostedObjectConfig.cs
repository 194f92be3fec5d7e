/*
 * Holds the type name, assembly name and config path of a hosted object and converts them to and
 * from a `<hostedObject>` XML element with three attributes. An instance is built either through
 * the validating constructor or through `Create`, which uses the blank constructor and then
 * `FromXml`. Only the constructor checks its inputs; `FromXml` stores whatever the attributes
 * hold.
 */
using System;
using System.Xml;

namespace Brareza.DotNetLib.Configuration
{
    public class HostedObjectConfig
    {
        private string _hostedObjectType;
        private string _hostedObjectAssembly;
        private string _configPath;

        public string HostedObjectType {
            get { return _hostedObjectType; }
            set { _hostedObjectType = value; }
        }

        public string HostedObjectAssembly {
            get { return _hostedObjectAssembly; }
            set { _hostedObjectAssembly = value; }
        }

        public string ConfigPath {
            get { return _configPath; }
            set { _configPath = value; }
        }

        public HostedObjectConfig()
        {
            /* Left blank intentionally */
        }

        /// <summary>
        /// Rejects a null or empty type or assembly with `ArgumentException`, but accepts a missing
        /// config path and stores it as an empty string.
        /// </summary>
        public HostedObjectConfig(string type, string assembly, string config)
        {
            if (string.IsNullOrEmpty(type)) {
                throw new ArgumentException("Invalid parameter.", "type");
            }

            if (string.IsNullOrEmpty(assembly)) {
                throw new ArgumentException("Invalid parameter.", "assembly");
            }

            _hostedObjectType = type;
            _hostedObjectAssembly = assembly;
            _configPath = config ?? string.Empty;
        }

        public void ToXml(XmlTextWriter wr)
        {
            // The `ElementWriter` writes the start tag here and the end tag when the using block
            // ends, so the attributes must be written inside the block.
            using (new Xml.ElementWriter(wr, "hostedObject"))
            {
                wr.WriteAttributeString("type", _hostedObjectType);
                wr.WriteAttributeString("assembly", _hostedObjectAssembly);
                wr.WriteAttributeString("configPath", _configPath);
            }
        }

        /// <summary>
        /// Skips the argument checks of the three-argument constructor, so the fields come straight
        /// from the XML.
        /// </summary>
        public static HostedObjectConfig Create(XmlNode node)
        {
            HostedObjectConfig hostedObjectConfig = new HostedObjectConfig();
            hostedObjectConfig.FromXml(node);

            return hostedObjectConfig;
        }

        public void FromXml(XmlNode node)
        {
            // Accepts either the `<hostedObject>` element itself (exact, case-sensitive name
            // match) or a node whose child of that name is looked up.
            XmlNode hostedObjectElement = (
                StringComparer.Ordinal.Compare(node.Name, "hostedObject") == 0) ? node : Xml.XmlNodeHelper.SelectSingleNode("hostedObject", node);
           
            _hostedObjectType = Xml.XmlNodeHelper.GetAttr(hostedObjectElement, "type");
            _hostedObjectAssembly = Xml.XmlNodeHelper.GetAttr(hostedObjectElement, "assembly");
            _configPath = Xml.XmlNodeHelper.GetAttr(hostedObjectElement, "configPath");
        }
    }
}
