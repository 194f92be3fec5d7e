/*
 * Supplies the users-and-computers grid table for client side task schedule policies. LoadData
 * mirrors the base version but queries the client side task schedule users and computers table for
 * the policy, filtered by the guids in m_resourceTargets. It then runs UpdateData, which the base
 * leaves empty, before returning the table.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using Brareza.DotNetLib.Logging;
using Brareza.NS;
using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.TaskBasedPolicies.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
	[System.Runtime.InteropServices.Guid("db09581a-cf4c-4498-9cd9-9ddb4773ddd7")]
	public class ClientSideTaskScheduleUsersAndComputersGridDataTableProvider : TaskBasedPolicyUsersAndComputersGridDataProvider
	{
		public ClientSideTaskScheduleUsersAndComputersGridDataTableProvider( Guid policyGuid ) : 
			base( policyGuid )
		{
		}

        public override DataTable LoadData(BrarezaGridControlOptions options, HttpRequest request)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("ClientSideTaskScheduleUsersAndComputersGridDataTableProvider", "LoadData"))
            {
                // A null profiler means profiling is off, so nothing is attached.
                if (cp != null)
                {
                    cp.Attach("policyGuid", m_policyGuid);
                    cp.AttachCount("resourceTargets", m_resourceTargets);
                }
                // The condition LogHelper.General > 1 is handed over as a lambda, so
                // MeasureOperation, not this method, decides when it is checked.
                using (EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, ()=>LogHelper.General > 1, "Loading client side task schedule users and computers UI data", "ClientSideTaskScheduleUsersAndComputersGridDataTableProvider", "LoadData"))
                {
                    DataTable dt = TaskBasedPolicyStatusData.GetClientSideTaskScheduleUsersAndComputersTable(m_policyGuid, new ResourceTargetList(m_resourceTargets));
                    // Runs the virtual hook so subclasses can adjust rows before the grid receives
                    // the table.
                    UpdateData(dt);

                    return dt;
                }
            }
        }
	}
}
