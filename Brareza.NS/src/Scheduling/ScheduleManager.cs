using System;
using System.Globalization;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Sched = Brareza.Common.Scheduling;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Shared schedules (the items in the shared schedule folder), trigger descriptions and schedule dates.
	/// </summary>
	public static class ScheduleManager
	{
		private const string LogCategory = "ScheduleManager";

		public static readonly Guid SharedScheduleHomeFolderGuid = new Guid("5F2B7C1A-9D3E-4A60-B8C4-2E71D0A6F913");

		/// <summary>
		/// The shared schedule items as &lt;sharedSchedules&gt; holding each item's XML.
		/// </summary>
		public static string GetAllSharedSchedules()
		{
			var sb = new StringBuilder("<sharedSchedules>");
			foreach (Guid guid in Folder.GetChildrenByClass(SharedScheduleHomeFolderGuid, typeof(Item).GUID))
			{
				IItem item = Item.TryGetItem(guid);
				if (item != null)
					sb.Append(item.Export());
			}
			return sb.Append("</sharedSchedules>").ToString();
		}

		/// <summary>
		/// Saves every scheduled item again, so each registers its schedule anew; a failing item is logged and the rest go on.
		/// </summary>
		public static void RecreateAllSchedules()
		{
			var guids = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteContainer(
				"select [Guid] from [Item] where [State] like '%<itemSchedule%'", new GuidCollection(), (reader, list) => list.Add(reader.GetGuid(0)));
			foreach (Guid guid in guids)
			{
				try
				{
					IItem item = Item.GetItem(guid, ItemLoadFlags.WriteableIgnoreAll);
					if (item is IItemScheduling)
						item.Save();
				}
				catch (Exception ex)
				{
					EventLog.ReportWarning("Recreating the schedule of item " + guid.ToString("B") + " failed.", ex);
				}
			}
		}

		public static string LocalizeTriggerDescription(XmlNode triggerNode)
		{
			return LocalizeTriggerDescription(triggerNode, false);
		}

		/// <summary>
		/// A description of the trigger built from its definition (kind, interval, time); when the trigger cannot be read it
		/// throws if asked to, else keeps the node's Description attribute.
		/// </summary>
		public static string LocalizeTriggerDescription(XmlNode triggerNode, bool throwOnError)
		{
			try
			{
				var doc = new XmlDocument();
				bool oldForm = triggerNode.Name == "Trigger";
				XmlElement root = doc.CreateElement(oldForm ? "Schedule" : "schedule");
				doc.AppendChild(root);
				root.AppendChild(doc.ImportNode(triggerNode, true));
				var schedule = new Sched.Schedule();
				schedule.FromXml(root);
				Sched.Trigger[] triggers = schedule.Triggers;
				if (triggers.Length == 0)
					throw new FormatException("The node holds no trigger.");
				return Describe(triggers[0]);
			}
			catch (Exception ex)
			{
				if (throwOnError)
					throw;
				EventLog.ReportVerbose("Trigger description not built: " + ex.Message, LogCategory);
				XmlAttribute description = triggerNode.Attributes != null ? triggerNode.Attributes["Description"] : null;
				return description != null ? description.Value : string.Empty;
			}
		}

		private static string Describe(Sched.Trigger trigger)
		{
			var sb = new StringBuilder(trigger.Kind.ToString());
			if (trigger.Interval > 1)
				sb.Append(" /").Append(trigger.Interval.ToString(CultureInfo.CurrentCulture));
			var timed = trigger as Sched.TriggerByTime;
			if (timed != null)
			{
				sb.Append(' ').Append(DateTime.Today.Add(timed.RunTime).ToString("t", CultureInfo.CurrentCulture));
				if (timed.Repetition > TimeSpan.Zero)
					sb.Append(" +").Append(timed.Repetition.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads a schedule date written in any of the forms schedules have used (round-trip, invariant, current culture).
		/// </summary>
		public static bool TryParseAnyFormat(string text, out DateTime value)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				value = DateTime.MinValue;
				return false;
			}
			return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value)
				|| DateTime.TryParseExact(text, new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss Z", "yyyyMMddHHmmss", "yyyy-MM-dd" },
					CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value)
				|| DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
		}
	}
}
