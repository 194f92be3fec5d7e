using System;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Scheduling
{
	// Runs schedules on demand, outside their triggers.
	public class ScheduleService
	{
		// Runs now every enabled scheduled item that follows the shared schedule.
		public void ProcessSchedule(string sharedScheduleGuid)
		{
			Guid scheduleGuid = new Guid(sharedScheduleGuid);
			foreach (IItem item in ItemHelper.GetItemsByInterface(typeof(IItemScheduling).GUID))
			{
				var scheduled = (IItemScheduling)item;
				if (scheduled.ScheduleEnabled && scheduled.SharedScheduleGuid == scheduleGuid)
					scheduled.OnSchedule(sharedScheduleGuid);
			}
		}
	}
}
