/*
 * Extends the text display type with XML round-tripping of a parameter value. One method writes a
 * parameterValue element with name and value attributes, and the other reads the value attribute
 * back as a string.
 */
using System;
using Brareza.TaskManagement.DisplayTypes;
using System.Xml;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using System.Runtime.InteropServices;


namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// DisplayType for text.
	/// The framework type is a string.
	/// </summary>
	[Guid("e7f6a422-5fe4-4e22-86e9-b55d09c84eca")]
	public class AssetTextDisplayType : TextDisplayType, IAssetDisplayType
	{

		/// <summary>
		/// The resource manager is keyed to the base TextDisplayType, not to this class.
		/// </summary>
		BrarezaResourceManager m_rm = new BrarezaResourceManager(typeof(TextDisplayType));

		#region Xml serialization code


		public void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues)
		{
			xmlBuilder.WriteStartElement("parameterValue");
			xmlBuilder.WriteAttributeString("name", name);
			// The value is stored through ToString, so a null inParamValues throws, and a
			// non-string value returns only as text: an int 5 is written as "5" and is read back
			// as the string "5".
			xmlBuilder.WriteAttributeString("value", inParamValues.ToString());
			xmlBuilder.WriteEndElement();
		}

		public object GenerateInParameterValues(XmlNode itemNode)
		{
			// Throws if the node has no value attribute, because the indexer then yields null.
			return itemNode.Attributes["value"].Value.ToString();
		}
		#endregion
	}
}
