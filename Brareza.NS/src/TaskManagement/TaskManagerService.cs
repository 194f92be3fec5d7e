using System;
using Brareza.NS.Utilities;

namespace Brareza.NS.TaskManagement
{
	/// <summary>
	/// State of the server's task service that the task managers consult.
	/// </summary>
	public static class TaskManagerService
	{
		/// <summary>
		/// True when a connection to the product database opens.
		/// </summary>
		public static bool DatabaseIsReady
		{
			get
			{
				try
				{
					DbUtils.CloseConnection(DbUtils.CreateConnection());
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}
	}
}
