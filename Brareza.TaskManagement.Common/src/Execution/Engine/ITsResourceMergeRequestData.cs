using System;
using System.Collections.Generic;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// A batch of merge requests; disposing it reports the batch complete. RemoteTaskServers lists the
	/// other task servers the merges concern.
	/// </summary>
	public interface ITsResourceMergeRequestData : IEnumerable<ITsResourceMergeRequest>, IDisposable
	{
		ICollection<Guid> RemoteTaskServers { get; }
	}
}
