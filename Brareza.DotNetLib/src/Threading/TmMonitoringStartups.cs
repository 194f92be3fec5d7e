using System;
using System.Collections.Generic;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// Start-up work of the task-management monitors that is run again on each housekeeping pass of the
	/// logging reload timer until it succeeds.
	/// </summary>
	internal static class TmMonitoringStartups
	{
		private static readonly List<Func<bool>> Pending = new List<Func<bool>>();

		/// <summary>
		/// Runs startup now; while it returns false or throws it is retried on housekeeping.
		/// </summary>
		public static void Register(Func<bool> startup)
		{
			lock (Pending)
			{
				Pending.Add(startup);
			}
			DoHouseKeeping();
		}

		public static void DoHouseKeeping()
		{
			Func<bool>[] copy;
			lock (Pending)
			{
				if (Pending.Count == 0)
				{
					return;
				}
				copy = Pending.ToArray();
			}
			foreach (Func<bool> startup in copy)
			{
				bool started;
				try
				{
					started = startup();
				}
				catch (Exception)
				{
					started = false;
				}
				if (started)
				{
					lock (Pending)
					{
						Pending.Remove(startup);
					}
				}
			}
		}
	}
}
