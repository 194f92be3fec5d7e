using System;
using Brareza.DotNetLib.Logging;
using Brareza.TaskManagement.Common.Data;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// Cache entry class.
	/// </summary>
	public class BaseTaskInstanceCacheEntry
	{
		/// <summary>
		/// The default entry expiration value is 4 days.
		/// </summary>
		private static readonly TimeSpan DefaultEntryExpiration = TimeSpan.FromDays(4);

    internal readonly DateTime CreateTime = DateTime.UtcNow;

		private DateTime m_expires;

		protected IBaseTaskExecutionInstance m_instance;

		/// <summary>
		/// Entry expiration time.
		/// </summary>
		public DateTime Expires
		{
			get { return m_expires; }
			set { m_expires = value; }
		}

		public IBaseTaskExecutionInstance Instance
		{
			get { return m_instance; }
		}

		/// <summary>
		/// Returns true if this entry has expired. Uses GMT time.
		/// </summary>
		public bool HasExpired
		{
			get
			{
				// Expiry is strict here (>), while IsExpired uses >=. The two differ only at the
				// exact expiry instant.
				return DateTime.UtcNow > m_expires;
			}
		}

		/// <summary>
		/// Returns true if this entry has expired. Uses GMT time.
		/// </summary>
		public bool IsExpired(DateTime now)
		{
			// Pass now in UTC, because m_expires is stored in UTC.
			return now >= m_expires;
		}

		/// <summary>
		/// Initializes cache entry
		/// </summary>
		/// <param name="instance">Task Instance to store</param>
		public BaseTaskInstanceCacheEntry(IBaseTaskExecutionInstance instance)
		{
			m_expires = DateTime.UtcNow.Add(DefaultEntryExpiration);
			m_instance = instance;
		}
    /// <summary>
    /// Initializes cache entry
    /// </summary>
    /// <param name="instance">Task Instance to store</param>
    /// <param name="expires">task expiration value</param>
    public BaseTaskInstanceCacheEntry(IBaseTaskExecutionInstance instance, DateTime expires)
    {
      m_expires = expires;
      m_instance = instance;
    }

    /// <summary>
    /// This can only bring the expiry earlier. It returns false and leaves the entry unchanged if
    /// the new time is not sooner.
    /// </summary>
    internal bool ExpireIn(TimeSpan due)
    {
      var time = DateTime.UtcNow.Add(due);
      if (time >= m_expires) return false;

      m_expires = time;
      return true;
    }
  }
}
