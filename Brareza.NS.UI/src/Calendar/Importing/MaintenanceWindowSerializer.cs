using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Scheduling;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.StandardItems.AgentSettings;
using Brareza.NS.Replication;
using Brareza.Resource;

namespace Brareza.NS.UI.Calendar.Importing
{
	/// <summary>
	/// Serializes maintenance window items to the calendar (and can be deserialized from the calendar).  This class should be accessible on both the client
	/// and the server (for object instantiation/method calling purposes).
	/// </summary>
	[Guid("8574B6A2-5A4E-47B9-B4B2-06CBB0AE810C")]
	public class MaintenanceWindowSerializer : CalendarSerializer
	{
		/// <summary>
		/// Maintenance windows
		/// </summary>
		private static Guid maintenanceWindowClassGuid = new Guid("610E2AD7-E76E-44fb-AD6A-C6E638596325");

		IScheduledItemPropertyGetter _propertyGetter;

		/// <summary>
		/// Gets the source item class guids in Guidcollection object that this serializer supports.
		/// </summary>
		public override GuidCollection ItemTypeGuids
		{
			get
			{
				return new GuidCollection(maintenanceWindowClassGuid);
			}
		}

		/// <summary>
		/// Gets the display text for the a group of items that this serializer type concerns itself with.
		/// </summary>
		public override string ImportedItemGroupDisplayName
		{
			get { return MaintenanceWindowSerializer.ResMgr.GetString("Serializers_MaintenanceWindow_ImportedItemGroupDisplayName"); }
		}

		/// <summary>
		/// Gets the display text for the a group of items that this serializer type concerns itself with.
		/// </summary>
		public override string ImportedItemGroupDisplayNamePlural
		{
			get { return MaintenanceWindowSerializer.ResMgr.GetString("Serializers_MaintenanceWindow_ImportedItemGroupDisplayNamePlural"); }
		}

		/// <summary>
		/// Gets all of the guids of the maintenance windows that this serializer supports.
		/// </summary>
		/// <returns>All of the guids of the maintenance windows that this serializer supports.</returns> 
		public override GuidCollection GetAllSourceItemGuids()
		{
			return ItemHelper.GetGuidsByClass(maintenanceWindowClassGuid);
		}

		/// <summary>
		/// Gets an integer value that denotes whether this serializer is more or less important than other serializers.
		/// </summary>
		/// <value>The importance.</value>
		public override int Importance
		{
			get
			{
				// One below the maximum, so this serializer ranks above nearly every other one
				// while still leaving a single higher slot.
				return Int32.MaxValue - 1;
			}
		}

		/// <summary>
		/// Gets a value indicating whether occurrences of a schedule should have their own DB row.  Generally speaking, if the time information supplied for the source item needs to be this granualar, then this should be true.
		/// </summary>
		public override bool SerializeOccurrencesAsSeparateItems
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the display name for scheduled items serialized by this serializer (example: maintenance windows.)  If ShowTypeNamePrefixInUI is true, this value should be a readable prefix (example: "Maintenance Window schedule"--the UI may append a ":", " ", or other decorator if it chooses to do so).
		/// </summary>
		public override string ScheduledItemTypeName
		{
			get { return MaintenanceWindowSerializer.ResMgr.GetString("Serializers_MaintenanceWindow_ScheduledItemNamePrefix"); }
		}

		/// <summary>
		/// Gets a value indicating whether the User interface should use the scheduled item type name value as a prefix.
		/// </summary>
		public override bool ShowTypeNamePrefixInUI
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns the html code for the color used to draw items of this type on the Calendar display.
		/// </summary>
		public override string HtmlColorCode
		{
			get { return "#7FA111"; }
		}

