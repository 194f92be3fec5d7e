using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.NS.Scheduling.AdvancedScheduling
{
	/// <summary>
	/// Interface which should be implemneted on classes to group items
	/// by schedule. For example, advanced tasks
	/// </summary>
	[Guid("FD93D11F-AD5C-48e0-9871-C2AC52191C8F")]
	public interface IScheduleGroup : Brareza.NS.ItemManagement.IItem
	{
		/// <summary>
		/// Takes an identifier and a collection of item GUIDs, and returns a collection of GUIDs.
		/// </summary>
		ICollection<Guid> OnSchedule(string identifier, ICollection<Guid> items);
	}
}
