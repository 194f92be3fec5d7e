using System;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// This is for the front end to know what type of datasource definition that is being defined in the XML
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public enum QueryTemplateType
	{
		/// <summary>
		/// Tells the front end which definition is in the XML.
		/// </summary>
		Simple = 0,
		Summary = 1
	}
}
