using System.Collections;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;

namespace Brareza.Profiling
{
	/// <summary>
	/// Provides and implementation that can be used by Profilers to communicate actual
	/// performance counter calls (i.e. participate in system performance counters)
	/// </summary>
	internal abstract class ProfilerPerformanceCounterModule
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="ProfilerPerformanceCounterModule"/> class.
		/// </summary>
		public ProfilerPerformanceCounterModule()
		{
			// RegisteredCounters exposes a read-only wrapper over this same list. Subclasses
			// therefore see every change but cannot add or remove counters.
			registeredCounters = new ArrayList();
			readonlyRegisteredCounters = ArrayList.ReadOnly( registeredCounters );
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets the name of the category.
		/// </summary>
		/// <value>The name of the category.</value>
		protected abstract string CategoryName { get; }

		/// <summary>
		/// Gets a the registered counters.
		/// </summary>
		/// <value>The registered counters.</value>
		protected IList RegisteredCounters
		{
			get { return readonlyRegisteredCounters; }
		}

		#endregion
		#region Actions

		/// <summary>
		/// Clears the registered counters.
		/// </summary>
		public virtual void ClearCounters ()
		{
			lock ( registeredCounters.SyncRoot )
			{
				try
				{
					// Counters are removed one at a time from the front, so each is out of the
					// list before its unregistered event fires. If a handler throws, the rest are
					// cleared without events.
					while ( registeredCounters.Count > 0 )
					{
						ProfilerPerformanceCounter counter = (ProfilerPerformanceCounter) registeredCounters[0];
						registeredCounters.RemoveAt(0);
						OnCounterUnregistered( counter );
					}
				}
				catch
				{
					registeredCounters.Clear();
				}
			}
		}

		/// <summary>
		/// Updates the registered counters.
		/// </summary>
		/// <param name="counters">The complete list of registered counters.</param>
		protected virtual void UpdateCounters ( IList counters )
		{
			// This replaces rather than merges. All current counters are unregistered first, then
			// the given ones are registered in order, and a null or empty list leaves none
			// registered.
			lock ( registeredCounters.SyncRoot )
			{
				try
				{
					while ( registeredCounters.Count > 0 )
					{
						ProfilerPerformanceCounter counter = (ProfilerPerformanceCounter) registeredCounters[0];
						registeredCounters.RemoveAt(0);
						OnCounterUnregistered( counter );
					}

					if ( counters != null && counters.Count > 0 )
					{
						// The incoming list's SyncRoot is held while it is enumerated, and
						// registeredCounters stays locked throughout.
						lock ( counters.SyncRoot )
						{
							foreach ( ProfilerPerformanceCounter counter in counters )
							{
								registeredCounters.Add( counter );
								OnCounterRegistered( counter );
							}
						}
					}
				}
				catch
				{
					// On any failure, the counters registered so far are unregistered again. The
					// list is cleared if that also fails, and the original exception is rethrown.
					try
					{
						while ( registeredCounters.Count > 0 )
						{
							ProfilerPerformanceCounter counter = (ProfilerPerformanceCounter) registeredCounters[0];
							registeredCounters.RemoveAt(0);
							OnCounterUnregistered( counter );
						}
					}
					catch
					{
						registeredCounters.Clear();
					}
					throw;
				}
			}
		}

		/// <summary>
		/// Occurs when a new counter is registered.
		/// </summary>
		public event ProfilerPerformanceCounterEventHandler CounterRegistered;
		/// <summary>
		/// Occurs when an existing counter is unregistered.
		/// </summary>
		public event ProfilerPerformanceCounterEventHandler CounterUnregistered;

		/// <summary>
		/// Called when a counter is registered.
		/// </summary>
		/// <param name="counter">The counter.</param>
		protected virtual void OnCounterRegistered ( ProfilerPerformanceCounter counter )
		{
			// Handlers run while the registeredCounters lock is held.
			if ( CounterRegistered != null )
				CounterRegistered( this, new ProfilerPerformanceCounterEventArgs( counter ) );
		}

		/// <summary>
		/// Called when a counter is unregistered.
		/// </summary>
		/// <param name="counter">The counter.</param>
		protected virtual void OnCounterUnregistered ( ProfilerPerformanceCounter counter )
		{
			if ( CounterUnregistered != null )
				CounterUnregistered( this, new ProfilerPerformanceCounterEventArgs( counter ) );
		}

		/// <summary>
		/// Increments the specified counter.
		/// </summary>
		/// <param name="counter">The counter.</param>
		public virtual void Increment ( ProfilerPerformanceCounter counter )
		{
			// When no system counter exists for this category, the increment is silently skipped.
			PerformanceCounter systemCounter = counter.GetSystemCounter( CategoryName );
			if ( systemCounter != null )
				systemCounter.Increment();
		}

		/// <summary>
		/// Increments the specified counter by the specified value.
		/// </summary>
		/// <param name="counter">The counter.</param>
		/// <param name="value">The value.</param>
		public virtual void IncrementBy ( ProfilerPerformanceCounter counter, long value )
		{
			PerformanceCounter systemCounter = counter.GetSystemCounter( CategoryName );
			if ( systemCounter != null )
				systemCounter.IncrementBy( value );
		}

		/// <summary>
		/// Increments the specified counter's base counter by the specified value.
		/// </summary>
		/// <param name="counter">The counter.</param>
		/// <param name="value">The value.</param>
		public virtual void IncrementBaseBy ( ProfilerPerformanceCounter counter, long value )
		{
			// Targets the base counter, as used by ratio or average counter types, not the counter
			// itself.
			PerformanceCounter systemCounter = counter.GetBaseSystemCounter( CategoryName );
			if ( systemCounter != null )
				systemCounter.IncrementBy( value );
		}

		#endregion
		#region Variables

		private IList registeredCounters;
		private IList readonlyRegisteredCounters;

		#endregion
	}
}
