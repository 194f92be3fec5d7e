using System;
using System.Collections.Generic;

using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    /// <summary>
    /// Lists shared schedules. It loads every item of the shared-schedule class shallowly, keeps
    /// those that pass a read-permission demand, and wraps each one as a TSSharedSchedule with its
    /// guid, schedule XML and name. Errors are logged, and the schedules collected up to that point
    /// are still returned.
    /// </summary>
    public class TaskServerScheduleDataProvider : IScheduleProvider
    {
        /// <summary>
        /// A new NSClassGuid is built on every read.
        /// </summary>
        private NSClassGuid SharedScheduleClassGuid
        {
            get { return new NSClassGuid("79181a10-e30e-4823-bc52-2ac63b918aaa"); }
        }

        #region IScheduleProvider Members

        public TaskServerScheduleDataProvider() { }

        public IList<ISharedSchedule> GetSharedSchedules()
        {
            IList<ISharedSchedule> schedules = new List<ISharedSchedule>();
            
            try
            {
                ItemCollection items = ItemHelper.GetItemsByClass(
                    SharedScheduleClassGuid.Guid, 
                    ItemLoadFlags.Shallow);

                foreach (IItem item in items)
                {
                    if (SecurityCache.Demand(item.Guid, SecurityPermissionConstant.Read))
                    {
                        // The cast assumes each item of this class implements IItemScheduling. If
                        // one does not, the InvalidCastException ends the loop in the catch below,
                        // and only the schedules added before it are kept.
                        schedules.Add(
                            new TSSharedSchedule(
                                item.Guid, 
                                ((IItemScheduling)item).ScheduleXml, 
                                item.Name)
                                );
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Error getting shared schedule", ex);
            }

            // Never null; it is empty when no item passes or the load fails.
            return schedules;
        }
        #endregion
    }

    /// <summary>
    /// Read-only value holder for one shared schedule. ScheduleGuid and Value return the same guid
    /// string. The parameterless constructor leaves the guid empty and both strings null.
    /// </summary>
    class TSSharedSchedule : ISharedSchedule
    {
        private Guid m_scheduleGuid;
        private string m_scheduleXml;
        private string m_text;

        #region Constructors
        public TSSharedSchedule() { }

        public TSSharedSchedule(Guid scheduleGuid, string scheduleXml, string text)
        {
            m_scheduleGuid = scheduleGuid;
            m_scheduleXml = scheduleXml;
            m_text = text;
        }
        #endregion

        #region ISharedSchedule Members

        public string ScheduleGuid
        {
            // Guid.ToString() uses the default lowercase, hyphenated format.
            get { return m_scheduleGuid.ToString(); }
        }

        public string ScheduleXml
        {
            get { return m_scheduleXml; }
        }

        public string Text
        {
            get { return m_text; }
        }

        public string Value
        {
            get { return m_scheduleGuid.ToString(); }
        }
        #endregion
    }
}
