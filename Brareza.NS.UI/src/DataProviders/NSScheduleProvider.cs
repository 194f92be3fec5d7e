/*
 * Builds the shared-schedule list by loading every Schedule item with the IgnoreSecurity flag and
 * wrapping each one's name, schedule XML and guid and security guid as strings in a
 * SharedSchedule.
 */
using System;
using System.Collections.Generic;
using Brareza.WebControls;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scheduling;

namespace Brareza.NS.UI.DataProviders
{
  public class NSScheduleProvider : IScheduleProvider
  {
    #region IScheduleProvider Members

    /// <summary>
    /// Builds a new list on each call, one entry per loaded Schedule in load order, so an empty
    /// load gives an empty list.
    /// </summary>
    public virtual IList<ISharedSchedule> GetSharedSchedules()
    {
      IList<ISharedSchedule> sharedSchedules = new List<ISharedSchedule>();

      IList<Schedule> schedules = ItemHelper.GetItemsByClass<Schedule>(ItemLoadFlags.IgnoreSecurity);
      foreach(Schedule schedule in schedules)
      {
        SharedSchedule sharedSchedule = new SharedSchedule(schedule.Name, schedule.Guid.ToString(), schedule.ScheduleXml, schedule.SecurityGuid.ToString());
        sharedSchedules.Add(sharedSchedule);
      }

      return sharedSchedules;
    }

    #endregion
  }
}
