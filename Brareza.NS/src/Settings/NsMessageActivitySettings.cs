using Brareza.NS.Configuration;
using Brareza.NS.Logging;

namespace Brareza.NS.Settings
{
	// Profile logging levels of server message handling: 0 (default) to 3 and above; Medium needs 1, High 2,
	// Ultra 3, and all need profile logging on.
	public static class NsMessageActivitySettings
	{
		private static readonly IntConfigurationSetting Value = new IntConfigurationSetting("NSMessageVerboseLevel", 0);

		public static int VerboseLevel
		{
			get { return Value.Value; }
		}

		public static bool Medium
		{
			get { return EventLog.IsProfile && VerboseLevel > 0; }
		}

		public static bool High
		{
			get { return EventLog.IsProfile && VerboseLevel > 1; }
		}

		public static bool Ultra
		{
			get { return EventLog.IsProfile && VerboseLevel > 2; }
		}
	}
}
