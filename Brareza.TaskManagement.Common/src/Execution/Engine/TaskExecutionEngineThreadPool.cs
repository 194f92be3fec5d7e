using System.Threading;
using Brareza.DotNetLib.Threading;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// The engine's pool for task instance requests.
	/// </summary>
	public class TaskExecutionEngineThreadPool : SellarixThreadPoolEx
	{
		public TaskExecutionEngineThreadPool(int minThreads, int maxThreads, ThreadPriority defaultThreadPriority)
			: base(minThreads, maxThreads, defaultThreadPriority)
		{
		}
	}
}
