/*
 * Holds the state behind one log grid: columns, bookmarks, colorization, scroll position,
 * selection, and a page buffer of rows read from a LogDataStoreTransform. RetreivePageItems fills
 * PageItems starting at VScroll and moves an unpinned selection back onto its row by hash. When
 * the page contents change it issues a new shared version, and PageVersion stores the version of
 * the last page so that a checkVersion call can skip reloading. Version and PageVersion are
 * static, so every instance shares them. The nested IDisposable snapshots record or receive a
 * position when the scope opens; their Dispose scrolls the panel back to the same rows after the
 * transform changed (mostly by hash) and reloads the page.
 */
using System;
using System.Drawing;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Windows.Forms;
using Brareza.Profiling.Threading;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Forms;

namespace Brareza.LogViewer.UI.Controls
{
    public class LogGridViewData
    {
        // Bookmarks keep UTC hashes
        public readonly SortedLogDataContainer Bookmarks = new SortedLogDataContainer(16);
        /// <summary>
        /// Set by LogGridCtl to the header's own column list, so header and painting share one
        /// list.
        /// </summary>
        public LogGridColumnList Columns;
        public int LoadedPageRows; // Last read on page
        public int PageRows; // Specified and last calculated window size

        public int PageStart; // Page window scroll start

        /// <summary>
        /// Both arrays start at 50 slots and are only ever grown together by EnsurePageKeys.
        /// </summary>
        public LogData[] PageItems = new LogData[50]; // Loaded items
        public LogData[] PaintedItems = new LogData[50]; // Actually painted items

        public readonly ColorizeList Colorization = new ColorizeList(10);

        /// <summary>
        /// Also used as the divisor for FullyVisibleRows; when it is 0 that count is left
        /// unchanged.
        /// </summary>
        public int RowHeight = 16;
        public static bool ShowProcess = true;
        public static bool ShowPID = true;

        public static bool Colorize;
        public static EViewTimeMode LogSourceTime;
        public static bool PreciseTime;
        public static bool DeepSearch;

        public SearchReplaceParams SearchParams;

        public static readonly SamplingSpeedCalc PaintSpeed = new SamplingSpeedCalc(0.2, 5);

        public bool IsHScroll;

        public bool IsVScroll;

        public bool SelectionPin;

        /// <summary>
        /// Data hash of the selection start row. It lets the selection be found again after the
        /// transform filters or reorders rows.
        /// </summary>
        public Guid SelectionStartGuid; // Used for pined selection

        public int TotalRows; // Total rows in transform
        internal LogDataStoreTransform Transform;
        /// <summary>
        /// Static, so one counter is shared by all grids.
        /// </summary>
        private static readonly InterlockedLong _version = new InterlockedLong();
        private static readonly InterlockedLong _pageVersion = new InterlockedLong();

        /// <summary>
        /// Sum of row hash codes for the last loaded page; a change triggers a new version.
        /// </summary>
        private int _loadedPageHash;

        private int _selectionLength;

        /// <summary>
        /// -1 means no selection.
        /// </summary>
        private int _selectionStart = -1;
        public int HScroll;

        private int _vscroll;

        public int FullyVisibleRows;

        private volatile int _renderHeight;
        public volatile int RenderWidth;

        public bool Inverse;

        /// <summary>
        /// Selection position relative to the page top; negative when the selection is above the
        /// page. For example, start 42 and PageStart 40 give 2.
        /// </summary>
        public int SelectionOffset
        {
            get { return _selectionStart - PageStart; }
        }

