/*
 * Builds one XmlSerializer each for scheduled item occurrences, the calendar serializer lookup and
 * schedule info results, keeping them in static fields so each is created once and then reused.
 */
using System.Xml.Serialization;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.Security.Cryptography;
using Brareza.NS.UI.Calendar.Store;
using Brareza.Common;
using Brareza.Profiling.Support;

namespace Brareza.NS.UI.Calendar
{
	internal static class StaticSerializers
	{
		public static readonly XmlSerializer ScheduledItemOccurrence = new XmlSerializer(typeof(ScheduledItemOccurrence));

		public static readonly XmlSerializer CalendarSerializerLookup = new XmlSerializer(typeof(CalendarSerializerLookup));

		public static readonly XmlSerializer ScheduleInfoResult = new XmlSerializer(typeof(ScheduleInfoResult));
	}
}
