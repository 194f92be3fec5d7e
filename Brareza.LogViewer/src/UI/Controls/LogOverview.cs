/*
 * Keeps a down-sampled summary of a sorted log container for a compact overview strip. Each sample
 * slot holds the most severe entry, meaning the lowest priority value, found near its position.
 * Update stores the container and wakes a background thread. That thread refills a spare DataBag,
 * swaps it with the shown one and raises Updated from the thread pool. Clear bumps a version
 * counter so a rebuild in progress stops early and reports failure. Paint draws runs of severities
 * as colored bars, and GetHash maps an x position back to an entry's hash.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.UI.Forms;

using TraceLog = Brareza.LogViewer.UI.Forms.DialogBase;
using Brareza.Profiling.Threading;

namespace Brareza.LogViewer.UI.Controls
{
    public class LogOverview
    {
        private SortedLogDataContainer _entries;

        /// <summary>
        /// Set by Update to cut the background thread's wait short.
        /// </summary>
        private readonly AutoResetEvent _wakeup = new AutoResetEvent(false);
        /// <summary>
        /// Wait between passes in milliseconds after a successful rebuild; after a failed one the
        /// thread waits one second instead.
        /// </summary>
        private readonly int _delay;
        private bool _changed;
        /// <summary>
        /// Severity bit mask last passed to Paint; GetHash only prefers neighbouring samples whose
        /// priority passes it.
        /// </summary>
        private int _filter;
        private Thread _thread;

        /// <summary>
        /// The bag being shown. UpdateImpl swaps a freshly filled bag in and hands the previous one
        /// back for reuse, so two bags of the same size alternate.
        /// </summary>
        private DataBag _data;
        /// <summary>
        /// Incremented by Clear; a rebuild that sees a value different from the one it started with
        /// does not report success.
        /// </summary>
        private int _version;

        public LogOverview(int samples, double updateDelaySeconds)
        {
            _data = new DataBag(samples);
            // Example: 0.5 seconds gives 500 ms; the cast drops any fraction of a millisecond.
            _delay = (int) (updateDelaySeconds*1000.0);
        }

        public int Total
        {
            get { return _data.Total; }
        }

        public int Count
        {
            get { return _data.Count; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ViewFilter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Changed
        {
            get { return _changed; }
            set { _changed = value; }
        }

        public event Action Updated;

        /// <summary>
        /// Empties the shown samples at once. Through the version bump, it also makes a rebuild in
        /// progress stop at its next check and report failure, so the thread retries.
        /// </summary>
        public void Clear()
        {
            Interlocked.Increment(ref _version);
            if (_data != null)
            {
                _data.Clear();
            }
        }

        #region thread control
        /// <summary>
        /// Background loop that rebuilds when the container changed or the last pass failed, then
        /// waits to be woken, shut down or timed out. newdata always holds the bag that is not
        /// being shown, as returned by UpdateImpl.
        /// </summary>
        private void UpdateThreadProc()
        {
            TraceLog.ShowExternal("Overview thread started");
            var newdata = new DataBag(_data.Samples);
            bool succeeded = false;
            var waitHandles = new WaitHandle[] { ProfilingPerformance.ShutdownEvent, _wakeup };
            try
            {
                while (!ProfilingPerformance.IsShuttingDown)
                {
                    try
                    {
                        if (_entries != null)
                        {
                            if (_changed || !succeeded)
                            {
                                newdata = UpdateImpl(_entries, newdata, out succeeded);
                            }
                        }

                        // A successful pass waits _delay and a failed one waits a second, unless
                        // Update sets the wakeup or shutdown is signalled first.
                        WaitHandle.WaitAny(waitHandles, succeeded ? _delay : 1000, false);
                    }
                    catch (ThreadAbortException)
                    {
                        // An abort is cancelled and the thread ends quietly; any other error in a
                        // pass is swallowed and the loop continues.
                        Thread.ResetAbort();
                        return;
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception e)
            {
                TraceLog.ShowExternal(e);
            }
            finally
            {
                TraceLog.ShowExternal("Overview thread exiting");
            }
        }

        /// <summary>
        /// Starts the worker on demand and again if it has died; the second check under the lock
        /// keeps two callers from starting two threads.
        /// </summary>
        private void EnsureThread()
        {
            if (_thread != null && _thread.IsAlive)
                return;

            lock (this)
            {
                if (_thread != null && _thread.IsAlive)
                    return;

                _thread = new Thread(UpdateThreadProc);
                _thread.IsBackground = true;
                _thread.Name = "OverviewUpdate";
                _thread.Start();
            }
        }
        #endregion thread control

        /// <summary>
        /// A first or different container marks a rebuild and always wakes the thread. With the
        /// same container, the thread is woken only when forcePreview is set, and it rebuilds only
        /// if Changed is set or the last pass failed.
        /// </summary>
        public void Update(SortedLogDataContainer entries, bool forcePreview)
        {
            if (_entries == null || !ReferenceEquals(_entries, entries))
            {
                _entries = entries;
                _changed = true;
                forcePreview = true;
            }

            EnsureThread();

            if (forcePreview)
            {
                _wakeup.Set();
            }
        }

        /// <summary>
        /// Fills data from entries, swaps it in as the shown bag and returns the previously shown
        /// bag. A version change or error returns the partly filled bag without a swap, with
        /// succeeded false.
        /// </summary>
        private DataBag UpdateImpl(SortedLogDataContainer entries, DataBag data, out bool succeeded)
        {
            succeeded = false;
            _changed = false;
            data.Clear();
            var version = _version;
            data.Total = entries != null ? entries.Count : 0;
            // At most Samples slots are used; with fewer entries than samples, each entry gets its
            // own slot.
            data.Count = Math.Min(data.Total, data.Samples);

            if (data.Count > 0)
            {
                try
                {
                    // step is the number of entries per slot. Example: 5000 entries in 500 slots
                    // give step 10 and limit 5, so each slot is searched around its middle. With
                    // 2000 entries, step is 4 and SimplePriority scans entries 4i to 4i + 4.
                    double step = 1.0*data.Total/data.Count;
                    if (data.Count <= data.Total)
                    {
                        if (step >= 10)
                        {
                            var limit = (int) ((step + 0.5)/2);
                            for (int i = 0; i < data.Count; i++)
                            {
                                // Checked before every sample, so a Clear during a long rebuild
                                // stops it without swapping stale samples in.
                                if (version != _version)
                                    return data;

                                data.Messages[i] = LongWavePriority(entries, (int) (i*step), limit);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < data.Count; i++)
                            {
                                if (version != _version)
                                    return data;

                                data.Messages[i] = SimplePriority(entries, (int) (i*step), (int) step);
                            }
                        }
                    }
                    else
                    {
                        double limit = step/2;
                        for (int i = 0; i < data.Count; i++)
                        {
                            if (version != _version)
                                return data;

                            data.Messages[i] = WavePriority(entries, (int) (i*step), (int) limit);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception)
                {
                    return data;
                }
            }

            // The swap publishes the new samples to readers of _data, and the old bag goes back to
            // the thread as the next spare.
            var temp = _data;
            _data = data;
            data = temp;

            // If Clear ran after the loop finished, the samples are still swapped in, but no
            // Updated is raised and the pass counts as failed, so it runs again.
            if (version == _version)
            {
                succeeded = true;
                // Updated is raised on a thread-pool thread, not on this worker or the UI thread,
                // so handlers must marshal any UI work themselves.
                ThreadPool.QueueUserWorkItem(UpdateCallback);
            }

            return data;
        }

        private void UpdateCallback(object state)
        {
            if (Updated != null)
                Updated();
        }

        /// <summary>
        /// Alternates forward and backward from index, up to step entries each way. It keeps the
        /// entry with the lowest priority value below 32 and stops at priority 1 or at the first
        /// null lookup on either side.
        /// </summary>
        private static LogData WavePriority(SortedLogDataContainer entries, int index, int step)
        {
            byte most = 32;
            LogData best = null;

            for (int ii = 0; ii <= step; ii++)
            {
                var next = entries.GetValue(index + ii);
                if (next == null)
                {
                    return best;
                }

                if (next.Priority < most)
                {
                    best = next;
                    most = best.Priority;
                    if (most == 1)
                        break;
                }

                next = entries.GetValue(index - ii);
                if (next == null)
                {
                    return best;
                }

                if (most > next.Priority)
                {
                    best = next;
                    most = best.Priority;
                    if (most == 1)
                        break;
                }
            }

            return best;
        }

        /// <summary>
        /// Searches outward from index + step: upward through index + 2 * step and downward to
        /// index - 1, never below position 0. Null lookups are skipped rather than ending the
        /// search, and priority 1 stops it. Example: index 100, step 5 checks 105 to 110 upward and
        /// 104 to 99 downward. A step of 1 or less returns the entry at index.
        /// </summary>
        private static LogData LongWavePriority(SortedLogDataContainer entries, int index, int step)
        {
            if (step <= 1)
            {
                return entries.GetValue(index);
            }

            byte most = 32;
            LogData best = null;

            index += step;
            int ii = index;

            for (int i = 0; i <= step; i++)
            {
                var next = entries.GetValue(index++);
                if (next != null && next.Priority < most)
                {
                    best = next;
                    most = next.Priority;

                    if (most == 1)
                        break;
                }

                if (ii > 0)
                {
                    next = entries.GetValue(--ii);
                    if (next != null && next.Priority < most)
                    {
                        best = next;
                        most = next.Priority;

                        if (most == 1)
                            break;
                    }
                }
            }

            return best;
        }

        /// <summary>
        /// Scans forward from index through index + step and returns the lowest priority value
        /// below 32, stopping at the first null or at priority 1. A step of 1 or less returns the
        /// entry at index.
        /// </summary>
        private static LogData SimplePriority(SortedLogDataContainer entries, int index, int step)
        {
            if (step <= 1)
            {
                return entries.GetValue(index);
            }

            byte most = 32;
            LogData best = null;

            for (int ii = 0; ii <= step; ii++)
            {
                var next = entries.GetValue(index++);
                if (next == null)
                {
                    break;
                }

                if (most > next.Priority)
                {
                    best = next;
                    most = best.Priority;
                    if (most == 1)
                        break;
                }
            }

            return best;
        }

        /// <summary>
        /// Maps x on a strip viewWidth pixels wide to the nearest sample, then checks up to three
        /// pixels' worth of samples on each side. Example: 1000 samples in 500 pixels give ratio 2,
        /// so x 100 maps to sample 200 and samples 194 to 206 are checked. Returns Guid.Empty when
        /// no entry is found.
        /// </summary>
        public Guid GetHash(int viewWidth, int x)
        {
            if (_data == null || _data.Count == 0 || viewWidth <= 0 || x < 0 || x > viewWidth)
                return Guid.Empty;

            double ratio = 1.0 * _data.Count / viewWidth;
            int index = (int)(ratio * x + 0.5);
            if (index < 0)
                index = 0;
            if (index >= _data.Count)
                index = _data.Count - 1;

            var data = _data.Messages[index];
            int severity = data == null ? 32 : (int)data.Priority;
            int step = (int)(ratio * 3);
            for (int ox = 1; ox <= step; ox++)
            {
                int oi = index + ox;
                if (oi < Count)
                {
                    int os = _data.Severity(oi) & _filter;
                    // A neighbour wins when nothing has been found yet, or when its filtered
                    // priority is nonzero and below the centre sample's; severity is not updated,
                    // so every neighbour is compared with the centre.
                    if (data == null || (os != 0 && os < severity))
                        data = _data.Messages[oi];
                }

                oi = index - ox;
                if (oi >= 0)
                {
                    int os = _data.Severity(oi) & _filter;
                    if (data == null || (os != 0 && os < severity))
                        data = _data.Messages[oi];
                }
            }

            if (data == null)
                return Guid.Empty;

            return data.DataHash;
        }

        #region Paint

        private static readonly Brush BrushWarning = new SolidBrush(Color.Blue);
        private static readonly Brush BrushError = new SolidBrush(Color.Red);
        private static readonly Brush BrushTrace = new SolidBrush(Color.LightGray);
        private static readonly Brush BrushInvalid = new SolidBrush(Color.BlueViolet);

        /// <summary>
        /// Keyed by exact priority values; Draw uses BrushInvalid for any severity missing here,
        /// such as 4 or 32.
        /// </summary>
        private static readonly NullableDictionary<int, Brush> BrushMap = new NullableDictionary<int, Brush>
            {
                { 0, SystemBrushes.Window }, 
                { 1, BrushError }, 
                { 2, BrushWarning }, 
                { 8, BrushTrace }, 
                { 16, BrushTrace }, 
                { 24, BrushTrace }, 
            };

        /// <summary>
        /// Counts the run from ii onward while each sample shares a bit with e. Draw passes the
        /// first sample's severity, so severities 2, 2, 1 starting at a 2 give length 2.
        /// </summary>
        private int blockLength(int e, int ii)
        {
            int length = 1;
            for (int oi = ii + 1; oi < Count; oi++)
            {
                if ((_data.Severity(oi) & e) == 0)
                {
                    break;
                }
                length++;
            }
            return length;
        }

        /// <summary>
        /// Draws only samples whose severity has a bit in e, and merges each run into one bar
        /// colored by its first sample's exact severity. Example: 500 samples on 250 pixels give
        /// ratio 0.5, so a 4-sample run from sample 10 fills 2 pixels starting at x 5.
        /// </summary>
        private void Draw(Graphics g, Rectangle bounds, int e)
        {
            int count = _data.Count;
            if (count <= 0)
                return;

            int width = bounds.Width;
            int height = bounds.Height;
            int top = bounds.Top;
            double ratio = 1.0 * width / count;
            for (int i = 0; i < count; )
            {
                int severity = _data.Severity(i);
                if ((severity & e) != 0)
                {
                    double start = i * ratio;
                    int length = blockLength(severity, i);

                    g.FillRectangle(BrushMap[severity] ?? BrushInvalid, (int) start, top, (int) (ratio*length + 0.5), height);
                    i += length;
                }
                else
                {
                    i++;
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public void Paint(Graphics g, Rectangle bounds, int e)
        {
            // Storing the filter lets GetHash favour the same severities the strip shows.
            ViewFilter = e;
            g.FillRectangle(SystemBrushes.Window, bounds);
            Draw(g, bounds, e);
        }
        #endregion Paint

        #region DataBag

        /// <summary>
        /// Fixed-size sample buffer: the first Count of Samples slots are filled, standing for
        /// Total source entries.
        /// </summary>
        private class DataBag
        {
            public readonly int Samples;
            public int Count;
            public int Total;
            public readonly LogData[] Messages;

            public int Severity(int index)
            {
                var data = Messages[index];
                // An empty slot reports 32, above every priority value the pickers accept.
                return data != null ? data.Priority : 32;
            }

            public DataBag(int samples)
            {
                Samples = samples;
                Messages = new LogData[samples];
            }

            public void Clear()
            {
                Count = Total = 0;
                // Clears the whole array, not just Count slots, so no references to old entries
                // are kept.
                Array.Clear(Messages, 0, Samples);
            }
        }
        #endregion DataBag
    }
}
