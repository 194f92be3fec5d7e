using System;

namespace Brareza.NS.StandardItems.Policies
{
	/// <summary>
	/// type of action parameter
	/// </summary>
	[Serializable()]
	public enum PolicyActionParameterType
	{
		DataSet,
		Environment,
		Global,
		Registry,
		MessageXml,
		ItemProperty
	}
}
