/*
 * Supplies the applied-by grid table for client side task schedule policies. LoadData opens a
 * profiler scope and, when profiling is active, tags it with the policy guid and the count of
 * m_resourceTargets. It wraps the query in a measured log operation and fetches the client side
 * task schedule applied-by table for the policy, filtered by those targets. The table then goes
 * through the inherited UpdateData before it is returned.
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
using Brareza.TaskManagement.TaskBasedPolicies.Data;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
    public class ClientSideTaskScheduleStatusAppliedByGridDataProvider : TaskBasedPolicyStatusAppliedByGridDataProvider
    {
        public ClientSideTaskScheduleStatusAppliedByGridDataProvider(Guid policyGuid) : base(policyGuid)
        {
            m_policyGuid = policyGuid;
        }

        public override DataTable LoadData(BrarezaGridControlOptions options, HttpRequest request)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("ClientSideTaskScheduleStatusAppliedByGridDataProvider", "LoadData"))
            {
                // StartProfiling can return null, so attachments are made only when a profiler was
                // started.
                if (cp != null)
                {
                    cp.Attach("policyGuid", m_policyGuid);
                    cp.AttachCount("resourceTargets", m_resourceTargets);
                }
                using (EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, ()=>LogHelper.General > 1, "Loading client side task schedule status UI data", "ClientSideTaskScheduleStatusAppliedByGridDataProvider", "LoadData"))
                {
                    DataTable dt = TaskBasedPolicyStatusData.GetClientSideTaskScheduleAppliedByDataTable(m_policyGuid, new ResourceTargetList(m_resourceTargets));
                    UpdateData(dt);

                    return dt;
                }
            }
        }
    }
}
