/*
 * Keeps a per-instance pool that returns one shared string object for equal strings. It holds
 * those strings only through weak references, so they can still be garbage collected. Strings are
 * grouped by hash code into chains. Intern scans a chain, drops dead references, and either
 * returns a live equal string or adds the new one. A timer started in the constructor calls Pack
 * about every five minutes to strip dead references and empty chains. AsyncPack queues the same
 * work, optionally after a full collection. Stop hands out a nesting token that disables pooling
 * until it is disposed. Each instance is entered in a static weak registry keyed by Guid and
 * removed on dispose or finalization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;

namespace Brareza.Profiling.Support
{
    public class InternOps : IDisposable
    {
        private const int RepackMinutes = 5;
        private string _name;
        private Guid _guid;

        public InternOps(string name, Guid guid)
        {
            Name = name;

            Guid = guid;
            // The first pack runs after 300 to 315 seconds, since the low four bits of TickCount
            // add 0 to 15 seconds, and then every five minutes; the timer passes null state, so
            // these ticks never force a collection.
            _repackTimer = new Timer(PackProc, null,
				TimeSpan.FromSeconds(InternOps.RepackMinutes * 60 + (
							Environment.TickCount & 15)), TimeSpan.FromMinutes(InternOps.RepackMinutes));
			Register(this);
        }

        public InternOps(string name)
            : this(name, Guid.NewGuid())
        {
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _name; }
            private set { _name = value; }
        }

        public Guid Guid
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _guid; }
            private set { _guid = value; }
        }

        /// <summary>
        /// Counts stored weak references, which can include references whose strings were collected
        /// but not yet removed by Intern or Pack.
        /// </summary>
        public int Count
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _count; }
        }

        public long Calls
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Interlocked.Read(ref _calls); }
        }

        public long Hits
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return Interlocked.Read(ref _hits); }
        }

        public DateTime LastPackTime
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _lastPack; }
        }

        public bool Disabled
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [System.Runtime.TargetedPatchingOptOut("Performance critical")]
            get { return _disableCache; }
            // Setting this writes the flag directly, apart from the nesting count that Stop tokens
            // use.
            set { _disableCache = value; }
        }

        /// <summary>
        /// Replaces the caller's variable with the pooled instance, so equal strings held in
        /// different fields end up sharing one object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public void SwapReference(ref string baseline)
        {
            baseline = Intern(baseline);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public string Intern(string baseline)
        {
            return Intern(baseline, -1);
        }

        /// <summary>
        /// Passes null through, returns String.Empty for empty input and skips strings longer than
        /// a positive maxLength; none of these count as calls. Example: with maxLength 64, a
        /// 100-character string comes back unpooled, while the -1 from the one-argument overload
        /// means no limit.
        /// </summary>
        public string Intern(string baseline, int maxLength)
        {
            if (_disableCache || baseline == null)
                return baseline;

            if (baseline.Length == 0)
                return String.Empty;

            if (maxLength > 0 && baseline.Length > maxLength)
                return baseline;

            Interlocked.Increment(ref _calls);

            try
            {
                // The hash code only picks a chain; equality is checked inside the chain, so
                // colliding strings live side by side.
                int hash = baseline.GetHashCode();

                lock (_container)
                {
                    List<WeakReference> chain;

                    if (!_container.TryGetValue(hash, out chain))
                    {
                        // The first string for this hash starts a one-element chain and becomes
                        // the pooled instance itself.
                        chain = new List<WeakReference>(1) {new WeakReference(baseline)};
                        _container[hash] = chain;
                        _count++;

                        return baseline; // new item
                    }

                    int size = chain.Count;
                    // Scanning backward lets RemoveAt drop dead entries without skipping the ones
                    // not yet visited.
                    for (int i = size - 1; i >= 0; i--)
                    {
                        // A null target means the pooled string was collected, so its entry is
                        // removed and the count lowered.
                        string node = chain[i].Target as string;
                        if (node == null)
                        {
                            chain.RemoveAt(i);
                            _count--;

                            continue;
                        }

                        if (baseline.Equals(node))
                        {
                            _hits++;
                            return node;
                        }
                    }

                    // No live equal string was found, so this one is added and becomes the
                    // instance that later callers receive.
                    chain.Add(new WeakReference(baseline));
                    _count++;
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced; the caller still gets its own string back.
                Trace.WriteLine("[InternOps:" + Name + "] intern failed." + ex);
            }

            return baseline;
        }

        /// <summary>
        /// Runs a collection of all generations, Forced or Optimized depending on force; loh first
        /// requests one-time large object heap compaction. Any exception is swallowed.
        /// </summary>
        public static void CollectGarbage(bool force = true, bool loh = false)
        {
            try
            {
                if (loh)
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;

                GC.Collect(GC.MaxGeneration, force ? GCCollectionMode.Forced : GCCollectionMode.Optimized);
            }
            catch
            {
            }
        }

        private void PackProc(object state)
        {
            // Only a boxed true asks for a collection first; the timer and the parameterless
            // AsyncPack pass null.
            bool collect = state is bool && (bool)state;

            try
            {
                if (collect)
                {
                    CollectGarbage(loh: true);
                }

                Pack();
            }
            catch (ThreadAbortException e)
            {
                // ResetAbort cancels the abort so the pool thread can carry on.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[InternOps:" + Name + "] intern failed." + ex);
            }
        }

        public void AsyncPack()
        {
            ThreadPool.QueueUserWorkItem(PackProc);
        }

        public void AsyncPack(bool collect)
        {
            ThreadPool.QueueUserWorkItem(PackProc, collect);
        }

        /// <summary>
        /// Removes dead references from every chain, deletes chains left empty and resets the count
        /// to the live total. The unlocked check skips work cheaply and is repeated under the lock,
        /// because another thread may change the map in between.
        /// </summary>
        public void Pack()
        {
            if (_disableCache || _container.Count == 0)
                return;

            lock (_container)
            {
                try
                {
                    if (_container.Count == 0)
                        return;

                    // Empty keys are gathered and removed after the loop because a Dictionary
                    // cannot be changed while it is being enumerated.
                    List<int> drop = null;
                    int size = 0;

                    foreach (var item in _container)
                    {
                        var chain = item.Value;

                        if (ReleaseCollectedNodes(chain) <= 0)
                        {
                            if (drop == null)
                                drop = new List<int>(8);

                            drop.Add(item.Key);
                        }
                        else
                        {
                            size += chain.Count;
                        }
                    }

                    if (drop != null)
                    {
                        foreach (int key in drop)
                        {
                            _container.Remove(key);
                        }
                    }

                    // Recounting replaces the running count, which Intern adjusts only for entries
                    // it happens to scan.
                    _count = size;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[" + Name + ":InternOps] " + ex);
                }
                finally
                {
                    // The pack time is stamped even when the map turned out empty or packing
                    // failed.
                    _lastPack = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Returns how many entries remain after removal; null or empty input gives 0, so the
        /// caller drops that chain.
        /// </summary>
        private static int ReleaseCollectedNodes(IList<WeakReference> refs)
        {
            if (refs == null || refs.Count <= 0)
                return 0;

            int count = refs.Count;

            for (int i = count - 1; i >= 0; i--)
            {
                if (!refs[i].IsAlive)
                    refs.RemoveAt(i);
            }

            return refs.Count;
        }

        /// <summary>
        /// Disables pooling until the returned token is disposed; tokens nest, so with two Stop
        /// calls outstanding, pooling resumes only after both are disposed.
        /// </summary>
        public IDisposable Stop()
        {
            return new Stopper(this);
        }

        #region Inner Types

        private class Stopper : IDisposable
        {
            private readonly InternOps _host;

            public Stopper(InternOps host)
            {
                lock (host._container)
                {
                    // The counter and flag change under the same lock that Intern and Pack use.
                    host._stopped++;
                    host._disableCache = true;
                }

                _host = host;
            }

            public void Dispose()
            {
                lock (_host._container)
                {
                    // Only the last outstanding token re-enables the cache; resetting to zero
                    // keeps the count from going negative on extra disposals.
                    if (--_host._stopped <= 0)
                    {
                        _host._disableCache = false;
                        _host._stopped = 0;
                    }
                }

                GC.SuppressFinalize(this);
            }
        }

        #endregion
        #region Chained statics

        /// <summary>
        /// Process-wide registry of instances by Guid; weak references keep it from holding
        /// instances alive.
        /// </summary>
        private static readonly Dictionary<Guid, WeakReference> InternChain = new Dictionary<Guid, WeakReference>(4);

        private static void Register(InternOps me)
        {
            lock (InternChain)
            {
                // An instance with a Guid already present replaces the earlier entry.
                InternChain[me.Guid] = new WeakReference(me);
            }
        }

        private static void Unregister(InternOps me)
        {
			lock (InternChain)
            {
                InternChain.Remove(me.Guid);
            }
        }

        #endregion

        #region Destruction & Disposal

        /// <summary>
        /// Both the Dispose path and the finalizer stop the repack timer and remove the registry
        /// entry.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _repackTimer.Dispose();
            Unregister(this);
        }

        ~InternOps()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
        #region Data layout

        private readonly Timer _repackTimer;
        /// <summary>
        /// Maps string hash codes to chains of weak references; it is also the lock object for all
        /// pool and stop-count state.
        /// </summary>
        private readonly Dictionary<int, List<WeakReference>> _container =
             new Dictionary<int, List<WeakReference>>(1024);

        /// <summary>
        /// Volatile so Intern and Pack can read it without taking the lock.
        /// </summary>
        private volatile bool _disableCache;
        /// <summary>
        /// Number of Stop tokens not yet disposed.
        /// </summary>
        private int _stopped;
        private int _count;

        private long _calls;
		 private long _hits;
		 private DateTime _lastPack = DateTime.UtcNow;
        #endregion
    }
}
