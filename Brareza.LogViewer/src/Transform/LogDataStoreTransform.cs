/*
 * Keeps a filtered, sorted view over an inner log store, and a background thread keeps that view
 * up to date. Inserts go to the inner store and wake the thread. The thread compares its cursor
 * with the store's count and the filter version. It then moves rows that pass the priority filter
 * and filter pair into SortedEntries, either in small sorted steps or as one bulk append followed
 * by a single resort. Changing the filters or the sort field bumps the version, so the view is
 * cleared and rebuilt from row 0, while changing only the direction flags a resort; every instance
 * shares one static reader-writer lock guarding SortedEntries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.UI.Forms;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Framework;
using Brareza.Profiling.Threading;
using Brareza.Common.Threading;

namespace Brareza.LogViewer.Transform
{
	public class LogDataStoreTransform : ILogDataStore, IDisposable
	{
   		/// <summary>
   		/// Filtering progress, shared between the filter thread and the callers that flag resorts;
   		/// the plain fields are updated under _filterThreadSyncRoot.
   		/// </summary>
   		private class FilterThreadCursor
		{
			/// <summary>
			/// Snapshot of _filterVersion taken when the thread last woke; -1 means no snapshot
			/// yet.
			/// </summary>
			public int CurrentFilterVersion;
			/// <summary>
			/// Number of inner-store rows already consumed, whether or not they passed the filter.
			/// </summary>
			public int DataCursor;
			/// <summary>
			/// Filter version in force during the last completed step; a mismatch with
			/// CurrentFilterVersion forces a rebuild from row 0.
			/// </summary>
			public int LastFilterVersion;
			/// <summary>
			/// Snapshot of DataStore.Count taken at wake-up.
			/// </summary>
			public int TotalCount;
            /// <summary>
            /// TransCount is the sorted count read before a step, and TransCursor is the sorted
            /// count recorded after the last step; if they differ, something else changed
            /// SortedEntries and the view is rebuilt.
            /// </summary>
            public int TransCount, TransCursor;
		    /// <summary>
		    /// Volatile because SetSort, Resort and SortOrder set it from other threads, while the
		    /// filter thread reads and clears it.
		    /// </summary>
		    internal volatile bool IsResort;

            /// <summary>
            /// Setting both versions to -1 makes them differ from any real _filterVersion once a
            /// snapshot is taken, so the first pass always filters.
            /// </summary>
            public void Reset()
            {
                DataCursor = 0;
                TransCursor = 0;
                LastFilterVersion = -1;
                CurrentFilterVersion = -1;
                TotalCount = 0;
                TransCount = 0;
            }
        }
        /// <summary>
        /// Adapts the shared reader-writer lock to ILogViewLocker; the returned handle releases the
        /// lock when disposed.
        /// </summary>
        internal class LogReadWriteLocker : ReadWriteLocker, ILogViewLocker
	    {
	        public LogReadWriteLocker(LockRecursionPolicy policy): base(policy)
        {}

	        public IDisposable Enter(LockMode mode)
	        {
                return GetLock(mode);
            }

	        /// <summary>
	        /// Takes the timed variant, so a lock that is not granted within delay yields whatever
	        /// TryGetLock returns; FilterRange treats a null handle as "not obtained".
	        /// </summary>
	        public IDisposable Enter(LockMode mode, int delay, bool unstuck)
	        {
                return TryGetLock(mode, delay);
            }
        }
		/// <summary>
		/// Default wait passed to the timed lock by LockView(mode, unstuck).
		/// </summary>
		internal const int DefaultLockTryDelay = 100;
	    /// <summary>
	    /// Static, so every transform instance shares it; recursion is allowed because Clear holds
	    /// Lock() and then calls ResetMappings, which takes Lock() again on the same thread.
	    /// </summary>
	    private static readonly LogReadWriteLocker DataLocker = new LogReadWriteLocker(LockRecursionPolicy.SupportsRecursion);
	    internal static volatile bool StuckView;

        public static IDisposable Lock()
		{
			return DataLocker.Enter(LockMode.Write);
		}

		public static IDisposable LockView(LockMode mode, int delay, bool unstuck)
		{
            return DataLocker.Enter(mode, delay, unstuck);
		}
		
		public static IDisposable LockView(LockMode mode)
		{
			return DataLocker.Enter(mode);
		}
	    public static IDisposable LockView(LockMode mode, bool unstuck)
	    {
	        return DataLocker.Enter(mode, DefaultLockTryDelay, unstuck);
	    }
        /// <summary>
        /// Reuses an already held handle instead of locking twice; a negative delay means the
        /// caller wants no lock, so it returns null.
        /// </summary>
        public static IDisposable LockView(IDisposable locked, LockMode mode, bool unstuck, int delay)
        {
            if (locked != null)
                return locked;
            if (delay < 0)
                return null;
            return LockView(mode, delay, unstuck);
        }
		
		/// <summary>
		/// Taking the handle by ref lets it be nulled, so a second call on the same variable does
		/// nothing.
		/// </summary>
		public static void UnlockView(ref IDisposable locked)
		{
		    if (locked == null)
                return;
		    locked.Dispose();
            StuckView = false;
            locked = null;
        }
		
		public bool CollectStats
		{
			get { return DataStore.CollectStats; }
			set { DataStore.CollectStats = value; }
		}
		
		// -- ILogDataStore members --

		public double GrowSpeed
		{
			get { return DataStore.GrowSpeed; }
		}
		
		public void Stop()
		{
			_stopEvent = true;
		}
		/// <summary>
		/// A thread that is alive and not stopped is left running. A stopped one is joined first,
		/// so two filter threads never run at once.
		/// </summary>
		public void Start()
		{
			if (_filteringThread != null && _filteringThread.IsAlive)
			{
				if (!_stopEvent)
					return;
				_filteringThread.Join();
			}
			_stopEvent = false;
			CreateFilteringThread();
		}
        /// <summary>
        /// True once no resort is pending and every row counted at the last wake-up has been
        /// consumed.
        /// </summary>
        public bool Completed
	    {
            get { return !InSort && _cursor.DataCursor == _cursor.TotalCount; }
	    }
		/// <summary>
		/// Called with CurrentFilterVersion and TotalCount at -1; under the sync root it snapshots
		/// both, then returns true at once if rows remain or the filter version moved. Otherwise it
		/// waits up to 500 ms for a pulse and refreshes the overview on each timeout. It returns
		/// false only when the thread should exit.
		/// </summary>
		private bool WaitFilteringRequest()
		{
			while (!FilteringThreadShouldExit())
			{
                lock (_filterThreadSyncRoot)
				{
					_cursor.CurrentFilterVersion = _filterVersion;
					_cursor.TotalCount = DataStore.Count;

                    // An empty store cannot have pending rows, so only an explicit request, a
                    // resort flag or a pulse can wake the thread.
                    if (_cursor.TotalCount != 0)
                    {
                        if (_cursor.DataCursor != _cursor.TotalCount || _cursor.LastFilterVersion != _cursor.CurrentFilterVersion)
					{
						return true;
					}
                    }
                    
                    // Clearing the request flag here lets NotifyFilterThread pulse again for the
                    // next insert.
                    if (_filterRequestEvent || _cursor.IsResort || Monitor.Wait(_filterThreadSyncRoot, 500, true))
					{
						_filterRequestEvent = false;
						return true;
					}
                    UpdatePreview(false);
				}
			}
			return false;
		}
		/// <summary>
		/// Clears the flag before sorting, so a new resort request arriving during the sort is not
		/// lost and runs on the next pass.
		/// </summary>
		private bool IsFilteringResort()
		{
			if (!_cursor.IsResort)
				return false;

			_cursor.IsResort = false;

            using (Lock())
            {
                try
                {
                    InSort = true;
                    SortedEntries.Resort();
                }
                finally
                {
                    InSort = false;
                }
            }

			// Reports the whole view as changed and forces the overview preview to refresh.
			FireDataFiltered(SortedEntries.Count, _cursor.LastFilterVersion, SortedEntries.Count, true);
			return true;
		}
		/// <summary>
		/// The cursor runs past the snapshot count when the store shrank, for example after Clear;
		/// the view is then rebuilt from row 0.
		/// </summary>
		private bool IsFilteringOverlap()
		{
			if (_cursor.DataCursor > _cursor.TotalCount)
			{
				_cursor.DataCursor = 0;
				ResetMappings(true);
				return true;
			}

			return false;
		}
		/// <summary>
		/// Example: a step leaves TransCursor at 500, but something else cleared SortedEntries, so
		/// TransCount reads 0 on the next pass; the mismatch clears the view and restarts at row 0.
		/// A filter version change does the same.
		/// </summary>
		private bool IsFilteringMajorChanges()
		{
			if (_cursor.TransCursor != _cursor.TransCount || _cursor.LastFilterVersion != _cursor.CurrentFilterVersion)
			{
				_cursor.DataCursor = 0;
				ResetMappings(true);
				return true;
			}

			return false;
		}
        private bool IsFilteringSourceEmpty()
        {
            if (_cursor.TotalCount == 0)
            {
                _cursor.DataCursor = 0;
                return true;
            }
            return false;
        }
		/// <summary>
		/// Picks between a bulk append and a small sorted step, then advances the cursor by the
		/// rows consumed. Example: with 250,000 rows remaining and CPU at 30, the bulk path runs;
		/// with 200 remaining under load, only 100 rows are inserted in order.
		/// </summary>
		private bool DoFilteringStep()
		{
		    int remaining = _cursor.TotalCount - _cursor.DataCursor;

			if (remaining <= 0)
				return false;

		    int toSort;

		    // The bulk path appends without ordering and sets IsResort, so the next loop pass
		    // sorts everything once instead of inserting each row in order.
		    if (VitalityOps.VitalityValues.CpuUsage < 50 && remaining >= RESORT_STEP_FILTER_ROWS 
                || remaining > NORMAL_STEP_FILTER_ROWS && GrowSpeed < SMALL_STEP_FILTER_ROWS)
        		{
		        toSort = FilterRangeNoSort(_cursor.DataCursor, remaining);
                _cursor.IsResort = true;
            }
            else
            {
                toSort = Math.Min(SMALL_STEP_FILTER_ROWS, remaining);
                if(toSort > 0)
		        toSort = FilterRange(_cursor.DataCursor, toSort);
            }

            // No rows consumed, for example because the write lock was not obtained; the cursor
            // stays put and the loop retries.
            if (toSort <= 0)
                return true;

            lock(_filterThreadSyncRoot)
            {
				_cursor.LastFilterVersion = _cursor.CurrentFilterVersion;
				_cursor.DataCursor += toSort;
                // Records the sorted count after this step; IsFilteringMajorChanges compares it
                // with the next pass's TransCount.
                _cursor.TransCursor = SortedEntries.Count;
            }

            // After a bulk append the event is left to IsFilteringResort, which fires it once the
            // sort is done.
            if (!_cursor.IsResort)
            {
                FireDataFiltered(toSort, _cursor.LastFilterVersion, _cursor.DataCursor, false);
                if (_cursor.DataCursor < _cursor.TotalCount)
                {
                    // Yields between partial steps in proportion to current CPU usage, so catching
                    // up on a large backlog does not starve other work.
                    ProfilingPerformance.Sleep(VitalityOps.VitalityValues.CpuUsage / 2, true);
                }
            }
		    return true;
		}

        /// <summary>
        /// Maps CPU load to a batch size and sleep. Example: cpu 5 and length 20,000 gives sleep 0
        /// and 10,000 rows; cpu 12 gives sleep 1 and 5,000 rows; a length of 100 or less always
        /// gives up to 100 rows with sleep 100.
        /// </summary>
        private static int DecideFilteringStep(int cpu, int length, out int sleep)
        {
            if (length <= SMALL_STEP_FILTER_ROWS)
            {
                sleep = SMALL_STEP_FILTER_ROWS;
                return Math.Min(SMALL_STEP_FILTER_ROWS, length);
            }

            if (cpu < 10) // close to idle
            {
                sleep = 0;
                return Math.Min(length, BIG_STEP_FILTER_ROWS);
            }

            if (cpu < 15) // relatively idle
            {
                sleep = 1;
                return Math.Min(length, NORMAL_STEP_FILTER_ROWS);
            }
            sleep = SMALL_STEP_FILTER_ROWS;
            return Math.Min(length, SMALL_STEP_FILTER_ROWS);
		}
        bool FilteringThreadShouldExit()
        {
            return _stopEvent || ProfilingPerformance.IsShuttingDown;
        }

	    /// <summary>
	    /// Each pass checks, in order, for an empty source, a pending resort, a shrunken store and
	    /// major changes before filtering one step; any of the first three ends the pass early.
	    /// </summary>
	    void FilterThreadRun()
		{
            _cursor.Reset();
			try
			{
                while (!FilteringThreadShouldExit())
                {
                    try
                    {
                        while (!FilteringThreadShouldExit())
                        {
                            // Cleared so that WaitFilteringRequest always takes a fresh snapshot.
                            _cursor.CurrentFilterVersion = -1;
                            _cursor.TotalCount = -1;

                            if (!WaitFilteringRequest())
                                break;

                            if (IsFilteringSourceEmpty())
                            {
                                // With nothing to sort, pending sort flags are dropped so
                                // Completed can become true.
                                _cursor.IsResort = false;
                                InSort = false;
                                continue;
                            }
				if (IsFilteringResort())
                                continue;
				                   
                            if (IsFilteringOverlap())
                                continue;

                            lock (_filterThreadSyncRoot)
                            {
					_cursor.TransCount = SortedEntries.Count;
                            }

				IsFilteringMajorChanges();
                            DoFilteringStep();
                        }
                    }
                    catch (ProfilingShutdownException)
                    {
                        return;
                    }
                    catch (ThreadAbortException)
                    {
                        // Cancels the abort raised by Dispose so the thread can end through the
                        // finally block.
                        Thread.ResetAbort();
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is shown, and after a pause the outer loop restarts
                        // the inner loop with the cursor left as it was.
                        DialogBase.ShowExternal(ex);
                        VitalityOps.Sleep(500, true);
                    }
                }
            }
			catch { }
			finally
			{
				DialogBase.ShowExternal("Filtering thread exits");
			} 
		}
		public readonly LogOverview Overview = new LogOverview(1000, 5.0);
  
		private readonly FilterThreadCursor _cursor = new FilterThreadCursor();
		private readonly object _filterThreadSyncRoot = new object();
		/// <summary>
		/// The filtered, ordered rows that readers see; it is guarded by DataLocker.
		/// </summary>
		internal readonly SortedLogDataContainer SortedEntries = new SortedLogDataContainer(CAPACITY_GROW_FACTOR);

		private volatile PriorityFilter _priorityFilter = PriorityFilter.All;
		private readonly TimeoutCheck _transProgress = new TimeoutCheck(10000000L, false);
		
		/// <summary>
		/// The field initializers run first, so SortedEntries already exists when the KeyComparer
		/// setter resorts it; the filter thread starts immediately.
		/// </summary>
		public LogDataStoreTransform(ILogDataStore dataStore)
		{
			DataStore = dataStore;
		    dataStore.DataInserted += DataInsertedHandler;

		    KeyComparer = new ReversibleLogComparer
		                      {
		                          Transform = this
		                      };

            CreateFilteringThread();
		}
		public ReversibleLogComparer KeyComparer
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return _keyComparer;
			}
			// Also points the comparer back at this transform and resorts existing entries under
			// the write lock.
			set
			{
				_keyComparer = value;
				value.Transform = this;
				if (SortedEntries != null)
				{
					using (Lock())
					{
						SortedEntries.Comparer = value;
						SortedEntries.Resort();
					}
				}
			}
		}
        public ILogDataStore DataStore { [MethodImpl(MethodImplOptions.AggressiveInlining)]get; private set; }

        public ILogDataStore InnerStore { [MethodImpl(MethodImplOptions.AggressiveInlining)]get { return DataStore; } }

	    // -- ILogDataStore interface --

		public virtual void Insert(IList<LogData> data)
		{
			if (data == null || DataStore == null)
				return;
			// Waking the filter thread after the insert lets it see the new count at its next
			// snapshot.
			LastInsertTick = DateTime.UtcNow.Ticks;
			DataStore.Insert(data);
		    NotifyFilterThread();
        }

		public virtual LogData Retrieve(int index)
		{
			return index < 0 || index >= SortedEntries.Count ? null : SortedEntries.GetValue(index);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public LogData Retrieve(Guid hash)
		{
			return DataStore == null ? null : DataStore.Retrieve(hash);
		}
		
		public Guid RetrieveHash(int index)
		{
			if (index < 0 || index >= SortedEntries.Count)
				return Guid.Empty;
			LogData data = SortedEntries.GetValue(index);
			return data == null ? Guid.Empty : data.DataHash;
		}

		/// <summary>
		/// Out-of-range indexes are skipped, so the list can be shorter than length.
		/// </summary>
		public virtual IList<LogData> RetrieveRange(int index, int length)
		{
			var results = new List<LogData>(length);
			for (int i = 0; i < length; i++)
            {
				LogData data = Retrieve(index + i);
				if (data != null)
					results.Add(data);
			}
            
			return results;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int RetrieveRange(int index, int length, LogData[] results)
		{
		    return LockedRetrieveRange(index, length, results, DataLocker);
		}

        /// <summary>
        /// Example: Count 10, index 8, length 5 gives 2 copied rows. A null sync copies without
        /// locking, and any exception during the copy yields 0.
        /// </summary>
        public int LockedRetrieveRange(int index, int length, LogData[] results, ILogViewLocker sync)
        {
			if (SortedEntries == null)
				return 0;

            if (index < 0 || index >= SortedEntries.Count)
                return 0;

            using (sync != null? sync.Enter(LockMode.Read): null)
            {
                try
                {
                    length = Math.Min(SortedEntries.Count - index, length);
                    if (length <= 0)
                        return 0;
                    SortedEntries.Copy(results, index, length);
                    return length;
                }
                catch
                {
                }
            }
            return 0;
        }

        /// <summary>
        /// Clearing the inner store makes the cursor exceed the new count, so the filter thread
        /// rebuilds from row 0.
        /// </summary>
        public virtual void Clear()
		{
			using(Lock())
			{
				SortedEntries.Clear(CAPACITY_GROW_FACTOR);
				ResetMappings(false);
				DataStore.Clear();
				Overview.Clear();
			}
		}
		public virtual int Count
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return SortedEntries.Count; }
		}
		public int CapacityUsage 
		{
		    [MethodImpl(MethodImplOptions.AggressiveInlining)]get
		    {
		        // Max(1, …) avoids dividing by zero on an empty capacity; example: 50,000 rows in
		        // capacity 200,000 gives 25.
		        return (int) (100.0d*SortedEntries.Count/Math.Max(1, SortedEntries.Capacity));
		    }
        }
        public int Capacity
        {
		    [MethodImpl(MethodImplOptions.AggressiveInlining)]get
		    {
		        return SortedEntries.Capacity;
            }
        }

	    public virtual int MaxCount
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				// With no inner store the limit falls back to ten million.
				return DataStore == null ? 10 * 1000000 : InnerStore.MaxCount;
			}
		}
        public event DataInsertedEventHandler DataInserted;

        private void UpdatePreview(bool forcePreview)
        {
            Overview.Update(SortedEntries, forcePreview);
        }
	    /// <summary>
	    /// A length of zero or less fires nothing. Listeners are called only when the progress
	    /// timeout is ready or the cursor has reached the total, which throttles events during a
	    /// long catch-up.
	    /// </summary>
	    private void FireDataFiltered(int length, int ver, int index, bool forcePreview)
		{
	        if (length <= 0)
	            return;
	        Overview.Changed = true;
            UpdatePreview(forcePreview);
            if (DataFiltered == null)
                return;
            if (_transProgress.IsReady() || _cursor.DataCursor == _cursor.TotalCount)
                DataFiltered(this, ver, index);
		}
		/// <summary>
		/// Rounds up to a multiple of 100,000; example: 250,001 becomes 300,000.
		/// </summary>
		public void EnsureCapacity(int size)
		{
			if (SortedEntries.Capacity < size)
			{
                using (Lock())
                {
                    int newSize = ((size + CAPACITY_GROW_FACTOR - 1) / CAPACITY_GROW_FACTOR) * CAPACITY_GROW_FACTOR;
                    SortedEntries.Capacity = newSize;
                }
            }
            DataStore.EnsureCapacity(size);
		}
        public virtual LogFilterPair Filters 
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _filters; }
			// Bumps the filter version, which makes the thread rebuild the view.
			set { _filters = value; NotifyFilterChanged(); }
		}
		public virtual PriorityFilter PriorityFilter
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _priorityFilter; }
			set
			{
				if (_priorityFilter == value)
					return;
				_priorityFilter = value;
				NotifyFilterChanged();
			}
		}
        public event DataFilteredEventHandler DataFiltered;

	    /// <summary>
	    /// Sets the stop flag, aborts the thread and waits up to 500 ms for it, then disposes the
	    /// inner store; _disposed makes later calls, including the finalizer's, do nothing.
	    /// </summary>
	    public virtual void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            if (_filteringThread != null && _filteringThread.IsAlive)
            {
                _stopEvent = true;
                try
                {
                    _filteringThread.Abort();
                    _filteringThread.Join(500);
                }
                catch
                {
                }
            }
            if (DataStore != null)
            {
                try { DataStore.Dispose(); }
                catch { }
            }

            _filteringThread = null;
            SortedEntries.Clear();

            DataStore = null;
         }
        /// <summary>
        /// Sets the sort type without clearing the view or bumping the version.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void HelpSort(LogSortType t)
        {
            _sortType = t;            
        }
        /// <summary>
        /// Returns false when neither field nor direction changed. Otherwise it marks InSort until
        /// the filter thread finishes the resort, and tells the comparer whether the field changed.
        /// </summary>
        public bool SetSort(LogSortType t, ListSortDirection o)
        {
            bool sortFieldChanged = !(SortType == t);
            bool sortOrderChanged = !(SortOrder == o);
            if (!sortFieldChanged && !sortOrderChanged )
                return false;
            InSort = true;
            _sortType = t;
            SortedEntries.Comparer.SortDirection = o;
            SortedEntries.Comparer.ResortRequired = sortFieldChanged;
            _cursor.IsResort = true;
            return true;
        }

        public LogSortType SortType
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _sortType; }
			// A new sort field clears the view and bumps the version, so every row is filtered
			// again.
			set
			{
				if (_sortType == value)
					return;
				_sortType = value;
				ResetMappings(true);
				NotifyFilterChanged();
			}
		}
		public ListSortDirection SortOrder
		{
			get
			{
				return SortedEntries == null || SortedEntries.Comparer == null ? ListSortDirection.Descending : SortedEntries.Comparer.SortDirection;
			}
			// Changing only the direction flags a resort of the existing entries instead of a full
			// rebuild.
			set
			{
				if (SortOrder == value)
					return;
				if (SortedEntries != null)
				{
					SortedEntries.Comparer.SortDirection = value;
					_cursor.IsResort = true;
				}
			}
		}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		public virtual int DataHashToIndex(Guid dataHash)
		{
			LogData data = DataStore.Retrieve(dataHash);
            return data == null ? -1 : SortedEntries.IndexOf(data);
		}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		public virtual int IndexOf(LogData data)
		{
			return SortedEntries == null ? -1 : SortedEntries.IndexOf(data);
		}
		~LogDataStoreTransform()
		{
			Dispose();
		}

		private void CreateFilteringThread()
		{
			_filteringThread = new Thread(FilterThreadRun) {IsBackground = true, Name = "FilterThreadRun"};
			_filteringThread.Start();
		}
		/// <summary>
		/// The unlocked check skips the lock when a request is already pending; the pulse wakes
		/// Monitor.Wait in WaitFilteringRequest.
		/// </summary>
		protected void NotifyFilterThread()
		{
		    if (_filterRequestEvent)
		        return;
			lock (_filterThreadSyncRoot)
			{
				_filterRequestEvent = true;
				Monitor.Pulse(_filterThreadSyncRoot);
			}
		}
		/// <summary>
		/// Does not pulse; the thread notices the new version after its current wait times out, at
		/// most 500 ms later.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected virtual void NotifyFilterChanged()
		{
			_filterVersion++;
		}
		private void ResetMappings(bool clearEntries)
		{
            using (Lock())
            {
                if (clearEntries)
					SortedEntries.Clear();

				Overview.Clear();

				FireDataFiltered(0, _cursor.LastFilterVersion, _cursor.DataCursor ,false);
			}
		}

		/// <summary>
		/// Inserts rows in order and returns how many source rows were consumed. It gives up after
		/// a 20 ms wait for the write lock, stops early at the end of the store, and returns one
		/// past the current row when a resort is requested, so the sort is served promptly.
		/// </summary>
		protected virtual int FilterRange(int offset, int length)
		{
		    int i = 0;
            try
            {

                using (var locked = LockView(LockMode.Write, 20, false))
                { 
                    if (locked == null)
                        return 0;
                    // Capacity is grown once before the loop, so the loop does not reallocate per row.
                    SortedEntries.Capacity = SortedEntries.AdviceCapacity(SortedEntries.Count + length, CAPACITY_GROW_FACTOR);
                    for (i = 0; i < length; i++)
                    {
                        var data = DataStore.Retrieve(offset + i);
                        if (data == null)
                            return i;

                        if (LogFilterPair.IsApplicable(data, _priorityFilter, _filters) && !SortedEntries.SilentAdd(data))
                            break;

                        if (_cursor.IsResort)
                            return i + 1;
                    }
                }
            }
            catch (ThreadAbortException )
            {
                throw;
            }
            catch { }
            return i;
		}

        /// <summary>
        /// Same consumption rules as FilterRange, but it appends without ordering and waits up to
        /// 500 ms for the lock, since it handles large batches.
        /// </summary>
        protected virtual int FilterRangeNoSort(int offset, int length)
        {
            int i = 0;
            try
            {
                using (var locked = LockView(LockMode.Write, 500, false))
                { 
                    if (locked == null)
                        return 0;
                    SortedEntries.Capacity = SortedEntries.AdviceCapacity(SortedEntries.Count + length, CAPACITY_GROW_FACTOR);
                    for (i = 0; i < length; i++)
                    {
					var data = DataStore.Retrieve(offset + i);
                        if (data == null)
                            return i;

					if (LogFilterPair.IsApplicable(data, _priorityFilter, _filters) && !SortedEntries.SilentAppend(data))
						break;
				}
			}
            }
            catch (ThreadAbortException )
            {
                throw;
            }
            catch { }
			return i;
		}
		protected virtual void OnDataInserted(IList<LogData> data)
		{
            try
            {
                if (DataInserted != null)
                    DataInserted(this, data);
            }
            catch (Exception ex)
            {
                DialogBase.ShowExternal(ex);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void DataInsertedHandler(ILogDataStore sender, IList<LogData> data)
		{
			OnDataInserted(data);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public virtual void Retransform()
		{
			NotifyFilterChanged();
		}
        /// <summary>
        /// Only flags the request; the filter thread performs the sort and clears InSort.
        /// </summary>
        public virtual void Resort()
		{
            InSort = true;
            _cursor.IsResort = true;
		}

		/// <summary>
		/// Also resets the progress timeout that throttles DataFiltered.
		/// </summary>
		public void ClearStats()
		{
			DataStore.ClearStats();
			_transProgress.Reset(false);
		}

		private volatile bool _stopEvent;
        internal volatile bool InSort;
	    private const int SMALL_STEP_FILTER_ROWS = 100;
	    private const int NORMAL_STEP_FILTER_ROWS = 5000;
	    private const int BIG_STEP_FILTER_ROWS = 10 * 1000;
	    private const int RESORT_STEP_FILTER_ROWS = 100 * 1000;
        private const int CAPACITY_GROW_FACTOR = 100000;
		private volatile bool _filterRequestEvent;
		private ReversibleLogComparer _keyComparer;
		private volatile int _filterVersion;
		private Thread _filteringThread;
		private volatile LogFilterPair _filters;
	    private long LastInsertTick;
        private bool _disposed;
        private volatile LogSortType _sortType;
	}
}
