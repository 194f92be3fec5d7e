using System;
using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Constructs
{
	/// <summary>
	/// Logs through the given action. The plain severity bits log every call whose severity is enabled;
	/// otherwise the throttled bits log at most once per interval.
	/// </summary>
	internal class ThrottledLogAction<T1, T2>
	{
		private readonly Func<T1, T2, EThrottleSeverity> _severity;
		private readonly TimeSpan _interval;
		private readonly Action<T1, T2, int, int> _log;
		private readonly object _syncRoot = new object();
		private DateTime _lastLogUtc = DateTime.MinValue;

		public ThrottledLogAction(Func<T1, T2, EThrottleSeverity> severity, TimeSpan interval, Action<T1, T2, int, int> log)
		{
			_severity = severity;
			_interval = interval;
			_log = log;
		}

		public void Execute(T1 arg1, T2 arg2, int errorCode = 0)
		{
			EThrottleSeverity picked = _severity(arg1, arg2);
			int severity = (int)(picked & ~EThrottleSeverity.LogAlways);
			int plain = severity & 0xFFFF;
			int throttled = (severity >> 16) & 0xFFFF;

			if (plain != 0 && SellarixLog.IsSeverityCompliance(plain))
			{
				_log(arg1, arg2, errorCode, plain);
				return;
			}

			if (throttled == 0 || !SellarixLog.IsSeverityCompliance(throttled))
			{
				return;
			}

			if ((picked & EThrottleSeverity.LogAlways) != 0)
			{
				_log(arg1, arg2, errorCode, throttled);
				return;
			}

			lock (_syncRoot)
			{
				DateTime now = DateTime.UtcNow;
				if (_lastLogUtc != DateTime.MinValue && now - _lastLogUtc < _interval)
				{
					return;
				}
				_lastLogUtc = now;
			}
			_log(arg1, arg2, errorCode, throttled);
		}
	}
}
