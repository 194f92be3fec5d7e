using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.Database.DataAccessLayer.Batching;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security.DataAccessLayer;

#pragma warning disable 1591

namespace Brareza.TaskManagement.DAL
{
    public abstract class TaskServer : DataAccessLayer<TaskServer>
    {
        /// <summary>
        /// Task server guid to name, of the task servers registered with that NS.
        /// </summary>
        [ProcedureName("tmGetAllRegisteredTaskServersMap")]
        [DataProcessor(StaticProcessor = typeof(SimpleGuidDictionaryProcessor), FullRead = true)]
        public abstract Dictionary<Guid, string> GetAllRegisteredTaskServersMap(Guid NSResourceGuid);

        [ProcedureName("tmCheckClientActiveJobs")]
        public abstract DataTable CheckClientActiveJobs(Guid ResourceGuid, Guid TaskServerGuid);

        /// <summary>
        /// The client task server that runs on the site server, or Guid.Empty.
        /// </summary>
        [ProcedureName("tmFigureOutCtsGuidBySsGuid")]
        public abstract Guid FigureOutCtsGuidBySsGuid(Guid SiteServerGuid);

        [ProcedureName("tmOnBeforeMerge")]
        public abstract void OnBeforeMerge(Guid ToResourceGuid, Guid FromResourceGuid);

        [ProcedureName("tmGetUnmergedMerges")]
        public abstract DataTable GetUnmergedMergesTable();

        public TmResourceMerges GetUnmergedMerges() { return new TmResourceMerges { Merges = GetUnmergedMergesTable() }; }

        [ProcedureName("tmMergeResources")]
        public abstract void MergeResources(long Id);

        [ProcedureName("tmMarkMerged")]
        public abstract void MarkMerged(long Id);

        [ProcedureName("tmGetMerges")]
        public abstract DataTable GetMergesTable(Guid TaskServerGuid);

        public TmResourceMerges GetMerges(Guid TaskServerGuid) { return new TmResourceMerges { Merges = GetMergesTable(TaskServerGuid) }; }

        [ProcedureName("tmGetMergesByTime")]
        public abstract DataTable GetMergesByTimeTable(Guid TaskServerGuid, DateTime MinTime);

        public TmResourceMerges GetMergesByTime(Guid TaskServerGuid, DateTime MinTime) { return new TmResourceMerges { Merges = GetMergesByTimeTable(TaskServerGuid, MinTime) }; }

        [ProcedureName("tmGetMergesById")]
        public abstract DataTable GetMergesByIdTable(Guid TaskServerGuid, long MinId);

        public TmResourceMerges GetMergesById(Guid TaskServerGuid, long MinId) { return new TmResourceMerges { Merges = GetMergesByIdTable(TaskServerGuid, MinId) }; }

        [ProcedureName("tmGetProceduresInWhiteList")]
        public abstract List<string> GetProceduresInWhiteList();

        [ProcedureName("tmSelectResourceNetworkInformation")]
        public abstract List<ResourceNetworkInfoDal> SelectResourceNetworkInformation(Guid ResourceGuid);

        [ProcedureName("tmSelectTaskInstanceBaseData")]
        public abstract DataTable SelectTaskInstanceBaseData(Guid TaskInstanceGuid);

        [ProcedureName("tmSelectTaskOutputProperties")]
        public abstract List<SerializedParameterDal> SelectTaskOutputProperties(Guid TaskInstanceGuid);

        [ProcedureName("tmSelectTaskInputProperties")]
        public abstract List<SerializedParameterDal> SelectTaskInputProperties(Guid TaskInstanceGuid);

        [ProcedureName("tmGetTaskParameters")]
        public abstract List<SerializedParameterDal> GetTaskParameters(Guid TaskInstanceGuid);

        [ProcedureName("tmGetClientTaskInstanceRequests2")]
        public abstract DataTable GetClientTaskInstanceRequests2(Guid ClientTaskServerGuid, int MaxRequests);

        /// <summary>
        /// Only requests of the endpoints in the comma-separated list.
        /// </summary>
        [ProcedureName("tmGetClientTaskInstanceRequests3")]
        public abstract DataTable GetClientTaskInstanceRequests3(Guid ClientTaskServerGuid, int MaxRequests, string AllowedEndpoints);

        [ProcedureName("tmGetEmergencyClientTaskInstanceRequests")]
        public abstract DataTable GetEmergencyClientTaskInstanceRequests(Guid ClientTaskServerGuid, int MaxRequests);

        [ProcedureName("tmSetClientActiveJob")]
        public abstract void SetClientActiveJob(Guid ResourceGuid, Guid ClientJobInstanceGuid, Guid TaskServerGuid);

        [ProcedureName("tmRemoveClientActiveJob")]
        public abstract void RemoveClientActiveJob(Guid ResourceGuid, Guid ClientJobInstanceGuid, Guid TaskServerGuid);

        [ProcedureName("tmRestartTaskServerRequests")]
        [RetryOnDeadlock]
        public abstract void RestartTaskServerRequests(Guid TaskServerGuid);

#pragma warning disable 618
        [ProcedureName("tmGetClientInformation")]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract List<ClientInfoDal> GetClientInformation(ICollection<Guid> ResourceGuids);
#pragma warning restore 618

        [ProcedureName("tmGetClientNames")]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        [DataProcessor(StaticProcessor = typeof(SimpleGuidDictionaryProcessor), FullRead = true)]
        public abstract Dictionary<Guid, string> GetClientNames(ICollection<Guid> ResourceGuids);

        [ProcedureName("tmGetLatestTaskVersions")]
        public abstract DataTable GetLatestTaskVersions();

        [ProcedureName("tmDeleteTaskInstanceRequests")]
        [CallingConventionByDelimitedList(int.MaxValue, Delimiter = ",")]
        public abstract void DeleteTaskInstanceRequests(ICollection<Guid> TaskInstanceGuids);
    }
}
