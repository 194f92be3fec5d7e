/*
 * Declares an IItem extension that imports legacy item XML, either as a raw string or as an
 * already parsed XmlNode.
 */
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Summary description for ILegacyItemConversion.
	/// </summary>
	[System.Obsolete("Importing 5_5 style xml is no longer supported.")]
	[System.Runtime.InteropServices.Guid("C6D05356-AC78-4a29-B160-BB34B576ADFC")]
	public interface ILegacyItemConversion:IItem
	{
		void ImportLegacy(string itemXml);
		void ImportLegacy(XmlNode itemNode);
	}
}
