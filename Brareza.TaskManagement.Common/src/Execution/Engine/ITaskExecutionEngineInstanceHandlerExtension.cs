using System;
using Brareza.TaskManagement.Common.Data;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// What a handler tells the engine beyond running instances.
	/// </summary>
	public interface ITaskExecutionEngineInstanceHandlerExtension
	{
		DateTime TaskExpirationDate(IBaseTaskExecutionInstance instance);
		bool IsServerTypeTask { get; }
	}
}
