/*
 * Declares task-summary database calls as abstract methods, each bound by ProcedureName to a
 * stored procedure. The parameters describe what each call passes, and the return type describes
 * what it expects back: a DataTable, nothing, or a typed TaskDeviceSummaryRow. The calls cover
 * reading summaries, starting, completing and deleting instance summaries, and updating child
 * counts.
 */
using System;
using System.Data;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.TaskManagement.DAL
{
	public abstract class TaskSummaryData : DataAccessLayer<TaskSummaryData>
    {
        [ProcedureName("tmSelectSummariesForTaskWithChildren")]
        public abstract DataTable GetSummariesForTaskWithChildren(Guid TaskGuid);

        [ProcedureName("tmUpdateInstanceChildCountSummary")]
        public abstract void UpdateInstanceChildCountSummary(
            Guid TaskInstanceGuid,
            int ChildInstancesTotal,
            int ChildInstancesSucceeded,
            int ChildInstancesFailed,
            int ChildInstancesStarted,
            int ChildInstancesNotStarted,
            int ChildInstancesReplicated);

        /// <summary>
        /// Despite the method name, this calls tmUpdateSummariesForTaskWithChildren.
        /// </summary>
        [ProcedureName("tmUpdateSummariesForTaskWithChildren")]
        public abstract void MigrateDataForTaskSummary();

        /// <summary>
        /// In this class, only this call carries RetryOnDeadlock.
        /// </summary>
        [ProcedureName("tmSelectSummariesForTask")]
        [RetryOnDeadlock]
        public abstract DataTable GetSummariesForTask( Guid TaskGuid );

        [ProcedureName( "tmStartTaskInstanceSummary" )]
        [Obsolete( "Not in use since 7.6. Will be merged with tmStartTaskInstanceSummaryUsingNSTime in a future release." )]
        public abstract void StartTaskInstanceSummary( Guid TaskInstanceGuid, Guid TaskVersionGuid, string Name, string ExecutedBy );

        /// <summary>
        /// This overload passes an explicit StartTime and goes to a different procedure from the
        /// four-argument overload.
        /// </summary>
        [ProcedureName("tmStartTaskInstanceSummaryUsingNSTime")]
        public abstract void StartTaskInstanceSummary(Guid TaskInstanceGuid, Guid TaskVersionGuid, string Name, string ExecutedBy, DateTime StartTime);

        [ProcedureName( "tmCompleteTaskInstanceSummary" )]
        public abstract void CompleteTaskInstanceSummary( Guid TaskInstanceGuid, DateTime EndTime, int InstanceStatus );

        [ProcedureName("tmSelectTaskRunSummaryByTask")]  
        public abstract DataTable SelectTaskRunSummaryByTask();

        [ProcedureName("tmSelectTaskRunSummaryByResource")]  
        public abstract DataTable SelectTaskRunSummaryByResource();

        [ProcedureName("tmDeleteTaskInstanceSummary")]
        public abstract void DeleteTaskInstanceSummary( Guid TaskInstanceGuid );
        
        /// <summary>
        /// The row comes back typed as TaskDeviceSummaryRow rather than as a DataTable.
        /// </summary>
        [ProcedureName("CtsGetTaskDeviceSummary")]
        public abstract TaskDeviceSummaryRow CtsGetTaskDeviceSummary();        
    }
}
