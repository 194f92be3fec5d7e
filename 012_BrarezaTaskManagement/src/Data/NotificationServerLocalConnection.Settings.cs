namespace Brareza.TaskManagement.Data
{
	public sealed partial class NotificationServerLocalConnection
	{
		/// <summary>
		/// Task management settings the local connection reads.
		/// </summary>
		private static class Settings
		{
			/// <summary>
			/// The task management version ("major.minor.build.revision") registering task servers must match: this assembly's.
			/// </summary>
			public static string Version
			{
				get { return typeof(Settings).Assembly.GetName().Version.ToString(); }
			}
		}
	}
}
