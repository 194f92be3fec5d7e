/*
 * Holds a work object, the callback to run with it and a thread priority, as public fields set by
 * the constructor.
 */
using System.Threading;

namespace Brareza.DotNetLib.Threading
{
	public class SellarixThreadPoolWorkItemEx
	{
		public object m_work;
		public WaitCallback m_callback;
		public ThreadPriority m_priority;

		public SellarixThreadPoolWorkItemEx(object work, WaitCallback callback, ThreadPriority priority)
		{
			this.m_work = work;
			this.m_callback = callback;
			this.m_priority = priority;
		}
	}
}
