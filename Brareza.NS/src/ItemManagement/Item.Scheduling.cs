using System;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The schedule of a scheduled item (IItemScheduling): its schedule XML, whether it runs, or the shared schedule it follows.
	/// Kept in the item XML as &lt;itemSchedule enabled=".." sharedScheduleGuid=".."&gt;schedule xml&lt;/itemSchedule&gt;.
	/// </summary>
	public partial class Item
	{
		public virtual bool ScheduleEnabled { get; set; }

		public string ScheduleXml { get; set; }

		public Guid SharedScheduleGuid { get; set; }

		private void WriteSchedule(XmlTextWriter writer)
		{
			if (string.IsNullOrEmpty(ScheduleXml) && SharedScheduleGuid == Guid.Empty && !ScheduleEnabled)
				return;
			writer.WriteStartElement("itemSchedule");
			writer.WriteAttributeString("enabled", ScheduleEnabled ? "true" : "false");
			if (SharedScheduleGuid != Guid.Empty)
				writer.WriteAttributeString("sharedScheduleGuid", SharedScheduleGuid.ToString("B"));
			if (!string.IsNullOrEmpty(ScheduleXml))
				writer.WriteRaw(ScheduleXml);
			writer.WriteEndElement();
		}

		private void ReadSchedule(XmlElement element)
		{
			var schedule = element.SelectSingleNode("itemSchedule") as XmlElement;
			if (schedule == null)
				return;
			ScheduleEnabled = schedule.GetAttribute("enabled") == "true";
			Guid shared;
			SharedScheduleGuid = Guid.TryParse(schedule.GetAttribute("sharedScheduleGuid"), out shared) ? shared : Guid.Empty;
			ScheduleXml = schedule.InnerXml.Length == 0 ? null : schedule.InnerXml;
		}
	}
}
