/*
 * Contains utility classes to use with synchronization needed cases
 */

using System;
using System.Threading;

namespace Brareza.DotNetLib.Threading
{
	
	#region SellarixMutexLock class
	/// <summary>
	/// Wrapper for Thread Mutex that allows using the escape statement to automatically "unlock the mutex". Use in calling routine.
	/// </summary>
	[Obsolete( "Obsoleted in 7.5 SP1. Will be removed in a future release.")]
	public sealed class SellarixMutexLock : IDisposable
	{
		#region Constructors
		/// <summary>
		/// With no param TempLock is passed in but not locked, used for release mutex in 'using' statement and not currently locked.
		/// </summary>
		public SellarixMutexLock()
		{
		}

		#region Lock code
		/// <summary>
		/// Locks scoping in 'using' statements.
		/// </summary>
		/// <param name="setMutex">Mutex that is to have unlock called against it.</param>
		public void Lock(Mutex setMutex)
		{
			// Blocks with no timeout. The mutex is remembered only after it is acquired, so Unlock
			// never releases a mutex it does not hold.
			setMutex.WaitOne();
			m_Mutex = setMutex;
		}

		/// <summary>
		/// Locks scoping in 'using' statements.
		/// </summary>
		/// <param name="setMutex">Mutex that is to have unlock called against it.</param>
		/// <param name="nTimeout">How long to wait for the object to release.</param>
		/// <returns>Bool indicating whether can lock on that mutex or not</returns>
		public bool Lock( Mutex setMutex, int nTimeout )
		{
			// The second argument leaves the synchronization context before the wait. On timeout
			// nothing is stored, so a later Dispose releases nothing.
			if ( setMutex.WaitOne(nTimeout, true) )
			{
				m_Mutex = setMutex;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Save the locked mutex for unlocking later
		/// </summary>
		/// <param name="setMutex">Mutex that is locked, and is to have unlock called against it later.</param>
		public void SaveLockedMutex(Mutex setMutex)
		{
			// The caller must already own the mutex; ReleaseMutex from a thread that does not own
			// it throws.
			m_Mutex = setMutex;
		}

		/// <summary>
		/// Locks scoping in 'using' statements.
		/// </summary>
		/// <param name="setMutex">Mutex that is to have unlock called against it.</param>
		public SellarixMutexLock(Mutex setMutex)
		{
			Lock(setMutex);
		}

		/// <summary>
		/// Locks scoping in 'using' statements.  if already locked, don't call the wait function, just save the mutex so will release later
		/// </summary>
		/// <param name="setMutex">Mutex that is to have unlock called against it.</param>
		/// <param name="bAlreadyLocked">Tell if that mutex has already been locked or not</param>
		public SellarixMutexLock(Mutex setMutex, bool bAlreadyLocked)
		{
			// With true the mutex is not waited on, but it is still released on Dispose, so the
			// caller must already own it.
			if (!bAlreadyLocked)
				Lock(setMutex);
			else
				m_Mutex = setMutex;
		}
		#endregion
		#endregion

		#region Unlock code
		/// <summary>
		/// Unlocks scoping in 'using' statements.
		/// </summary>
		public void Unlock()
		{
			if (m_Mutex != null)
			{
				// Must run on the thread that acquired the mutex. Clearing the field makes a
				// second Unlock or Dispose do nothing.
				m_Mutex.ReleaseMutex();
				m_Mutex = null;
			}
		}

		/// <summary>
		/// Unlocks scoping in 'using' statements.
		/// </summary>
		public void Dispose()
		{
			Unlock();
		}
		#endregion

		#region Member variables
		/// <summary>
		/// Mutex that is to be unlocked (only member variable)
		/// </summary>
		private Mutex m_Mutex;
		#endregion
	}
	#endregion
	
	#region SellarixEventSetter clas 
	/// <summary>
	/// Wrapper for Thread Event that allows using the escape statement to automatically "set the event". Use in calling routine.
	/// </summary>
	[Obsolete("Should not be used. Will be removed in a future release.")]
	public sealed class SellarixEventSetter : IDisposable
	{
		/// <summary>
		/// Saves the event to set when disposing.
		/// </summary>
		/// <param name="setEvent">Event that is to have event set.</param>
		public SellarixEventSetter(WaitHandle setEvent)
		{
			m_Event = setEvent;		
		}

		/// <summary>
		/// Sets event for scoping in 'using' statements.
		/// </summary>
		public void Dispose()
		{
			if (m_Event != null)
			{
				// Types other than these two fail the cast, including subclasses of either, which
				// match neither check.
				if (m_Event.GetType() == typeof (AutoResetEvent))
					((AutoResetEvent) m_Event).Set();
				else
					((ManualResetEvent) m_Event).Set();
			}
		}

		#region Member variables
		/// <summary>
		/// Event that is to be set (only member variable)
		/// </summary>
		private WaitHandle m_Event = null;
		#endregion
	}
	#endregion
}
