/*
 * Carries the result of adding a job script action: the job root node and the Guid of the selected
 * node, marked serializable. The two-argument constructor leaves IsNew false; only the
 * three-argument constructor sets it.
 */
using System;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.Jobs
{
	[Serializable]
	public class AddJobScriptActionReturnValue
	{
		protected JobNodeGuid m_selectedNodeGuid;

		protected BaseJobRoot m_jobRootNode;

		/// <summary>
		/// Read-only; only the constructors set it, so the parameterless one leaves it at its
		/// default.
		/// </summary>
		public JobNodeGuid SelectedNodeGuid => m_selectedNodeGuid;

		public BaseJobRoot JobRootNode
		{
			get
			{
				return m_jobRootNode;
			}
			set
			{
				m_jobRootNode = value;
			}
		}

	    internal bool IsNew { get; private set; }

		public AddJobScriptActionReturnValue()
		{
		}

		public AddJobScriptActionReturnValue(JobNodeGuid selectedNodGuid, BaseJobRoot jobRootNode)
		{
			m_jobRootNode = jobRootNode;
			m_selectedNodeGuid = selectedNodGuid;
		}

		public AddJobScriptActionReturnValue(JobNodeGuid selectedNodGuid, BaseJobRoot jobRootNode, bool isNew)
		{
			m_jobRootNode = jobRootNode;
			m_selectedNodeGuid = selectedNodGuid;
            IsNew = isNew;
		}
	}
}
