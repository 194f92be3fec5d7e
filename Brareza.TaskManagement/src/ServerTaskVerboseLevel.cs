using Brareza.NS.Configuration;

namespace Brareza.TaskManagement
{
	/// <summary>
	/// The task management server-side verbosity, the core setting "ServerTaskVerboseLevel": 0 low, 1 medium, 2 high, 3 ultra.
	/// </summary>
	public static class ServerTaskVerboseLevel
	{
		public static int VerboseLevel
		{
			get { return Core.Settings.GetInt("ServerTaskVerboseLevel", 0); }
		}

		public static bool Medium
		{
			get { return VerboseLevel >= 1; }
		}

		public static bool High
		{
			get { return VerboseLevel >= 2; }
		}

		public static bool Ultra
		{
			get { return VerboseLevel >= 3; }
		}
	}
}
