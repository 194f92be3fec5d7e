using System;
using System.Xml;


namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Interface to persist custom data in the Query XML
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public interface ICustomXml
	{
		/// <summary>
		/// Restores object from XML
		/// </summary>
		/// <param name="node">Entire XML content</param>
		void FromXml(XmlNode node);

		/// <summary>
		/// Generates object XML
		/// </summary>
		/// <param name="xw">XmlWriter to which the node is written. The root element will have been opened already.</param>
		void ToXml(XmlWriter xw);
	}
}
