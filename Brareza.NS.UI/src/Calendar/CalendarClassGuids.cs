/*
 * Holds fixed Guid values for the task schedule class and the base client and server task classes
 * as read-only statics.
 */
using System;

namespace Brareza.NS.UI.Calendar
{
	static class CalendarClassGuids
	{
		public static readonly Guid TaskScheduleClassGuid = new Guid("2C8D08C3-A9BA-4E39-A6EA-08701FBA4A6E");
		public static readonly Guid BaseClientTaskClassGuid = new Guid("af67f26a-9603-4b9f-bb44-df21337035d0");
		public static readonly Guid BaseServerTaskClassGuid = new Guid("222cbb7b-c2cb-415f-b659-c5d9f1e1249c");
	}
}
