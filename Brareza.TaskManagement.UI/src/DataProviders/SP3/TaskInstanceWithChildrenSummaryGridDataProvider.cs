/*
 * Extends the task instance summary grid with child instance progress. LoadData fetches rows that
 * also carry child instance counts. UpdateData adds six percentage and display columns when they
 * are absent and then runs the base column setup. UpdateRow runs the base row logic first, then
 * fills the percentages and chooses between showing a progress bar and showing text.
 */
using System;
using System.Data;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Web;
using Brareza.NS.Logging;

using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.TaskManagement.UI.DataProviders.SP3
{
    /// <summary>
    /// Grid data provider for task instances that also shows the progress of their child instances.
    /// </summary>
    [System.Runtime.InteropServices.Guid("fca05426-2b40-462f-8298-307f327906e2")]
    public class TaskInstanceWithChildrenSummaryGridDataProvider : TaskInstanceSummaryGridDataProvider
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public TaskInstanceWithChildrenSummaryGridDataProvider(NSItemGuid taskGuid) : base(taskGuid)
        {
        }

        /// <summary>
        /// Same flow as the base LoadData but with a query that also returns child counts; it still
        /// calls the overridden UpdateData through virtual dispatch.
        /// </summary>
        public override DataTable LoadData( BrarezaGridControlOptions options, HttpRequest request )
        {
            using (CodeProfiler pExecuteDataQuery = CodeProfiler.StartProfiling("TaskInstanceWithChildrenSummaryGridDataProvider", "LoadData"))
            {
                if (pExecuteDataQuery != null)
                {
                    CodeProfiler.Attach(pExecuteDataQuery, "taskGuid", TaskGuid);
                }

                using (var measure = EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, () => LogHelper.General > 1, 
                       "Loading child task instances summary UI data", 
                       "TaskInstanceWithChildrenSummaryGridDataProvider", "LoadData"))
                {
                    //get the raw data here
                    DataTable raw = TaskSummaryData.GetInstanceDataWithChildrenAndSchedules( TaskGuid );
                    
                    //massage it to ui expectations
                    UpdateData( raw );

                    return raw;
                }
            }
        }
            
        /// <summary>
        /// These columns must exist before the base call, because the base loop invokes the
        /// overridden UpdateRow, which writes to them; the Contains checks let a table that already
        /// has them pass through.
        /// </summary>
        protected override void UpdateData(DataTable dt)
        {
            if (! dt.Columns.Contains( "StatusBarDisplay" ) )
            {
                dt.Columns.Add( new DataColumn("StatusBarDisplay", typeof(string)) );
            }
            if (! dt.Columns.Contains( "StatusTextDisplay" ) )
            {
                dt.Columns.Add( new DataColumn("StatusTextDisplay", typeof(string)) );
            }
            
            if ( ! dt.Columns.Contains( "PercentSucceeded" ) )
            {
                dt.Columns.Add( new DataColumn("PercentSucceeded", typeof(string)) );
            }
            if ( ! dt.Columns.Contains( "PercentFailed" ) )
            {
                dt.Columns.Add( new DataColumn("PercentFailed", typeof(string)) );
            }
            if ( ! dt.Columns.Contains( "PercentReplicated" ) )
            {
                dt.Columns.Add( new DataColumn("PercentReplicated", typeof(string)) );
            }
            if ( ! dt.Columns.Contains( "PercentOther" ) )
            {
                dt.Columns.Add( new DataColumn("PercentOther", typeof(string)) );
            }

            // The base adds its own columns unconditionally and then runs the per-row loop.
            base.UpdateData(dt);
        }

        /// <summary>
        /// Override the base class so that the child instance counts are also shown as percentages.
        /// </summary>
        protected override void UpdateRow(DataRow dr)
        {
            // The base logic runs first, so its StatusText and icons are set before this method
            // overwrites StatusText for non-schedule rows.
            base.UpdateRow(dr);

            //get the data from the columns
            int childInstancesTotal = 0;
            int childInstancesSucceeded = 0;
            int childInstancesReplicated = 0;
            int childInstancesFailed = 0;
            int childInstancesStarted = 0;
            int childInstancesNotStarted = 0;
            
            // A null total leaves all six counts at zero, so the percentage info is built from
            // zeros; the other counts are read only when a total is present.
            if ( ! dr.IsNull( "ChildInstancesTotal" ) )
            {
                childInstancesTotal = Convert.ToInt32(dr[ "ChildInstancesTotal" ]);
                
                childInstancesSucceeded = Convert.ToInt32(dr[ "ChildInstancesSucceeded" ]);
                childInstancesReplicated = Convert.ToInt32(dr[ "ChildInstancesReplicated" ]);
                childInstancesFailed = Convert.ToInt32(dr[ "ChildInstancesFailed" ]);
                childInstancesStarted = Convert.ToInt32(dr[ "ChildInstancesStarted" ]);
                childInstancesNotStarted = Convert.ToInt32(dr[ "ChildInstancesNotStarted" ]);
            }

            //do the math
            using (var info = new TaskExecutionInstanceExtensions.TaskExecutionInstanceChildrenStatusInfo(childInstancesTotal,
                                                                            childInstancesSucceeded, 
                                                                            childInstancesReplicated,
                                                                            childInstancesFailed,
                                                                            childInstancesStarted,
                                                                            childInstancesNotStarted,
                                                                            0))
            {
                //update the datarow 
                dr[ "PercentSucceeded" ] = info.PercentSucceeded;
                // PercentOther is filled from the in-progress percentage of the info object.
                dr[ "PercentReplicated" ] = info.PercentReplicated;
                dr[ "PercentFailed" ] = info.PercentFailed;
                dr[ "PercentOther" ] = info.PercentInProgress;

                // The values are CSS display settings: schedule rows hide the progress bar and
                // show the text, while other rows do the reverse.
                if ( (bool) dr[ "IsSchedule" ] )
                {
                    dr[ "StatusBarDisplay" ] = "none";
                    dr[ "StatusTextDisplay" ] = "block";
                }
                else
                {
                    dr[ "StatusBarDisplay" ] = "block";
                    dr[ "StatusTextDisplay" ] = "none";

                    // For non-schedule rows, the base status label is replaced with the child
                    // percentage summary text.
                    dr["StatusText"] = info.GetChildInstancesStatusInPercentsText(true, false, false, false, false);
                }
            }
        }
    }
}
