using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Threading;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Tasks;
using Brareza.NS.Utilities;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Tasks
{
    /// <summary>
    /// CleanupOwnershipTask task.
    /// </summary>
    [Guid("72289763-d9ce-4137-8fa4-c9c4eaf40fef")]
    public class CleanupOwnershipTask : BaseItemTask, NS.ItemTaskManagement.IItemTask, AssetContractCommon.Interfaces.IAsynchronouslyExecuteAction
    {
        #region Protected Members

        /// <summary>
        /// Asset Tasks Resource Manager Accessor
        /// </summary>
        private CleanupOwnershipTaskStrings m_resMgr;

        /// <summary>
        /// Asset Tasks Resource Manager Accessor
        /// </summary>
        /// <returns>ResourceManager instance</returns>
        private CleanupOwnershipTaskStrings ResMgr
        {
            get
            {
                if (m_resMgr == null)
                {
                    m_resMgr = new CleanupOwnershipTaskStrings();
                }
                return m_resMgr;
            }
        }

        /// <summary>
        /// Asset Tasks Strings
        /// </summary>
        protected class CleanupOwnershipTaskStrings : Brareza.NS.Utilities.BrarezaResourceManager
        {
            public CleanupOwnershipTaskStrings() : base(typeof(CleanupOwnershipTask)) { }

            /// <summary>cannot_run_task_cleanup_task_running</summary>
            public string cannotRunTaskCleanupTaskRunning
            {
                get { return GetString("cannot_run_task_cleanup_task_running"); }
            }

            /// <summary>cannot_run_task_cost_evaluation_running</summary>
            public string cannotRunTaskCostEvaluationRunning
            {
                get { return GetString("cannot_run_task_cost_evaluation_running"); }
            }
        }
        #endregion

        #region Public Members

        /// <summary>
        /// costModelMutexString is the name of the mutex shared by tasks that depend
        /// on the cost model table.
        /// </summary>
        static public readonly string costModelMutexString = "CostModelDependency";

        /// <summary>
        /// Named mutex for the cost model dependency
        /// </summary>
        private static Mutex mut = new Mutex(false, costModelMutexString);

        /// <summary>
        /// Sql cleanup of redundant owner/cost center associations
        /// </summary>
        static public readonly string CLEANUP_SQL = @"exec spAC_CleanupOwnership
															exec spAC_CleanupCostCenterOwnership 'Asset'
															exec spAC_CleanupCostCenterOwnership 'SoftwarePurchase'";
        #endregion

        #region Public Methods

        /// <summary>
        /// Cleans the ownership.
        /// </summary>
        public static void CleanOwnership()
        {
            EventLog.ReportInfo("Starting the Cleanup Ownership Task.");

            // Cleanup Ownership will delete owner links *when* the owner entity is deleted in Organization Contract.
            // Cleanup Ownership will delete cost centers links *when* the owner entity is deleted in Financial Contract.
            using (DatabaseContext context = DatabaseContext.GetContext())
            {
                // A failure in any procedure throws out of CleanOwnership, and the completion
                // message is not logged.
                using (System.Data.SqlClient.SqlCommand cmd = (SqlCommand)context.CreateCommand(CLEANUP_SQL))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            EventLog.ReportInfo("Completed the Cleanup Ownership Task.");
        }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Execute the application task.
        /// </summary>
        /// <returns>null once the cleanup has run</returns>
        public object Execute()
        {
            // The return value is always null; callers get no result from the cleanup.
            CleanOwnership();
            return null;
        }

        /// <summary>
        /// This function is called when we are executing within a schedule. This function
        /// must return synchronously.
        /// </summary>
        /// <param name="identifier">the identifier for the task, it contains the scheduled task (instance) Guid</param>
        public override void OnSchedule(string identifier)
        {
            // A schedule run must not throw, so any failure is logged and swallowed; the schedule
            // sees no error.
            try
            {
                Execute();
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Error running cleanup task within schedule.", ex);
            }
        }
        #endregion
    }
}
