using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Calculates the age of this cache of local group membership of a user. Also holds the 
	/// cache of local groups a user belongs to. This is local to a thread.
	/// </summary>
	[Obsolete("Not used since SecurityCache now handles user membership cacheing commonality between threads.")]
	public class UserLocalMemberships
	{
		private DateTime m_time;
		private string[] m_groups;

		public System.TimeSpan TimeSinceLastUpdate
		{
			get
			{
				// The age uses local time, matching the DateTime.Now stamp set by the default
				// constructor.
				return DateTime.Now - m_time;
			}
		}

		public string[] Memberships
		{
			get
			{
				return m_groups;
			}
		}

		public UserLocalMemberships(DateTime time, string[] groups)
		{
			m_time = time;
			m_groups = groups;
		}

		public UserLocalMemberships()
		{
			m_time = DateTime.Now;
			// The default membership list is empty, never null.
			m_groups = new string[]{};
		}
	}
}
