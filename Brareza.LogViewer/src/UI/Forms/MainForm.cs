/*
 * Main window of the log viewer: it declares the window's controls, three Win32 window-activation
 * imports, and handlers that turn toolbar, menu, grid and preview-pane events into calls on a
 * static log data store, the monitored-file settings and the grid view. Filter changes reach the
 * store through SetTempFilters or SetFilter. Sort changes go through Transform, and bookmarks are
 * resorted and the grid redrawn only when the sort actually changed. Inserted entries are checked
 * against NotifyPriorities and raise NotifyPriorityActive, which stays set until the window is
 * next activated. On close, a temporary data store is disposed and its database files are deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Properties;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;
using System.Security.Principal;
using System.IO;
using System.Management;
using System.Security.Permissions;
using Brareza.LogViewer.UI.Forms;
using Brareza.Common.Threading;

namespace Brareza.LogViewer.UI.Forms
{
	public partial class MainForm : DialogBase
	{
        #region Controls
        private IContainer components;
        private ToolStripStatusLabelWithBar countPanel;
        private Panel entryLabelPanel;
        private MenuedRichTextBox txtPreview;
        private ToolStripStatusLabel filtersPanel;
        private Label findLabel;
        private MruComboBox edFind;
        private LogGridCtl gridLog;
        private GroupBox groupJump;
        private UnleakedStatusStrip statusBar;
        private ToolStripStatusLabel statusPanel;
        private ToolStrip toolBar;
        private ToolStripButton btnColorize;
        private ToolStripButton btnClear;
        private ToolStripSeparator toolBarDivider2;
        private ToolStripSeparator toolBarDivider3;
        private ToolStripButton btnFilters;
        private ToolStripButton btnRecent;
        private ToolStripButton btnStart;
        private ToolStripButton btnStop;
        private ToolStripButton toolBarZoomOut;
        private OpenFileDialog openLogDialog;
        private PaintedSplitContainer splitViewPreview;
        private TableLayoutPanel layLow;
        private TableLayoutPanel layPreviewFilters;
        private TableLayoutPanel layPreviewHeaderBody;
        private TableLayoutPanel layFind;
        private LogOverviewCtl logOverview;
        private ToolStripButton btnPin;
        private ToolStripMenuItem ctxLogCopy;
        private ToolStripMenuItem ctxLogCopyXml;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem ctxLogViewXml;
        private ToolStripMenuItem ctxLogSmart;
        private ToolStripMenuItem ctxLogSmartSource;
        private ToolStripMenuItem ctxLogSmartModule;
        private ToolStripMenuItem ctxLogSmartTID;
        /// <summary>
        /// WinForms timer raised on the UI thread; each tick calls Tick(false).
        /// </summary>
        private System.Windows.Forms.Timer refreshTimer;
        private ContextMenuStrip ctxLogMenu;
        private MenuStrip mainMenu;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem mnuImportFiles;
        private ToolStripMenuItem mnuImportFolder;
        private ToolStripMenuItem mnuWatchFolders;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mnuExit;
        private ToolStripMenuItem loggingToolStripMenuItem;
        private ToolStripMenuItem mnuStart;
        private ToolStripMenuItem mnuStop;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mnuClear;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem mnuRecent;
        private ToolStripMenuItem mnuFilters;
        private ToolStripMenuItem mnuItemBrowser;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem mnuLogOptions;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem mnuAbout;
        private ToolStripStatusLabel panelLoadingFile;
        private ToolStripStatusLabelWithBar barProgress;
        private ToolStripStatusLabelWithBar panLimit;
        private ToolStripStatusLabelWithBar panelVitality;
        /// <summary>
        /// Tray icon whose image OnActivated resets to the logview1 resource once a pending
        /// notification is acknowledged.
        /// </summary>
        private NotifyIcon notifyIcon;
        private ContextMenuStrip ctxPreview;
        private ToolStripMenuItem mnuPreviewCopy;
        private ToolStripMenuItem mnuPreviewCopyGuid;
        private ToolStripMenuItem mnuPreviewCopyClassGuid;
        private ToolStripMenuItem mnuPreviewCopySub;
        private ToolStripMenuItem mnuPreviewCopyType;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem mnuPreviewCopyAssembly;
        private ToolStripMenuItem mnuPreviewItemBrowser;
        private ToolTip mainTip;
        private ToolStrip stripErr;
        private ToolStripButton btnErrPrev;
        private ToolStripButton btnErrNext;
        private ToolStripButton chkErr;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButton1;
        private ToolStripButton chkInfo;
        private ToolStripButton toolStripButton4;
        private ToolStrip toolWarn;
        private ToolStripButton btnWarnPrev;
        private ToolStripButton chkWarn;
        private ToolStripButton btnWarnNext;
        private ToolStrip toolStrip2;
        private ToolStripButton btnTracePrev;
        private ToolStripButton chkTrace;
        private ToolStripButton btnTraceNext;
        private ToolStrip toolStrip3;
        private ToolStripButton btnVerbosePrev;
        private ToolStripButton chkVerbose;
        private ToolStripButton btnVerboseNext;
        private ToolStripMenuItem mnuColorize;
        private ToolStripButton btnFitColumns;
        private ToolStripMenuItem mnuClone;
        private ToolStripMenuItem mnuDebugConsole;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem mnuPreviewCopyTooltip;
        private ToolStripMenuItem mnuPreviewCopyName;
        private ToolStripTextBox edQuickFilter;
        private ToolStripButton btnQuickFilter;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripButton btnPreciseTime;
        private ToolStripButton btnHightPreview;
        private ToolStripMenuItem mnuToggleBookmark;
        private ToolStripMenuItem mnuClearBookmarks;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem mnuNextBookmark;
        private ToolStripButton btnNotifyActive;
        private ToolStripMenuItem mnuLogSegments;
        private ToolStripButton btnDeepSearch;
        private ToolStripButton btnShowProcess;
        private ToolStripMenuItem ctxLogSmartProcess;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem ctxLogSmartPID;
        private ToolStripButton btnRecursive;
        private LinkLabel linkSymHelp;
        private ToolStripMenuItem ctxLogCopyRtf;
        private ToolStripButton btnExport;
        private ToolStripMenuItem feedsToolStripMenuItem;
        private ToolStripMenuItem mnuFeeds;
        private ToolStripMenuItem mnuNewFeed;
        private TextBox entryLabel;
        private ToolStripButton btnShowPid;
        private ToolStripMenuItem bookmarksToolStripMenuItem;
        private ToolStripMenuItem mnuBookmarksExport;
        private ToolStripMenuItem mnuBookmarksImport;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnuBookmarksClear;
        /// <summary>
        /// Component that runs work off the UI thread; results and progress come back through its
        /// events on the UI thread.
        /// </summary>
        private BackgroundWorker bgSearch;
        private ToolStripProgressBar barSearch;
        private ToolStripMenuItem mnuExportSettings;
        private ToolStripMenuItem mnuImportSettings;
        private ToolStripMenuItem mnuLookup;
        private ToolStripMenuItem mnuLookupGoogle;
        private ToolStripMenuItem mnuLookupEtrack;
        private ToolStripMenuItem mnuLookupKB;
        private ToolStripButton btnCompress;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem mnuIncludeExclude;
        private ToolStripMenuItem mnuSelectionInclude;
        private ToolStripMenuItem mnuSelectionExclude;
        private ToolStrip toolStripFind;
        private ToolStripButton chkCase;
        private ToolStripButton chkRegex;
        private ToolStripButton chkFilterFind;
        private ToolStripButton btnFindNext;
        private ToolStripButton btnFindPrev;
        private ToolStripSeparator toolStripSeparator13;
        private PictureBox pictureBox1;
        private ToolStripMenuItem mnuCheckForUpdatesNow;
        private ToolStripMenuItem mnuClearItemCache;
        private ToolStripMenuItem ctxLogSmartBoth;
        private ContextMenuStrip ctxStatusContext;
        private ToolStripMenuItem ctxStopImport;
        private ToolStripLabel lblClearTime;
        private ToolStripMenuItem mnuSmpVerboseLevels;
        private ToolStripDropDownButton btnRecentEx;
        private ToolStripMenuItem mnuRecentDays1;
        private ToolStripMenuItem mnuRecentDays2;
        private ToolStripMenuItem mnuRecentDays3;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripMenuItem mnuRecentDays7;
        private ToolStripMenuItem mnuRecentDays14;
        private ToolStripMenuItem mnuRecentDays30;
        private ToolStripSeparator toolStripSeparator15;
        private ToolStripMenuItem mnuRecentFiles10;
        private ToolStrip stripDebugFilter;
        private ToolStripButton btnDebugPrev;
        private ToolStripButton chkDebug;
        private ToolStripButton btnDebugNext;
        private ToolStripMenuItem mnuRecentDaysAll;
        private ToolStripDropDownButton ddTimeMode;
        private ToolStripMenuItem mnuTimeModeViewer;
        private ToolStripMenuItem mnuTimeModeSource;
        private ToolStripMenuItem mnuTimeModeUTC;
        #endregion

        #region Native
        /// <summary>
        /// Win32 calls that raise, activate or bring to the foreground a window given its native
        /// handle, such as this form's Handle.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "BringWindowToTop")]
        private static extern int BringWindowToTop(IntPtr windowHandle);

        [DllImport("User32.dll", EntryPoint = "SetActiveWindow")]
        private static extern IntPtr SetActiveWindow(IntPtr windowHandle);

        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr windowHandle);
        #endregion

        #region Instance
        /// <summary>
        /// Instance is assigned before InitializeComponent, so the static reference is set before
        /// any control exists.
        /// </summary>
        public MainForm()
        {
            Instance = this;
            InitializeComponent();
                // The clone entry is hidden for every instance, whatever the designer set.
                mnuClone.Visible = false;
            // SplitContainer throws when the new minimum does not fit the splitter's current size;
            // the exception is swallowed so construction goes on with the designer value.
            try {
                splitViewPreview.Panel2MinSize = 220;
            } catch {
            } 
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so all controls exist before the
        /// command-line arguments reach Start.
        /// </summary>
        public MainForm(string[] args)
            : this()
        {
            Start(args);

        }
        #endregion
        #region Menu
        private int _logFilterCursor;
        private bool _tickActive;
        private long _lastTick;
        private Action _ubi;

        /// <summary>
        /// Holds no state of its own and reads and writes LogGridViewData.DeepSearch directly; the
        /// attributes keep it out of the property grid and out of designer-generated code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DeepSearch {
            get { return LogGridViewData.DeepSearch; }
            set { LogGridViewData.DeepSearch = value; }
        }

        /// <summary>
        /// Same pass-through pattern as DeepSearch, over LogGridViewData.ShowProcess.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowProcess {
            get { return LogGridViewData.ShowProcess; }
            set { LogGridViewData.ShowProcess = value; }
        }

        #endregion

        private static MainForm _instance;

        /// <summary>
        /// Static store that the filter, priority and lookup calls in this form go through; it may
        /// be null, and DataStoreDataInsertedHandler and ApplicationExitHandler return or skip in
        /// that case.
        /// </summary>
        private static LogDataStoreTransform DataStore;
        /// <summary>
        /// When true, closing the form disposes DataStore and deletes its database and journal
        /// files from the working directory.
        /// </summary>
        private bool _isTempDataStore;

        public Guid SelectionHash;
       
        /// <summary>
        /// These are volatile, so threads reading them without a lock see the latest write;
        /// SetTempFilters sets InToolbarFiltering to true.
        /// </summary>
        private static volatile bool InToolbarFiltering;
        private static volatile bool InExternalView;
        /// <summary>
        /// Set by DataStoreDataInsertedHandler when a matching entry arrives and cleared in
        /// OnActivated.
        /// </summary>
        public bool NotifyPriorityActive;

        private Font _previewFont;
        private const string CedUrlStart = "**CEDUrlStart**";
        private const string CedUrlEnd = "**CEDUrlEnd**";
        private static Action<bool> _upvt;
        private static long _lastPreview;
        private IList<Guid> _guids2Resolve;
        internal volatile int CurrentSearchVersion;
        public const int DefaultPreviewLimit = 65536;
        private bool _autoScrollLog;

        private readonly TimeoutCheck _gridUpdateChecker = new TimeoutCheck(5000000L, true);
        /// <summary>
        /// Starts as a FullyLoaded event with an empty file name rather than null.
        /// </summary>
        private readonly RecentLogMonitorEvent _lastMonitorEvent = new RecentLogMonitorEvent { Type = LogMonitorEventType.FullyLoaded, File = string.Empty };
        private readonly TimeoutCheck _monitorStatusTimer = new TimeoutCheck(5000000L, false);
        internal readonly TimeoutCheck _updateNotifyIcon = new TimeoutCheck(4000000L, false);
        private readonly NotifyIconSwapper _notifyIconCycle = new NotifyIconSwapper(new[] { "notify", "logview1" });
        private readonly TimeoutCheck _resolveCheck = new TimeoutCheck(1000000L, false);
        internal readonly SearchReplaceParams SearchParams = new SearchReplaceParams();
        /// <summary>
        /// Starts unsignaled; each Set releases one waiting thread and then resets automatically.
        /// </summary>
        internal readonly System.Threading.AutoResetEvent SearchRequestEvent = new System.Threading.AutoResetEvent(false);
        /// <summary>
        /// A stack, so the most recently pushed search request is taken first; the capacity of 16
        /// is only an initial size and grows as needed.
        /// </summary>
        internal readonly Stack<SearchRequest> SearchRequests = new Stack<SearchRequest>(16);
        internal readonly TimeoutCheck SearchReportCheck = new TimeoutCheck(5000000L, false);
        /// <summary>
        /// Starts with every priority included.
        /// </summary>
        private PriorityFilter _lastPriorityFilter = PriorityFilter.All;
        private readonly TimeoutCheck _updateOverallStatusTimer = new TimeoutCheck(10000000L, true);

        /// <summary>
        /// The null-conditional chain returns null instead of throwing when gridLog or its View
        /// does not exist yet.
        /// </summary>
        public ColorizeList Colorization {
            get { return gridLog?.View?.Colorization; }
		}
         #region DataStore Events

        /// <summary>
        /// Acts only for a temporary store. Disposing the store first releases it before its files
        /// are removed. Both paths are relative to the current working directory. File.Delete
        /// ignores a missing file but throws if a file is locked or access is denied, and any such
        /// exception is shown through ShowExternal instead of being thrown.
        /// </summary>
        private void ApplicationExitHandler(object sender, EventArgs e)
        {
            if (_isTempDataStore)
            {
                try
                {
                    if (DataStore != null)
                    {
                        DataStore.Dispose();
                    }
                    File.Delete("LogViewer.logdb");
                    File.Delete("LogViewer.logdb-journal");
                }
                catch (Exception ex)
                {
                    ShowExternal(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Base Closed handlers run first, and the temporary-store cleanup runs after them.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ApplicationExitHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the title from WatchList.Get(true, true); if anything throws, the previous title
        /// stays.
        /// </summary>
        public void UpdateCaption()
        {
            try {
                string title = "Brareza Log Viewer";
                var watchFiles = LogMonitor.WatchList.Get(true, true);
                if (watchFiles != null && watchFiles.Count > 0) {
                    // Only file names are joined, with the first one getting no leading separator.
                    // For example, watching C:\a\x.log and C:\b\y.log gives the title "Brareza
                    // Log Viewer (x.log, y.log)".
                    var s = watchFiles.Aggregate(string.Empty, (s1, s2) => (string.IsNullOrEmpty(s1) ? string.Empty : s1 + ", ") + Path.GetFileName(s2) );
                    title += " (" + s+ ")";
                }
                Text = title;
            } catch (Exception) {
                // ignore
            }
        }

        /// <summary>
        /// About and the debug console are enabled only when SmpAPI reports IsNs7 and
        /// Diagnostics.Exist. The item browser also needs the process to have been started as
        /// administrator. The non-short-circuit &amp; evaluates both sides but gives the same
        /// result for two bools.
        /// </summary>
        public void FirstUpdateButtons()
        {
            bool actv = SmpAPI.IsNs7 && SmpAPI.Diagnostics.Exist;
            mnuAbout.Enabled = actv;
            mnuDebugConsole.Enabled = actv;
            mnuItemBrowser.Enabled = EntryPoint.IsStartedAsAdministrator & actv;
            UpdateCaption();

            UpdateRecentDays();
        }
        /// <summary>
        /// Hash of the entry that raised the pending notification; Guid.Empty means none is
        /// pending, and only then are new batches scanned.
        /// </summary>
        private Guid _notifyDataHash = Guid.Empty;
        public PriorityFilter NotifyPriorities = PriorityFilter.Errors;
        /// <summary>
        /// Returns early before the window handle exists, when there is no store, or when the
        /// store's PriorityFilter shares no bit with NotifyPriorities. For example, with
        /// NotifyPriorities at Errors and a store filter that includes Errors, the AND is nonzero
        /// and scanning goes on; the first entry whose Priority has the Errors bit records its
        /// DataHash and ends the loop.
        /// </summary>
        private void DataStoreDataInsertedHandler(ILogDataStore sender, IList<LogData> li)
        {
            if (!WindowCreated || DataStore == null)
            {
                return;
            }

            if ((DataStore.PriorityFilter & NotifyPriorities) == 0)
            {
                return;
            }

            // Scans only while nothing is pending, so the first matching entry wins until
            // OnActivated clears it; null entries in the batch are skipped.
            if (li != null && _notifyDataHash == Guid.Empty && NotifyPriorities != 0)
            {
                foreach (LogData t in li)
                {
                    if (t != null)
                        if ((t.Priority & (int)NotifyPriorities) != 0)
                        {
                            _notifyDataHash = t.DataHash;
                            NotifyPriorityActive = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Accepts only absolute http or https URIs. Relative text, other schemes such as file or
        /// mailto, and anything that fails to parse or throws all return false.
        /// </summary>
        private static bool IsValidUri(string text)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(text, UriKind.Absolute, out uri))
                {
                    return false;
                }
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    return false;
                }
                return !string.IsNullOrEmpty(uri.AbsolutePath);
            }
            catch
            {
                return false;
            }
        }

		/// <summary>
		/// Checks run in this order. A valid web link goes to Process.Start unless an administrator
		/// session holds Ctrl. Otherwise a hovered item GUID is offered to the item browser, and if
		/// that returns false a valid link is opened after all. For example, an administrator
		/// Ctrl-clicking an http link over a GUID gets the item browser, and the link opens only if
		/// the browser declines.
		/// </summary>
		private void txtPreview_LinkClicked(object sender, LinkClickedEventArgs e) {
            try {
                bool uri_ok = IsValidUri(e.LinkText);
                if (uri_ok && !(EntryPoint.IsStartedAsAdministrator && IsControlDown)) {
                    Process.Start(e.LinkText);
                    return;
                }
                if (txtPreview.HoverGuid != Guid.Empty) {
					var q = DBSupport.ShowItemBrowser(txtPreview.HoverGuid.ToString());
					if (q) {
						return;
					}
                }
                if (uri_ok) {
					Process.Start(e.LinkText);
                }
            } catch (Exception ex) {
                ShowExternal(ex);
            }
        }

		#endregion

		/// <summary>
		/// Activating the window acknowledges any pending notification: the flag and hash are
		/// cleared and the tray icon is reset before base raises Activated.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
            NotifyPriorityActive = false;
            _notifyDataHash = Guid.Empty;
            notifyIcon.Icon = Resources.logview1;
			base.OnActivated(e);
		}

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            Tick(false);
        }

        /// <summary>
        /// Persists the flag, then applies the monitored settings with EClear.None.
        /// </summary>
        private static void SetMonitorRecent(bool on)
        {
            RegistrySettings.MonitorRecentFiles = on;
            MonitoredSettings.Apply(EClear.None);
        }

        /// <summary>
        /// Makes the day limit the active one. A positive day count forces the file limit negative
        /// while keeping its size: a file limit of 10 becomes -10, and -10 stays -10. Zero or
        /// negative days leave the file limit as it is. The settings are then applied with
        /// EClear.Full.
        /// </summary>
        private static void SetMonitorRecentDays(int days)
        {
            RegistrySettings.MonitorRecentFiles = true;
            MonitoredSettings.RecentDaysLimit = days;
            if (days > 0)
            {
                MonitoredSettings.RecentFileLimit = -1 * Math.Abs(MonitoredSettings.RecentFileLimit);
            }
            MonitoredSettings.Apply(EClear.Full);
        }

        /// <summary>
        /// Mirror of SetMonitorRecentDays: a positive file count forces the day limit to minus its
        /// absolute value, for example 7 becomes -7, before a full apply.
        /// </summary>
        private static void SetMonitorRecentFiles(int files)
        {
            RegistrySettings.MonitorRecentFiles = true;
            MonitoredSettings.RecentFileLimit = files;
            if (files > 0)
            {
                MonitoredSettings.RecentDaysLimit = -1 * Math.Abs( MonitoredSettings.RecentDaysLimit );
            }
            MonitoredSettings.Apply(EClear.Full);
        }
		#region Various
		/// <summary>
		/// Enabling ORs the bits in, and disabling ANDs with their complement so other bits
		/// survive. For example, All with Errors disabled keeps every bit except the Errors bits.
		/// Buttons are refreshed in finally even if the assignment throws.
		/// </summary>
		private void ChangePriorityFilter(PriorityFilter filter, bool enabled)
		{
			try
			{
				if (enabled)
				{
                    PriorityFilter |= filter;
				}
				else
				{
                    PriorityFilter &= ~filter;
				}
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

        private void itemBrowserItem_Click(object sender, EventArgs e)
        {
			DBSupport.ShowItemBrowser( null );
        }

		/// <summary>
		/// Wraps the list as the first half of a new LogFilterPair with null as the second half,
		/// and marks toolbar filtering as active. DataStore must be non-null here. A balloon warns
		/// when Filters reads back as null after the assignment.
		/// </summary>
		public void SetTempFilters(IList<LogFilter> filters)
		{
			InToolbarFiltering = true;
            DataStore.Filters = new LogFilterPair(filters, (ICollection<LogFilter>)null);
            if (DataStore.Filters == null)
            {
                ShowBalloonWarning("Filters are cleared, open & apply filters dialog to activate them again.");
            }
		}

		/// <summary>
		/// Text starting with '+' is parsed by String2FindFilters, possibly into several filters,
		/// and the box turns yellow. Any other text, including empty text, becomes a single Include
		/// filter and the box returns to the window colour. text must not be null because Length is
		/// read first.
		/// </summary>
		public void SetSmartTempFilter(string text)
		{
			if (text.Length > 0 && text[0] == '+')
			{
                edQuickFilter.BackColor = Color.Yellow;
                SetTempFilters(LogFilter.String2FindFilters(text, false));
			}
			else
			{
                edQuickFilter.BackColor = SystemColors.Window;
                SetTempFilters(new[] { new LogFilter(text, EFilterMode.Include, false) } );
			}
		}

		/// <summary>
		/// LogChanged is raised only when DataStore.SetFilters returns true.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void SetFilter(string text, EFilterMode mode)
		{
            if (DataStore.SetFilters(text, mode))
            {
                LogChanged = true;
            }
        }
        #endregion
        #region UI Events
		/// <summary>
		/// Converts the clicked entry's hash to a row index in the store's current order, then
		/// centers the grid there.
		/// </summary>
		private void logOverview_HashClicked(Guid dataHash)
		{
			try
			{
				CenterPosition(DataStore.DataHashToIndex(dataHash), ECenterGrid.All);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

        private void toolBarStart_Click(object sender, EventArgs e)
        {
            StartLogging();
        }

        private void toolBarStop_Click(object sender, EventArgs e)
        {
            StopLogging(true);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            ClearLog();
        }

        private void toolBarZoomOut_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A Ctrl-click clears the temporary filters instead of opening the editor. Either way the
        /// grid and status are refreshed in finally, even after an exception.
        /// </summary>
        private void toolBarFilters_Click(object sender, EventArgs e)
        {
            try
            {
                if (IsControlDown)
                {
                    TemporaryClearFilters();
                }
                else
                {
                    EditFilters();
                }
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

        private void TemporaryClearFilters()
        {
            // Routes through SetTempFilters with null, which sets InToolbarFiltering and can raise
            // the cleared-filters balloon.
            SetTempFilters(null);
        }

        private void toolBarFeeds_Click(object sender, EventArgs e)
        {
            ManageFeeds();
        }

        private void toolBarFeedSource_Click(object sender, EventArgs e)
        {
            StartFeed();
        }

        /// <summary>
        /// A double-click or Home pins the selection, and a left-button event unpins it; the
        /// toolbar is refreshed after each. Other keys change nothing.
        /// </summary>
        private void gridLog_KeyboardNavigation(Keys keyData, bool doubleClick, int selectionStart)
        {
            if (doubleClick)
            {
                SelectionPin = true;
                UpdateButtons();
                return;
            }

            if (keyData == Keys.Home)
            {
                SelectionPin = true;
                UpdateButtons();
                return;
            }

            if (keyData == Keys.LButton)
            {
                SelectionPin = false;
                UpdateButtons();
                return;
            }
        }
        /// <summary>
        /// Defers the preview through SchedulePreview instead of rebuilding it for every selection
        /// change.
        /// </summary>
        private void gridLog_SelectionChanged()
        {
            SchedulePreview();
        }

        /// <summary>
        /// Casts the grid's sort column to LogSortType and maps Descending to
        /// ListSortDirection.Descending; any other SortOrder, including None, maps to Ascending.
        /// Bookmarks are resorted, the grid redrawn and LogChanged set only when SetSort returns
        /// true.
        /// </summary>
        private void gridLog_SortChanged()
        {
            try
            {
                if (Transform.SetSort((LogSortType)gridLog.SortColumn, gridLog.SortOrder == SortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending))
                {
                    gridLog.View.Bookmarks.Resort(true);
                    gridLog.InvalidateClient();
                    LogChanged = true;
                }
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

        private void btnPin_CheckedChanged(object sender, EventArgs e)
        {
            SelectionPin = btnPin.Checked;
        }

        /// <summary>
        /// Compares with the stored setting first, so a Checked change that already matches it does
        /// not apply the settings again.
        /// </summary>
        private void toolBarRecentFiles_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (btnRecent.Checked != RegistrySettings.MonitorRecentFiles)
                {
                    SetMonitorRecent(btnRecent.Checked);
                }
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
        /// The flag selects the direction: false searches backwards and true forwards.
        /// </summary>
        private void findPrevious_Click(object sender, EventArgs e)
        {
            PrepareAndFind(false);
        }

        private void findNext_Click(object sender, EventArgs e)
        {
            PrepareAndFind(true);
        }

        /// <summary>
        /// The format string selects the clipboard layout: "csv" here, "xml" for the XML entry.
        /// </summary>
        private void ctxLogCopy_Click(object sender, EventArgs e)
        {
            CopySelection("csv");
        }

        private void ctxLogCopyXml_Click(object sender, EventArgs e)
        {
            CopySelection("xml");
        }

        private void ctxLogViewXml_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Each smart-filter entry passes its own three-letter field code to SetupSmartFilter.
        /// </summary>
        private void ctxLogSmartSource_Click(object sender, EventArgs e)
        {
            SetupSmartFilter("SRC");
        }

        private void ctxLogSmartModule_Click(object sender, EventArgs e)
        {
            SetupSmartFilter("MOD");
        }

        private void ctxLogSmartProcess_Click(object sender, EventArgs e)
        {
            SetupSmartFilter("PIN");
        }
        private void ctxLogSmartPID_Click(object sender, EventArgs e)
        {
            SetupSmartFilter("PID");
        }


        private void ctxLogSmartTID_Click(object sender, EventArgs e)
        {
            SetupSmartFilter("TID");
        }
        /// <summary>
        /// The version shown is that of the assembly containing this form.
        /// </summary>
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            try
            {
                DBSupport.AboutBox("Brareza Log Viewer", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Application.Exit closes every open form, so this form's OnClosed cleanup of a temporary
        /// store still runs.
        /// </summary>
        private void mnuExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Menu counterpart of toolBarRecentFiles_CheckedChanged with the same guard against
        /// applying an unchanged setting.
        /// </summary>
        private void mnuRecent_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (mnuRecent.Checked != RegistrySettings.MonitorRecentFiles)
                {
                    SetMonitorRecent(mnuRecent.Checked);
                }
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
        #endregion

        #region Preview Pane

        /// <summary>
        /// Each entry is enabled from the preview's current state. Copy needs copyable text and
        /// GUID copy needs a non-empty ItemGuid. Sub-copy also needs that GUID in CItemViewThread,
        /// and the item browser further needs IsNs7. Lookup and include/exclude need a text
        /// selection.
        /// </summary>
        private void ctxPreview_Opening(object sender, CancelEventArgs e)
        {
            try
            {
				mnuPreviewCopy.Enabled = txtPreview.CanCopy;
				mnuPreviewCopyGuid.Enabled = txtPreview.ItemGuid != Guid.Empty;
                mnuPreviewCopySub.Enabled = txtPreview.ItemGuid != Guid.Empty && CItemViewThread.Contains(txtPreview.ItemGuid);
                mnuPreviewItemBrowser.Enabled = mnuPreviewCopySub.Enabled && SmpAPI.IsNs7;
				mnuLookup.Enabled = txtPreview.HaveSelection;
                mnuIncludeExclude.Enabled = mnuLookup.Enabled;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuPreviewCopy_Click(object sender, EventArgs e)
        {
            try
            {
                txtPreview.Copy();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// An empty GUID is skipped, so the clipboard keeps its contents. Clipboard.SetText throws
        /// an ExternalException when another process holds the clipboard, and that exception is
        /// caught and shown.
        /// </summary>
        private void mnuPreviewCopyGuid_Click(object sender, EventArgs e)
        {
            try
            {
				if (txtPreview.ItemGuid != Guid.Empty)
				{
					Clipboard.SetText(txtPreview.ItemGuid.ToString());
				}
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        #endregion

        private int _bottomRowDelta;
        private int _bottomCellDelta;
        
    }
 }