        public int SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                // Writes happen when the value differs, or when the selection is pinned and the
                // value is non-negative, so the row hash is re-read even for the same index.
                // Normalize clamps to 0..Count-1, so -1 becomes 0 here and Count 100 with value
                // 250 gives 99. Nothing changes while Transform is null; Unselect writes the field
                // directly to store -1.
                if (_selectionStart != value || (SelectionPin && value >= 0))
                    if (Transform != null)
                    {
                        _selectionStart = Normalize(value);
                        SelectionStartGuid = Transform.RetrieveHash(_selectionStart);
                    }
            } // set
        }

        public int SelectionLength
        {
            get { return _selectionLength; }
            set
            {
                // Capped at the rows remaining from the start: TotalRows 100, start 95 and value
                // 10 give 5.
                if (_selectionLength != value)
                    _selectionLength = Math.Min(TotalRows - _selectionStart, value);
            } // set
        }

        public bool HaveSelection
        {
            get { return SelectionStart >= 0 && SelectionLength > 0; }
        }

        public bool HaveData
        {
            get { return LoadedPageRows > 0; }
        }

        public int RenderHeight
        {
            get { return _renderHeight; }
            set
            {
                // FullyVisibleRows uses integer division: height 300 with RowHeight 16 gives 18.
                if (_renderHeight != value)
                {
                    _renderHeight = value;
                    if (RowHeight != 0)
                        FullyVisibleRows = value / RowHeight;
                } // if
            } // set
        }

        public bool Selected(int row)
        {
            return _selectionLength > 0 && row >= _selectionStart && row < _selectionStart + _selectionLength;
        }

        public bool Visible(int row)
        {
            // Inclusive upper bound, so FullyVisibleRows + 1 rows count as visible: PageStart 10
            // with 18 fully visible rows gives rows 10 to 28.
            return row >= PageStart && row <= PageStart + FullyVisibleRows;
        }

        public int Normalize(int index)
        {
            // An empty transform (Count 0) yields 0, because Min(-1, index) is then raised to 0.
            return Transform == null ? 0 : Math.Max(0, Math.Min(Transform.Count - 1, index));
        }

        public int VScroll
        {
            get { return _vscroll; }
            set
            {
                // Only a real change reloads the page. The selection is re-found by hash only when
                // it is not pinned.
                if (_vscroll != value)
                {
                    _vscroll = value;
                    RetreivePageItems(!SelectionPin, true, false);
                } // if
            } // set
        }

        public void Reset()
        {
            // TotalRows is cleared first so the SelectionLength cap below uses the emptied count,
            // and the VScroll change triggers a page reload.
            TotalRows = 0;
            VScroll = 0;
            SelectionStart = -1;
            SelectionLength = 0;
        } // Reset

        /// <summary>
        /// Grows both buffers to the next multiple of 5 above count: 51 gives 55, and 55 gives 60.
        /// The buffers never shrink.
        /// </summary>
        private void EnsurePageKeys(int count)
        {
            if (count > PageItems.Length)
            {
                // Reserve some extra portion of space for scroll purposes
                int capacity = (count / 5 + 1) * 5;

                Array.Resize(ref PageItems, capacity);
                Array.Resize(ref PaintedItems, capacity);
            } // if
        }

        /// <summary>
        /// Loads PageRows + 1 rows starting at VScroll into PageItems and clears the slots past
        /// LoadedPageRows. Without a lock it retries up to 5 times, sleeping 5 ms between tries,
        /// and stops early once rows arrive or the window reaches the end of the transform. With a
        /// lock a single read is made. It returns the number of rows loaded, or 0 when there is no
        /// Transform.
        /// </summary>
        public int RetreivePageItems(bool helpSelection, bool lockTransform, bool checkVersion)
        {
            if (Transform == null)
                return 0;

            // The version is read before reloading. When checkVersion is set and nothing has
            // bumped the version since the last page load, the cached rows are kept.
            var ver = Version;
            if (checkVersion && ver == PageVersion)
                return LoadedPageRows;

            // To be sure
            EnsurePageKeys(PageRows + 1);

            using (var locked = lockTransform ? LogDataStoreTransform.LockView(LockMode.Read, 5, false) : null)
            {
                PageStart = _vscroll;
                // The extra row covers a partially visible row at the bottom.
                var need = PageRows + 1;

                // Try up to 5 times
                for (var iter = 0; iter < 5; iter++)
                {
                    LoadedPageRows = Transform.LockedRetrieveRange(_vscroll, need, PageItems, null);
                    if (locked != null)
                        break;

                    if (LoadedPageRows > 0)
                        break;

                    if (_vscroll + need >= Transform.Count)
                        break;

                    ProfilingPerformance.Sleep(5, true);
                } // for iter
            } // using

            // Reset stale pages
            if (LoadedPageRows <= PageItems.Length)
                Array.Clear(PageItems, LoadedPageRows, PageItems.Length - LoadedPageRows);

            // Local selection helper - restore selection positions on the page if filtered out somewhere
            if (helpSelection && LoadedPageRows > 0 && !SelectionPin)
            {
                // Try to position to all selection pins
                var h = SelectionStartGuid;
                if (h != Guid.Empty)
                {
                    // Searches only the loaded rows. On a match the field is written directly with
                    // the row's new absolute index, which bypasses the setter's clamping and hash
                    // lookup.
                    var f = Array.FindIndex(PageItems, 0, LoadedPageRows, p => p.DataHash == SelectionStartGuid);
                    if (f >= 0)
                        _selectionStart = _vscroll + f;
                } // if
            } // if

            // The hash is an order-insensitive sum. A changed page issues a new shared version;
            // otherwise PageVersion is set to the version read at the start.
            var nhash = CalcHash(PageItems, LoadedPageRows);
            if (_loadedPageHash != nhash)
            {
                _loadedPageHash = nhash;
                ver = _version.Next();
            } // if

            _pageVersion.Value = ver;

            return LoadedPageRows;
        } // RetreivePageItems

        /// <summary>
        /// Expects every slot below count to be filled, as it is after a load.
        /// </summary>
        private static int CalcHash(LogData[] li, int count)
        {
            var ret = 0;

            for (var i = 0; i < count; i++)
                ret += li[i].DataHash.GetHashCode();

            return ret;
        } // CalcHash

        public void Unselect()
        {
            // The field is written directly because the SelectionStart setter would clamp -1 to 0.
            // Clearing the hash stops RetreivePageItems from restoring the selection.
            _selectionStart = -1;
            SelectionLength = 0;

            PageStart = 0;
            SelectionStartGuid = Guid.Empty;
        } // Unselect

        /// <summary>
        /// Returns the widest measured text plus 4 for one cell over the page's PageRows slots,
        /// skipping empty slots; an empty page gives 0.
        /// </summary>
        public double ColumnAdvise(Graphics g, Font f, int cell)
        {
            var ret = 0d;

            for (var i = 0; i < PageRows; i++)
            {
                LogData d = PageItems[i];
                if (d != null)
                {
                    string text = LogGridViewPaint.GetCell(d, cell);

                    var size = TextRenderer.MeasureText(g, text, f);

                    ret = Math.Max(ret, size.Width + 4);
                } // if
            } // for

            return ret;
        } // ColumnAdvise

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AppliesToSearch(LogData data)
        {
            var sp = SearchParams;

            // Always false when no search is set.
            return sp != null && sp.IsApplicable(data);
        } // AppliesToSearch

        #region Shared Order Version

        /// <summary>
        /// Shared across all instances; Next in NextVersion and RetreivePageItems increases it.
        /// </summary>
        public static long Version
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _version.Value; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            set { _version.Value = value; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static bool IsNewerVersion(long version)
        {
            // True when some page load or caller has issued a version after the given one.
            return _version.Value > version;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static long NextVersion()
        {
            return _version.Next();
        }
        #endregion Shared Order Version

        #region Shared Page Version
        /// <summary>
        /// Version of the last page loaded by any instance; compared with Version to skip reloads.
        /// </summary>
        public static long PageVersion
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get { return _pageVersion.Value; }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            set { _pageVersion.Value = value; }
        } // PageVersion
        #endregion

        #region Helpers

        /// <summary>
        ///     Note that all scroll positions are unaligned on lower layers...
        /// </summary>
        public class PinSnapshot : IDisposable
        {
            private readonly LogGridViewPanel _panel;
            private readonly int _sel, _top;

            /// <summary>
            /// Records the page start and selection index at scope entry.
            /// </summary>
            public PinSnapshot(LogGridViewPanel panel)
            {
                _panel = panel;
                _top = panel.View.PageStart;
                _sel = panel.View.SelectionStart;
            } // PinSnapshot

            /// <summary>
            /// Puts the selection back at the same index (not necessarily the same row) and
            /// re-reads its hash. It then reloads the page with checkVersion and no extra lock, and
            /// shows the vertical scrollbar if the view is scrolled but the bar is hidden.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (_sel >= 0)
                    {
                        _panel.View.SelectionStart = _sel;
                        _panel.View.SelectionStartGuid = _panel.View.Transform.RetrieveHash(_sel);
                    } // if
                }
                finally
                {
                    // This is using the current scroll set in case if user scrolled the content
                    _panel.View.RetreivePageItems(false, false, true);

                    if (_panel.View.VScroll != 0 && !_panel.VerticalScroll.Visible)
                        _panel.VerticalScroll.Visible = true;
                } // finally
            } // Dispose
        } // PinSnapshot

        /// <summary>
        /// Used to keep the top selection/page plus or minus an offset
        /// </summary>
        public class PageOffsetSnapshot : IDisposable
        {
            private readonly int _wait;
            private readonly int _offsel;
            private readonly LogGridViewPanel _panel;
            private readonly bool _vsel;

            private IDisposable _locked;
            private int _offset;

            public Guid PageTopGuid;

            /// <summary>
            /// When wait &gt; 0 a read lock is taken and held until Dispose; Redim passes -1, so no
            /// lock is taken.
            /// </summary>
            public PageOffsetSnapshot(LogGridViewPanel panel, int wait)
            {
                _locked = wait > 0 ? LogDataStoreTransform.LockView(LockMode.Read, wait, true) : null;
                _panel = panel;
                _wait = wait;

                // Hash for the first visible row at the beginning lock
                // If hash is not in the set at earlier lock level, try to restore
                // scroll to the backup position
                PageTopGuid = TopGuid(panel);
                _offsel = _panel.View.SelectionOffset;
                _vsel = panel.View.HaveSelection;
            } // PageOffsetSnapshot

            public void Dispose()
            {
                // When neither the top row nor the selection had a hash there is nothing to
                // restore, so the lock is released and no reload happens.
                if (PageTopGuid == Guid.Empty && _panel.View.SelectionStartGuid == Guid.Empty)
                {
                    LogDataStoreTransform.UnlockView(ref _locked);
                    return;
                } // if

                // Relocks for up to 100 when the constructor waited. The later reload locks by
                // itself only when no relock is held and wait is not negative.
                using (var relocked = _wait > 0 ? LogDataStoreTransform.LockView(_locked, LockMode.Read, true, 100) : null)
                {
                    try
                    {
                        // Prefers the old top row's new index. If that row is gone, it uses the
                        // selection's new index minus its old offset, so the selection keeps its
                        // screen line: offset 3 with the selection now at 120 gives top 117.
                        var top = TopScroll(_panel, PageTopGuid);
                        if (top < 0 && _vsel)
                        {
                            top = TopScroll(_panel, _panel.View.SelectionStartGuid);
                            if (top >= 0)
                                top -= _offsel;
                        } // if
                        if (top >= 0)
                        {
                            // If the position was successfully preserved, just return scroll setting which
                            // will be restored by the finally clause
                            _panel.ScrollTo(_panel.View.Normalize(top + _offset), true, true);
                            // Any extra shift from Offset is added before clamping.
                            _panel.InvalidateClient();
                        } // if
                    }
                    finally
                    {
                        // This is using the current scroll set in case if user scrolled the content
                        _panel.View.RetreivePageItems(false, relocked == null && _wait >= 0, true);
                    } // finally
                } // using
            } // Dispose

            /// <summary>
            /// Accumulates a shift that Dispose adds to the restored top row.
            /// </summary>
            public void Offset(int add)
            {
                _offset += add;
            } // Offset

            public static Guid TopGuid(LogGridViewPanel panel)
            {
                // Prefers the painted top row and falls back to the loaded one.
                var ret = panel.View.PaintedItems[0] ?? panel.View.PageItems[0];

                return ret == null ? Guid.Empty : ret.DataHash;
            } // TopGuid

            public static int TopIndex(LogGridViewPanel panel, Guid top)
            {
                var ret = top != Guid.Empty ? panel.View.Transform.DataHashToIndex(top) : -1;

                return ret;
            } // TopIndex

            public static int TopScroll(LogGridViewPanel panel, Guid top)
            {
                var ret = TopIndex(panel, top);

                // -1 when the hash is empty, not found, or beyond TotalRows.
                return ret < 0 || ret >= panel.View.TotalRows ? -1 : ret;
            } // TopScroll
        } // PageOffsetSnapshot

        /// <summary>
        /// Used to keep the top selection/page plus or minus an offset
        /// </summary>
        public class SelectOffsetSnapshot : IDisposable
        {
            private readonly int _offsel;
            private readonly LogGridViewPanel _panel;
            private readonly bool _vsel;
            private readonly int _wait;
            private readonly Guid _pageTopGuid;
            private readonly IDisposable _locked;

            private int _offset;

            /// <summary>
            /// Like PageOffsetSnapshot, but the selection only counts when it lies on the current
            /// page, with an offset from 0 to PageRows - 1.
            /// </summary>
            public SelectOffsetSnapshot(LogGridViewPanel panel, int wait)
            {
                _locked = wait > 0 ? LogDataStoreTransform.LockView(LockMode.Read, wait, true) : null;
                _panel = panel;
                _wait = wait;

                // Hash for the first visible row at the beginning lock
                // If hash is not in the set at earlier lock level, try to restore
                // scroll to the backup position
                _pageTopGuid = TopGuid(panel);
                _offsel = _panel.View.SelectionOffset;
                _vsel = panel.View.HaveSelection && _offsel >= 0 && _offsel < panel.View.PageRows;
            } // SelectOffsetSnapshot

            public void Dispose()
            {
                // Unlike PageOffsetSnapshot this always runs, and it relocks with the
                // constructor's wait instead of a fixed 100.
                using (var relocked = _wait > 0 ? LogDataStoreTransform.LockView(_locked, LockMode.Read, true, _wait) : null)
                {
                    try
                    {
                        var top = -1;

                        // Prio attempt: keep selection on absolute line w/o selection pin!
                        if (_vsel && _offset == 0)
                        {
                            // First choice, used only when no extra offset was added: keep the
                            // selected row on the same screen line by placing the top at its new
                            // index minus its old offset.
                            top = _panel.View.Transform.DataHashToIndex(_panel.View.SelectionStartGuid);
                            if (top >= 0)
                                top = _panel.View.Normalize(top - _offsel);
                        } // if

                        // Prio attempt: try to preserve top visible position
                        if (top < 0)
                        {
                            // Fallbacks in order: the old top row, then the selection's row. If
                            // neither is found and the transform is completed, scrolling goes to
                            // row 0.
                            top = TopScroll(_panel, _pageTopGuid);
                            if (top < 0 && _vsel)
                            {
                                top = TopScroll(_panel, _panel.View.SelectionStartGuid);
                                if (top >= 0)
                                    top = _panel.View.Normalize(top - _offsel);
                                else if (_panel.View.Transform.Completed)
                                    top = 0; // Just go to the top when the transform is completed w/o filters..
                            } // if
                        } // if
                        
                        if (top >= 0)
                        {
                            // If the position was successfully preserved, just return scroll setting which
                            // will be restored by the finally clause
                            _panel.ScrollTo(_panel.View.Normalize(top + _offset), true, true);
                            _panel.InvalidateClient();
                        } // if
                    }
                    finally
                    {
                        // This is using the current scroll set in case if user scrolled the content
                        _panel.View.RetreivePageItems(false, relocked == null && _wait >= 0, true);
                    } // finally
                } // using
            } // Dispose

            public void Offset(int add)
            {
                _offset += add;
            } // Offset

            public static Guid TopGuid(LogGridViewPanel panel)
            {
                var ret = panel.View.PaintedItems[0] ?? panel.View.PageItems[0];

                return ret == null ? Guid.Empty : ret.DataHash;
            } // TopGuid

            public static int TopIndex(LogGridViewPanel panel, Guid top)
            {
                var ret = top != Guid.Empty ? panel.View.Transform.DataHashToIndex(top) : -1;

                return ret;
            } // TopIndex

            public static int TopScroll(LogGridViewPanel panel, Guid top)
            {
                var ret = TopIndex(panel, top);

                return ret < 0 || ret >= panel.View.TotalRows ? -1 : ret;
            } // TopScroll
        } // SelectOffsetSnapshot

        /// <summary>
        /// Single-row selection scope. The caller sets AbsoluteRow or SelectedGuid, and optionally
        /// SelectedRow, while the scope is open; Dispose selects that one row and scrolls to it.
        /// </summary>
        public class PageSingleSelectSnapshot : IDisposable
        {
            private readonly LogGridViewPanel _panel;
            private readonly int _wait;

            private IDisposable _locked;

            public Guid SelectedGuid;
            public int AbsoluteRow = Int32.MinValue;
            public int SelectedRow = -1;

            /// <summary>
            /// wait1 is the timeout for the lock taken here; wait2 is the relock timeout used in
            /// Dispose.
            /// </summary>
            public PageSingleSelectSnapshot(LogGridViewPanel panel, int wait1, int wait2)
            {
                _panel = panel;

                _wait = wait2;

                _locked = wait1 > 0 ? LogDataStoreTransform.LockView(LockMode.Read, wait1, true) : null;
            } // ctor
            public void Dispose()
            {
                // Nothing was set, so the lock is released and the view is left as is.
                if (AbsoluteRow == Int32.MinValue && SelectedGuid == Guid.Empty)
                {
                    LogDataStoreTransform.UnlockView(ref _locked);

                    return;
                } // if

                // When wait2 is not positive, the using disposes the original lock. AbsoluteRow
                // takes priority over SelectedGuid.
                using (_wait > 0 ? LogDataStoreTransform.LockView(_locked, LockMode.Read, true, _wait) : _locked)
                {
                    var index = AbsoluteRow != Int32.MinValue ? _panel.View.Normalize(AbsoluteRow) : _panel.View.Transform.DataHashToIndex(SelectedGuid);

                    // Length is written through the field so that the setter's cap, computed from
                    // the old start, does not apply.
                    _panel.View._selectionLength = 1;
                    _panel.View.SelectionStart = index;
                    // If no explicit Y position is given, place the selection into center of visible lines...
                    var offset = SelectedRow >= 0 ? Math.Max(0, index - SelectedRow) : index - _panel.View.PageRows / 2;
                    // With SelectedRow the row lands on that screen line: index 200 and
                    // SelectedRow 5 give top 195. Without it the row is centered: PageRows 30
                    // gives 185. Normalize clamps negative tops to 0.
                    _panel.ScrollTo(_panel.View.Normalize(offset), true, true);

                    _panel.InvalidateClient();
                } // using
            } // Dispose
        } // PageSingleSelectSnapshot
        #endregion Helpers
    } // LogGridViewData
} // Brareza.LogViewer.UI.Controls
