using System;
using System.Diagnostics;

namespace Brareza.NS.Logging
{
	/// <summary>
	/// Times a named piece of work and reports how long it took to the event log as a profile
	/// entry.
	/// </summary>
	public class Profile
	{
		private readonly string m_name;
		private readonly Stopwatch m_watch = new Stopwatch();
		private string m_reportText;
		private long m_reportThresholdMs = -1;

		public Profile(string name)
		{
			m_name = name;
		}

		public static Profile CreateProfile(string name)
		{
			return new Profile(name);
		}

		/// <summary>
		/// Makes Stop report the text when the work took longer than the threshold.
		/// </summary>
		public void ReportIf(string text, long thresholdMs)
		{
			m_reportText = text;
			m_reportThresholdMs = thresholdMs;
		}

		public void Start()
		{
			m_watch.Start();
		}

		public void Stop()
		{
			m_watch.Stop();
			if (m_reportThresholdMs >= 0 && m_watch.ElapsedMilliseconds > m_reportThresholdMs)
				EventLog.ReportProfile(string.Format("{0} ({1}): {2} ms", m_reportText, m_name, m_watch.ElapsedMilliseconds));
		}

		public void Report()
		{
			EventLog.ReportProfile(string.Format("{0}: {1} ms", m_name, m_watch.ElapsedMilliseconds));
		}
	}
}
