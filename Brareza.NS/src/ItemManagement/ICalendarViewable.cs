/*
 * Exposes a read-only Guid identifying the calendar serializer for the implementing item.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("C2815061-E40C-4808-922A-16D1E6BFA048")]
	public interface ICalendarViewable
	{
		/// <exclude />
		Guid CalendarSerializerGuid
		{
			get;
		}
	}
}
