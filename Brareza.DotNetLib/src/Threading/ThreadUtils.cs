using System;
using System.Collections.Generic;
using System.Threading;

namespace Brareza.DotNetLib.Threading
{
	internal static class ThreadUtils
	{
		public static void StopObject(ISellarixStoppable obj)
		{
			if (obj != null)
			{
				obj.Stop();
			}
		}

		/// <summary>
		/// Waits, all threads together, up to ms for the threads to end, and aborts those still running
		/// after it. With clearContainer the list is emptied afterwards.
		/// </summary>
		public static void StopThreads(List<Thread> threads, int ms, bool clearContainer)
		{
			DateTime deadline = DateTime.UtcNow.AddMilliseconds(ms);
			foreach (Thread thread in threads.ToArray())
			{
				int left = Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
				Thread t = thread;
				if (!SafeOps.Shutdown(ref t, left))
				{
					SafeOps.Abort(thread, 0);
				}
			}
			if (clearContainer)
			{
				threads.Clear();
			}
		}
	}
}
