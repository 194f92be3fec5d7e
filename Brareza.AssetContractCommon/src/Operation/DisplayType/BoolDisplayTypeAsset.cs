using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.TaskManagement.DisplayTypes;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{

    /// <summary>
    /// Summary description for BoolDisplayTypeAsset.
    /// </summary>
    [Guid("71242d56-efad-4fe7-af4f-99bec9fbfcb7")]
    public class BoolDisplayTypeAsset : BoolDisplayType, IAssetDisplayType
    {

        /// <summary>
        /// Generates XML for the agent to execute
        /// </summary>
        /// <param name="xmlBuilder">The XML document to write data to</param>
        /// <param name="name">The name of the parameter</param>
        /// <param name="inParamValues">The value being generated</param>
        public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
        {
            xmlBuilder.WriteStartElement("parameterValue");
            xmlBuilder.WriteAttributeString("name", name);
            // A value that is not a bool throws InvalidCastException. The value is written as
            // "True" or "False", which Boolean.Parse below reads back case-insensitively.
            xmlBuilder.WriteAttributeString("value", ((bool)inParamValues).ToString());

            xmlBuilder.WriteEndElement();
        }

        /// <summary>
        /// Generate a value from XML provided by another server or client
        /// </summary>
        /// <param name="itemNode">The XML node containing the XML</param>
        /// <returns></returns>
        public object GenerateInParameterValues(XmlNode itemNode)
        {
            // A missing value attribute throws NullReferenceException here.
            return System.Boolean.Parse(itemNode.Attributes["value"].Value);
        }
    }
}
