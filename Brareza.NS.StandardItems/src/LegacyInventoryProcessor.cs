using System;

namespace Brareza.NS.StandardItems
{
	// Converts inventory of the old agent formats (XmlInventory, WbemEventObject, legacyInventory CDATA) to the current one.
	// Like the 5_5 item conversions, these formats are no longer supported: a message in one of them is refused.
	[Obsolete("5_5 inventory formats are no longer supported.")]
	public static class LegacyInventoryProcessor
	{
		public static string ConvertOldStyleInventoryToNew(string legacyInventory)
		{
			throw new NotSupportedException("5_5 inventory is not supported.");
		}

		public static void ConvertLegacyClassToNewClass(System.Xml.XmlNode legacyInventory, out string dataClasses, int resourceId)
		{
			throw new NotSupportedException("5_5 inventory classes are not supported.");
		}

		public static void ConvertLegacyInventoryXml(string legacyMessage, out string resources, out string associations)
		{
			throw new NotSupportedException("5_5 inventory messages are not supported.");
		}
	}
}
