using System;
using System.Collections.Generic;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

#pragma warning disable 1591

namespace Brareza.TaskManagement.DAL
{
    public abstract class TaskManagementDal : DataAccessLayer<TaskManagementDal>
    {
        [ProcedureName("tmStopTaskInstanceChildrenNotStarted")]
        public abstract int StopTaskInstanceChildrenNotStarted(Guid ParentTaskInstanceGuid, string ExceptionType, string ExceptionValue, DateTime EndTime);

        [ProcedureName("tmStopTaskInstanceChildrenStarted")]
        public abstract int StopTaskInstanceChildrenStarted(Guid ParentTaskInstanceGuid, bool IsServerTask);

        [ProcedureName("tmKillTaskInstanceChildrenNotStarted")]
        public abstract int KillTaskInstanceChildrenNotStarted(Guid ParentTaskInstanceGuid, string ExceptionType, string ExceptionValue, DateTime EndTime);

        [ProcedureName("tmKillTaskInstanceChildrenStarted")]
        public abstract int KillTaskInstanceChildrenStarted(Guid ParentTaskInstanceGuid, bool IsServerTask);

        /// <summary>
        /// Null when the resource is no registered task server.
        /// </summary>
        [ProcedureName("tmGetClientTaskServerPorts")]
        public abstract TaskServerPortRow GetClientTaskServerPortsRow(Guid TaskServerGuid);

        [ProcedureName("tmDeleteClientTaskAgentPersistentSettings")]
        public abstract void DeleteClientTaskAgentPersistentSettings(Guid ResourceGuid);

        [ProcedureName("tmUpdateClientTaskAgentPersistentSettings")]
        public abstract void UpdateClientTaskAgentPersistentSettings(Guid ResourceGuid, string Properties);

        [ProcedureName("tmGetClientTaskAgentPersistentSettings")]
        public abstract string GetClientTaskAgentPersistentSettings(Guid ResourceGuid);

        [ProcedureName("tmDeleteTaskScheduleReference")]
        public abstract void DeleteTaskScheduleReference(Guid TaskScheduleGuid);

        [ProcedureName("tmUpdateMergedTaskScheduleResources")]
        public abstract void UpdateMergedTaskScheduleResources(Guid FromResourceGuid, Guid ToResourceGuid);

        [ProcedureName("tmInsertTaskScheduleAssignedResources")]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract void InsertTaskScheduleAssignedResources(Guid TaskScheduleGuid, ICollection<Guid> ResourceGuids);

        [ProcedureName("tmInsertTaskScheduleAssignedResource")]
        public abstract void InsertTaskScheduleAssignedResource(Guid TaskScheduleGuid, Guid ResourceGuid);

        [ProcedureName("tmSelectTaskScheduleAssignedResources")]
        public abstract GuidCollection SelectTaskScheduleAssignedResources(Guid TaskScheduleGuid);

        [ProcedureName("tmDeleteTaskScheduleAssignedResources")]
        public abstract void DeleteTaskScheduleAssignedResources(Guid TaskScheduleGuid);

        /// <summary>
        /// The resource targets that hold any of the resources.
        /// </summary>
        [ProcedureName("tmGetResourceTargetsGuids")]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract List<Guid> GetResourceTargetsGuids(IEnumerable<Guid> ResourceGuids);

        [ProcedureName("tmCanDeleteTask")]
        public abstract bool CanDeleteTask(Guid TaskGuid);

        [ProcedureName("tmDeleteItemVersionData")]
        public abstract void DeleteItemVersionData(Guid ItemGuid);

        /// <summary>
        /// The table with the most rows to clean up first, or null.
        /// </summary>
        [ProcedureName("tmGetPopulationFirst")]
        public abstract TaskPopulation GetPopulationFirst(bool IsVigorous);

        [ProcedureName("tmRestartTaskServerRequests")]
        [RetryOnDeadlock]
        public abstract void RestartTaskServerRequests(Guid TaskServerGuid);

        [ProcedureName("tmDeleteTaskInstanceRequests")]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract void DeleteTaskInstanceRequests(ICollection<Guid> TaskInstanceGuids);

        [ProcedureName("tmLoadSchedulesForTask")]
        public abstract Set<Guid> LoadSchedulesForTask(Guid TaskGuid);

        [ProcedureName("tmSelectTaskInstanceBaseByParentForTask")]
        public abstract Set<Guid> SelectTaskInstanceBaseByParentForTask(Guid TaskGuid, Guid ParentTaskInstanceGuid);

        [ProcedureName("tmSelectJobReferencesForTask")]
        public abstract List<Guid> SelectJobReferencesForTask(Guid TaskGuid);

        [ProcedureName("tmSelectPolicyReferencesForTask")]
        public abstract List<Guid> SelectPolicyReferencesForTask(Guid TaskGuid);

        /// <summary>
        /// Guid.Empty when neither a version nor an item has that guid.
        /// </summary>
        [ProcedureName("tmSelectClassGuidForVersionOrItem")]
        public abstract Guid SelectClassGuidForVersionOrItem(Guid VersionOrItemGuid);
    }
}
