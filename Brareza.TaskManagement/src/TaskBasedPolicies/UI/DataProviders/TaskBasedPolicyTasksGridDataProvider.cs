/*
 * Supplies the tasks-run grid table for a task based policy. LoadData fetches the task instance
 * rows for the policy inside a profiler scope and a measured log operation. UpdateData then adds a
 * KeyGuid column copied from TaskInstanceGuid and appends a TaskInstanceGuid query parameter
 * carrying the %KeyGuid% token to each DrilldownUrl. It also fills InstanceName with the name of
 * the row's resource item. ResourceTargets is accepted but ignored, so this table is not filtered
 * by targets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.NS.ItemManagement;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.Targeting;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
	[System.Runtime.InteropServices.Guid("2dba0352-dbb7-4606-a0db-e206599c28d6")]
	public class TaskBasedPolicyTasksGridDataProvider : IPolicyTargetGridDataTableProvider
	{
		protected Guid m_policyGuid;

		public TaskBasedPolicyTasksGridDataProvider(Guid policyGuid)
		{
			m_policyGuid = policyGuid;
		}

        /// <summary>
        /// Not used
        /// </summary>
        public virtual List<Guid> ResourceTargets
        {
            // Always null, and assignments are dropped, so setting targets from the callback
            // handler has no effect on this grid.
            get { return null; }
            set
            {
                // Not used
            }
        }
		public virtual DataTable LoadData(BrarezaGridControlOptions options, HttpRequest request)
		{
            using (CodeProfiler cp =CodeProfiler.StartProfiling("TaskBasedPolicyTasksGridDataProvider", "LoadData"))
            {
                if (cp != null) cp.Attach("policyGuid", m_policyGuid);
                using (EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, ()=>LogHelper.General > 1, "Loading task based policy tasks UI data", "TaskBasedPolicyTasksGridDataProvider", "LoadData"))
                {
                    DataTable dt = TaskStatusData.GetUITaskInstanceDataLite(new BrarezaGuid(m_policyGuid), NSItemGuid.EmptyItem, false);

                    UpdateData(dt);

                    return dt;
                }
            }
        }

		protected virtual void UpdateData(DataTable dt)
		{
			// Adding the same column twice throws, so UpdateData must run only once per table.
			dt.Columns.Add("KeyGuid", typeof(Guid));

			dt.BeginLoadData();
			
			try
			{
				foreach(DataRow dr in dt.Rows)
				{
					dr["KeyGuid"] = dr["TaskInstanceGuid"];
					string du = dr["DrilldownUrl"].ToString();
					// Example: page.aspx becomes page.aspx?TaskInstanceGuid=%KeyGuid%, while
					// page.aspx?a=1 becomes page.aspx?a=1&TaskInstanceGuid=%KeyGuid%.
					if (-1 == du.IndexOf('?'))
					{
						du += "?TaskInstanceGuid=%KeyGuid%";
					}
					else
					{
						du += "&TaskInstanceGuid=%KeyGuid%";
					}
					dr["DrilldownUrl"] = du;
					
					Guid guid = new Guid(dr["ResourceGuid"].ToString());
					dr["InstanceName"] = Item.GetName(guid);
				}
			}
			finally
			{
				dt.EndLoadData();
			}
		}
	}
}
