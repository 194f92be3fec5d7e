namespace Brareza.TaskManagement.Data
{
	public sealed partial class NotificationServerLocalConnection
	{
		// Task management settings the local connection reads.
		private static class Settings
		{
			// The task management version ("major.minor.build.revision") registering task servers must match: this assembly's.
			public static string Version
			{
				get { return typeof(Settings).Assembly.GetName().Version.ToString(); }
			}
		}
	}
}
