using System;
using System.Runtime.InteropServices;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;

namespace Brareza.TaskManagement.ClientTask
{
	/// <summary>
	/// A task that runs on client computers and tracks its child tasks.
	/// </summary>
	[Guid("945e31ac-7da3-4e35-99bf-56d27c1e08d7")]
	public interface IClientTask : IClientTaskBase, IResourceTask
	{
		/// <summary>Gets or sets the interval used to check for the status of child client tasks.</summary>
		/// <value>The interval used to check ex client task status.</value>
		TimeSpan CheckChildTaskStatusInterval { get; set; }

		/// <summary>Estimated maximum run time in minutes</summary>
		int EstimatedMaximumRunTimeInMinutes { get; }

		/// <summary>
		/// Retrieves the requested resource guids of all computers targeted by this 
		/// task and that have an agent installed with a capability of running the task (within the capability's minimum version)
		/// </summary>
		ISet<Guid> GetComputersCapableOfRunningThisTask();
	}
}
