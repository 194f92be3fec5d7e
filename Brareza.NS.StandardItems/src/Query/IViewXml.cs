using System;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Interface for any View xml objects to implement so they can persist the Report Front End view settings
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public interface IViewXml
	{
		/// <summary>
		/// Front end view settings, round-tripped as an XML string.
		/// </summary>
		string ToXml();
		void FromXml(string xml);
	}
}
