/*
 * Holds three limits for client-task status reporting: 2 insert retries, a 120-second thread
 * timeout and 1024 events per transaction by default. Each setter rejects a value outside its
 * inclusive range with an ArgumentException.
 */
using System;

namespace Brareza.TaskManagement.ClientTask.Data
{
	public class LocalClientTaskReportingSettings
	{
		protected int m_nStautsInsertRetries = 2;
		protected int m_nThreadProcessTimeoutSec = 120;
		/// <summary>
		/// 1024 is also the setter's upper bound, so the default is the largest batch allowed.
		/// </summary>
		protected int m_nMaximumEventsPerTransaction = 1024;

		public int StatusInsertRetries
		{
			get
			{
				return m_nStautsInsertRetries;
			}
			set
			{
				if (value > 5 || value < 1)
				{
					throw new ArgumentException("value must be between 1 and 5, inclusive.");
				}
				m_nStautsInsertRetries = value;
			}
		}

		public int ThreadProcessTimeoutSec
		{
			get
			{
				return m_nThreadProcessTimeoutSec;
			}
			set
			{
				if (value < 5 || value > 600)
				{
					throw new ArgumentException("value must be between 5 and 600, inclusive.");
				}
				m_nThreadProcessTimeoutSec = value;
			}
		}

		public int MaximumEventsPerTransaction
		{
			get
			{
				return m_nMaximumEventsPerTransaction;
			}
			set
			{
				if (value < 1 || value > 1024)
				{
					throw new ArgumentException("Value must be between 1 and 1024, inclusive.");
				}
				m_nMaximumEventsPerTransaction = value;
			}
		}

		public LocalClientTaskReportingSettings()
		{

		}

		/// <summary>
		/// Any out-of-range argument makes construction throw. For example, (3, 700, 10) passes the
		/// retries check but fails at the timeout check, since 700 exceeds 600.
		/// </summary>
		public LocalClientTaskReportingSettings(int nStatusInsertRetries, int nThreadProcessTimeoutSec, int nMaxEventsPerTransaction)
		{
			//These setters check the arguments for validity.
			StatusInsertRetries = nStatusInsertRetries;
			ThreadProcessTimeoutSec = nThreadProcessTimeoutSec;
			MaximumEventsPerTransaction = nMaxEventsPerTransaction;
		}
	}
}
