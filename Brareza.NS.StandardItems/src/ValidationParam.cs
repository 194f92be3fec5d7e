/*
 * Describes one query parameter as read from a "parameter" XML element: its parameter name, the
 * key of the setting that supplies its value, and the name of a DbType member. FromXml reads these
 * from attributes, and OnToXml writes the same element back.
 */
using System.Xml;

namespace Brareza.NS.StandardItems
{
    class ValidationParam
    {
        private string name;
        private string coreSettingName;
        private string dbType;

        public string Name
        {
            get { return this.name; }
        }

        public string CoreSettingName
        {
            get { return this.coreSettingName; }
        }

        public string DbType
        {
            get { return this.dbType; }
        }

        public void OnToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("parameter");
            xmlWriter.WriteAttributeString("name", this.name);
            xmlWriter.WriteAttributeString("coreSettingName", this.coreSettingName);
            xmlWriter.WriteAttributeString("dbType", this.dbType);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Any absent attribute becomes an empty string rather than null, which
        /// ValidationQuery.Execute relies on when it skips parameters that have an empty field.
        /// </summary>
        internal static ValidationParam FromXml(XmlNode paramNode)
        {
            ValidationParam newParam = new ValidationParam();


            XmlNode attributeNode = paramNode.Attributes.GetNamedItem("name");
            if (attributeNode != null)
                newParam.name = attributeNode.Value;
            else
                newParam.name = string.Empty;

            // The "coreSettingType" attribute is read only when "coreSettingName" is absent;
            // OnToXml always writes the latter name.
            attributeNode = paramNode.Attributes.GetNamedItem("coreSettingName") ?? paramNode.Attributes.GetNamedItem("coreSettingType");
            if (attributeNode != null)
                newParam.coreSettingName = attributeNode.Value;
            else
                newParam.coreSettingName = string.Empty;

            attributeNode = paramNode.Attributes.GetNamedItem("dbType");
            if (attributeNode != null)
                newParam.dbType = attributeNode.Value;
            else
                newParam.dbType = string.Empty;

            return newParam;
        }
    }
}
