using System;
using Brareza.NS.Logging;


namespace Brareza.NS.Caching
{
	/// <summary>
	/// Determines if the set of items in the cache have expired based on an
	/// absolute time.
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public class AbsoluteTimeExpiration : ICacheItemExpiration
	{
		private long absoluteExpirationTimeTicks;

		public AbsoluteTimeExpiration(DateTime absoluteTime)
		{
			try
			{
				// The time must be later than the local now. Example: a time one second in the
				// past throws ArgumentOutOfRangeException.
				if(absoluteTime > DateTime.Now)
					absoluteExpirationTimeTicks = absoluteTime.ToUniversalTime().Ticks;
				else
					throw new ArgumentOutOfRangeException("absoluteTime", "The specified absolute time is before the current time");
			}
			catch(Exception e)
			{
				EventLog.ReportException("Failed to create AbsoluteTimeExpiration object", e);
				throw;
			}
		}


		/// <summary>
		/// Determines if the set of items has expired.
		/// </summary>
		public bool HasExpired()
		{
			bool expired = false;
			DateTime nowDateTime = DateTime.Now.ToUniversalTime();
			if(nowDateTime.Ticks > absoluteExpirationTimeTicks)
				expired = true;
			else
				expired = false;

			return expired;
		}

		/// <summary>
		/// Use has no effect on an absolute expiration time.
		/// </summary>
		public void Notify()
		{
		}
	}
}
