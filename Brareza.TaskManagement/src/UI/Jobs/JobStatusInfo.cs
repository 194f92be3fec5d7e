/*
 * Builds the status tree for one run of a job and writes it as XML. The job, its task instance and
 * that instance's children load lazily in a chain: Job from the version guid, TaskInstance from
 * Job, and NodeMap from TaskInstance. Load pairs each display node of the job with its child
 * instance through JobStatusNode.Initialize, which also leaves in m_lastNodeGuid the last node in
 * depth-first order that has an instance. That node is then flagged, unless the run has completed.
 * WriteStatusDocument calls Load on first use.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Brareza.DotNetLib.Xml;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Jobs;


namespace Brareza.TaskManagement.UI.Jobs
{
	public class JobStatusInfo
	{
		protected JobStatusNode m_jobStatusRoot;
        protected Dictionary<JobNodeGuid, ITaskExecutionInstance> m_nodeMap;

		/// <summary>
		/// Set by Load; when no display node has an instance, it keeps its previous value, which
		/// starts as EmptyNode.
		/// </summary>
		public JobNodeGuid LastNodeGuid
		{
			get { return m_lastNodeGuid; }
			set { m_lastNodeGuid = value; }
        }

		public JobStatusNode JobStatusRoot
		{
			get { return m_jobStatusRoot; }
			set { m_jobStatusRoot = value; }
        }

        protected ITaskExecutionInstance m_taskInstance;
        protected IBaseJob m_job;
        protected TaskInstanceGuid m_taskInstanceGuid;
        protected TaskVersionGuid m_taskVersionGuid;

        protected IBaseJob Job
        {
            get 
            { 
                if( m_job == null)
                {
                    m_job = (IBaseJob)VersionItem.GetVersion(m_taskVersionGuid);
                }
                return m_job;
            }
        }

        /// <summary>
        /// Maps each child instance to its job node guid and is built once and cached, even when
        /// empty. When two children share a guid, the later one replaces the earlier one. Children
        /// that aren't ITaskExecutionInstance are left out and reported together in one error log
        /// entry.
        /// </summary>
        protected Dictionary<JobNodeGuid, ITaskExecutionInstance> NodeMap
        {
            get
            {
                if (m_nodeMap != null)
                {
                    return m_nodeMap;
                }

                m_nodeMap = new Dictionary<JobNodeGuid, ITaskExecutionInstance>();

                var taskInstanceV2 = TaskInstance as ITaskExecutionInstanceV2;
                // V2 instances load their children through LoadChildInstances(true); other
                // instances expose them through ChildInstances.
                var childInstances = taskInstanceV2 != null ? taskInstanceV2.LoadChildInstances(true) : TaskInstance.ChildInstances;

                if (childInstances.Count > 0)
                {
                    List<Brareza.TaskManagement.Common.Data.IBaseTaskExecutionInstance> invalidInstance = null;
                    foreach(var instance in childInstances.Values)
                    {
                        ITaskExecutionInstance typedInstance = instance as ITaskExecutionInstance;
                        if (typedInstance == null)
                        {
                            if (invalidInstance == null)
                            {
                                invalidInstance = new List<Brareza.TaskManagement.Common.Data.IBaseTaskExecutionInstance>(4);
                            }
                            invalidInstance.Add(instance);
                        }
                        else
                        {
                            if (!m_nodeMap.ContainsKey(typedInstance.JobNodeGuid))
                            {
                                m_nodeMap.Add(typedInstance.JobNodeGuid, typedInstance);
                            }
                            else
                            {
                                m_nodeMap[typedInstance.JobNodeGuid] = typedInstance;
                            }
                        }
                    }

                    if (invalidInstance != null)
                    {
                        // Capacity is 256 for the header plus 200 per listed instance, e.g. 656
                        // for two.
                        var sb = DotNetLib.Threading.StringBuilderCache.Get(256 + 200 * invalidInstance.Count);
                        sb.AppendLine("The instances of a task or job of an invalid interface cannot be loaded; they should be of the interface ITaskExecutionInstance:\r\n");
                        foreach(var item in invalidInstance)
                        {
                            sb.AppendLine(Brareza.TaskManagement.Common.Data.BaseTaskExecutionInstanceExtensions.NameInstanceVersionGuid(item) + ";");
                        }
                        Diagnostics.Logging.EventLog.ReportError(sb.ToString());
                    }
                }
                return m_nodeMap; 
            }
        }

        protected ITaskExecutionInstance TaskInstance
        {
            get
            {
                if( m_taskInstance == null)
                {
                    // Requires Job to also be an IBaseTask; the loaded instance is cached.
                    m_taskInstance = ((IBaseTask)Job).LoadTaskInstance(m_taskInstanceGuid);
                }
                return m_taskInstance;
            }
        }

		protected JobNodeGuid m_lastNodeGuid = JobNodeGuid.EmptyNode;

		public JobStatusInfo(TaskInstanceGuid taskInstanceGuid, TaskVersionGuid taskVersionGuid)
		{
			m_taskInstanceGuid = taskInstanceGuid;
			m_taskVersionGuid  = taskVersionGuid;
		}

		/// <summary>
		/// Walks parent before children and flags the first node whose NodeID or SecondaryNodeID
		/// equals m_lastNodeGuid. It returns true as soon as that node is found, so the search
		/// stops there. Flags set by an earlier call are not cleared.
		/// </summary>
		protected bool MarkLastNode(JobStatusNode node)
		{
			bool bFound = false;
			if( node.JobDisplayNode.NodeID == m_lastNodeGuid
                || node.JobDisplayNode.SecondaryNodeID == m_lastNodeGuid )
			{
				node.IsLastNodeWithStatus = true;
				bFound = true;
			}
			else
			{
				for( int i = 0; i < node.SubNodes.Count; i++ )
				{
					bFound = MarkLastNode(node.SubNodes[i]);
					if( bFound )
					{
						break;
					}
				}
			}
			return bFound;
		}

		public void Load()
		{
			JobDisplayNode jdn = new JobDisplayNode();
			Job.Root.AddDisplayNodes(jdn);
			m_jobStatusRoot = new JobStatusNode();
			// m_lastNodeGuid is passed by ref and overwritten by every node that has an instance,
			// so it ends on the last one; e.g. with matched children A then B, it ends as B.
			m_jobStatusRoot.Initialize(NodeMap, jdn, ref m_lastNodeGuid, 0);

			// For a completed run the guid becomes EmptyNode, so MarkLastNode flags only a node
			// whose ID equals EmptyNode.
			if( TaskInstance.InstanceStatus.IsCompleted() )
			{
				m_lastNodeGuid = JobNodeGuid.EmptyNode;
			}

            MarkLastNode(m_jobStatusRoot);
		}

        public void WriteStatusDocument(XmlTextWriter wr)
        {
            // A root assigned through JobStatusRoot skips Load, and with it the instance lookup
            // and the last-node marking.
            if (m_jobStatusRoot == null)
            {
                Load();
            }

            using (new ElementWriter(wr, "jobStatus"))
            {
                // The root wraps the container display node and is not written itself; each child
                // writes itself and its descendants.
                for (int i = 0; i < m_jobStatusRoot.SubNodes.Count; i++)
                {
                    m_jobStatusRoot.SubNodes[i].ToXml(wr, m_lastNodeGuid);
                }
            }
        }
	}
}
