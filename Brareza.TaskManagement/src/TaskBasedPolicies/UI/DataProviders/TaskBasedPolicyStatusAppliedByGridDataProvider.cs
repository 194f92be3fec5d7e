/*
 * Loads the rows for a policy's "applied by" grid and lets subclasses adjust the table before it
 * is returned. LoadData queries TaskBasedPolicyStatusData with the constructor's policy GUID and
 * the current ResourceTargets list, then passes the table to the virtual UpdateData hook. The base
 * hook adds a KeyGuid column that mirrors TargetGuid.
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
    /// <summary>
    /// Base class for TaskBasedPolicyStatus applied by grid data providers.
    /// This is responsible for getting the data for the applied by grid.
    /// </summary>
    public class TaskBasedPolicyStatusAppliedByGridDataProvider : IPolicyTargetGridDataTableProvider
    {
        protected Guid m_policyGuid;
        /// <summary>
        /// Read by LoadData to scope the query, so assign it through ResourceTargets before
        /// LoadData is called.
        /// </summary>
        protected List<Guid> m_resourceTargets;

        public TaskBasedPolicyStatusAppliedByGridDataProvider(Guid policyGuid)
        {
            m_policyGuid = policyGuid;
        }

        #region IPolicyTargetGridDataTableProvider Members

        public virtual List<Guid> ResourceTargets
        {
            get { return m_resourceTargets; }
            set { m_resourceTargets = value; }
        }

        public virtual DataTable LoadData(BrarezaGridControlOptions options, HttpRequest request)
        {
            using (CodeProfiler cp = CodeProfiler.StartProfiling("TaskBasedPolicyStatusAppliedByGridDataProvider", "LoadData"))
            {
                // StartProfiling can return null, so attaching profiling details is guarded.
                if (cp != null)
                {
                    cp.Attach("policyGuid", m_policyGuid);
                    cp.AttachCount("resourceTargets", m_resourceTargets);
                }
                // The lambda gates this measurement on the general log level being above 1.
                using (EventLog.MeasureOperation(EventLog.SEVERITY_PROFILE, ()=>LogHelper.General > 1, "Loading task based policy status UI data", "TaskBasedPolicyStatusAppliedByGridDataProvider", "LoadData"))
                {
                    DataTable dt = TaskBasedPolicyStatusData.GetAppliedByDataTable(m_policyGuid, new ResourceTargetList(m_resourceTargets));

                    // Runs before the return so that any changes an override makes reach the grid;
                    // overrides that need KeyGuid should call the base method.
                    UpdateData(dt);

                    return dt;
                }
            }
        }

        #endregion

        /// <summary>
        /// UpdateData allows other providers to make changes to the DataTable prior to it being bound to the grid.
        /// </summary>
        /// <param name="dt">DataTable object being returned by LoadData</param>
        protected virtual void UpdateData(DataTable dt)
        {
            // Add throws DuplicateNameException if the table already has a KeyGuid column.
            dt.Columns.Add("KeyGuid", typeof(Guid));
            // Loading mode is ended in finally, so it is restored even if copying a row throws.
            dt.BeginLoadData();

            try
            {
                foreach(DataRow dr in dt.Rows)
                {
                    // Needs a TargetGuid column; a row whose TargetGuid is G gets KeyGuid G.
                    dr["KeyGuid"] = dr["TargetGuid"];
                }
            }
            finally
            {
                dt.EndLoadData();
            }
        }
    }
}
