using System;
using System.Data.SqlClient;
using Brareza.NS.Logging;


namespace Brareza.NS.Caching
{
	/// <summary>
	/// Object to represent a sliding window set of item states.
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public class SlidingWindowExpiration : ICacheItemExpiration
	{
		/// <summary>
		/// Ticks are in UTC, taken from DateTime.Now.ToUniversalTime() in Notify. Until Notify is
		/// first called this stays 0, so HasExpired reports true for any window.
		/// </summary>
		long m_timeLastUsedTicks;
		TimeSpan m_itemSlidingExpiration = new TimeSpan(0);

		public SlidingWindowExpiration(TimeSpan slidingExpiration)
		{
			try
			{
				// Anything under one whole second is rejected, including zero and negative spans,
				// so a window is always at least one second long.
				if(slidingExpiration.TotalSeconds < 1)
					throw new ArgumentOutOfRangeException("slidingExpiration", "The sliding expiration time must be greater than 0 seconds.");

				m_itemSlidingExpiration = slidingExpiration;				
			}
			catch(Exception e)
			{
				// The failure is logged and then rethrown, so the caller still sees the original
				// exception.
				EventLog.ReportException("Failed to create SlidingWindowExpiration object", e);
				throw;
			}
		}

		/// <summary>
		/// Determines if the set of items has expired.
		/// </summary>
		public bool HasExpired()
		{
			return CheckSlidingExpiration(DateTime.Now, m_timeLastUsedTicks, m_itemSlidingExpiration);
		}

		/// <summary>
		/// This method is called when an item in the object cache matches the expired rule.
		/// Since this is slidingExpiration object, this method will update the last used ticks.
		/// </summary>
		public void Notify()
		{
			m_timeLastUsedTicks = DateTime.Now.ToUniversalTime().Ticks;
		}


		/// <summary>
		/// CheckSlidingExpiration
		/// </summary>
		private bool CheckSlidingExpiration(DateTime nowDateTime, long lastUsedTicks, TimeSpan slidingExpiration)
		{
			DateTime nowUniveralTime;
			bool expired = false;

			try
			{
				// The last used ticks stored and the nowDateTime passed in are in Universal time. However, the nowDateTime
				// could be LocalTime. Therefore, we have to convert it to universal time before getting the ticks so that
				// they are both in universal time.
				nowUniveralTime = nowDateTime.ToUniversalTime();

				// Example: last used at tick 1,000 with a 10-second window (100,000,000 ticks)
				// gives a limit of 100,001,000. The item expires only once now is strictly past
				// that tick.
				long adjustedLastUsedTimeTicks = lastUsedTicks + slidingExpiration.Ticks;
				if(nowUniveralTime.Ticks > adjustedLastUsedTimeTicks)
					expired = true;
				else
					expired = false;
			}
			catch
			{
				throw;
			}

			return expired;
		}
	}
}
