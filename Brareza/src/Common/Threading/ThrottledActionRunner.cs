using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Brareza.Common.Threading
{
    // Runs a key's action on the pool once the requests for that key have paused for
    // slidingMilliseconds, but no later than expireMilliseconds after the first of them, and never
    // sooner than throttleMilliseconds after the key's previous run.
    public class ThrottledActionRunner<TKey>
    {
        private readonly Dictionary<TKey, Entry> _entries = new Dictionary<TKey, Entry>();
        private readonly ISmpThreadPool _pool;
        private readonly Timer _timer;

        public ThrottledActionRunner(string name, Guid id, ISmpThreadPool pool)
        {
            if (pool == null)
                throw new ArgumentNullException("pool");
            Name = name;
            Id = id;
            _pool = pool;
            _timer = new Timer(RunDue, null, Timeout.Infinite, Timeout.Infinite);
        }

        public string Name { get; private set; }

        public Guid Id { get; private set; }

        public void Add(TKey key, Action<TKey> action, int throttleMilliseconds, int slidingMilliseconds, int expireMilliseconds)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            DateTime now = DateTime.UtcNow;
            lock (_entries)
            {
                Entry entry;
                if (!_entries.TryGetValue(key, out entry))
                    _entries.Add(key, entry = new Entry { LastRunUtc = DateTime.MinValue });
                if (!entry.Pending)
                {
                    entry.Pending = true;
                    entry.FirstRequestUtc = now;
                }
                entry.Action = action;
                DateTime quiet = now.AddMilliseconds(slidingMilliseconds);
                DateTime latest = entry.FirstRequestUtc.AddMilliseconds(expireMilliseconds);
                DateTime due = quiet < latest ? quiet : latest;
                DateTime allowed = entry.LastRunUtc == DateTime.MinValue ? now : entry.LastRunUtc.AddMilliseconds(throttleMilliseconds);
                entry.DueUtc = due > allowed ? due : allowed;
                Schedule(now);
            }
        }

        // Called under the lock: sets the timer to the earliest pending due time.
        private void Schedule(DateTime now)
        {
            DateTime earliest = DateTime.MaxValue;
            foreach (Entry entry in _entries.Values)
                if (entry.Pending && entry.DueUtc < earliest)
                    earliest = entry.DueUtc;
            if (earliest != DateTime.MaxValue)
                _timer.Change((long)Math.Max(0, Math.Ceiling((earliest - now).TotalMilliseconds)), Timeout.Infinite);
        }

        private void RunDue(object state)
        {
            DateTime now = DateTime.UtcNow;
            List<KeyValuePair<TKey, Action<TKey>>> due = new List<KeyValuePair<TKey, Action<TKey>>>();
            lock (_entries)
            {
                foreach (KeyValuePair<TKey, Entry> pair in _entries)
                {
                    if (!pair.Value.Pending || pair.Value.DueUtc > now)
                        continue;
                    pair.Value.Pending = false;
                    pair.Value.LastRunUtc = now;
                    due.Add(new KeyValuePair<TKey, Action<TKey>>(pair.Key, pair.Value.Action));
                }
                Schedule(now);
            }
            foreach (KeyValuePair<TKey, Action<TKey>> run in due)
            {
                KeyValuePair<TKey, Action<TKey>> item = run;
                if (!_pool.QueueUserWorkItem(s => Run(item.Key, item.Value), null))
                    Trace.WriteLine(Name + ": could not queue the action for " + item.Key);
            }
        }

        private void Run(TKey key, Action<TKey> action)
        {
            try
            {
                action(key);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Name + ": action for " + key + " failed: " + ex);
            }
        }

        private sealed class Entry
        {
            public Action<TKey> Action;
            public bool Pending;
            public DateTime FirstRequestUtc;
            public DateTime DueUtc;
            public DateTime LastRunUtc;
        }
    }
}
