namespace Brareza.NS.Messaging
{
	/// <summary>
	/// The pause switch of this server's NS message processing; message consumers check it and hold while it is set.
	/// </summary>
	public static class NSMessageQueue
	{
		private static volatile bool s_paused;

		public static bool IsNSMessagingPaused
		{
			get { return s_paused; }
		}

		public static void PauseNSMessaging()
		{
			s_paused = true;
		}

		public static void ResumeNSMessaging()
		{
			s_paused = false;
		}
	}
}
