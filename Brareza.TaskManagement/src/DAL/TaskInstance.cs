/*
 * Declares a data-access class whose abstract methods have no bodies. The attributes on each
 * method say how it reaches the database: the stored procedure or inline SQL to run, whether the
 * result is a return code or a scalar, whether a deadlock is retried, and how a collection is
 * flattened into a delimited list. Result rows are mapped onto the plain row classes below by
 * column position, and ColumnNull gives the value to use when a column is null. Two static
 * processors shape results: one builds a request object from each reader row, and the other folds
 * platform/handler rows into a single collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Database.DataAccessLayer.Batching;
using Brareza.NS.DataAccessLayer;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.Execution.Engine;

#pragma warning disable 1591

namespace Brareza.TaskManagement.DAL
{
    /// <summary>
    /// Every member is abstract and has no body. Adding a call means declaring a new abstract
    /// method with the right attributes, and its parameter names and order must match what the
    /// procedure or SQL expects.
    /// </summary>
    public abstract class TaskInstance : DataAccessLayer<TaskInstance>
    {
        /// <summary>
        /// Shares its procedure with the next method. This overload takes the GUID list already
        /// formatted as a string, while the next one builds the list from a collection.
        /// </summary>
        [ProcedureName( "tmGetReplicatedTaskInstances" )]
        public abstract DataTable ReplicatedTaskInstances(string parentTaskInstanceGuids);
        /// <summary>
        /// The collection is joined into one comma-delimited string, and the procedure's result set
        /// is mapped onto ReplicatedTaskInstanceRow.
        /// </summary>
        [ProcedureName( "tmGetReplicatedTaskInstances" )]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract List<ReplicatedTaskInstanceRow> GetReplicatedTaskInstances(ICollection<Guid> parentTaskInstanceGuids);

        [ProcedureName("tmCompleteServerTaskInstance")]
        public abstract void CompleteServerTaskInstance(Guid TaskInstanceGuid);

        /// <summary>
        /// Obsolete overload that calls a separate procedure variant and passes the caller's
        /// CurrentTime instead of leaving the time to the procedure.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release.")]
        [ProcedureName("tmCompleteServerTaskInstanceNsTime")]
        public abstract void CompleteServerTaskInstance(Guid TaskInstanceGuid, DateTime CurrentTime);

        /// <summary>
        /// InstanceStatus is nullable, so a request can be queued without a status value.
        /// </summary>
        [ProcedureName( "tmInsertServerTaskInstanceRequest" )]
        public abstract void InsertServerTaskInstanceRequest(Guid TaskInstanceGuid, int Operation, int? InstanceStatus);

        /// <summary>
        /// RetryOnDeadlock asks the layer to run the call again if the database picks it as a
        /// deadlock victim. The repeated call must still be correct, which holds for a plain state
        /// update.
        /// </summary>
        [ProcedureName( "tmUpdateServerTaskRunState" )]
        [RetryOnDeadlock]
        public abstract void UpdateServerTaskRunState(Guid TaskInstanceGuid, int InstanceStatus, DateTime? StartTime, Guid TaskServerGuid);
        
        [ProcedureName( "tmGetSimpleChildInstanceStatus" )]
        public abstract DataTable GetSimpleChildInstanceStatus(Guid ParentTaskInstanceGuid);
        
        /// <summary>
        /// The int comes from the procedure's return code, not from a result set.
        /// </summary>
        [ReturnValue(ReturnValueType.ReturnCode)]
        [ProcedureName( "tmDeleteTaskInstances" )]
        public abstract int DeleteTaskInstances(Guid itemGuid);

        /// <summary>
        /// Returns the raw table. The next method runs the same procedure but maps it onto a typed
        /// row.
        /// </summary>
        [ProcedureName("tmSelectTaskInstanceExecutionInfo")]
        public abstract DataTable GetTaskInstanceExecutionInfo(Guid TaskInstanceGuid);

        [ProcedureName("tmSelectTaskInstanceExecutionInfo")]
        public abstract TaskInstanceExecutionRow GetTaskInstanceExecutionRow(Guid TaskInstanceGuid);

        /// <summary>
        /// No delimiter is named here, so the list attribute's default delimiter is used. This
        /// differs from the overloads above, which set a comma explicitly.
        /// </summary>
        [ProcedureName("tmSelectTaskInstanceFailedResources")]
        [CallingConventionByDelimitedList(int.MaxValue)]
        public abstract List<Guid> SelectTaskInstanceFailedResources(IEnumerable<Guid> taskInstanceGuids);

        [ProcedureName("tmSelectTaskInstanceChildCounts")]
        public abstract TaskInstanceChildCountsRow SelectTaskInstanceChildCounts(Guid TaskInstanceGuid);
        
        /// <summary>
        /// The method carries the procedure's own name. Callers that only have a
        /// TaskInstanceChildCountsRow can build this summary type through its copy constructor
        /// below.
        /// </summary>
        [ProcedureName("tmGetTaskInstanceChildCountSummaries")]
        public abstract TaskInstanceChildCountSummariesRow tmGetTaskInstanceChildCountSummaries(Guid TaskInstanceGuid);

        [ProcedureName("tmSelectTaskInstanceStart")]
        public abstract TaskInstanceStartRow SelectTaskInstanceStart(Guid TaskInstanceGuid);

        [ProcedureName("tmSelectTaskInstanceResults")]
        public abstract TaskInstanceResultRow SelectTaskInstanceResults(Guid TaskInstanceGuid);

        [ProcedureName("tmSelectTaskInstanceBaseByParentAndJobNode")]
        public abstract DataTable SelectTaskInstanceBaseByParentAndJobNode(Guid ParentTaskInstanceGuid, Guid JobNodeGuid);

        /// <summary>
        /// Obtains the resource to which the task instance was assigned to.
        /// </summary>
        [ProcedureName("tmSelectAssignedResource")]
        public abstract Guid SelectAssignedResource(Guid TaskInstanceGuid);

        [ProcedureName("tmSelectTaskVersionForInstance")]
        public abstract Guid SelectTaskVersionForInstance(Guid TaskInstanceGuid);

        /// <summary>
        /// Missing GUID columns come back as Guid.Empty through the row's ColumnNull settings, so
        /// callers test for Guid.Empty rather than null.
        /// </summary>
        [ProcedureName( "tmSelectTaskVersionForResource" )]
        public abstract ResourceTaskVersionRow SelectTaskVersionForResource(Guid ParentTaskInstanceGuid, Guid ResourceGuid);

        /// <summary>
        /// Stop and kill take the same five arguments but call different procedures.
        /// IsServerTaskType lets a procedure treat server tasks differently from client tasks.
        /// </summary>
        [ProcedureName("CtsStopClientTaskInstance")]
        [RetryOnDeadlock]
        public abstract void StopClientTaskInstance(Guid TaskInstanceGuid, Guid ParentTaskInstanceGuid, Guid ResourceGuid, Guid TaskVersionGuid, bool IsServerTaskType);

        [ProcedureName("CtsKillClientTaskInstance")]
        [RetryOnDeadlock]
        public abstract void KillClientTaskInstance(Guid TaskInstanceGuid, Guid ParentTaskInstanceGuid, Guid ResourceGuid, Guid TaskVersionGuid, bool IsServerTaskType);

        /// <summary>
        /// Inline SQL instead of a procedure. It selects the constant 1 when the instance row
        /// exists, and ExecuteScalar returns that first column.
        /// </summary>
        [SqlCodeLocation("select top 1 1 from [dbo].[TaskInstances] where [TaskInstanceGuid] = @TaskInstanceGuid")]
        [ReturnValue(ReturnValueType.ExecuteScalar)]
        [RetryOnDeadlock]
        public abstract int TaskInstanceExists(Guid TaskInstanceGuid);

        /// <summary>
        /// Returns a raw DataTable, so callers read the columns by name or index themselves.
        /// </summary>
        [ProcedureName("tmSelectTaskInstanceBase")]
        public abstract DataTable SelectTaskInstanceBase(Guid TaskInstanceGuid);

        /// <summary>
        /// Obsoleted in 8.0 please use the <see cref="TaskInstance.GetStrictTaskInstancesForReplication"/> method
        /// </summary>
        [ProcedureName("CtsGetTaskInstancesForReplication")]
        [RetryOnDeadlock]
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release please use the method CtsGetStrictTaskInstancesForReplication instead.")]
        public abstract DataTable GetTaskInstancesForReplication(Guid ItemGuid,Guid DestinationNs);

        /// <summary>
        /// Gets the task instances that need to be replicated to the destination NS
        /// including the task instance passed in parameter.
        /// </summary>
        [ProcedureName("CtsGetStrictTaskInstancesForReplication")]
        [RetryOnDeadlock]
        public abstract DataTable GetStrictTaskInstancesForReplication(Guid TaskGuid, Guid RootTaskInstanceGuid, Guid DestinationNSGuid);

        /// <summary>
        /// Instead of returning rows, each ClientTaskPlatformHandlerRow is passed to
        /// ClientAgentHandlerCollectionDataProcessor.Add together with the collection built so far.
        /// </summary>
        [DataProcessor(StaticProcessor = typeof (ClientAgentHandlerCollectionDataProcessor), RowType = typeof (ClientTaskPlatformHandlerRow), Add = true, CombinedAdd = true)]
        [ProcedureName("CtsGetClientTaskPlatformHandlers")]
        public abstract ClientAgentHandlerCollection GetClientTaskPlatformHandlers(Guid TaskTypeItemGuid);

        /// <summary>
        /// The parameterless overload and the next one share a procedure. The next one narrows it
        /// with a comma-delimited list of resource GUIDs.
        /// </summary>
        [ProcedureName( "CtsGetUnmanagedComputersNoTS" )]
        public abstract List<UnmanagedComputerRow> GetUnmanagedComputersNoTS();

        [ProcedureName( "CtsGetUnmanagedComputersNoTS" )]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract List<UnmanagedComputerRow> GetUnmanagedComputersNoTS(ICollection<Guid> resources);

        /// <summary>
        /// Retrieves the pending server task instance requests for the given task server,
        /// up to the given maximum number of requests.
        /// </summary>
        [ProcedureName("tmGetServerTaskInstanceRequests")]
        [DataProcessor(StaticProcessor = typeof(TaskInstanceRequestDataProcessor), Read = true)]
        [RetryOnDeadlock]
        [ReturnValueConstructor("16")]
        public abstract List<TaskInstanceRequest> GetServerTaskInstanceRequests(Guid TaskServerGuid, int maxRequests);

        /// <summary>
        /// Gets the count of instances where the only filter is the ParentTaskInstance
        /// </summary>
        [ReturnValue(ReturnValueType.ExecuteScalar)]
        [ProcedureName("CtsGetCountOfReplicatedInstances")]
        public abstract int GetCountOfReplicatedInstances(Guid ParentTaskInstanceGuid);

        /// <summary>
        /// Replaced by the overload of KillChildInstancesNotComplete with 5 parameters.
        /// </summary>
        [ObsoleteAttribute("Obsoleted in 8.0. Please use the method KillChildInstancesNotComplete with 5 parameters.")]
        [ProcedureName("CtsKillChildInstancesNotComplete")]
        [ReturnValue(ReturnValueType.ExecuteScalar)]
        public abstract int KillChildInstancesNotComplete(Guid ParentTaskInstanceGuid, string ExceptionPropertyType, string ExceptionData);

        /// <summary>
        /// Kills the instance passed in and everything under it that is not at least partially completed.
        /// </summary>
        [ObsoleteAttribute("Obsoleted in 8.0. Please use the method KillTaskInstanceChildrenStarted.")]
        [ReturnValue(ReturnValueType.ExecuteScalar)]
        [ProcedureName("CtsKillChildInstancesNotCompleteNsTime")]
        public abstract int KillChildInstancesNotComplete(Guid ParentTaskInstanceGuid, string ExceptionPropertyType, string ExceptionData, DateTime CurrentTime, bool IsServerTypeTask);

        /// <summary>
        /// Replaced by the overload of UpdateHierarchyReplicatedInstances with 2 parameters.
        /// </summary>
        [ProcedureName("CtsUpdateHierarchyReplicatedInstances")]
        [ReturnValue(ReturnValueType.ReturnCode)]
        [Obsolete("Obsoleted in 8.0. Please use the method UpdateHierarchyReplicatedInstances with 2 parameters.")]
        public abstract int UpdateHierarchyReplicatedInstances(Guid ParentTaskInstanceGuid);
        
        /// <summary>
        /// Obsolete time-passing variant of the overload above. It calls its own procedure and
        /// returns that procedure's return code.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Will be removed in a future release.")]
        [ReturnValue(ReturnValueType.ReturnCode)]
        [ProcedureName("CtsUpdateHierarchyReplicatedInstancesNsTime")]
        public abstract int UpdateHierarchyReplicatedInstances(Guid ParentTaskInstanceGuid, DateTime CurrentTime);
        
        /// <summary>
        /// Inline SQL that expands the guids string into a table with fnListToGuidTableDal2 and
        /// deletes every matching request in one statement. Callers must pass the string in the
        /// format that function reads.
        /// </summary>
        [SqlCodeLocation("delete from [dbo].[ServerTaskInstanceRequests] where [TaskInstanceGuid] in ( select ui from [dbo].[fnListToGuidTableDal2](@guids) )")]
        public abstract int DeleteServerTaskInstanceRequests( string guids );

        /// <summary>
        /// Inserts a single output property, with name, type and value as text. The bulk variant
        /// further down takes the same fields as lists.
        /// </summary>
        [ProcedureName("tmInsertOutputPropertyValue")]
        [RetryOnDeadlock]
        public abstract void InsertOutputPropertyValue( Guid TaskInstanceGuid, string Name, string Type, string Value );

        /// <summary>
        /// Single-instance version of UpdateClientTaskStatusList below.
        /// </summary>
        [ProcedureName("CtsUpdateClientTaskStatus")]
        [RetryOnDeadlock]
        public abstract void UpdateClientTaskStatus( Guid TaskInstanceGuid, DateTime EventTime, int Result, int InstanceStatus );

        [ProcedureName("tmInsertTaskInstanceEvent")]
        [RetryOnDeadlock]
        public abstract void InsertTaskInstanceEvent( Guid TaskInstanceGuid, DateTime EventTime, string EventType );

        /// <summary>
        /// Bulk variant. Each event is spread over seven string lists, so one round trip carries a
        /// whole batch. Callers must keep the entries in the same order across all lists so that
        /// matching positions describe the same event.
        /// </summary>
        [ProcedureName("CtsBulkInsertClientTaskStarted")]
        [RetryOnDeadlock]
        public abstract void InsertClientTaskStartedEventList( string TaskInstanceList, string TaskVersionList, string ParentInstanceList, string JobNodeList, 
            string ResourceList, string EventTimeList, string TaskServerList);

        /// <summary>
        /// Same pattern as the bulk insert above: four lists carried in one call, with entries in
        /// matching order.
        /// </summary>
        [RetryOnDeadlock]
        [ProcedureName("CtsBulkUpdateClientTaskStatus")]
        public abstract void UpdateClientTaskStatusList( string TaskInstanceList, string EventTimeList, string ResultList, string StatusList );

        /// <summary>
        /// The four lists carry one input property per position: its instance, name, type and
        /// value.
        /// </summary>
        [ProcedureName("tmBulkInsertInputProperty")]
        [RetryOnDeadlock]
        public abstract void InsertInputPropertyList( string TaskInstanceList, string NameList, string TypeList, string ValueList );

        /// <summary>
        /// Output-property counterpart of the input-property bulk insert above, sent to a different
        /// procedure.
        /// </summary>
        [RetryOnDeadlock]
        [ProcedureName("CtsBulkInsertOutputProperty")]
        public  abstract void InsertOutputPropertyList(string TaskInstanceList, string NameList, string TypeList, string ValueList);

        /// <summary>
        /// Bulk form of InsertTaskInstanceEvent.
        /// </summary>
        [ProcedureName("tmBulkInsertTaskInstanceEvent")]
        [RetryOnDeadlock]
        public abstract void InsertTaskInstanceEventList( string TaskInstanceList, string EventTimeList, string EventTypeList );

        /// <summary>
        /// Bulk form covering a whole run, with start and end times, result and status for each
        /// instance. All nine lists must line up by position.
        /// </summary>
        [RetryOnDeadlock]
        [ProcedureName("CtsBulkInsertTaskRun")]
        public abstract void InsertClientTaskRunEventList( string TaskInstanceList, string TaskVersionList, string ParentInstanceList, string ResourceList, 
                                                           string StartTimeList, string EndTimeList, string ResultList, string StatusList, string TaskServerList );

        /// <summary>
        /// Reads the stored state bytes into ServerTaskInstanceStateRow.
        /// </summary>
        [ProcedureName("tmSelectServerTaskInstanceState")]
        public abstract ServerTaskInstanceStateRow SelectServerTaskInstanceState(Guid TaskInstanceGuid);

        [ProcedureName("tmDeleteServerTaskInstanceState")]
        public abstract void DeleteServerTaskInstanceState(Guid TaskInstanceGuid);
 
        /// <summary>
        /// VarBinary marks the byte array so it is sent as variable-length binary data.
        /// </summary>
        [ProcedureName("tmUpdateServerTaskInstanceState")]
        [RetryOnDeadlock]
        public abstract void UpdateServerTaskInstanceState(Guid TaskInstanceGuid, [VarBinary]byte[] State);

        /// <summary>
        /// Obsolete overload that calls the same procedure with an extra WakeupTime argument.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Not in use anymore. Please use the method with 2 paramenters.")]
        [ProcedureName("tmUpdateServerTaskInstanceState")]
        public abstract void UpdateServerTaskInstanceState(Guid TaskInstanceGuid, [VarBinary]byte[] State, DateTime? WakeupTime);

        /// <summary>
        /// Registers a new server task instance under its parent and job node.
        /// </summary>
        [ProcedureName("tmInsertServerTaskInstance")]
        [RetryOnDeadlock]
        public abstract void InsertServerTaskInstance(Guid TaskInstanceGuid, Guid ParentTaskInstanceGuid, 
        Guid ResourceGuid, Guid TaskVersionGuid, string TaskName, string ExecutedBy, Guid  JobNodeGuid);

        /// <summary>
        /// Records the end time, result and final status, along with the task server that ran the
        /// instance.
        /// </summary>
        [ProcedureName("tmCompleteTaskInstance")]
        [RetryOnDeadlock]
        public abstract void CompleteTaskInstance(Guid TaskInstanceGuid, int InstanceStatus, DateTime EndTime, int Result, Guid TaskServerGuid);

        [ProcedureName("CtsCompleteTaskInstance")]
        [RetryOnDeadlock]
        public abstract void CompleteClientTaskInstance(Guid TaskInstanceGuid);

        /// <summary>
        /// Insert counterpart of UpdateServerTaskInstanceState. Callers choose between them
        /// depending on whether state already exists for the instance.
        /// </summary>
        [ProcedureName("tmInsertServerTaskInstanceState")]
        public abstract void InsertServerTaskInstanceState(Guid TaskInstanceGuid, [VarBinary]byte[] State);

        /// <summary>
        /// Obsolete overload of the insert that also passes WakeupTime.
        /// </summary>
        [Obsolete("Obsoleted in 8.0. Not in use anymore. Please use the method with 2 paramenters.")]
        [ProcedureName("tmInsertServerTaskInstanceState")]
        public abstract void InsertServerTaskInstanceState(Guid TaskInstanceGuid, [VarBinary]byte[] State, DateTime? WakeupTime);
    }

    #pragma warning restore 1591

    /// <summary>
    /// Holds the single binary state column from tmSelectServerTaskInstanceState.
    /// </summary>
    public class ServerTaskInstanceStateRow
    {
        [ColumnNumber(0)]
        public byte[] State;
    }

    /// <summary>
    /// Read processor named by GetServerTaskInstanceRequests. It is called per reader row and
    /// returns the object for that row.
    /// </summary>
    public static class TaskInstanceRequestDataProcessor
    {
        public static TaskInstanceRequest Read( List<TaskInstanceRequest> rval, IDataReader reader )
        {
            // A null GUID column becomes Guid.Empty, so a request is still built instead of the
            // read failing.
            Guid TaskInstanceGuidGuid = reader.IsDBNull(0) ? Guid.Empty : reader.GetGuid(0);
            // Convert.ToInt32 accepts whatever integer type the column holds, for example a
            // smallint of 1 becomes 1. A null column falls back to 2.
            int OperationEnum = reader.IsDBNull(1) ? 2 : Convert.ToInt32(reader.GetValue(1));
            // The integer is cast straight to the enum, so values that are not defined members
            // pass through unchecked.
            return new TaskInstanceRequest(new TaskInstanceGuid(TaskInstanceGuidGuid), (TaskInstanceOperation)OperationEnum, true);
        }
    }

    public class UnmanagedComputerRow
    {
        [ColumnNumber(0)]
        public Guid Guid;

        [ColumnNumber(1)]
        public String IpAddress;

        /// <summary>
        /// Formats as the address in single quotes followed by the GUID in parentheses. A null
        /// IpAddress gives empty quotes.
        /// </summary>
        public override string ToString()
        {
            return "'" + IpAddress + "' (" + Guid + ')';
        }
    }

    public static class ClientAgentHandlerCollectionDataProcessor
    {
        /// <summary>
        /// Called once per row. The first call gets a null collection and creates it, and returning
        /// co lets the next call add to the same instance.
        /// </summary>
        public static ClientAgentHandlerCollection Add( ClientAgentHandlerCollection co, ClientTaskPlatformHandlerRow row )
        {
            if ( co == null )
            {
                co = new ClientAgentHandlerCollection();
            }
            // Stores the handler under its platform key through the collection's indexer.
            co[row.Platform] = row.HandlerName;
            return co;
        }
    }
   
    public class ClientTaskPlatformHandlerRow
    {
        [ColumnNumber(0)]
        public string Platform;

        [ColumnNumber(1)]
        public string HandlerName;
    }

    /// <summary>
    /// Both columns default to Guid.Empty when null, so a resource with no instance yields an
    /// all-empty row rather than a null reference.
    /// </summary>
    public class ResourceTaskVersionRow
    {
        [ColumnNumber(0), ColumnNull("Guid.Empty")]
        public Guid TaskInstanceGuid;

        [ColumnNumber(1), ColumnNull("Guid.Empty")]
        public Guid TaskVersionGuid;
    }

    public class TaskInstanceResultRow
    {
        /// <summary>
        /// A missing end time becomes DateTime.MinValue. Callers test for it to tell whether the
        /// instance has finished.
        /// </summary>
        [ColumnNumber(0), ColumnNull("DateTime.MinValue")]
        public DateTime EndTime;

        /// <summary>
        /// A null result becomes -1, which keeps it apart from a real result of 0.
        /// </summary>
        [ColumnNumber(1), ColumnNull("-1")]
        public int Result;
    }

    public class TaskInstanceStartRow
    {
        /// <summary>
        /// A null start time is read as DateTime.MinValue, and a null server as Guid.Empty.
        /// </summary>
        [ColumnNumber(0), ColumnNull("DateTime.MinValue")]
        public DateTime StartTime;

        [ColumnNumber(1), ColumnNull("Guid.Empty")]
        public Guid TaskServerGuid;
    }

    /// <summary>
    /// Per-state child counts. Every column maps null to 0, so absent states add nothing to Total.
    /// </summary>
    public class TaskInstanceChildCountsRow
    {
        [ColumnNumber(0), ColumnNull("0")]
        public int NotStarted;

        [ColumnNumber(1), ColumnNull("0")]
        public int Started;

        [ColumnNumber(2), ColumnNull("0")]
        public int CompletedSuccess;

        [ColumnNumber(3), ColumnNull("0")]
        public int CompletedFail;

        [ColumnNumber(4), ColumnNull("0")]
        public int StopRequested;

        [ColumnNumber(5), ColumnNull("0")]
        public int Replicated;

        /// <summary>
        /// Sums all six states. For example NotStarted 2, Started 3, CompletedSuccess 4,
        /// CompletedFail 1, StopRequested 0 and Replicated 0 give 10.
        /// </summary>
        internal int Total()
        {
            return NotStarted + CompletedFail + CompletedSuccess + Started + StopRequested + Replicated;
        }
    }

    /// <summary>
    /// Like the counts row, but with Total as its own column from the procedure rather than
    /// computed here.
    /// </summary>
    public class TaskInstanceChildCountSummariesRow
    {
        [ColumnNumber(0), ColumnNull("0")]
        public int Total;

        [ColumnNumber(1), ColumnNull("0")]
        public int NotStarted;

        [ColumnNumber(2), ColumnNull("0")]
        public int Started;

        [ColumnNumber(3), ColumnNull("0")]
        public int CompletedSuccess;

        [ColumnNumber(4), ColumnNull("0")]
        public int CompletedFail;

        [ColumnNumber(5), ColumnNull("0")]
        public int StopRequested;

        [ColumnNumber(6), ColumnNull("0")]
        public int Replicated;

        /// <summary>
        /// Must be declared because the copy constructor below would otherwise remove the implicit
        /// parameterless one.
        /// </summary>
        public TaskInstanceChildCountSummariesRow()
        {
        }

        /// <summary>
        /// Builds a summary from a counts row. A null row leaves every field at 0.
        /// </summary>
        public TaskInstanceChildCountSummariesRow(TaskInstanceChildCountsRow row)
        {
            if (row != null)
            {
                // Total is computed from the six state counts, since the counts row has no total
                // column.
                Total = row.Total();
                CompletedFail = row.CompletedFail;
                CompletedSuccess = row.CompletedSuccess;
                NotStarted = row.NotStarted;
                Replicated = row.Replicated;
                Started = row.Started;
                StopRequested = row.StopRequested;
            }
        }
    }

    /// <summary>
    /// Both columns are strings with no ColumnNull setting.
    /// </summary>
    public class TaskInstanceExecutionRow
    {
        [ColumnNumber(0)]
        public string ExecutedBy;
        [ColumnNumber(1)]
        public string InstanceName;
    }

    /// <summary>
    /// Null GUID columns map to Guid.Empty. SourceNsGuid holds the source NS of each replicated
    /// instance.
    /// </summary>
    public class ReplicatedTaskInstanceRow
    {
        [ColumnNumber(0), ColumnNull("Guid.Empty")]
        public Guid TaskInstanceGuid;

        [ColumnNumber(1), ColumnNull("Guid.Empty")]
        public Guid ParentTaskInstanceGuid;

        [ColumnNumber(2), ColumnNull("Guid.Empty")]
        public Guid SourceNsGuid;
    }
}
