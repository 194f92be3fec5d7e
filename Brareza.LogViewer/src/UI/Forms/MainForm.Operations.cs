using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.DebugLog;
using Brareza.LogViewer.Feeds;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Forms
{
    public partial class MainForm : DialogBase
    {
        private volatile bool _previewPending;

        #region Instance and stores

        public static MainForm Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        public static LogDataStoreTransform Transform
        {
            get { return DataStore; }
        }

        public static MemoryStore MemoryStore
        {
            get { return DataStore == null ? null : DataStore.InnerStore as MemoryStore; }
        }

        public static int MaxThreads
        {
            get { return LogMonitor.MaxThreads; }
            set { LogMonitor.MaxThreads = value; }
        }

        public static int MaxEntries
        {
            get { return MemoryStore.MaxCount; }
            set { MemoryStore.MaxCount = value; }
        }

        public PriorityFilter PriorityFilter
        {
            get { return DataStore.PriorityFilter; }
            set
            {
                DataStore.PriorityFilter = value;
                LogChanged = true;
            }
        }

        private string Inclusions
        {
            get { return DataStore.Filters.Serialize(EFilterMode.Include); }
        }

        private string Exclusions
        {
            get { return DataStore.Filters.Serialize(EFilterMode.Exclude); }
        }

        /// <summary>
        /// Builds the stores and the monitor before the settings load: directories on the command
        /// line become the (locked) watch list, files are imported.
        /// </summary>
        private void Start(string[] args)
        {
            DataStore = new LogDataStoreTransform(new MemoryStore(GetRecommendedMaxEntries()));
            DataStore.DataInserted += DataStoreDataInsertedHandler;
            DataStore.DataFiltered += DataStoreDataFilteredHandler;
            gridLog.View.Transform = DataStore;
            gridLog.View.Bookmarks.Comparer = DataStore.KeyComparer;
            gridLog.Reset(false);
            gridLog.SearchParams = SearchParams;
            logOverview.ViewData = gridLog.View;
            logOverview.Overview = DataStore.Overview;

            var folders = new List<WatchedFoldersManager.WatchedFolderEntry>();
            var files = new List<string>();
            foreach (string arg in args ?? new string[0])
            {
                if (Directory.Exists(arg))
                    folders.Add(new WatchedFoldersManager.WatchedFolderEntry(Path.GetFullPath(arg), true));
                else if (File.Exists(arg))
                    files.Add(Path.GetFullPath(arg));
            }
            LogMonitor.Initialize(DataStore, folders.Count > 0 ? folders : WatchFoldersForm.WatchedFolders());
            LogMonitor.WatchList.Locked = folders.Count > 0;
            LogMonitor.Progress += OnMonitorProgress;
            LogMonitor.CapacityAlert += OnCapacityAlert;

            RunVitality();
            bgSearch.RunWorkerAsync();
            refreshTimer.Enabled = true;

            if (files.Count > 0)
            {
                InExternalView = true;
                LogMonitor.ImportFilesAndFolders(files);
            }
            if (folders.Count > 0 || files.Count == 0)
                StartLogging();
        }

        #endregion

        #region Monitor

        public void StartLogging()
        {
            try
            {
                // Leaving an imported (external) view starts over from the watched folders.
                if (InExternalView)
                {
                    InExternalView = false;
                    Clear(EClear.Full);
                }
                LogMonitor.Start();
                DebugMonitor.Start(CaptureDebug);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                UpdateButtons();
            }
        }

        public void StopLogging(bool waitForQueueDrain)
        {
            try
            {
                LogMonitor.Stop();
                DebugMonitor.Stop(waitForQueueDrain);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// Store drops the entries (and bookmarks), Scan cancels the pending parsing, Files forgets
        /// what was read from each file so that it is read again.
        /// </summary>
        public void Clear(EClear flags)
        {
            if (flags.IsFiles())
                LogMonitor.Clear(EMon.FullSilent);
            else if (flags.IsScan())
                LogMonitor.Clear(EMon.Version | EMon.ThreadPool);

            if (flags.IsStore())
            {
                using (LogDataStoreTransform.Lock())
                {
                    DataStore.Clear();
                    gridLog.View.Bookmarks.Clear();
                }
                _notifyDataHash = Guid.Empty;
                LogChanged = true;
                UiInvoke(new Action(AfterClear));
            }
        }

        private void AfterClear()
        {
            gridLog.Reset(true);
            logOverview.Clear();
            PreviewSelection(false);
            UpdateStatus();
        }

        /// <summary>
        /// Empties the view and shows only what the files gain from now on.
        /// </summary>
        private void ClearLog()
        {
            try
            {
                Clear(EClear.Store);
                LogMonitor.Clear(EMon.Ui | EMon.Process);
                lblClearTime.Text = LogMonitor.MinTime.ToString("T");
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                UpdateButtons();
            }
        }

        private void OnMonitorProgress(LogMonitorEventArgs e)
        {
            _lastMonitorEvent.From(e.Type, e.LogFile);
            if (_lastMonitorEvent.MajorAction)
            {
                RefreshGrid(false);
                UpdateButtons();
            }
        }

        private bool OnCapacityAlert(long size, long predictedRows)
        {
            string text = StringOps.Format("The watched logs ({0}) hold about {1} entries, over the limit of {2}. Load them anyway?",
                FormatOps.FormatMemorySize(size), FormatOps.FormatLargeNumber(predictedRows, 0), MaxEntries.FormatLargeNumber());
            return (bool)Invoke(new Func<bool>(() => MessageBox.Show(this, text, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes));
        }

        private void DataStoreDataFilteredHandler(ILogDataStore sender, int ver, int index)
        {
            LogChanged = true;
        }

        #endregion

        #region Refresh

        private void Tick(bool force)
        {
            if (_tickActive || !WindowCreated || DataStore == null)
                return;
            long now = DateTime.UtcNow.Ticks;
            if (!force && now - _lastTick < _tickThrottle)
                return;
            _tickActive = true;
            _lastTick = now;
            try
            {
                if (force || LogChanged || _gridUpdateChecker.IsReady())
                {
                    UpdateGridVersion.Value = LogGridViewData.Version;
                    gridLog.Redim(true);
                    UpdateStatus();
                }
                else if (_updateOverallStatusTimer.IsReady())
                {
                    UpdateStatus();
                }

                panelLoadingFile.Text = LogMonitor.InImport || LogMonitor.InMajorUpdate ? "L" : !DataStore.Completed ? "T" : LogMonitor.IsActive ? "M" : "*";

                if (_previewPending && now - _lastPreview > _tickThrottle)
                    PreviewSelection(true);

                if (NotifyPriorityActive && _updateNotifyIcon.IsReady())
                    notifyIcon.Icon = _notifyIconCycle.Cycle(true) ?? notifyIcon.Icon;
            }
            catch (Exception ex)
            {
                ShowExternal(ex);
            }
            finally
            {
                _tickActive = false;
            }
        }

        private void RefreshGrid(bool force)
        {
            LogChanged = true;
            Tick(true);
            if (force)
                gridLog.InvalidateClient();
        }

        private void UpdateVitalityVisuals()
        {
            panelVitality.Text = VitalityOps.VitalityValues.VitalityText ?? string.Empty;
            panelVitality.Value = Math.Min(100, VitalityOps.VitalityValues.CpuUsage);
            panelVitality.BarColor = ColorOps.PctLightColor(panelVitality.Value);
            panelVitality.ToolTipText = LogMonitor.ToString(new StringBuilder(256)).ToString();
        }

        public override void UpdateButtons()
        {
            if (DataStore == null)
                return;
            bool active = LogMonitor.IsActive;
            btnStart.Enabled = mnuStart.Enabled = !active;
            btnStop.Enabled = mnuStop.Enabled = active;
            btnPin.Checked = SelectionPin;
            PriorityFilter p = PriorityFilter;
            chkErr.Checked = (p & PriorityFilter.Errors) != 0;
            chkWarn.Checked = (p & PriorityFilter.Warnings) != 0;
            chkInfo.Checked = (p & PriorityFilter.Informational) != 0;
            chkTrace.Checked = (p & PriorityFilter.Trace) != 0;
            chkVerbose.Checked = (p & PriorityFilter.Verbose) != 0;
            chkDebug.Checked = (p & PriorityFilter.Debug) != 0;
            btnRecent.Checked = mnuRecent.Checked = RegistrySettings.MonitorRecentFiles;
            mnuDebugConsole.Checked = DBSupport.DebugConsole != null && !DBSupport.DebugConsole.IsDisposed && DBSupport.DebugConsole.Visible;
            lblClearTime.Visible = LogMonitor.MinTime != DateTime.MinValue;
        }

        public void ScheduleUpdateButtons()
        {
            AsyncInvoke(_ubi ?? (_ubi = UpdateButtons));
        }

        private void UpdateRecentDays()
        {
            bool on = RegistrySettings.MonitorRecentFiles;
            int days = on ? MonitoredSettings.RecentDaysLimit : 0;
            int files = on ? MonitoredSettings.RecentFileLimit : 0;
            mnuRecentDays1.Checked = days == 1;
            mnuRecentDays2.Checked = days == 2;
            mnuRecentDays3.Checked = days == 3;
            mnuRecentDays7.Checked = days == 7;
            mnuRecentDays14.Checked = days == 14;
            mnuRecentDays30.Checked = days == 30;
            mnuRecentDaysAll.Checked = days == 10000;
            mnuRecentFiles10.Checked = days <= 0 && files == 10;
            btnRecentEx.ToolTipText = days > 0 ? StringOps.Format("Recent {0} days", days) : files > 0 ? StringOps.Format("Recent {0} files", files) : "All files";
        }

        private void ChangeLogFontHeight(float size, bool initial)
        {
            size = Math.Max(6f, Math.Min(32f, size));
            if (!initial && Math.Abs(gridLog.Font.Size - size) < 0.01f)
                return;
            gridLog.Font = new Font(gridLog.Font.FontFamily, size);
            gridLog.InvalidateClient();
        }

        #endregion

        #region Balloons

        public static void ShowBalloonTip(string text)
        {
            ShowBalloon(text, ToolTipIcon.Info);
        }

        public static void ShowBalloonWarning(string text)
        {
            ShowBalloon(text, ToolTipIcon.Warning);
        }

        public static void ShowBalloonError(string text)
        {
            ShowBalloon(text, ToolTipIcon.Error);
        }

        /// <summary>
        /// Traced always; shown from the tray icon of the main window when it exists.
        /// </summary>
        private static void ShowBalloon(string text, ToolTipIcon icon)
        {
            ShowExternal(text);
            MainForm f = Instance;
            if (f == null || f.IsDisposed)
                return;
            f.AsyncInvoke(new Action(() =>
            {
                try
                {
                    f.notifyIcon.Visible = true;
                    f.notifyIcon.ShowBalloonTip(5000, f.Text, text, icon);
                }
                catch (Exception ex)
                {
                    ShowExternal(ex.Message);
                }
            }));
        }

        public static void ShowNonAdminWarning(string feature)
        {
            ShowBalloonWarning(feature + " requires Log Viewer to run as administrator.");
        }

        #endregion

        #region Search

        internal Guid Search(SearchReplaceParams p, int version)
        {
            LogDataStoreTransform t = Transform;
            int step = p.IsUp ? -1 : 1;
            int count = t.Count;
            int i = gridLog.View.SelectionStart + step;
            for (int n = 0; i >= 0 && i < count; i += step, n++)
            {
                if (!IsCurrentSearch(version))
                    return Guid.Empty;
                if (n % 10000 == 9999)
                    bgSearch.ReportProgress((int)(n * 100L / count));
                LogData data = t.Retrieve(i);
                if (data != null && (p.Severity == 0 || (data.Priority & p.Severity) != 0) && p.IsApplicable(data))
                    return data.DataHash;
            }
            return Guid.Empty;
        }

        internal bool IsCurrentSearch(int version)
        {
            return version == CurrentSearchVersion;
        }

        private void PrepareSearchParams(bool recreate)
        {
            string text = edFind.Text;
            SearchParams.Reset(recreate);
            SearchParams.IsCase = chkCase.Checked;
            SearchParams.IsRegex = chkRegex.Checked;
            SearchParams.IsFilter = chkFilterFind.Checked;
            SearchParams.Value = string.IsNullOrEmpty(text) ? null : text;
            gridLog.SearchParams = SearchParams;
        }

        private void PrepareAndFind(bool forward)
        {
            try
            {
                PrepareSearchParams(true);
                if (SearchParams.Text == null)
                    return;
                MruComboBox.AddMru(edFind);
                SearchReplaceParams p = SearchParams.Backup();
                p.IsUp = !forward;
                var req = new SearchRequest { Params = p, Version = ++CurrentSearchVersion };
                lock (SearchRequests)
                    SearchRequests.Push(req);
                SearchRequestEvent.Set();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void OnFindEnter(int selectionStart)
        {
            PrepareAndFind(!IsShiftDown);
        }

        public void SetSearch(string text, bool caseSensitive, bool regex)
        {
            edFind.Text = text;
            chkCase.Checked = caseSensitive;
            chkRegex.Checked = regex;
            PrepareAndFind(true);
        }

        private void Next(PriorityFilter filter)
        {
            FindPriority(filter, 1);
        }

        private void Prev(PriorityFilter filter)
        {
            FindPriority(filter, -1);
        }

        private void FindPriority(PriorityFilter filter, int step)
        {
            try
            {
                int found = -1;
                using (LogDataStoreTransform.LockView(LockMode.Read))
                {
                    for (int i = gridLog.View.SelectionStart + step, n = Transform.Count; i >= 0 && i < n; i += step)
                    {
                        LogData data = Transform.Retrieve(i);
                        if (data != null && (data.Priority & (int)filter) != 0)
                        {
                            found = i;
                            break;
                        }
                    }
                }
                if (found >= 0)
                    CenterPosition(found, ECenterGrid.All);
                else
                    ShowBalloonTip("No more entries: " + filter);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void CenterPosition(int index, ECenterGrid flags)
        {
            if (index < 0)
                return;
            if ((flags & ECenterGrid.FreePins) != 0)
                SelectionPin = false;
            gridLog.Redim(false);
            gridLog.SelectRows(index, 1, true);
            if ((flags & ECenterGrid.Focus) != 0)
                gridLog.Focus();
            if ((flags & ECenterGrid.ForceRedraw) != 0)
                gridLog.InvalidateClient();
            if ((flags & ECenterGrid.SelRow) != 0)
                PreviewSelection(true);
            UpdateButtons();
        }

        #endregion

        #region Filters

        private LogData SelectedEntry()
        {
            return gridLog.View.HaveSelection ? Transform.Retrieve(gridLog.View.SelectionStart) : null;
        }

        /// <summary>
        /// A temporary filter on a field of the selected entry: SRC, MOD, PIN (process), PID, TID,
        /// or PIDTID for both ids at once.
        /// </summary>
        private void SetupSmartFilter(string field)
        {
            try
            {
                LogData data = SelectedEntry();
                if (data == null)
                {
                    ShowBalloonWarning("Select an entry first.");
                    return;
                }
                var pid = new LogFilter("$PID=" + data.ProcessId, EFilterMode.Include);
                var tid = new LogFilter("$TID=" + data.ThreadId, EFilterMode.Include);
                LogFilter filter;
                switch (field)
                {
                    case "SRC": filter = new LogFilter("$SRC=" + data.Source, EFilterMode.Include); break;
                    case "MOD": filter = new LogFilter("$MOD=" + data.Module, EFilterMode.Include); break;
                    case "PIN": filter = new LogFilter("$PIN=" + data.ProcessName, EFilterMode.Include); break;
                    case "PID": filter = pid; break;
                    case "TID": filter = tid; break;
                    default: filter = new LogFilter(EFilterMode.Include, EFilterField.AND, new[] { pid, tid }); break;
                }
                SetTempFilters(new[] { filter });
                edQuickFilter.Text = filter.SmartText.Trim();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                RefreshGrid(false);
                UpdateStatus();
            }
        }

        /// <summary>
        /// The permanent include and exclude filters, one per line, in the filter syntax.
        /// </summary>
        private void EditFilters()
        {
            LogFilterPair current = InToolbarFiltering ? null : DataStore.Filters;
            using (var form = new Form { Text = "Filters", Size = new Size(520, 420), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, ShowInTaskbar = false })
            {
                var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5 };
                var inc = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, Text = ToLines(current.Serialize(EFilterMode.Include)) };
                var exc = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, Text = ToLines(current.Serialize(EFilterMode.Exclude)) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
                layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
                layout.Controls.Add(new Label { Text = "Include (one filter a line, e.g. text, $SRC=name, $PID=42):", AutoSize = true });
                layout.Controls.Add(inc);
                layout.Controls.Add(new Label { Text = "Exclude:", AutoSize = true });
                layout.Controls.Add(exc);
                layout.Controls.Add(ok);
                form.Controls.Add(layout);
                form.AcceptButton = ok;
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
                var p = new LogFilterPair(inc.Text.Replace("\r\n", ";").Replace("\n", ";"), exc.Text.Replace("\r\n", ";").Replace("\n", ";"));
                InToolbarFiltering = false;
                edQuickFilter.BackColor = SystemColors.Window;
                DataStore.Filters = p.IsEmpty ? null : p;
            }
        }

        private static string ToLines(string filters)
        {
            return string.Join(Environment.NewLine, (filters ?? string.Empty).Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0));
        }

        #endregion

        #region Preview

        private void SchedulePreview()
        {
            if (DateTime.UtcNow.Ticks - _lastPreview > _tickThrottle)
                PreviewSelection(true);
            else
                _previewPending = true;
        }

        public static void ResetPreviewDelay()
        {
            _lastPreview = 0;
        }

        public void PreviewSelection(bool select)
        {
            _previewPending = false;
            _lastPreview = DateTime.UtcNow.Ticks;
            LogData data = SelectedEntry();
            if (data == null)
            {
                SelectionHash = Guid.Empty;
                entryLabel.Text = string.Empty;
                txtPreview.Text = string.Empty;
                return;
            }
            if (!select && data.DataHash == SelectionHash)
                return;
            SelectionHash = data.DataHash;
            entryLabel.Text = StringOps.Format("{0}  [{1}]  {2} ({3}:{4})  {5} / {6}", LogGridViewPaint.GetCell(data, 0), (PriorityFilter)data.Priority,
                data.ProcessName, data.ProcessId, data.ThreadId, data.Module, data.Source);

            string text = data.Description ?? string.Empty;
            if (RemoveHelpLinks)
            {
                int start = text.IndexOf(CedUrlStart, StringComparison.Ordinal);
                int end = start < 0 ? -1 : text.IndexOf(CedUrlEnd, start, StringComparison.Ordinal);
                if (end > start)
                    text = text.Remove(start, end + CedUrlEnd.Length - start);
            }
            if (text.Length > PreviewLimit)
                text = text.Substring(0, PreviewLimit) + "\n...";
            txtPreview.Text = text;
            txtPreview.ForeColor = MainColor;
            txtPreview.BackColor = BackgroundColor;
            if (btnHightPreview.Checked && SearchParams.Text != null)
                HighlightPreview(text);
        }

        private void HighlightPreview(string text)
        {
            IEnumerable<KeyValuePair<int, int>> found;
            if (SearchParams.IsRegex && SearchParams.Regex != null)
                found = SearchParams.Regex.Matches(text).Cast<Match>().Select(m => new KeyValuePair<int, int>(m.Index, m.Length));
            else
                found = Occurrences(text, SearchParams.Text, SearchParams.StringOptions);
            foreach (var f in found)
            {
                txtPreview.Select(f.Key, f.Value);
                txtPreview.SelectionBackColor = Color.Yellow;
            }
            txtPreview.Select(0, 0);
        }

        private static IEnumerable<KeyValuePair<int, int>> Occurrences(string text, string find, StringComparison comparison)
        {
            for (int i = text.IndexOf(find, comparison); find.Length > 0 && i >= 0; i = text.IndexOf(find, i + find.Length, comparison))
                yield return new KeyValuePair<int, int>(i, find.Length);
        }

        public void UpdatePreviewTooltip(ICollection<Guid> resolved)
        {
            if (resolved != null && resolved.Contains(txtPreview.HoverGuid))
                AsyncInvoke(new Action(() => txtPreview.UpdateTooltip(true)));
        }

        #endregion

        #region Copy and export

        private IList<LogData> SelectedEntries(bool all)
        {
            using (LogDataStoreTransform.LockView(LockMode.Read))
                return all ? Transform.RetrieveRange(0, Transform.Count) : Transform.RetrieveRange(gridLog.View.SelectionStart, gridLog.View.SelectionLength);
        }

        /// <summary>copy: "csv" (tab separated text), "xml" (the log file format) or "rtf".</summary>
        private void CopySelection(string copy)
        {
            try
            {
                var collect = new CollectClipboardData { Type = copy, Result = new DataObject() };
                var sb = new StringBuilder(4096);
                foreach (LogData data in SelectedEntries(false))
                {
                    sb.Append(copy == "xml" ? FormatEvent(data) : FormatLine(data));
                    collect.Count++;
                }
                if (collect.Count == 0)
                    return;
                collect.Result.SetText(sb.ToString());
                if (copy == "rtf")
                    using (var rtb = new RichTextBox { Text = sb.ToString(), Font = gridLog.Font })
                        collect.Result.SetData(DataFormats.Rtf, rtb.Rtf);
                Clipboard.SetDataObject(collect.Result, true);
                ShowBalloonTip(StringOps.Format("Copied {0} entries ({1}).", collect.Count, copy));
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        internal static string FormatLine(LogData d)
        {
            return string.Join("\t", LogGridViewPaint.GetCell(d, 0), ((PriorityFilter)d.Priority).ToString(), d.ProcessName, d.ProcessId.ToString(),
                d.ThreadId.ToString(), d.Module, d.Source, QuoteOps.Quote(d.Description, QuoteType.AutoDouble)) + Environment.NewLine;
        }

        /// <summary>
        /// One entry in the format the project's event log writes, with the year kept in the date.
        /// </summary>
        internal static string FormatEvent(LogData d)
        {
            var sw = new StringWriter(CultureInfo.InvariantCulture);
            using (var xw = new XmlTextWriter(sw) { Formatting = Formatting.Indented, Indentation = 4 })
            {
                xw.WriteStartElement("event");
                xw.WriteAttributeString("date", d.Date.ToString(LogMonitor.DateTimeYearedFormats[0], CultureInfo.InvariantCulture));
                xw.WriteAttributeString("severity", d.Priority.ToString());
                xw.WriteAttributeString("hostName", d.HostName);
                xw.WriteAttributeString("source", d.Source);
                xw.WriteAttributeString("module", d.Module);
                xw.WriteAttributeString("process", d.ProcessName);
                xw.WriteAttributeString("pid", d.ProcessId.ToString());
                xw.WriteAttributeString("thread", d.ThreadId.ToString());
                xw.WriteAttributeString("tickCount", d.TickCount.ToString());
                xw.WriteCData((d.Description ?? string.Empty).Replace("]]>", "]]&gt;"));
                xw.WriteEndElement();
            }
            return sw + Environment.NewLine;
        }

        private void exportWorker(object state)
        {
            var req = (ExportRequest)state;
            try
            {
                int count = Export(SelectedEntries(!req.OnlySelection), req.FileName);
                ShowBalloonTip(StringOps.Format("Exported {0} entries to {1}", count, req.FileName));
            }
            catch (Exception ex)
            {
                ShowExternal("Export failed: ", ex);
            }
        }

        /// <summary>
        /// Writes the entries to fileName; a .zip gets one log file per source file, zipped.
        /// </summary>
        internal static int Export(IList<LogData> entries, string fileName)
        {
            bool zip = fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
            string folder = zip ? Path.Combine(Path.GetTempPath(), "LogViewerExport" + Guid.NewGuid().ToString("N")) : null;
            if (zip)
                Directory.CreateDirectory(folder);
            if (File.Exists(fileName))
                File.Delete(fileName);
            try
            {
                using (var cache = new LogExportFileCache(16))
                {
                    foreach (LogData d in entries)
                    {
                        string name = fileName;
                        if (zip)
                        {
                            name = Path.GetFileName(d.FileName.Replace('#', Path.DirectorySeparatorChar));
                            name = Path.Combine(folder, (string.IsNullOrEmpty(name) ? "export" : name) + (name.EndsWith(".log", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".log"));
                        }
                        cache.Get(name).Write(FormatEvent(d));
                    }
                }
                if (zip)
                    ZipOps.ZipFolders(null, null, fileName, new[] { folder }, false);
            }
            finally
            {
                if (zip)
                    Directory.Delete(folder, true);
            }
            return entries.Count;
        }

        #endregion

        #region Bookmarks

        private void ToggleBookmark()
        {
            LogData data = SelectedEntry();
            if (data == null)
                return;
            SortedLogDataContainer bookmarks = gridLog.View.Bookmarks;
            if (bookmarks.ContainsKey(data.DataHash))
                bookmarks.RemoveAt(bookmarks.IndexOf(data.DataHash));
            else
                bookmarks.Add(data);
            gridLog.InvalidateClient();
        }

        private void ClearBookmarks()
        {
            gridLog.View.Bookmarks.Clear();
            gridLog.InvalidateClient();
        }

        /// <summary>The first bookmark below the selection, else the first one.</summary>
        private void NextBookmark()
        {
            SortedLogDataContainer bookmarks = gridLog.View.Bookmarks;
            int selection = gridLog.View.SelectionStart, next = -1, first = -1;
            for (int i = 0; i < bookmarks.Count; i++)
            {
                int index = Transform.IndexOf(bookmarks.GetValue(i));
                if (index < 0)
                    continue;
                if (first < 0 || index < first)
                    first = index;
                if (index > selection && (next < 0 || index < next))
                    next = index;
            }
            CenterPosition(next >= 0 ? next : first, ECenterGrid.All);
        }

        #endregion

        #region Tray

        private void NotifyIconLinkTo()
        {
            Guid hash = _notifyDataHash;
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Show();
            try
            {
                BringWindowToTop(Handle);
                SetForegroundWindow(Handle);
            }
            catch (Exception)
            {
                // user32 exists on Windows only.
            }
            Activate();
            if (hash != Guid.Empty)
                CenterPosition(Transform.DataHashToIndex(hash), ECenterGrid.All);
        }

        #endregion

        #region Feeds

        private void ManageFeeds()
        {
            try
            {
                FeedsForm.EditFeeds(this, _feeds, _onFeedNewData, _onFeedError);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>Serves this machine's watched folders to remote viewers.</summary>
        private void StartFeed()
        {
            try
            {
                LogFeedSource source = LogFeedSource.Create();
                if (source.WatchList.Count == 0)
                    foreach (string folder in LogMonitor.WatchList.Get(true, true))
                        source.AddWatch(folder);
                new FeedSourceForm().Show(this);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private static void OnFeedNewData(LogFeed sender, byte[] data, string remoteHost, long positionSeed)
        {
            LogMonitor.ImportData(data, remoteHost, sender.Filter, positionSeed);
        }

        private static void OnFeedError(object sender, EventArgs e)
        {
            LogFeed feed = sender as LogFeed;
            if (feed != null)
                UiInvoke(_onFeedSyncError, feed);
        }

        private static void OnFeedSyncError(LogFeed feed)
        {
            ShowBalloonError("Feed " + feed.RemoteHostId + " failed: " + (feed.LastError != null ? feed.LastError.Message : "disconnected"));
        }

        #endregion
    }
}
