/*
 * Item that reports an ECalendarMode flag value through CalendarMode.
 */
using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for IDynamicCalendarSupport.
	/// </summary>
	[ Guid("F6AC5D48-7310-498e-87DD-91E5EEBE929A") ]
	public interface IDynamicCalendarSupport : IItem
	{
		ECalendarMode CalendarMode {get;}
	}
}
