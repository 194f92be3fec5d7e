using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.NS.ContextManagement;
using System;

namespace Brareza.TaskManagement.Data
{
    /// <summary>
    /// Has the same Guid as ITaskExecutionInstanceV2.
    /// </summary>
    [Guid("45e91a2e-37ef-4168-8143-dea482113ee4")]
    [System.Obsolete("Obsoleted in 8.0. All members from the interface ITaskExecutionInstanceV2 will be moved to current one in a future release.")]
    public interface ITaskExecutionInstance : Common.Data.IBaseTaskExecutionInstance
    {
        string Name { get; }

        DateTime CreateTime { get; }

        string ExecutedBy { get; }

        DateTime StartTime { get; }

        DateTime EndTime { get; }


        /// <summary>
        /// Progress as display text rather than a number.
        /// </summary>
        string Progress { get; }

        string StatusIcon { get; }

        string ExceptionMessage { get; }

        bool IsKnownException { get; }

        string RawException { get; }

        string ExceptionType { get; }

        /// <summary>
        /// Child instance counters for totals, outcomes and states.
        /// </summary>
        int ChildInstancesTotal { get; }

        int ChildInstancesFailed { get; }

        /// <summary>
        /// Member name kept as spelled, since implementers and callers bind to it.
        /// </summary>
        int ChildInstancesSucceded { get; }

        int ChildInstancesRunning { get; }

        int ChildInstancesNotStarted { get; }

        int ChildInstancesReplicated { get; }

        int ChildInstancesStopRequested { get; }

        string LastEventType { get; }

        DateTime LastEventTime { get; }

        List<InstanceIntermediateEvent> IntermediateEvents { get; }

        string StatusDrilldownUrl { get; }

        /// <summary>
        /// Always returns false; kept only so existing implementers still compile.
        /// </summary>
        [System.Obsolete("This property is no longer relevant and always returns false.")]
        bool IsInventory { get; }

        /// <summary>
        /// Class Guids of the controls used to show this instance and its children.
        /// </summary>
        Common.TaskInstanceDetailControlClassGuid TaskInstanceStatusDetailControl { get; }

        Common.TaskChildInstanceGridClassGuid TaskChildInstanceGridControl { get; }

        Common.TaskChildInstanceStatusClassGuid TaskChildInstanceStatusControl { get; }

        Common.BrarezaResourceGuid TaskServerGuid { get; }

        string TaskServerName { get; }

        Guid SourceNS { get; }

        string SourceNSWeb { get; }

        /// <summary>
        /// When set, only a reduced set of data is loaded.
        /// </summary>
        bool LoadMinimalData { get; set; }

		
		#region Initialization and attributes

		/// <summary>
		/// Initializes the task instance.  This method must be called before the Create method.
		/// </summary>
		/// <param name="taskInstanceGuid">Guid that uniquely identifies the task instance.</param>
		/// <param name="instanceType">Type of task instance.  Can be specific to task type.  Cannot be null.</param>
		/// <param name="name">Name of the task instance.  Can be null or empty string.</param>
		/// <param name="taskVersionGuid">Guid that identifies the task that will be executed by the task instance.  Cannot be Guid.Empty.</param>
		/// <param name="executedBy">Window ID executing the task instance.  Cannot be null or empty string.</param>
		/// <param name="parentTaskInstanceGuid">ParentTaskInstanceGuid</param>
		/// <param name="jobNodeGuid">Guid that identifies the node in the influing job (if any)</param>
		/// <param name="inputParameters">Runtime inputs to pass to the task</param>
		void Initialize(
			Common.TaskInstanceGuid taskInstanceGuid,
			string instanceType,
			string name,
			Common.TaskVersionGuid taskVersionGuid,
			string executedBy,
			Guid parentTaskInstanceGuid,
			Common.JobNodeGuid jobNodeGuid,
			Brareza.DotNetLib.Collections.ParameterValueCollection inputParameters);

		/// <summary>
		/// Needs Initialize to be called first, as its comment states.
		/// </summary>
		void Create();

		/// <summary>
		/// Loads the instance by its guid, from a row, or as the child of a parent on a job node.
		/// </summary>
		void Load(Common.TaskInstanceGuid taskInstanceGuid);
		void Load(System.Data.DataRow dr);
		void Load(Common.TaskInstanceGuid parentTaskInstanceGuid, Common.JobNodeGuid jobNodeGuid);

		/// <summary>
		/// Returns a count; the overload taking a context uses the caller's database context.
		/// </summary>
		int Delete();
		int Delete(DatabaseContext ctx);
		#endregion

		#region Kill

		/// <summary>
		/// Stop and StopChildren overloads return a count and report items not stopped through
		/// nNotStopped.
		/// </summary>
		void Stop();
		int Stop(ref int nNotStopped);
		int Stop(DatabaseContext ctx, ref int nNotStopped);

		int StopChildren(DatabaseContext ctx, ref int nNotStopped);
		void StopChildren();
		int StopChildren(ref int nNotStopped);
		#endregion

		#region Refresh

		/// <summary>
		/// Refreshes the in-memory object with information from the database.
		/// </summary>
		void Refresh();
        #endregion

        /// <summary>
        /// Kill overloads with no counts.
        /// </summary>
        void Kill();

        void Kill(Common.Execution.ExecutionResult res);

        void KillChildInstances();
    }
}
