/*
 * An item that can be scheduled: it stores an enable flag, schedule XML and a shared schedule
 * Guid, and exposes OnSchedule taking an identifier string.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("0E88E0BC-4D27-4421-A302-5336AB3D62BB")]
	public interface IItemScheduling : IItem
	{
		/// <exclude />
		bool ScheduleEnabled
		{
			get;
			set;
		}

		/// <exclude />
		void OnSchedule( string identifier );

		/// <exclude />
		string ScheduleXml
		{
			get;
			set;
		}

		/// <exclude />
		System.Guid SharedScheduleGuid
		{
			get;
			set;
		}
	}
}
