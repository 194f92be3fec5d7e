/*
 * Extends the server task execution instance contract with one query: the number of replicated
 * child instances belonging to the instance.
 */
using System;
using Brareza.NS.ItemManagement;
using Brareza.DotNetLib.Collections;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.SiteServer;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.ClientTask.Data
{
	[Obsolete("Obsoleted in 8.0. Will be merged with the interface IClientTaskExecutionInstanceV2 in a future release. This interface will stay.")]
	public interface IClientTaskExecutionInstance : IServerTaskExecutionInstance
	{
		int GetReplicatedChildInstanceCount();
	}
}
