/*
 * Builds the grid table of child task instances for one parent instance. LoadData fetches raw
 * status rows for the parent guid through the data access layer and passes them to UpdateData.
 * UpdateData copies each raw row into a new twelve-column table. Along the way it resolves device
 * and task server names from the target device cache, turns nullable times into sortable values
 * plus display text, and picks a status icon and label from the lookup built by
 * BuildStatusAndIconLookup. SimpleStatusAndIcon is the read-only pair held in that lookup, and the
 * raw table itself is left unmodified.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Collections.Generic;

using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.Common;
using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.DAL;

using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Logging;
using Brareza.DotNetLib.Logging;

namespace Brareza.TaskManagement.UI.DataProviders.SP3
{
    [System.Runtime.InteropServices.Guid("a0aa4171-b994-4cee-97b2-1f6e4092667f")]
    public class ChildInstanceGridDataProvider : IGridDataTableProvider
    {
        #region rm
        /// <summary>
        /// Shared by every instance; supplies the "na" placeholder and the localized status labels
        /// used in the lookup.
        /// </summary>
        private readonly static BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ChildInstanceGridDataProvider));
        #endregion

        /// <summary>
        /// LoadData reads the backing field at call time, so setting this before LoadData changes
        /// which parent's children are loaded.
        /// </summary>
        public Guid ParentTaskInstanceGuid
        {
            get
            {
                return m_parentTaskInstanceGuid;

            }
            set
            {
                m_parentTaskInstanceGuid = value;
            }
        }
        protected Guid m_parentTaskInstanceGuid = Guid.Empty;


        public ChildInstanceGridDataProvider(Guid parentTaskInstanceGuid)
        {
            m_parentTaskInstanceGuid = parentTaskInstanceGuid;
        }

        /// <summary>
        /// Returns a newly built table rather than the raw query result, so the grid always sees
        /// the column layout defined in UpdateData.
        /// </summary>
        public DataTable LoadData( BrarezaGridControlOptions options, HttpRequest request )
        {
            using (CodeProfiler pExecuteDataQuery = CodeProfiler.StartProfiling(
                                                                "ChildInstanceGridDataProvider", 
                                                                "LoadData"))
            {
                // StartProfiling can hand back null, so the parent guid is attached only when a
                // profiler was actually returned.
                if (pExecuteDataQuery != null)
                {
                    CodeProfiler.Attach(pExecuteDataQuery, "parentTaskInstanceGuid", m_parentTaskInstanceGuid);
                }

                // The measurement covers both the query and the reshaping; the predicate decides
                // whether the operation is recorded, based on the general log level being above 1.
                using (var measure = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, 
                       "Loading child task instances UI data", "ChildInstanceGridDataProvider", "LoadData"))
                {
                    //get the raw data
                    DataTable raw = DataAccessLayer<TaskInstance>.Instance.GetSimpleChildInstanceStatus( 
                                                                                        m_parentTaskInstanceGuid );
                    
                    //massage it to ui expectations
                    DataTable dt = UpdateData( raw );

                    return dt;
                }
            }
        }


        /// <summary>
        /// Produces one output row per raw row, in raw order, with values added in exactly the
        /// column order declared below; adding or reordering a column means changing the object
        /// array in the row-add call to match.
        /// </summary>
        private DataTable UpdateData(DataTable raw)
        {
            using (CodeProfiler pExecuteUpdateData = CodeProfiler.StartProfiling(
                                                                "ChildInstanceGridDataProvider", 
                                                                "UpdateData"))
            {
                if (pExecuteUpdateData != null)
                {
                    CodeProfiler.AttachCount(pExecuteUpdateData, "rawRows", raw.Rows);
                }
	            //create the table for the ui

                DataTable dt = new DataTable();

                //add the columns 
                //sort of mimmic how DataAccessLayer<Task>.Instance.GetSimpleChildInstanceStatus( m_parentTaskInstanceGuid );
                dt.Columns.Add( "TaskInstanceGuid", typeof( Guid ) );
                dt.Columns.Add( "ResourceGuid", typeof( Guid ) );

                //using datetime sort better, but store as text to display it formated.
                dt.Columns.Add( "StartTime", typeof( DateTime ) );
                // Sorting uses the DateTime column while the grid displays this preformatted
                // string, so both must be filled for every row.
                dt.Columns.Add( "StartTimeText", typeof( string ) );

                dt.Columns.Add( "EndTime", typeof( DateTime ) );
                dt.Columns.Add( "EndTimeText", typeof( string ) );

                dt.Columns.Add( "TaskServerGuid", typeof( Guid ) );
                dt.Columns.Add( "InstanceStatus", typeof( int ) );
                dt.Columns.Add( "ComputerName", typeof( string ) );
                dt.Columns.Add( "TaskServerName", typeof( string ) );
                


                //add columns to hold data that would of gone in the presentationtext if this were a simple bound grid
                dt.Columns.Add( "StatusIcon", typeof( string ) ); //the icon string
                dt.Columns.Add( "StatusText", typeof( string ) ); //the text version of either queued/executed/completed/etc... TaskInstanceStatus


                //get all the Device names based upon resource ids
                IDictionary<Guid, Brareza.TaskManagement.Data.TaskTargetDeviceEntry> devices = Brareza.TaskManagement.Data.TaskTargetDeviceCache.GetTargetDevices();

                //cache some things
                string na = _rm.GetString("na");
                // Captured once so every row's times are formatted with the same culture.
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;

                //build up a lookup
                Dictionary<TaskInstanceStatus, SimpleStatusAndIcon> lookup = BuildStatusAndIconLookup();
                
                

                //build up the new datatable using the db raw data
                dt.BeginLoadData();
                // The finally block ends load mode even if a row conversion throws, so the table
                // is not left with notifications and constraints suspended.
                try
                {
                    foreach ( DataRow row in raw.Rows )
                    {
                        //get various values
                        Guid resourceGuid = (Guid)row[ "ResourceGuid" ];
                        // The resource guid is passed by ref, so the resolver may change it; the
                        // value written to the row is whatever it holds after this call.
                        string resourceName = Brareza.TaskManagement.Data.TaskTargetDeviceCache.ResolveTaskTargetDeviceName( ref resourceGuid, devices );
                        // Stays "na" when TaskServerGuid is null or when the server guid is not a
                        // key in the devices dictionary.
                        string taskServerName = na;

                        //get the task server name from ids
                        Guid taskServerGuid = Guid.Empty;
                        if (! row.IsNull( "TaskServerGuid" ) )
                        {
                            taskServerGuid = (Guid)row[ "TaskServerGuid" ];
                            // Server names come from the same device dictionary as resource names,
                            // looked up directly by guid without the resolver.
                            if ( devices.TryGetValue( taskServerGuid, out var server ) )
                            {
                                taskServerName = server.Name;
                            }
                        }

                        // A null InstanceStatus falls back to Queued, so such rows get the queued
                        // label and pending icon from the lookup.
                        TaskInstanceStatus status = TaskInstanceStatus.Queued; //i cant find a good default
                        if ( ! row.IsNull( "InstanceStatus" ) )
                        {
                            status = (TaskInstanceStatus)Convert.ToInt32( row[ "InstanceStatus" ] );
                        }

                        //massage datatypes/values for display
                        DateTime startTime = DateTime.MaxValue;
                        string tempStartTimeText = na;
                        // Null times become DateTime.MaxValue with "na" text; for example an
                        // instance with no EndTime sorts after every real end time in ascending
                        // order.
                        DateTime endTime = DateTime.MaxValue;
                        string tempEndTimeText = na;

                        if ( ! row.IsNull( "StartTime" ) )
                        {
                            startTime = Convert.ToDateTime( row[ "StartTime" ] );
                            tempStartTimeText = startTime.ToString( cultureInfo );
                        }
                        if ( ! row.IsNull( "EndTime" ) )
                        {
                            endTime = Convert.ToDateTime( row[ "EndTime" ] );
                            tempEndTimeText = endTime.ToString( cultureInfo );
                        }

                        //default icon load
                        string statusIcon = "/Brareza/TaskManagement/images/task-pending.gif";
                        // Remains "na", with the pending icon, only when the status is not one of
                        // the lookup's seven keys, for example a numeric status that has no entry.
                        string statusText = na; //shouldnt use this at all

                        //set icon and status text
                        SimpleStatusAndIcon sai;
                        // A status found in the lookup overrides both the default icon and the
                        // label together.
                        if ( lookup.TryGetValue(status, out sai ) )
                        {
                            statusIcon = sai.Icon;
                            statusText = sai.Status;
                        }
                        
                        //add the new row for this detail record
                        dt.Rows.Add( new object[] { row[ "TaskInstanceGuid" ],
                                                    resourceGuid,
                                                    startTime,
                                                    tempStartTimeText,
                                                    endTime,
                                                    tempEndTimeText,
                                                    taskServerGuid,
                                                    (int)status, //DB is an int
                                                    resourceName??string.Empty,
                                                    taskServerName,
                                                    statusIcon,
                                                    statusText } ); 
                    }
                }
                finally
                {
                    // Must pair with BeginLoadData above; it re-enables index maintenance and
                    // constraint checks for the loaded rows.
                    dt.EndLoadData();
                }

                // The row count is attached after loading so the profile records both counts,
                // which match because each raw row yields one output row.
                if (pExecuteUpdateData != null)
                {
                    CodeProfiler.AttachCount(pExecuteUpdateData, "newRows", dt.Rows);
                }
                
                return dt;
            }
        }

        /// <summary>
        /// Builds up a lookup provide simple status and images using the reresource strings.
        /// These *SHOULD* really match the web util type classes.
        /// </summary>
        private static Dictionary<TaskInstanceStatus, SimpleStatusAndIcon> BuildStatusAndIconLookup()
        {
            // Capacity 7 matches the seven entries. Replicated and CompletedFailedReplicated share
            // one label and icon, and their label is read from Resources instead of this class's
            // resource manager.
            return new Dictionary<TaskInstanceStatus, SimpleStatusAndIcon>( 7 )
                   {
            { TaskInstanceStatus.Queued, new SimpleStatusAndIcon( _rm.GetString( "queued" ), 
                                                                  "/Brareza/TaskManagement/images/task-pending.gif" ) },
            { TaskInstanceStatus.Running, new SimpleStatusAndIcon( _rm.GetString( "running" ), 
                                                                   "/Brareza/TaskManagement/images/task-executed.gif" ) },
            { TaskInstanceStatus.Completed, new SimpleStatusAndIcon( _rm.GetString( "completedSuccess" ), 
                                                                            "/Brareza/TaskManagement/images/task-success.gif" ) },
            { TaskInstanceStatus.Failed, new SimpleStatusAndIcon( _rm.GetString( "completedFailed" ), 
                                                                           "/Brareza/TaskManagement/images/task-failure.gif" ) },
            { TaskInstanceStatus.StopRequested, new SimpleStatusAndIcon( _rm.GetString( "stopRequested" ), 
                                                                         "/Brareza/TaskManagement/images/16x16/stop.gif" ) },
            { TaskInstanceStatus.Replicated, new SimpleStatusAndIcon( Resources.GetString( "replicated" ), 
                                                                            "/Brareza/TaskManagement/images/hierarchymanagement20.gif" ) },
            { TaskInstanceStatus.CompletedFailedReplicated, new SimpleStatusAndIcon( Resources.GetString( "replicated" ), 
                                                                           "/Brareza/TaskManagement/images/hierarchymanagement20.gif" ) },
                   };
        }
    }


    /// <summary>
    /// Holds a localized status label and its icon path; the private setters mean values are fixed
    /// once the constructor runs.
    /// </summary>
    internal class SimpleStatusAndIcon
    {
        internal SimpleStatusAndIcon( string status, string icon )
        {
            Status = status;
            Icon = icon;
        }

        internal string Status { get; private set; }
        internal string Icon { get; private set; }
    }
}
