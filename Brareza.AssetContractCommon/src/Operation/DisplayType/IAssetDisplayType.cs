using System;
using System.Xml;

namespace Brareza.AssetContractCommon.Operation.DisplayType
{
	/// <summary>
	/// Display type that stores an operation task's input value in its version xml.
	/// </summary>
	public interface IAssetDisplayType
	{
		void GenerateInParameterValuesXML(XmlTextWriter xmlBuilder, string name, object inParamValues);

		object GenerateInParameterValues(XmlNode itemNode);
	}
}
