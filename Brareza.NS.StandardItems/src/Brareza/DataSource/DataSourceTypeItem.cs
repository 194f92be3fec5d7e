using System;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.DataSource
{
	/// <summary>
	/// A kind of report offered when a new report is made: the report class it creates, where it
	/// stands in the menu, and whether it shows there at all.
	/// </summary>
	[Serializable]
	[Guid("5C0E7A94-2B61-4D8F-A3E9-81F4D6B20C57")]
	public class DataSourceTypeItem : Item
	{
		public Guid ReportClassGuid { get; set; }
		public int DisplayOrder { get; set; }
		public bool ShowInContextMenu { get; set; } = true;

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteElementString("reportClassGuid", ReportClassGuid.ToString("B"));
			writer.WriteElementString("displayOrder", DisplayOrder.ToString());
			writer.WriteElementString("showInContextMenu", ShowInContextMenu ? "true" : "false");
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			ReportClassGuid = new Guid(XmlUtils.GetXmlNodeText(itemNode, "reportClassGuid", Guid.Empty.ToString()));
			DisplayOrder = int.Parse(XmlUtils.GetXmlNodeText(itemNode, "displayOrder", "0"));
			ShowInContextMenu = StringUtils.IsTrueText(XmlUtils.GetXmlNodeText(itemNode, "showInContextMenu", "true"));
		}
	}
}
