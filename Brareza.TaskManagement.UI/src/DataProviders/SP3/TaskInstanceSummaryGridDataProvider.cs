/*
 * Shapes the task instance summary grid for one task. LoadData fetches instance rows, including
 * schedule rows, for TaskGuid, and UpdateData adds presentation columns to that same table in
 * place before it is returned. For each row, UpdateRow fills the date text columns, then the
 * status text, then replaces a missing or minimum StartTime with DateTime.MaxValue, and finally
 * sets the task icon and status icon. Item lookups, hierarchy checks and tree node images are
 * memoised in per-instance dictionaries. The first two are cleared at each UpdateData call, while
 * the image cache lasts for the instance's lifetime. UpdateData and UpdateRow are virtual so a
 * subclass can add columns and per-row values.
 */
using Brareza.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls.Grid;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Web;

namespace Brareza.TaskManagement.UI.DataProviders.SP3
{
    [System.Runtime.InteropServices.Guid("14ff8523-d3cf-491b-a600-2340cd9b77e4")]
    public class TaskInstanceSummaryGridDataProvider : IGridDataTableProvider
    {
        #region rm
        private readonly static BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskInstanceSummaryGridDataProvider));
        #endregion

        /// <summary>
        /// Selects the rows LoadData fetches and also the item whose tree image becomes each row's
        /// icon in UpdateRow.
        /// </summary>
        public NSItemGuid TaskGuid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return m_taskGuid;

            }
            set
            {
                m_taskGuid = value;
            }
        }

        public bool IncludeSchedules
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return m_bIncludeSchedules;
            }
            set
            {
                m_bIncludeSchedules = value;
            }
        }

        protected NSItemGuid m_taskGuid = NSItemGuid.EmptyItem;
        protected bool m_bIncludeSchedules = true;

        /// <summary>
        /// Labels are resolved once in the constructor and reused for every row instead of hitting
        /// the resource manager per row.
        /// </summary>
        protected string m_textNA;
        protected string m_textQueued;
        protected string m_textExecuted;
        protected string m_textCompleted;
        protected string m_textFailed;
        protected string m_textStopRequested;
        /// <summary>
        /// Starts as the default schedule label and is overwritten for each schedule row in
        /// UpdateStatusTextColumns, so its value after a load reflects the last schedule row
        /// processed.
        /// </summary>
        protected string m_textSchedule;
        protected string m_textReplicated;
        
        /// <summary>
        /// Reference instant for deciding whether a schedule lies in the past; it is reset at the
        /// start of each UpdateData, so all rows of one load compare against the same time.
        /// </summary>
        private DateTime _now = DateTime.Now;
        private readonly string _pastscheddesc;
        private readonly string _defaultscheddesc;

        /// <summary>
        /// Per-load memo of item lookups keyed by guid; it also stores null results, so a guid with
        /// no item is looked up only once per load.
        /// </summary>
        private readonly Dictionary<Guid, IItem> _itemCache = new Dictionary<Guid, IItem>(5);
        private readonly Dictionary<Guid, bool> _hierarchyManagedCache = new Dictionary<Guid, bool>(5);
        /// <summary>
        /// Never cleared in the shown code, so an image computed for an item is reused for as long
        /// as this provider instance lives.
        /// </summary>
        private readonly Dictionary<Guid, string> _treeNodeImageCache = new Dictionary<Guid, string>(5);



        public TaskInstanceSummaryGridDataProvider( NSItemGuid taskGuid )
        {
            m_taskGuid = taskGuid;

            m_textNA = _rm.GetString( "na" );
            m_textQueued = _rm.GetString( "queued" );
            m_textExecuted = _rm.GetString( "running" );
            m_textCompleted = _rm.GetString( "completed" );
            m_textFailed = _rm.GetString( "failed" );
            m_textStopRequested = _rm.GetString( "stop_requested" );
            m_textSchedule = _rm.GetString("defaultscheddesc");
            m_textReplicated = Resources.GetString("replicated");

            _pastscheddesc = _rm.GetString("pastscheddesc");
            _defaultscheddesc = _rm.GetString("defaultscheddesc");
        }

        /// <summary>
        /// Returns the very table the query produced, with the extra columns and rewritten values
        /// added in place.
        /// </summary>
        public virtual DataTable LoadData( BrarezaGridControlOptions options, HttpRequest request )
        {
            using (CodeProfiler pExecuteDataQuery = CodeProfiler.StartProfiling("TaskInstanceSummaryGridDataProvider", "LoadData"))
            {
                if (pExecuteDataQuery != null)
                {
                    CodeProfiler.Attach(pExecuteDataQuery, "taskGuid", TaskGuid);
                }

                using (var measure = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, 
                       "Loading task instances summary UI data", "TaskInstanceSummaryGridDataProvider", "LoadData"))
                {
                    //get the raw data here
                    DataTable raw = TaskSummaryData.GetInstanceDataWithSchedules( TaskGuid );
                    //massage it to ui expectations
                    UpdateData( raw );
                    return raw;
                }
            }
        }
    
        /// <summary>
        /// Columns are added without checking whether they exist, and DataTable rejects duplicate
        /// column names, so this expects a table that has not been through UpdateData before.
        /// </summary>
        protected virtual void UpdateData(DataTable dt)
        {
            using (CodeProfiler pExecuteUpdateData = CodeProfiler.StartProfiling(this, "UpdateData"))
            {
                if (pExecuteUpdateData != null)
                {
                    CodeProfiler.AttachCount(pExecuteUpdateData, "rows", dt.Rows);
                }

                //add the columns
                dt.Columns.Add( "StatusIcon", typeof( String ) );
                dt.Columns.Add( "Icon", typeof( String ) );
                dt.Columns.Add( "StartTimeText", typeof( String ) );
                dt.Columns.Add( "EndTimeText", typeof( String ) );
                dt.Columns.Add("StartDate", typeof(DateTime));
                dt.Columns.Add("EndDate", typeof(DateTime));
                dt.Columns.Add("StartDateText", typeof(string));
                dt.Columns.Add("EndDateText", typeof(string));
                dt.Columns.Add( "StatusText", typeof( String ) ); //the text version of either queued/executed/completed

                // Clearing here keeps item and hierarchy answers from one load out of the next;
                // the tree image cache is not cleared.
                _itemCache.Clear();
                _hierarchyManagedCache.Clear();
                _now = DateTime.Now;

                //calc the new values and create the new columns
                dt.BeginLoadData();
                try
                {
                    foreach ( DataRow row in dt.Rows )
                    {
                        UpdateRow( row );
                    }
                }
                finally
                {
                    dt.EndLoadData();
                }
            }
        }

        /// <summary>
        /// An empty guid returns null without a lookup or cache entry. Otherwise the result is
        /// cached by guid alone, whatever T is, and is cast to T on each return.
        /// </summary>
        private T GetItem<T>(Guid guid) where T : class, IItem
        {
            if (guid == Guid.Empty)
            {
                return default(T);
            }
            if (_itemCache.TryGetValue(guid, out IItem item))
            {
                return (T)item;
            }

            item = Item.GetItem<T>(guid);
            _itemCache[guid] = item;
            return (T)item;
        }

        private bool IsHierarchyManaged(Guid guid)
        {
            if (_hierarchyManagedCache.TryGetValue(guid, out bool isManaged))
            {
                return isManaged;
            }

            isManaged = ItemHelper.IsHierarchyManaged(guid);
            _hierarchyManagedCache[guid] = isManaged;
            return isManaged;
        }

        /// <summary>
        /// Keyed by the item's guid; a null image is stored as an empty string, so the grid
        /// receives "" rather than null.
        /// </summary>
        private string GetTreeNodeImage(IItemPresentation item)
        {
            if (_treeNodeImageCache.TryGetValue(item.Guid, out string value))
            {
                return value;
            }

            value = item.GetTreeNodeImage(TreeNodeImage.Small) ?? string.Empty;
            _treeNodeImageCache[item.Guid] = value;
            return value;
        }

        /// <summary>
        /// True for DBNull or DateTime.MinValue; any other value, including non-DateTime objects,
        /// returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        private static bool IsNullOrMinTime(object objStartTime)
        {
            return objStartTime == DBNull.Value ||
                   (objStartTime is DateTime && DateTime.MinValue == (DateTime)objStartTime);
        }

        /// <summary>
        /// The date text and status text steps read the original StartTime, so they run before the
        /// replacement below. For example, a null StartTime yields "na" texts and only afterwards
        /// becomes MaxValue for sorting.
        /// </summary>
        protected virtual void UpdateRow(DataRow dr)
        {
            UpdateDateTimeColumns(dr);
            UpdateStatusTextColumns(dr);

            //need to set this to max value so that a simple sort will place these upper most in the list.
            //can't set to DateTime.Max because DataSet indexing doesn't work on it.
            var objStartTime = dr["StartTime"];
            if (IsNullOrMinTime(objStartTime))
            {
                dr["StartTime"] = DateTime.MaxValue;
            }

            // Used as the icon when the task item cannot be found; the empty-guid case of GetItem
            // also leads here.
            var icon = "/Brareza/TaskManagement/images/16x16/tasks.gif";

            //Get associated Task Icon
            var taskGuid = ((BrarezaGuid)m_taskGuid).SafeGuid();
            // Every row uses the same task guid, so after the first row this is a cache hit.
            var item = GetItem<IItemPresentation>(taskGuid);
            if (item != null)
            {
                icon = GetTreeNodeImage(item);
            }

            // Add the hierarchy decorator if the row is a schedule
            var isSchedule = (bool)dr["IsSchedule"];
            if (isSchedule)
            {
                var taskInstanceGuid = (Guid)dr["TaskInstanceGuid"];
                if (IsHierarchyManaged(taskInstanceGuid))
                {
                    // A hierarchy-managed schedule row gets an icon URL that wraps the task icon,
                    // escaped as a query string value, in the hierarchy icon page.
                    icon = "/Brareza/NS/Admin/Configuration/Hierarchy/GetHierarchyIcon.aspx?image=" + Escaping.Escape(icon, EscapeFor.QueryString);
                }
            }

            // Initial icon, which stays in place for Running, for non-schedule Queued rows and for
            // any status not listed in the switch.
            var statusIcon = "/Brareza/TaskManagement/images/task-running.gif";

            //add datatable columns so that the icon can be loaded based upon the status.
            //calculate the icons to show based on the TaskInstanceStatus.
            //IsSchedule records have Status of 0, so check to catch queued meaning non scheduled immediate job
            TaskInstanceStatus status = (TaskInstanceStatus)Convert.ToInt32( dr[ "InstanceStatus" ] );
            // UpdateStatusTextColumns has already written a value back to InstanceStatus, so a
            // null from the query has been replaced before this read converts it.
            switch ( status )
            {
                case TaskInstanceStatus.Completed:
                {
                    statusIcon = "/Brareza/TaskManagement/images/task-success.gif";
                    break;
                }
                case TaskInstanceStatus.Failed:
                {
                    statusIcon = "/Brareza/TaskManagement/images/task-failure.gif";
                    break;
                }
                // Only schedule rows get the pending icon; a queued non-schedule row keeps the
                // running icon set above.
                case TaskInstanceStatus.Queued:
                {
                    if ( isSchedule )
                    {
                        statusIcon = "/Brareza/TaskManagement/images/task-pending.gif";
                    }
                    break;
                }
                case TaskInstanceStatus.StopRequested:
                {
                    statusIcon = "/Brareza/TaskManagement/images/16x16/stop.gif";
                    break;
                }
                case TaskInstanceStatus.Replicated:
                {
                    statusIcon = "/Brareza/TaskManagement/images/hierarchymanagement20.gif";
                    break;
                }
                // Uses the same hierarchy icon as Replicated, matching the shared label in
                // UpdateStatusTextColumns.
                case TaskInstanceStatus.CompletedFailedReplicated:
                {
                    statusIcon = "/Brareza/TaskManagement/images/hierarchymanagement20.gif";
                    break;
                }
                default: // DEBUG: Shouldn't be here!
                {
                    statusIcon = "/Brareza/TaskManagement/images/task-running.gif";
                    break;
                }
            }


            //set the icons and text for all view and generic scrubbing of data at provider level for this grid
            dr["StatusIcon"] = statusIcon;
            // The task icon, possibly wrapped by the hierarchy page, goes to the Icon column,
            // separate from the status icon.
            dr["Icon"] = icon;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateStatusTextColumns(DataRow dr)
        {
            object objStatus = dr["InstanceStatus"];
            // A null status is treated as 0 before the cast to TaskInstanceStatus.
            var status = (TaskInstanceStatus) (objStatus != DBNull.Value ? Convert.ToInt32(objStatus) : 0);

            string statusText;

            //set the presenation column: statustext based upon the columns value.
            if ((bool) dr["IsSchedule"])
            {
                // Schedule rows ignore the status: a start before _now gives the past label,
                // otherwise the default one. For example, a start at 09:00 with a load at 10:00
                // shows the past label. StartTime must be a DateTime here, because it is cast
                // directly.
                m_textSchedule = ((DateTime) dr["StartTime"] < _now) ? _pastscheddesc : _defaultscheddesc;
                statusText = m_textSchedule;
            }
            else
            {
                // Any status not listed throws NotSupportedException, which ends the whole
                // UpdateData loop for the table.
                switch (status)
                {
                    case TaskInstanceStatus.Queued:
                        statusText = m_textQueued;
                        break;
                    case TaskInstanceStatus.Running:
                        statusText = m_textExecuted;
                        break;
                    case TaskInstanceStatus.Completed:
                        statusText = m_textCompleted;
                        break;
                    case TaskInstanceStatus.Failed:
                        statusText = m_textFailed;
                        break;
                    case TaskInstanceStatus.StopRequested:
                        statusText = m_textStopRequested;
                        break;
                    case TaskInstanceStatus.Replicated:
                        statusText = m_textReplicated;
                        break;
                    case TaskInstanceStatus.CompletedFailedReplicated:
                        statusText = m_textReplicated;
                        break;
                    default:
                        throw new NotSupportedException("unknown TaskInstanceStatus." + status);
                }
            }

            //need to store it for our javascript reference client side
            dr["InstanceStatus"] = status;
            // Every row gets a status label, either from the schedule branch or from the switch.
            dr["StatusText"] = statusText;
        }

        /// <summary>
        /// Fills the time text, date and date text for both ends of the row. A DateTime value is
        /// formatted with the current culture and truncated to midnight for the date columns, while
        /// anything else gets "na" text and a MaxValue date.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateDateTimeColumns(DataRow dr)
        {
            DateTime startDate, endDate;
            string startTimeText, endTimeText, startDateText, endDateText;

            object objStartTime = dr["StartTime"];
            if (objStartTime is DateTime)
            {
                startTimeText = objStartTime.ToString();
                // Date drops the time part, so a start at 14:30 yields that day's midnight,
                // letting rows group and sort by day.
                startDate = ((DateTime)objStartTime).Date;
                startDateText = startDate.ToShortDateString();
            }
            else
            {
                startTimeText = m_textNA;
                startDate = DateTime.MaxValue;
                startDateText = m_textNA;
            }
            dr["StartTimeText"] = startTimeText;
            dr["StartDate"] = startDate;
            dr["StartDateText"] = startDateText;

            object objEndTime = dr["EndTime"];
            if (objEndTime is DateTime)
            {
                endTimeText = objEndTime.ToString();
                endDate = ((DateTime)objEndTime).Date;
                endDateText = endDate.ToShortDateString();
            }
            else
            {
                endTimeText = m_textNA;
                endDate = DateTime.MaxValue;
                endDateText = m_textNA;
            }
            dr["EndTimeText"] = endTimeText;
            dr["EndDate"] = endDate;
            dr["EndDateText"] = endDateText;
        }
    }
}
