/*
 * Supplies the users-and-computers grid table for a task based policy, filtered by the resource
 * target guids assigned through ResourceTargets. LoadData profiles and measures the query, wraps
 * m_resourceTargets in a new ResourceTargetList and fetches the users and computers table for the
 * policy. It then passes the table to UpdateData, an empty virtual hook that subclasses can fill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Brareza.DotNetLib.Logging;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.TaskBasedPolicies.Data;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
	[System.Runtime.InteropServices.Guid("0c5eaa3d-0655-4925-a6e3-e09b2a20735b")]
	public class TaskBasedPolicyUsersAndComputersGridDataProvider : IPolicyTargetGridDataTableProvider
	{
		protected Guid m_policyGuid;
        /// <summary>
        /// Stays null until ResourceTargets is assigned; the callback handler assigns it after each
        /// add or remove.
        /// </summary>
        protected List<Guid> m_resourceTargets;

		public TaskBasedPolicyUsersAndComputersGridDataProvider(Guid policyGuid)
		{
			m_policyGuid = policyGuid;	
		}

        public virtual List<Guid> ResourceTargets
        {
            get { return m_resourceTargets; }
            set { m_resourceTargets = value; }
        }

		public virtual DataTable LoadData( BrarezaGridControlOptions options,HttpRequest request)
		{
            using (CodeProfiler cp = CodeProfiler.StartProfiling("TaskBasedPolicyUsersAndComputersGridDataProvider", "LoadData"))
            {
                if (cp != null)
                {
                    cp.Attach("policyGuid", m_policyGuid);
                    cp.AttachCount("resourceTargets", m_resourceTargets);
                }
                using (EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, ()=>LogHelper.General > 1, "Loading task based policy users and computers UI data", "TaskBasedPolicyUsersAndComputersGridDataProvider", "LoadData"))
                {
                    DataTable dt = TaskBasedPolicyStatusData.GetUsersAndComputersTable(m_policyGuid, new ResourceTargetList(m_resourceTargets));

                    UpdateData(dt);

                    return dt;
                }
            }
        }

		/// <summary>
		/// Does nothing here; subclasses override it to adjust rows after loading.
		/// </summary>
		protected virtual void UpdateData(DataTable dt)
		{
		}
	}
}
