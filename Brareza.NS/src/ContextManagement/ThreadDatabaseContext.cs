using System;
using Brareza.Database;

namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// The database context of the current thread: the one already open, else a new top one, disposed by the caller.
	/// </summary>
	public static class ThreadDatabaseContext<T> where T : DatabaseContext<T>, new()
	{
		public static T GetTopContext()
		{
			return DatabaseContext<T>.GetContext();
		}

		/// <summary>
		/// As GetTopContext, but null instead of an exception when no context can be opened (no database reachable).
		/// </summary>
		public static T TryEnter(bool createNewTransaction)
		{
			try
			{
				return DatabaseContext<T>.GetContext(createNewTransaction);
			}
			catch (Exception ex)
			{
				Brareza.NS.Logging.EventLog.ReportVerbose("No database context could be opened: " + ex.Message, "ThreadDatabaseContext");
				return null;
			}
		}
	}
}