		/// <summary>
		/// Component that can retrieve property values from scheduled items in this serializer's domain.
		/// </summary>
		public override IScheduledItemPropertyGetter PropertyGetter
		{
			get
			{
				if (this._propertyGetter == null)
					this._propertyGetter = new BasicScheduledItemPropertyGetter();

				return this._propertyGetter;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this serializer only deals with calendar items that are targeted to client machines.
		/// </summary>
		/// <value><c>true</c> if [client schedules only]; otherwise, <c>false</c>.</value>
		public override bool ClientSchedulesOnly
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Generates the schedule info for source item. 
		/// </summary>
		/// <param name="sourceItem">The source item.</param>
		/// <returns></returns>
		public override ScheduleInfoInput GenerateScheduleInfoForSourceItem(Item sourceItem)
		{
			if (sourceItem == null)
				throw new System.ArgumentNullException("sourceItem");

			MaintenanceWindowItem maintItem = sourceItem as MaintenanceWindowItem;

			// A disabled maintenance window yields null rather than a schedule, so callers must
			// treat null as "nothing to schedule".
			if (maintItem != null && maintItem.Enabled == false)
			{
				return null;
			}

			ScheduleInfoInput input;

			if (maintItem != null)
			{
				XmlDocument windowXmlDoc = new XmlDocument();
				try
				{
					windowXmlDoc.LoadXml(maintItem.Windows);

					// The window text is normalised before parsing so that empty dates, missing
					// repetition and "24:00:00" spans do not make the schedule reader fail.
					NormaliseScheduleXml(ref windowXmlDoc);

					CalendarSchedule schedule = GetCalendarScheduleForMaintenanceWindowsXml(windowXmlDoc.DocumentElement);

					// Maintenance windows are created with no extra resource targets.
					ReadOnlyGuidCollection resourceGuids = new ReadOnlyGuidCollection(new GuidCollection());

					input = new ScheduleInfoInput(sourceItem, this.GetType(), schedule, ScheduleTimeContext.Client, ScheduledItemType.Period, resourceGuids);

				}
				catch (XmlException ex)
				{
					string message = String.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_MaintenanceWindowXmlNotWellFormed"), sourceItem.Guid.ToString());

					throw new System.ArgumentException(message, "sourceItem", ex);
				}
			}
			else
				throw new BrireRenException(String.Format("Item: {0} is not a {1} Item.", sourceItem.Guid.ToString(),typeof(MaintenanceWindowItem).Name));

			return input;
		}

		/// <summary>
		/// Rewrites the schedule document in place.
		/// </summary>
		internal static void NormaliseScheduleXml(ref XmlDocument scheduleDoc)
		{
			#region Normalise root attributes		
			string[] rootAttributes = new string[] { "start", "end" };
			foreach (string attributeName in rootAttributes)
			{
				XmlAttribute attrib = scheduleDoc.DocumentElement.Attributes[attributeName];
				if (attrib != null)
				{
					string oldValue = attrib.Value;
					// A blank start or end is removed entirely, which reads as having no bound.
					if (oldValue.Trim() == string.Empty)
					{
						scheduleDoc.DocumentElement.RemoveAttribute(attributeName);
					}
					else
					{
						DateTime dt;
						try
						{
							// A full date-time with an offset is tried first; a date alone is the
							// fallback, and any other form throws FormatException to the caller.
							dt = DateTime.ParseExact(oldValue, "yyyy'-'MM'-'dd' 'HH':'mm':'ss K", CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.RoundtripKind);
						}
						catch (FormatException)  // Might not have time info.
						{
							dt = DateTime.ParseExact(oldValue, "yyyy'-'MM'-'dd", CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.RoundtripKind);
						}

						// Dates are written back in one canonical invariant form, e.g.
						// "2020-01-05" becomes "2020-01-05 00:00:00" followed by the kind suffix.
						attrib.Value = dt.ToString("yyyy-MM-dd HH:mm:ss K", CultureInfo.InvariantCulture);
					}
				}
			}
			#endregion

			#region Normalise trigger attributes

			foreach (XmlNode triggerNode in scheduleDoc.SelectNodes("schedule/trigger"))
			{
				XmlAttribute attrib = triggerNode.SelectSingleNode("@repetition") as XmlAttribute;
				if (attrib == null)
				{
					// A trigger with no repetition attribute gets a zero span so every trigger
					// carries one.
					attrib = scheduleDoc.CreateAttribute("repetition");
					attrib.Value = "00:00:00";
					triggerNode.Attributes.Append(attrib);
				}
				else if (attrib.Value == string.Empty)
				{
					// Recurrence label attribute has empty value.
					attrib.Value = "00:00:00";
				}

				string[] triggerAttribs = new string[] { "@repetition", "@duration" };
				foreach (string xpath in triggerAttribs)
				{
					attrib = triggerNode.SelectSingleNode(xpath) as XmlAttribute;

					if (attrib != null)
					{
						// TimeSpan parsing rejects 24 in the hours field, so a full day is
						// rewritten in day notation.
						if (attrib.Value == "24:00:00")
							attrib.Value = "1.00:00:00";
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Gets the calendar schedule for maintenance windows XML. 
		/// </summary>
		/// <param name="maintenanceWindowsXmlNode">The maintenance windows XML node. </param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">maintenanceWindowXmlNode</exception>
		public static CalendarSchedule GetCalendarScheduleForMaintenanceWindowsXml(XmlNode maintenanceWindowsXmlNode)
		{
			if (maintenanceWindowsXmlNode == null)
				throw new ArgumentNullException("maintenanceWindowsXmlNode");

			Brareza.Common.Scheduling.Schedule s = new Brareza.Common.Scheduling.Schedule();

			s.FromXml((XmlElement)maintenanceWindowsXmlNode);

			Brareza.NS.Scheduling.CalendarSchedule schedule = CalendarSchedule.FromCommonScheduleObject(s);

			// An empty schedule is still returned; it is only logged as a warning.
			if (schedule.Triggers.Length == 0)
				EventLog.ReportWarning("While serializing a Maintenance Window Item to the Calendar Store, 0 maintenance windows were encountered.");

			return schedule;
		}

		/// <summary>
		/// Converts a timespan in string format to a timespan instance.
		/// </summary>
		/// <param name="ts">The string containing the timespan format.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">Thrown when the timespan string cannot be parsed.</exception>
		private static TimeSpan GetTimeSpanFromString(string ts)
		{
			ts = ts.Trim();

			// A leading plus sign is stripped before parsing, e.g. "+02:00" parses as two hours.
			if (ts.StartsWith("+"))
				ts = ts.Substring(1);

			try
			{
				return TimeSpan.Parse(ts);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_CouldNotParseStringForTimeSpanValue"), ts), "ts", ex);
			}
		}

		/// <summary>
		/// Handles a low-level raw string value extraction from an attribute on a mx:range XmlNode.
		/// </summary>
		/// <param name="attrName">The name of the attribute whose value you want.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentException">thrown when the attribute name you supply is not found on the xml node.</exception>
		private static string GetStringValueFromNodeAttribute(XmlNode node, string attrName)
		{
			XmlAttribute attrib = node.Attributes[attrName];

			if (attrib == null)
				throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_CouldNotFindAttributeOnXmlNode"), attrName, node.OuterXml), "node");

			return attrib.Value;
		}

		/// <summary>
		/// Converts a string format of "YYYY-MM-DD hh:mm:ss [+|-]hh:mm" to a normalized DateTime instance, adjusted from the given
		/// offset to the server's current timezone offset.
		/// </summary>
		/// <param name="ts">The string containing the DateTime format to convert.</param>
		/// <returns></returns>
		private static DateTime GetDateTimeFromTimeStringWithTimezone(string ts)
		{
			string[] dateTimeArr = ts.Split(' ');

			if (dateTimeArr.Length != 3)
				throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_TimeStringDoesNotMatchTheFormat"), ts, "yyyy-MM-dd hh:mm:ss [+|-]hh:mm"), "ts");

			string dateSegment = dateTimeArr[0] + " " + dateTimeArr[1];
			DateTime maintenanceWindowsStart = GetDateTimeFromTimeString(dateSegment);

			TimeSpan maintenanceWindowsTimeZoneOffset = GetTimeSpanFromString(dateTimeArr[2]);
			// The server offset is taken at the parsed local time, so it follows the server's
			// daylight saving rule for that date.
			TimeSpan serverTimeZoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(maintenanceWindowsStart);

			// Shifts a time from the window's offset to the server's, e.g. 10:00 at +02:00 on a
			// +00:00 server becomes 08:00.
			TimeSpan adjustment = serverTimeZoneOffset - maintenanceWindowsTimeZoneOffset;

			return maintenanceWindowsStart + adjustment;
		}

		/// <summary>
		/// Converts a string in the format of "yyyy-MM-dd hh:mm:ss" to a DateTime instance.
		/// </summary>
		/// <param name="dateTimeString">The string in the format yyyy-MM-dd hh:mm:ss</param>
		/// <returns></returns>
		private static DateTime GetDateTimeFromTimeString(string dateTimeString)
		{
			try
			{
				return DateTime.ParseExact(dateTimeString, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_UnableToExtractADateTimeValue"), dateTimeString), "dateTimeString", ex);
			}
		}

		/// <summary>
		/// Converts a comma separated string of week numbers to enum values.
		/// </summary>
		/// <param name="weeksOfMonthCsv">The comma separated week numbers (1-4) or (-1 for Last):</param>
		/// <returns></returns>
		private static WeekOfMonth CommaSeparatedWeeksOfMonthToEnum(string weeksOfMonthCsv)
		{
			WeekOfMonth works = WeekOfMonth.None;

			if (weeksOfMonthCsv == null)
				throw new ArgumentNullException("weeksOfMonthCsv");

			if (weeksOfMonthCsv != string.Empty)
			{
				string[] weekCsvArr = weeksOfMonthCsv.Split(',');

				foreach (string weekStr in weekCsvArr)
				{
					string trimmed = weekStr.Trim();
					int weekNum = 0;
					try
					{
						weekNum = Int32.Parse(trimmed);
					}
					catch (Exception ex)
					{
						throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_InvalidWeekNumberString"), trimmed), "weeksOfMonthCsv", ex);
					}

					// Accepts -1 for the last week and 0 to 4; 0 adds nothing to the flags.
					if (weekNum > 4 || weekNum < -1)
						throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_InvalidWeekNumberString"), trimmed), "weeksOfMonthCsv");

					WeekOfMonth nextWeek = WeekOfMonth.None;

					switch (weekNum)
					{
						case -1:
							nextWeek = WeekOfMonth.Last;
							break;
						case 0:
							nextWeek = WeekOfMonth.None;
							break;
						case 1:
							nextWeek = WeekOfMonth.First;
							break;
						case 2:
							nextWeek = WeekOfMonth.Second;
							break;
						case 3:
							nextWeek = WeekOfMonth.Third;
							break;
						case 4:
							nextWeek = WeekOfMonth.Fourth;
							break;
						default:
							// Unreachable after the range check above, but skips the value if the
							// range ever widens.
							continue;
					}

					works |= nextWeek;
				}
			}

			return works;
		}

		/// <summary>
		/// Converts a comma separated string of day numbers (1-7) into an enum value.
		/// </summary>
		/// <param name="daysOfWeekCsv">The comma separated day numbers.</param>
		/// <returns></returns>
		private static ScheduleManagerDayOfWeek CommaSeparatedDaysOfWeekToEnum(string daysOfWeekCsv)
		{
			ScheduleManagerDayOfWeek days = ScheduleManagerDayOfWeek.None;

			if (daysOfWeekCsv == null)
				throw new ArgumentNullException("daysOfWeekCsv");

			if (daysOfWeekCsv != string.Empty)
			{
				string[] dayCsvArr = daysOfWeekCsv.Split(',');

				foreach (string dayStr in dayCsvArr)
				{
					string trimmed = dayStr.Trim();
					int dayNum = 0;
					try
					{
						dayNum = Int32.Parse(trimmed);
					}
					catch (Exception ex)
					{
						throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_InvalidDayNumberString"), trimmed), "daysOfWeekCsv", ex);
					}

					// Days are numbered 1 for Monday through 7 for Sunday.
					if (dayNum > 7 || dayNum < 1)
						throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_InvalidDayNumberString"), trimmed), "daysOfWeekCsv");

					ScheduleManagerDayOfWeek nextDay = ScheduleManagerDayOfWeek.None;

					switch (dayNum)
					{
						case 1:
							nextDay = ScheduleManagerDayOfWeek.Monday;
							break;
						case 2:
							nextDay = ScheduleManagerDayOfWeek.Tuesday;
							break;
						case 3:
							nextDay = ScheduleManagerDayOfWeek.Wednesday;
							break;
						case 4:
							nextDay = ScheduleManagerDayOfWeek.Thursday;
							break;
						case 5:
							nextDay = ScheduleManagerDayOfWeek.Friday;
							break;
						case 6:
							nextDay = ScheduleManagerDayOfWeek.Saturday;
							break;
						case 7:
							nextDay = ScheduleManagerDayOfWeek.Sunday;
							break;
						default:
							continue;
					}

					days |= nextDay;
				}
			}

			return days;
		}

		/// <summary>
		/// Converts a comma separated string of month numbers to enum values.
		/// </summary>
		/// <param name="monthsCsv">The comma separated month numbers.</param>
		/// <returns></returns>
		private static MonthOfYear CommaSeparatedMonthsToEnum(string monthsCsv)
		{
			MonthOfYear months = MonthOfYear.None;

			if (monthsCsv == null)
				throw new ArgumentNullException("monthsCsv");

			if (monthsCsv != string.Empty)
			{
				string[] monthCsvArr = monthsCsv.Split(',');

				foreach (string monthStr in monthCsvArr)
				{
					string trimmed = monthStr.Trim();
					int monthNum = 0;
					try
					{
						monthNum = Int32.Parse(trimmed);
					}
					catch (Exception ex)
					{
						throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_InvalidMonthNumberString"), trimmed), "monthsCsv", ex);
					}

					// Zero is allowed; each number is cast straight to the enum, so the enum's
					// values must match these numbers as given.
					if (monthNum > 12 || monthNum < 0)
						throw new ArgumentException(string.Format(MaintenanceWindowSerializer.ResMgr.GetString("CalendarSerializer_ErrorMsg_InvalidMonthNumberString"), trimmed), "monthsCsv");

					months |= (MonthOfYear)(Int16)monthNum;
				}
			}

			return months;
		}

		/// <summary>
		/// Converts a csv string into an array of integers.
		/// </summary>
		/// <param name="intCsv">The comma separated value string.</param>
		/// <returns></returns>
		private static int[] CommaSeparatedIntsToArray(string intCsv)
		{
			if (intCsv == null)
				throw new ArgumentNullException("intCsv");

			// Tabs and spaces are removed first, so " 1, 2" parses as 1 and 2; an empty string
			// still fails as an unparseable entry.
			intCsv = intCsv.Replace('\t', ' ');
			intCsv = intCsv.Replace(" ", "");

			string[] split = intCsv.Split(',');

			List<int> values = new List<int>();
			foreach (string s in split)
			{
				int value = 0;
				try
				{
					value = Int32.Parse(s);
				}
				catch
				{
					throw new ArgumentException(string.Format("Could not parse: {0} as an int.", s), "intCsv");
				}

				values.Add(value);
			}


			return values.ToArray();
		}
	}
}
