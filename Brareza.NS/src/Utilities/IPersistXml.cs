using System.Xml;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// An object that writes itself as an XML element and reads itself back from one.
	/// </summary>
	public interface IPersistXml
	{
		void ToXml(XmlTextWriter xmlBuilder, string nodeName);

		void FromXml(XmlNode node);
	}
}
