using System;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;

namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// A parameter value in its stored form: the value's type name and its text (simple values) or
	/// XmlObjectFormatter XML (all others).
	/// </summary>
	[Serializable]
	public class ParamInfo
	{
		public ParamInfo(string paramType, string paramValue)
		{
			ParamType = paramType;
			ParamValue = paramValue;
		}

		public string ParamType { get; private set; }

		public string ParamValue { get; private set; }

		public object ToValue()
		{
			if (string.IsNullOrEmpty(ParamType) || ParamType == "null")
			{
				return null;
			}
			Type type = XmlObjectFormatter.ResolveType(ParamType);
			return XmlObjectFormatter.IsText(type)
				? XmlObjectFormatter.FromText(type, ParamValue ?? string.Empty)
				: ParamValue.FromXml(XmlObjectFormatter.FromXml);
		}
	}
}
