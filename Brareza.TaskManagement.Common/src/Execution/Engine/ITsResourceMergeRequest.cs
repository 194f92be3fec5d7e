using System;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// A merge of one resource into another that the task server applies to what it holds.
	/// </summary>
	public interface ITsResourceMergeRequest
	{
		long Id { get; }
		Guid SourceResource { get; }
		Guid TargetResource { get; }
		bool DbMerged { get; }
	}
}
