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

		public Profile(string name)
		{
			m_name = name;
		}

		public void Start()
		{
			m_watch.Start();
		}

		public void Stop()
		{
			m_watch.Stop();
		}

		public void Report()
		{
			EventLog.ReportProfile(string.Format("{0}: {1} ms", m_name, m_watch.ElapsedMilliseconds));
		}
	}
}
