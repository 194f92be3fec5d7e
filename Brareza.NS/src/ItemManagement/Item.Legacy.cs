using System.Xml;

namespace Brareza.NS.ItemManagement
{
	public partial class Item
	{
		public void ImportLegacy(string itemXml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(itemXml);
			ImportLegacy(doc.DocumentElement);
		}

		// Reads 5.5 item xml: the item's own legacy reader, then what a derived item imports from it.
		public void ImportLegacy(XmlNode itemNode)
		{
			OnFromLegacyXml(itemNode);
			OnImportLegacy(itemNode);
		}
	}
}
