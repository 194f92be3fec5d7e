using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.UI.Controls;
using System.Windows.Forms;
using Brareza.LogViewer.Interfaces;
using PaintedSplitContainer = Brareza.LogViewer.UI.Controls.PaintedSplitContainer;

namespace Brareza.LogViewer.UI.Forms {
    public partial class MainForm : DialogBase {
        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.statusBar = new UnleakedStatusStrip();
            this.ctxStatusContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ctxStopImport = new System.Windows.Forms.ToolStripMenuItem();
            this.barSearch = new System.Windows.Forms.ToolStripProgressBar();
            this.statusPanel = new System.Windows.Forms.ToolStripStatusLabel();
            this.panelVitality = new ToolStripStatusLabelWithBar();
            this.filtersPanel = new System.Windows.Forms.ToolStripStatusLabel();
            this.panLimit = new ToolStripStatusLabelWithBar();
            this.barProgress = new ToolStripStatusLabelWithBar();
            this.countPanel = new ToolStripStatusLabelWithBar();
            this.panelLoadingFile = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolBar = new System.Windows.Forms.ToolStrip();
            this.btnStart = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.toolBarDivider2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPin = new System.Windows.Forms.ToolStripButton();
            this.btnRecent = new System.Windows.Forms.ToolStripButton();
            this.btnRecentEx = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuRecentDays1 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRecentDays2 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRecentDays3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuRecentDays7 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRecentDays14 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRecentDays30 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuRecentFiles10 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRecentDaysAll = new System.Windows.Forms.ToolStripMenuItem();
            this.btnRecursive = new System.Windows.Forms.ToolStripButton();
            this.toolBarZoomOut = new System.Windows.Forms.ToolStripButton();
            this.btnNotifyActive = new System.Windows.Forms.ToolStripButton();
            this.btnColorize = new System.Windows.Forms.ToolStripButton();
            this.btnFilters = new System.Windows.Forms.ToolStripButton();
            this.btnExport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.edQuickFilter = new System.Windows.Forms.ToolStripTextBox();
            this.btnQuickFilter = new System.Windows.Forms.ToolStripButton();
            this.toolBarDivider3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnFitColumns = new System.Windows.Forms.ToolStripButton();
            this.btnDeepSearch = new System.Windows.Forms.ToolStripButton();
            this.btnShowPid = new System.Windows.Forms.ToolStripButton();
            this.btnShowProcess = new System.Windows.Forms.ToolStripButton();
            this.ddTimeMode = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuTimeModeViewer = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTimeModeSource = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTimeModeUTC = new System.Windows.Forms.ToolStripMenuItem();
            this.btnPreciseTime = new System.Windows.Forms.ToolStripButton();
            this.btnHightPreview = new System.Windows.Forms.ToolStripButton();
            this.btnCompress = new System.Windows.Forms.ToolStripButton();
            this.lblClearTime = new System.Windows.Forms.ToolStripLabel();
            this.openLogDialog = new System.Windows.Forms.OpenFileDialog();
            this.splitViewPreview = new PaintedSplitContainer();
            this.gridLog = new LogGridCtl();
            this.ctxLogMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ctxLogCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogCopyXml = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogCopyRtf = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuToggleBookmark = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearBookmarks = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNextBookmark = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.ctxLogViewXml = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogSmart = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogSmartSource = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogSmartModule = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogSmartProcess = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.ctxLogSmartPID = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogSmartTID = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxLogSmartBoth = new System.Windows.Forms.ToolStripMenuItem();
            this.layLow = new System.Windows.Forms.TableLayoutPanel();
            this.layPreviewFilters = new System.Windows.Forms.TableLayoutPanel();
            this.groupJump = new System.Windows.Forms.GroupBox();
            this.stripDebugFilter = new System.Windows.Forms.ToolStrip();
            this.btnDebugPrev = new System.Windows.Forms.ToolStripButton();
            this.chkDebug = new System.Windows.Forms.ToolStripButton();
            this.btnDebugNext = new System.Windows.Forms.ToolStripButton();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnVerbosePrev = new System.Windows.Forms.ToolStripButton();
            this.chkVerbose = new System.Windows.Forms.ToolStripButton();
            this.btnVerboseNext = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnTracePrev = new System.Windows.Forms.ToolStripButton();
            this.chkTrace = new System.Windows.Forms.ToolStripButton();
            this.btnTraceNext = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.chkInfo = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolWarn = new System.Windows.Forms.ToolStrip();
            this.btnWarnPrev = new System.Windows.Forms.ToolStripButton();
            this.chkWarn = new System.Windows.Forms.ToolStripButton();
            this.btnWarnNext = new System.Windows.Forms.ToolStripButton();
            this.stripErr = new System.Windows.Forms.ToolStrip();
            this.btnErrPrev = new System.Windows.Forms.ToolStripButton();
            this.chkErr = new System.Windows.Forms.ToolStripButton();
            this.btnErrNext = new System.Windows.Forms.ToolStripButton();
            this.layPreviewHeaderBody = new System.Windows.Forms.TableLayoutPanel();
            this.txtPreview = new MenuedRichTextBox();
            this.ctxPreview = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuPreviewCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPreviewCopyGuid = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPreviewCopySub = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPreviewCopyName = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPreviewCopyClassGuid = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPreviewCopyType = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPreviewCopyAssembly = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPreviewCopyTooltip = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuIncludeExclude = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSelectionInclude = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSelectionExclude = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuLookup = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLookupGoogle = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLookupEtrack = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLookupKB = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPreviewItemBrowser = new System.Windows.Forms.ToolStripMenuItem();
            this.entryLabelPanel = new System.Windows.Forms.Panel();
            this.entryLabel = new System.Windows.Forms.TextBox();
            this.linkSymHelp = new System.Windows.Forms.LinkLabel();
            this.layFind = new System.Windows.Forms.TableLayoutPanel();
            this.findLabel = new System.Windows.Forms.Label();
            this.edFind = new MruComboBox();
            this.toolStripFind = new System.Windows.Forms.ToolStrip();
            this.btnFindNext = new System.Windows.Forms.ToolStripButton();
            this.btnFindPrev = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.chkCase = new System.Windows.Forms.ToolStripButton();
            this.chkRegex = new System.Windows.Forms.ToolStripButton();
            this.chkFilterFind = new System.Windows.Forms.ToolStripButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.logOverview = new Brareza.LogViewer.UI.Controls.LogOverviewCtl();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuImportFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuImportFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWatchFolders = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLogSegments = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.loggingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuStart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuStop = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuClear = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRecent = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFilters = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuColorize = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSmpVerboseLevels = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuItemBrowser = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearItemCache = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuLogOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.bookmarksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBookmarksExport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBookmarksImport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuBookmarksClear = new System.Windows.Forms.ToolStripMenuItem();
            this.feedsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFeeds = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuNewFeed = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDebugConsole = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExportSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuImportSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClone = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCheckForUpdatesNow = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.mainTip = new System.Windows.Forms.ToolTip(this.components);
            this.bgSearch = new System.ComponentModel.BackgroundWorker();
            this.statusBar.SuspendLayout();
            this.ctxStatusContext.SuspendLayout();
            this.toolBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitViewPreview)).BeginInit();
            this.splitViewPreview.Panel1.SuspendLayout();
            this.splitViewPreview.Panel2.SuspendLayout();
            this.splitViewPreview.SuspendLayout();
            this.ctxLogMenu.SuspendLayout();
            this.layLow.SuspendLayout();
            this.layPreviewFilters.SuspendLayout();
            this.groupJump.SuspendLayout();
            this.stripDebugFilter.SuspendLayout();
            this.toolStrip3.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.toolWarn.SuspendLayout();
            this.stripErr.SuspendLayout();
            this.layPreviewHeaderBody.SuspendLayout();
            this.ctxPreview.SuspendLayout();
            this.entryLabelPanel.SuspendLayout();
            this.layFind.SuspendLayout();
            this.toolStripFind.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.mainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusBar
            // 
            this.statusBar.ContextMenuStrip = this.ctxStatusContext;
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.barSearch,
            this.statusPanel,
            this.panelVitality,
            this.filtersPanel,
            this.panLimit,
            this.barProgress,
            this.countPanel,
            this.panelLoadingFile});
            this.statusBar.Location = new System.Drawing.Point(0, 613);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(1038, 24);
            this.statusBar.TabIndex = 2;
            // 
            // ctxStatusContext
            // 
            this.ctxStatusContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctxStopImport});
            this.ctxStatusContext.Name = "ctxStatusContext";
            this.ctxStatusContext.Size = new System.Drawing.Size(138, 26);
            this.ctxStatusContext.Opening += new System.ComponentModel.CancelEventHandler(this.ctxStatusContext_Opening);
            // 
            // ctxStopImport
            // 
            this.ctxStopImport.Image = global::Brareza.LogViewer.Properties.Resources.stop;
            this.ctxStopImport.Name = "ctxStopImport";
            this.ctxStopImport.Size = new System.Drawing.Size(137, 22);
            this.ctxStopImport.Text = "Stop import";
            this.ctxStopImport.Click += new System.EventHandler(this.ctxStopImport_Click);
            // 
            // barSearch
            // 
            this.barSearch.Name = "barSearch";
            this.barSearch.Size = new System.Drawing.Size(100, 18);
            this.barSearch.Visible = false;
            // 
            // statusPanel
            // 
            this.statusPanel.Name = "statusPanel";
            this.statusPanel.Size = new System.Drawing.Size(858, 19);
            this.statusPanel.Spring = true;
            this.statusPanel.Text = "Ready.";
            this.statusPanel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelVitality
            // 
            this.panelVitality.BarColor = System.Drawing.Color.MediumSeaGreen;
            this.panelVitality.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.panelVitality.BorderStyle = System.Windows.Forms.Border3DStyle.Sunken;
            this.panelVitality.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.panelVitality.DoubleClickEnabled = true;
            this.panelVitality.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.panelVitality.Name = "panelVitality";
            this.panelVitality.Size = new System.Drawing.Size(23, 19);
            this.panelVitality.Text = "...";
            this.panelVitality.Value = 0;
            this.panelVitality.DoubleClick += new System.EventHandler(this.panelVitality_DoubleClick);
            this.panelVitality.MouseHover += new System.EventHandler(this.statusItem_MouseHover);
            // 
            // filtersPanel
            // 
            this.filtersPanel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.filtersPanel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.filtersPanel.DoubleClickEnabled = true;
            this.filtersPanel.Name = "filtersPanel";
            this.filtersPanel.Size = new System.Drawing.Size(62, 19);
            this.filtersPanel.Text = "No filters.";
            this.filtersPanel.ToolTipText = "Currently active filter count";
            this.filtersPanel.DoubleClick += new System.EventHandler(this.filtersPanel_DoubleClick);
            this.filtersPanel.MouseHover += new System.EventHandler(this.statusItem_MouseHover);
            // 
            // panLimit
            // 
            this.panLimit.BackColor = System.Drawing.Color.Transparent;
            this.panLimit.BarColor = System.Drawing.Color.MediumSeaGreen;
            this.panLimit.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.panLimit.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.panLimit.Name = "panLimit";
            this.panLimit.Size = new System.Drawing.Size(20, 19);
            this.panLimit.Text = "...";
            this.panLimit.ToolTipText = "Maximum records to load & view";
            this.panLimit.Value = 0;
            this.panLimit.MouseHover += new System.EventHandler(this.statusItem_MouseHover);
            // 
            // barProgress
            // 
            this.barProgress.BackColor = System.Drawing.Color.Transparent;
            this.barProgress.BarColor = System.Drawing.Color.MediumSeaGreen;
            this.barProgress.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.barProgress.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.barProgress.Name = "barProgress";
            this.barProgress.Size = new System.Drawing.Size(20, 19);
            this.barProgress.Text = "...";
            this.barProgress.ToolTipText = "Allocated buffers: transformation / loading";
            this.barProgress.Value = 0;
            this.barProgress.MouseHover += new System.EventHandler(this.statusItem_MouseHover);
            // 
            // countPanel
            // 
            this.countPanel.BackColor = System.Drawing.Color.Transparent;
            this.countPanel.BarColor = System.Drawing.Color.MediumSeaGreen;
            this.countPanel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.countPanel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.countPanel.DoubleClickEnabled = true;
            this.countPanel.Name = "countPanel";
            this.countPanel.Size = new System.Drawing.Size(20, 19);
            this.countPanel.Text = "...";
            this.countPanel.ToolTipText = "Rows: Visible / Total";
            this.countPanel.Value = 0;
            this.countPanel.DoubleClick += new System.EventHandler(this.countPanel_DoubleClick);
            this.countPanel.MouseHover += new System.EventHandler(this.statusItem_MouseHover);
            // 
            // panelLoadingFile
            // 
            this.panelLoadingFile.AutoSize = false;
            this.panelLoadingFile.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.panelLoadingFile.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.panelLoadingFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.panelLoadingFile.Name = "panelLoadingFile";
            this.panelLoadingFile.Size = new System.Drawing.Size(20, 19);
            this.panelLoadingFile.Text = "*";
            this.panelLoadingFile.ToolTipText = "Viewer Activity:\nL = Loading\nM = Monitoring\nT = Filtering/Sorting\n* = idle";
            this.panelLoadingFile.MouseHover += new System.EventHandler(this.statusItem_MouseHover);
            // 
            // toolBar
            // 
            this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnStart,
            this.btnStop,
            this.btnClear,
            this.toolBarDivider2,
            this.btnPin,
            this.btnRecent,
            this.btnRecentEx,
            this.btnRecursive,
            this.toolBarZoomOut,
            this.btnNotifyActive,
            this.btnColorize,
            this.btnFilters,
            this.btnExport,
            this.toolStripSeparator9,
            this.edQuickFilter,
            this.btnQuickFilter,
            this.toolBarDivider3,
            this.btnFitColumns,
            this.btnDeepSearch,
            this.btnShowPid,
            this.btnShowProcess,
            this.ddTimeMode,
            this.btnPreciseTime,
            this.btnHightPreview,
            this.btnCompress,
            this.lblClearTime});
            this.toolBar.Location = new System.Drawing.Point(0, 24);
            this.toolBar.Name = "toolBar";
            this.toolBar.Size = new System.Drawing.Size(1038, 25);
            this.toolBar.TabIndex = 1;
            // 
            // btnStart
            // 
            this.btnStart.Image = global::Brareza.LogViewer.Properties.Resources.start;
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(23, 22);
            this.btnStart.ToolTipText = "Start Auto-Updating";
            this.btnStart.Click += new System.EventHandler(this.toolBarStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Image = global::Brareza.LogViewer.Properties.Resources.stop;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(23, 22);
            this.btnStop.ToolTipText = "Stop Auto-Updating";
            this.btnStop.Click += new System.EventHandler(this.toolBarStop_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = global::Brareza.LogViewer.Properties.Resources.clear;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(23, 22);
            this.btnClear.ToolTipText = "Clear\n(CTRL: clear file scan data)\n(ALT: restart LogViewer)\n(ALT+CTRL: restart a" +
    "s admin)";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // toolBarDivider2
            // 
            this.toolBarDivider2.Name = "toolBarDivider2";
            this.toolBarDivider2.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPin
            // 
            this.btnPin.Checked = true;
            this.btnPin.CheckOnClick = true;
            this.btnPin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.btnPin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPin.Image = global::Brareza.LogViewer.Properties.Resources.autoscroll;
            this.btnPin.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPin.Name = "btnPin";
            this.btnPin.Size = new System.Drawing.Size(23, 22);
            this.btnPin.Text = "Autoscroll";
            this.btnPin.ToolTipText = "When activated, the log will autoscroll";
            this.btnPin.CheckedChanged += new System.EventHandler(this.btnPin_CheckedChanged);
            // 
            // btnRecent
            // 
            this.btnRecent.CheckOnClick = true;
            this.btnRecent.Image = global::Brareza.LogViewer.Properties.Resources.recent;
            this.btnRecent.Name = "btnRecent";
            this.btnRecent.Size = new System.Drawing.Size(23, 22);
            this.btnRecent.ToolTipText = "Monitor Recent Files\n(monitor only recently changed files in each watched folder" +
    ")";
            this.btnRecent.CheckedChanged += new System.EventHandler(this.toolBarRecentFiles_CheckedChanged);
            // 
            // btnRecentEx
            // 
            this.btnRecentEx.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
            this.btnRecentEx.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRecentDays1,
            this.mnuRecentDays2,
            this.mnuRecentDays3,
            this.toolStripSeparator14,
            this.mnuRecentDays7,
            this.mnuRecentDays14,
            this.mnuRecentDays30,
            this.toolStripSeparator15,
            this.mnuRecentFiles10,
            this.mnuRecentDaysAll});
            this.btnRecentEx.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRecentEx.Name = "btnRecentEx";
            this.btnRecentEx.Size = new System.Drawing.Size(13, 22);
            this.btnRecentEx.ToolTipText = "Monitor Recent Files\n(monitor only recently changed files in each watched folder" +
    ")";
            // 
            // mnuRecentDays1
            // 
            this.mnuRecentDays1.Name = "mnuRecentDays1";
            this.mnuRecentDays1.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentDays1.Text = "1 day";
            this.mnuRecentDays1.Click += new System.EventHandler(this.mnuRecentDays1_Click);
            // 
            // mnuRecentDays2
            // 
            this.mnuRecentDays2.Name = "mnuRecentDays2";
            this.mnuRecentDays2.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentDays2.Text = "2 days";
            this.mnuRecentDays2.Click += new System.EventHandler(this.mnuRecentDays2_Click);
            // 
            // mnuRecentDays3
            // 
            this.mnuRecentDays3.Name = "mnuRecentDays3";
            this.mnuRecentDays3.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentDays3.Text = "3 days";
            this.mnuRecentDays3.Click += new System.EventHandler(this.mnuRecentDays3_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(112, 6);
            // 
            // mnuRecentDays7
            // 
            this.mnuRecentDays7.Name = "mnuRecentDays7";
            this.mnuRecentDays7.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentDays7.Text = "1 week";
            this.mnuRecentDays7.Click += new System.EventHandler(this.mnuRecentDays7_Click);
            // 
            // mnuRecentDays14
            // 
            this.mnuRecentDays14.Name = "mnuRecentDays14";
            this.mnuRecentDays14.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentDays14.Text = "2 weeks";
            this.mnuRecentDays14.Click += new System.EventHandler(this.mnuRecentDays14_Click);
            // 
            // mnuRecentDays30
            // 
            this.mnuRecentDays30.Name = "mnuRecentDays30";
            this.mnuRecentDays30.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentDays30.Text = "Month";
            this.mnuRecentDays30.Click += new System.EventHandler(this.mnuRecentDays30_Click);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(112, 6);
            // 
            // mnuRecentFiles10
            // 
            this.mnuRecentFiles10.Name = "mnuRecentFiles10";
            this.mnuRecentFiles10.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentFiles10.Text = "10 files";
            this.mnuRecentFiles10.Click += new System.EventHandler(this.mnuRecentFiles10_Click);
            // 
            // mnuRecentDaysAll
            // 
            this.mnuRecentDaysAll.Name = "mnuRecentDaysAll";
            this.mnuRecentDaysAll.Size = new System.Drawing.Size(115, 22);
            this.mnuRecentDaysAll.Text = "All";
            this.mnuRecentDaysAll.Click += new System.EventHandler(this.mnuRecentDaysAll_Click);
            // 
            // btnRecursive
            // 
            this.btnRecursive.Checked = true;
            this.btnRecursive.CheckOnClick = true;
            this.btnRecursive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.btnRecursive.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRecursive.Image = global::Brareza.LogViewer.Properties.Resources.SubfolderMonitoring_16;
            this.btnRecursive.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRecursive.Name = "btnRecursive";
            this.btnRecursive.Size = new System.Drawing.Size(23, 22);
            this.btnRecursive.Text = "Subfolders";
            this.btnRecursive.ToolTipText = "Toggle subfolder monitoring";
            this.btnRecursive.CheckStateChanged += new System.EventHandler(this.btnRecursive_CheckStateChanged);
            // 
            // toolBarZoomOut
            // 
            this.toolBarZoomOut.CheckOnClick = true;
            this.toolBarZoomOut.Image = global::Brareza.LogViewer.Properties.Resources.zoom;
            this.toolBarZoomOut.Name = "toolBarZoomOut";
            this.toolBarZoomOut.Size = new System.Drawing.Size(23, 22);
            this.toolBarZoomOut.ToolTipText = "Zoom Out";
            this.toolBarZoomOut.Visible = false;
            this.toolBarZoomOut.Click += new System.EventHandler(this.toolBarZoomOut_Click);
            // 
            // btnNotifyActive
            // 
            this.btnNotifyActive.Checked = false;
            this.btnNotifyActive.CheckOnClick = true;
            this.btnNotifyActive.CheckState = System.Windows.Forms.CheckState.Checked;
            this.btnNotifyActive.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnNotifyActive.Image = global::Brareza.LogViewer.Properties.Resources.error;
            this.btnNotifyActive.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNotifyActive.Name = "btnNotifyActive";
            this.btnNotifyActive.Size = new System.Drawing.Size(23, 22);
            this.btnNotifyActive.Text = "Notify";
            this.btnNotifyActive.ToolTipText = "Allow tray icon blink on errors";
            this.btnNotifyActive.CheckStateChanged += new System.EventHandler(this.btnNotifyActive_CheckStateChanged);
            // 
            // btnColorize
            // 
            this.btnColorize.CheckOnClick = true;
            this.btnColorize.Image = global::Brareza.LogViewer.Properties.Resources.color;
            this.btnColorize.Name = "btnColorize";
            this.btnColorize.Size = new System.Drawing.Size(23, 22);
            this.btnColorize.ToolTipText = "Turn on extra colorization";
            this.btnColorize.CheckedChanged += new System.EventHandler(this.btnColorize_CheckedChanged);
            // 
            // btnFilters
            // 
            this.btnFilters.Image = global::Brareza.LogViewer.Properties.Resources.filters;
            this.btnFilters.Name = "btnFilters";
            this.btnFilters.Size = new System.Drawing.Size(23, 22);
            this.btnFilters.ToolTipText = "Log Filters\n(hold CTRL to temporary remove filters)";
            this.btnFilters.Click += new System.EventHandler(this.toolBarFilters_Click);
            // 
            // btnExport
            // 
            this.btnExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnExport.Image = global::Brareza.LogViewer.Properties.Resources.export;
            this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(23, 22);
            this.btnExport.Text = "Export";
            this.btnExport.ToolTipText = "Export filtered log content\n(hold CTRL to export selection only)";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
            // 
            // edQuickFilter
            // 
            this.edQuickFilter.Name = "edQuickFilter";
            this.edQuickFilter.Size = new System.Drawing.Size(150, 25);
            this.edQuickFilter.ToolTipText = "Quick filter by text";
            this.edQuickFilter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edQuickFilter_KeyPress);
            // 
            // btnQuickFilter
            // 
            this.btnQuickFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnQuickFilter.Image = global::Brareza.LogViewer.Properties.Resources.level_filter;
            this.btnQuickFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQuickFilter.Name = "btnQuickFilter";
            this.btnQuickFilter.Size = new System.Drawing.Size(23, 22);
            this.btnQuickFilter.Text = "Apply";
            this.btnQuickFilter.ToolTipText = "Apply quick filter\n(hold CTRL to temporary remove filters)";
            this.btnQuickFilter.Click += new System.EventHandler(this.btnQuickFilter_Click);
            // 
            // toolBarDivider3
            // 
            this.toolBarDivider3.Name = "toolBarDivider3";
            this.toolBarDivider3.Size = new System.Drawing.Size(6, 25);
            // 
            // btnFitColumns
            // 
            this.btnFitColumns.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnFitColumns.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFitColumns.Image = global::Brareza.LogViewer.Properties.Resources.column;
            this.btnFitColumns.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFitColumns.Name = "btnFitColumns";
            this.btnFitColumns.Size = new System.Drawing.Size(23, 22);
            this.btnFitColumns.Text = "Fit";
            this.btnFitColumns.ToolTipText = "Fit columns\r\n(ALT+Q)";
            this.btnFitColumns.Click += new System.EventHandler(this.btnFitColumns_Click);
            // 
            // btnDeepSearch
            // 
            this.btnDeepSearch.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnDeepSearch.CheckOnClick = true;
            this.btnDeepSearch.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDeepSearch.Image = global::Brareza.LogViewer.Properties.Resources.search_member;
            this.btnDeepSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeepSearch.Name = "btnDeepSearch";
            this.btnDeepSearch.Size = new System.Drawing.Size(23, 22);
            this.btnDeepSearch.Text = "Deep search";
            this.btnDeepSearch.ToolTipText = "Toggle deep search (search by all log entry fields)";
            this.btnDeepSearch.CheckStateChanged += new System.EventHandler(this.btnDeepSearch_CheckStateChanged);
            this.btnDeepSearch.Click += new System.EventHandler(this.btnHightPreview_Click);
            // 
            // btnShowPid
            // 
            this.btnShowPid.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnShowPid.CheckOnClick = true;
            this.btnShowPid.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnShowPid.Image = global::Brareza.LogViewer.Properties.Resources.add_thread;
            this.btnShowPid.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowPid.Name = "btnShowPid";
            this.btnShowPid.Size = new System.Drawing.Size(23, 22);
            this.btnShowPid.Text = "PID";
            this.btnShowPid.ToolTipText = "Toggle PID column";
            this.btnShowPid.CheckStateChanged += new System.EventHandler(this.btnShowPid_CheckStateChanged);
            // 
            // btnShowProcess
            // 
            this.btnShowProcess.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnShowProcess.CheckOnClick = true;
            this.btnShowProcess.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnShowProcess.Image = global::Brareza.LogViewer.Properties.Resources.process;
            this.btnShowProcess.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowProcess.Name = "btnShowProcess";
            this.btnShowProcess.Size = new System.Drawing.Size(23, 22);
            this.btnShowProcess.Text = "Process";
            this.btnShowProcess.ToolTipText = "Check to view process instead of module";
            this.btnShowProcess.CheckStateChanged += new System.EventHandler(this.btnShowProcess_CheckStateChanged);
            // 
            // ddTimeMode
            // 
            this.ddTimeMode.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.ddTimeMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ddTimeMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTimeModeViewer,
            this.mnuTimeModeSource,
            this.mnuTimeModeUTC});
            this.ddTimeMode.Image = global::Brareza.LogViewer.Properties.Resources.clock;
            this.ddTimeMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ddTimeMode.Name = "ddTimeMode";
            this.ddTimeMode.Size = new System.Drawing.Size(29, 22);
            this.ddTimeMode.Text = "Date time mode";
            // 
            // mnuTimeModeViewer
            // 
            this.mnuTimeModeViewer.Name = "mnuTimeModeViewer";
            this.mnuTimeModeViewer.Size = new System.Drawing.Size(159, 22);
            this.mnuTimeModeViewer.Text = "This computer";
            this.mnuTimeModeViewer.ToolTipText = "View date time as of this computer\nNB! LogViewer will reload all data";
            this.mnuTimeModeViewer.Click += new System.EventHandler(this.mnuTimeModeViewer_Click);
            // 
            // mnuTimeModeSource
            // 
            this.mnuTimeModeSource.Name = "mnuTimeModeSource";
            this.mnuTimeModeSource.Size = new System.Drawing.Size(159, 22);
            this.mnuTimeModeSource.Text = "Source computer";
            this.mnuTimeModeSource.ToolTipText = "View date time as of source computer\nNB! LogViewer will reload all data";
            this.mnuTimeModeSource.Click += new System.EventHandler(this.mnuTimeModeSource_Click);
            // 
            // mnuTimeModeUTC
            // 
            this.mnuTimeModeUTC.Name = "mnuTimeModeUTC";
            this.mnuTimeModeUTC.Size = new System.Drawing.Size(159, 22);
            this.mnuTimeModeUTC.Text = "UTC";
            this.mnuTimeModeUTC.ToolTipText = "View date time as of UTC\nNB! LogViewer will reload all data";
            this.mnuTimeModeUTC.Click += new System.EventHandler(this.mnuTimeModeUTC_Click);
            // 
            // btnPreciseTime
            // 
            this.btnPreciseTime.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnPreciseTime.CheckOnClick = true;
            this.btnPreciseTime.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPreciseTime.Image = global::Brareza.LogViewer.Properties.Resources.SubsecondPrecision_16;
            this.btnPreciseTime.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPreciseTime.Name = "btnPreciseTime";
            this.btnPreciseTime.Size = new System.Drawing.Size(23, 22);
            this.btnPreciseTime.Text = "Precise";
            this.btnPreciseTime.ToolTipText = "Toggle time subsecond precision";
            this.btnPreciseTime.Click += new System.EventHandler(this.btnPreciseTime_CheckedChanged);
            // 
            // btnHightPreview
            // 
            this.btnHightPreview.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnHightPreview.CheckOnClick = true;
            this.btnHightPreview.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnHightPreview.Image = global::Brareza.LogViewer.Properties.Resources.icnView;
            this.btnHightPreview.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHightPreview.Name = "btnHightPreview";
            this.btnHightPreview.Size = new System.Drawing.Size(23, 22);
            this.btnHightPreview.Text = "High Preview";
            this.btnHightPreview.ToolTipText = "Toggle preview search / filter highlight";
            this.btnHightPreview.Click += new System.EventHandler(this.btnHightPreview_Click);
            // 
            // btnCompress
            // 
            this.btnCompress.Image = global::Brareza.LogViewer.Properties.Resources.icnCompile;
            this.btnCompress.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCompress.Name = "btnCompress";
            this.btnCompress.Size = new System.Drawing.Size(44, 22);
            this.btnCompress.Text = "ZIP";
            this.btnCompress.ToolTipText = "Compress log files";
            this.btnCompress.Click += new System.EventHandler(this.btnCompress_Click);
            // 
            // lblClearTime
            // 
            this.lblClearTime.DoubleClickEnabled = true;
            this.lblClearTime.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblClearTime.ForeColor = System.Drawing.Color.Red;
            this.lblClearTime.Name = "lblClearTime";
            this.lblClearTime.Size = new System.Drawing.Size(96, 22);
            this.lblClearTime.Text = "<last clear time>";
            this.lblClearTime.ToolTipText = "Last time current view was cleared.";
            this.lblClearTime.Visible = false;
            this.lblClearTime.DoubleClick += new System.EventHandler(this.lblClearTime_DoubleClick);
            // 
            // openLogDialog
            // 
            this.openLogDialog.DefaultExt = "log";
            this.openLogDialog.Filter = "Log Files (*.log)|*.log|All Files (*.*)|*.*";
            this.openLogDialog.Multiselect = true;
            this.openLogDialog.Title = "Import Log Files";
            // 
            // splitViewPreview
            // 
            this.splitViewPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitViewPreview.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitViewPreview.Location = new System.Drawing.Point(0, 49);
            this.splitViewPreview.Name = "splitViewPreview";
            this.splitViewPreview.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitViewPreview.Panel1
            // 
            this.splitViewPreview.Panel1.Controls.Add(this.gridLog);
            // 
            // splitViewPreview.Panel2
            // 
            this.splitViewPreview.Panel2.Controls.Add(this.layLow);
            this.splitViewPreview.Size = new System.Drawing.Size(1038, 564);
            this.splitViewPreview.SplitterDistance = 298;
            this.splitViewPreview.SplitterWidth = 5;
            this.splitViewPreview.TabIndex = 18;
            // 
            // gridLog
            // 
            this.gridLog.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gridLog.BackColor = System.Drawing.SystemColors.Control;
            this.gridLog.ContextMenuStrip = this.ctxLogMenu;
            this.gridLog.Location = new System.Drawing.Point(3, 0);
            this.gridLog.Name = "gridLog";
            this.gridLog.Size = new System.Drawing.Size(1032, 298);
            this.gridLog.SortColumn = 0;
            this.gridLog.SortOrder = System.Windows.Forms.SortOrder.Descending;
            this.gridLog.TabIndex = 0;
            this.gridLog.SelectionChanged += new System.Action(this.gridLog_SelectionChanged);
            this.gridLog.KeyboardNavigation += new System.Action<System.Windows.Forms.Keys, bool, int>(this.gridLog_KeyboardNavigation);
            this.gridLog.SortChanged += new System.Action(this.gridLog_SortChanged);
            this.gridLog.ScrollChanged += new System.Action(this.gridLog_ScrollChanged);
            this.gridLog.Zoom += new System.Action<int>(this.gridLog_Zoom);
            // 
            // ctxLogMenu
            // 
            this.ctxLogMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctxLogCopy,
            this.ctxLogCopyXml,
            this.ctxLogCopyRtf,
            this.toolStripSeparator7,
            this.mnuToggleBookmark,
            this.mnuClearBookmarks,
            this.mnuNextBookmark,
            this.toolStripSeparator10,
            this.ctxLogViewXml,
            this.ctxLogSmart});
            this.ctxLogMenu.Name = "ctxLogMenu";
            this.ctxLogMenu.Size = new System.Drawing.Size(186, 192);
            this.ctxLogMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ctxLogMenu_Opening);
            // 
            // ctxLogCopy
            // 
            this.ctxLogCopy.Image = global::Brareza.LogViewer.Properties.Resources.edit_copy;
            this.ctxLogCopy.Name = "ctxLogCopy";
            this.ctxLogCopy.Size = new System.Drawing.Size(185, 22);
            this.ctxLogCopy.Text = "&Copy";
            this.ctxLogCopy.Click += new System.EventHandler(this.ctxLogCopy_Click);
            // 
            // ctxLogCopyXml
            // 
            this.ctxLogCopyXml.Image = global::Brareza.LogViewer.Properties.Resources.xml;
            this.ctxLogCopyXml.Name = "ctxLogCopyXml";
            this.ctxLogCopyXml.Size = new System.Drawing.Size(185, 22);
            this.ctxLogCopyXml.Text = "Copy XML";
            this.ctxLogCopyXml.Click += new System.EventHandler(this.ctxLogCopyXml_Click);
            // 
            // ctxLogCopyRtf
            // 
            this.ctxLogCopyRtf.Image = global::Brareza.LogViewer.Properties.Resources.html1;
            this.ctxLogCopyRtf.Name = "ctxLogCopyRtf";
            this.ctxLogCopyRtf.Size = new System.Drawing.Size(185, 22);
            this.ctxLogCopyRtf.Text = "Copy RTF";
            this.ctxLogCopyRtf.Click += new System.EventHandler(this.ctxLogCopyRtf_Click_1);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(182, 6);
            // 
            // mnuToggleBookmark
            // 
            this.mnuToggleBookmark.Image = global::Brareza.LogViewer.Properties.Resources.bookmark2;
            this.mnuToggleBookmark.Name = "mnuToggleBookmark";
            this.mnuToggleBookmark.Size = new System.Drawing.Size(185, 22);
            this.mnuToggleBookmark.Text = "Toggle Bookmark";
            this.mnuToggleBookmark.Click += new System.EventHandler(this.mnuToggleBookmark_Click);
            // 
            // mnuClearBookmarks
            // 
            this.mnuClearBookmarks.Image = global::Brareza.LogViewer.Properties.Resources.clear;
            this.mnuClearBookmarks.Name = "mnuClearBookmarks";
            this.mnuClearBookmarks.Size = new System.Drawing.Size(185, 22);
            this.mnuClearBookmarks.Text = "Clear all Bookmarks";
            this.mnuClearBookmarks.Click += new System.EventHandler(this.mnuClearBookmarks_Click);
            // 
            // mnuNextBookmark
            // 
            this.mnuNextBookmark.Image = global::Brareza.LogViewer.Properties.Resources.find_next;
            this.mnuNextBookmark.Name = "mnuNextBookmark";
            this.mnuNextBookmark.Size = new System.Drawing.Size(185, 22);
            this.mnuNextBookmark.Text = "Go to next Bookmark";
            this.mnuNextBookmark.Click += new System.EventHandler(this.mnuNextBookmark_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(182, 6);
            // 
            // ctxLogViewXml
            // 
            this.ctxLogViewXml.Image = global::Brareza.LogViewer.Properties.Resources.icnView;
            this.ctxLogViewXml.Name = "ctxLogViewXml";
            this.ctxLogViewXml.Size = new System.Drawing.Size(185, 22);
            this.ctxLogViewXml.Text = "View Xml ...";
            this.ctxLogViewXml.Visible = false;
            this.ctxLogViewXml.Click += new System.EventHandler(this.ctxLogViewXml_Click);
            // 
            // ctxLogSmart
            // 
            this.ctxLogSmart.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctxLogSmartSource,
            this.ctxLogSmartModule,
            this.ctxLogSmartProcess,
            this.toolStripSeparator11,
            this.ctxLogSmartPID,
            this.ctxLogSmartTID,
            this.ctxLogSmartBoth});
            this.ctxLogSmart.Image = global::Brareza.LogViewer.Properties.Resources.level_filter;
            this.ctxLogSmart.Name = "ctxLogSmart";
            this.ctxLogSmart.Size = new System.Drawing.Size(185, 22);
            this.ctxLogSmart.Text = "Smart filter on ...";
            // 
            // ctxLogSmartSource
            // 
            this.ctxLogSmartSource.Name = "ctxLogSmartSource";
            this.ctxLogSmartSource.Size = new System.Drawing.Size(157, 22);
            this.ctxLogSmartSource.Text = "Source";
            this.ctxLogSmartSource.Click += new System.EventHandler(this.ctxLogSmartSource_Click);
            // 
            // ctxLogSmartModule
            // 
            this.ctxLogSmartModule.Name = "ctxLogSmartModule";
            this.ctxLogSmartModule.Size = new System.Drawing.Size(157, 22);
            this.ctxLogSmartModule.Text = "Module";
            this.ctxLogSmartModule.Click += new System.EventHandler(this.ctxLogSmartModule_Click);
            // 
            // ctxLogSmartProcess
            // 
            this.ctxLogSmartProcess.Name = "ctxLogSmartProcess";
            this.ctxLogSmartProcess.Size = new System.Drawing.Size(157, 22);
            this.ctxLogSmartProcess.Text = "Process";
            this.ctxLogSmartProcess.Click += new System.EventHandler(this.ctxLogSmartProcess_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(154, 6);
            // 
            // ctxLogSmartPID
            // 
            this.ctxLogSmartPID.Image = global::Brareza.LogViewer.Properties.Resources.process;
            this.ctxLogSmartPID.Name = "ctxLogSmartPID";
            this.ctxLogSmartPID.Size = new System.Drawing.Size(157, 22);
            this.ctxLogSmartPID.Text = "Process ID (PID)";
            this.ctxLogSmartPID.Click += new System.EventHandler(this.ctxLogSmartPID_Click);
            // 
            // ctxLogSmartTID
            // 
            this.ctxLogSmartTID.Image = global::Brareza.LogViewer.Properties.Resources.add_thread;
            this.ctxLogSmartTID.Name = "ctxLogSmartTID";
            this.ctxLogSmartTID.Size = new System.Drawing.Size(157, 22);
            this.ctxLogSmartTID.Text = "Thread ID (TID)";
            this.ctxLogSmartTID.Click += new System.EventHandler(this.ctxLogSmartTID_Click);
            // 
            // ctxLogSmartBoth
            // 
            this.ctxLogSmartBoth.Image = global::Brareza.LogViewer.Properties.Resources.add_thread;
            this.ctxLogSmartBoth.Name = "ctxLogSmartBoth";
            this.ctxLogSmartBoth.Size = new System.Drawing.Size(157, 22);
            this.ctxLogSmartBoth.Text = "Both PID + TID";
            this.ctxLogSmartBoth.Click += new System.EventHandler(this.ctxLogSmartBoth_Click);
            // 
            // layLow
            // 
            this.layLow.ColumnCount = 1;
            this.layLow.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layLow.Controls.Add(this.layPreviewFilters, 0, 1);
            this.layLow.Controls.Add(this.layFind, 0, 2);
            this.layLow.Controls.Add(this.logOverview, 0, 0);
            this.layLow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layLow.Location = new System.Drawing.Point(0, 0);
            this.layLow.Margin = new System.Windows.Forms.Padding(0);
            this.layLow.Name = "layLow";
            this.layLow.RowCount = 3;
            this.layLow.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layLow.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layLow.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layLow.Size = new System.Drawing.Size(1038, 261);
            this.layLow.TabIndex = 0;
            // 
            // layPreviewFilters
            // 
            this.layPreviewFilters.ColumnCount = 2;
            this.layPreviewFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layPreviewFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layPreviewFilters.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layPreviewFilters.Controls.Add(this.groupJump, 1, 0);
            this.layPreviewFilters.Controls.Add(this.layPreviewHeaderBody, 0, 0);
            this.layPreviewFilters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layPreviewFilters.Location = new System.Drawing.Point(0, 13);
            this.layPreviewFilters.Margin = new System.Windows.Forms.Padding(0);
            this.layPreviewFilters.Name = "layPreviewFilters";
            this.layPreviewFilters.RowCount = 1;
            this.layPreviewFilters.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layPreviewFilters.Size = new System.Drawing.Size(1038, 216);
            this.layPreviewFilters.TabIndex = 13;
            // 
            // groupJump
            // 
            this.groupJump.Controls.Add(this.stripDebugFilter);
            this.groupJump.Controls.Add(this.toolStrip3);
            this.groupJump.Controls.Add(this.toolStrip2);
            this.groupJump.Controls.Add(this.toolStrip1);
            this.groupJump.Controls.Add(this.toolWarn);
            this.groupJump.Controls.Add(this.stripErr);
            this.groupJump.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupJump.Location = new System.Drawing.Point(875, 3);
            this.groupJump.Name = "groupJump";
            this.groupJump.Size = new System.Drawing.Size(160, 210);
            this.groupJump.TabIndex = 1;
            this.groupJump.TabStop = false;
            this.groupJump.Text = "Filter && Jump";
            // 
            // stripDebugFilter
            // 
            this.stripDebugFilter.AllowMerge = false;
            this.stripDebugFilter.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.stripDebugFilter.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDebugPrev,
            this.chkDebug,
            this.btnDebugNext});
            this.stripDebugFilter.Location = new System.Drawing.Point(3, 142);
            this.stripDebugFilter.Name = "stripDebugFilter";
            this.stripDebugFilter.Size = new System.Drawing.Size(154, 25);
            this.stripDebugFilter.TabIndex = 5;
            this.stripDebugFilter.Text = "toolStrip4";
            // 
            // btnDebugPrev
            // 
            this.btnDebugPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDebugPrev.Image = global::Brareza.LogViewer.Properties.Resources.back;
            this.btnDebugPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDebugPrev.Name = "btnDebugPrev";
            this.btnDebugPrev.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnDebugPrev.Size = new System.Drawing.Size(23, 22);
            this.btnDebugPrev.Text = "Up";
            this.btnDebugPrev.Click += new System.EventHandler(this.btnDebugPrev_Click);
            // 
            // chkDebug
            // 
            this.chkDebug.CheckOnClick = true;
            this.chkDebug.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.chkDebug.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkDebug.ForeColor = System.Drawing.Color.Green;
            this.chkDebug.Image = ((System.Drawing.Image)(resources.GetObject("chkDebug.Image")));
            this.chkDebug.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkDebug.Name = "chkDebug";
            this.chkDebug.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkDebug.Size = new System.Drawing.Size(53, 22);
            this.chkDebug.Text = "Debug";
            this.chkDebug.CheckedChanged += new System.EventHandler(this.chkDebug_CheckedChanged);
            // 
            // btnDebugNext
            // 
            this.btnDebugNext.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnDebugNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDebugNext.Image = global::Brareza.LogViewer.Properties.Resources.next;
            this.btnDebugNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDebugNext.Name = "btnDebugNext";
            this.btnDebugNext.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnDebugNext.Size = new System.Drawing.Size(23, 22);
            this.btnDebugNext.Text = "Down";
            this.btnDebugNext.Click += new System.EventHandler(this.btnDebugNext_Click);
            // 
            // toolStrip3
            // 
            this.toolStrip3.AllowMerge = false;
            this.toolStrip3.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnVerbosePrev,
            this.chkVerbose,
            this.btnVerboseNext});
            this.toolStrip3.Location = new System.Drawing.Point(3, 117);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(154, 25);
            this.toolStrip3.TabIndex = 4;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // btnVerbosePrev
            // 
            this.btnVerbosePrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnVerbosePrev.Image = global::Brareza.LogViewer.Properties.Resources.back;
            this.btnVerbosePrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnVerbosePrev.Name = "btnVerbosePrev";
            this.btnVerbosePrev.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnVerbosePrev.Size = new System.Drawing.Size(23, 22);
            this.btnVerbosePrev.Text = "Up";
            this.btnVerbosePrev.Click += new System.EventHandler(this.btnVerbPrev_Click);
            // 
            // chkVerbose
            // 
            this.chkVerbose.CheckOnClick = true;
            this.chkVerbose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.chkVerbose.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkVerbose.ForeColor = System.Drawing.Color.DimGray;
            this.chkVerbose.Image = ((System.Drawing.Image)(resources.GetObject("chkVerbose.Image")));
            this.chkVerbose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkVerbose.Name = "chkVerbose";
            this.chkVerbose.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkVerbose.Size = new System.Drawing.Size(62, 22);
            this.chkVerbose.Text = "Verbose";
            this.chkVerbose.CheckedChanged += new System.EventHandler(this.chkVerbose_CheckedChanged);
            // 
            // btnVerboseNext
            // 
            this.btnVerboseNext.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnVerboseNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnVerboseNext.Image = global::Brareza.LogViewer.Properties.Resources.next;
            this.btnVerboseNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnVerboseNext.Name = "btnVerboseNext";
            this.btnVerboseNext.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnVerboseNext.Size = new System.Drawing.Size(23, 22);
            this.btnVerboseNext.Text = "Down";
            this.btnVerboseNext.Click += new System.EventHandler(this.btnVerbNext_Click);
            // 
            // toolStrip2
            // 
            this.toolStrip2.AllowMerge = false;
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnTracePrev,
            this.chkTrace,
            this.btnTraceNext});
            this.toolStrip2.Location = new System.Drawing.Point(3, 92);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(154, 25);
            this.toolStrip2.TabIndex = 3;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnTracePrev
            // 
            this.btnTracePrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnTracePrev.Image = global::Brareza.LogViewer.Properties.Resources.back;
            this.btnTracePrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTracePrev.Name = "btnTracePrev";
            this.btnTracePrev.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnTracePrev.Size = new System.Drawing.Size(23, 22);
            this.btnTracePrev.Text = "Up";
            this.btnTracePrev.Click += new System.EventHandler(this.btnTracePrev_Click);
            // 
            // chkTrace
            // 
            this.chkTrace.CheckOnClick = true;
            this.chkTrace.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.chkTrace.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkTrace.ForeColor = System.Drawing.Color.DimGray;
            this.chkTrace.Image = ((System.Drawing.Image)(resources.GetObject("chkTrace.Image")));
            this.chkTrace.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkTrace.Name = "chkTrace";
            this.chkTrace.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkTrace.Size = new System.Drawing.Size(45, 22);
            this.chkTrace.Text = "Trace";
            this.chkTrace.CheckedChanged += new System.EventHandler(this.chkTrace_CheckedChanged);
            // 
            // btnTraceNext
            // 
            this.btnTraceNext.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnTraceNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnTraceNext.Image = global::Brareza.LogViewer.Properties.Resources.next;
            this.btnTraceNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTraceNext.Name = "btnTraceNext";
            this.btnTraceNext.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnTraceNext.Size = new System.Drawing.Size(23, 22);
            this.btnTraceNext.Text = "Down";
            this.btnTraceNext.Click += new System.EventHandler(this.btnTraceNext_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.AllowMerge = false;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.chkInfo,
            this.toolStripButton4});
            this.toolStrip1.Location = new System.Drawing.Point(3, 67);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(154, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = global::Brareza.LogViewer.Properties.Resources.back;
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripButton1.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton1.Text = "Up";
            this.toolStripButton1.Click += new System.EventHandler(this.btnInfoPrev_Click);
            // 
            // chkInfo
            // 
            this.chkInfo.CheckOnClick = true;
            this.chkInfo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.chkInfo.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkInfo.ForeColor = System.Drawing.Color.Black;
            this.chkInfo.Image = ((System.Drawing.Image)(resources.GetObject("chkInfo.Image")));
            this.chkInfo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkInfo.Name = "chkInfo";
            this.chkInfo.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkInfo.Size = new System.Drawing.Size(97, 22);
            this.chkInfo.Text = "Informational";
            this.chkInfo.CheckedChanged += new System.EventHandler(this.chkInformational_CheckedChanged);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton4.Image = global::Brareza.LogViewer.Properties.Resources.next;
            this.toolStripButton4.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripButton4.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton4.Text = "Down";
            this.toolStripButton4.Click += new System.EventHandler(this.btnInfoNext_Click);
            // 
            // toolWarn
            // 
            this.toolWarn.AllowMerge = false;
            this.toolWarn.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolWarn.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnWarnPrev,
            this.chkWarn,
            this.btnWarnNext});
            this.toolWarn.Location = new System.Drawing.Point(3, 42);
            this.toolWarn.Name = "toolWarn";
            this.toolWarn.Size = new System.Drawing.Size(154, 25);
            this.toolWarn.TabIndex = 1;
            this.toolWarn.Text = "toolStrip1";
            // 
            // btnWarnPrev
            // 
            this.btnWarnPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnWarnPrev.Image = global::Brareza.LogViewer.Properties.Resources.back;
            this.btnWarnPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWarnPrev.Name = "btnWarnPrev";
            this.btnWarnPrev.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnWarnPrev.Size = new System.Drawing.Size(23, 22);
            this.btnWarnPrev.Text = "Up";
            this.btnWarnPrev.Click += new System.EventHandler(this.btnWarnPrev_Click);
            // 
            // chkWarn
            // 
            this.chkWarn.CheckOnClick = true;
            this.chkWarn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.chkWarn.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkWarn.ForeColor = System.Drawing.Color.Blue;
            this.chkWarn.Image = ((System.Drawing.Image)(resources.GetObject("chkWarn.Image")));
            this.chkWarn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkWarn.Name = "chkWarn";
            this.chkWarn.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkWarn.Size = new System.Drawing.Size(71, 22);
            this.chkWarn.Text = "Warnings";
            this.chkWarn.CheckedChanged += new System.EventHandler(this.chkWarnings_CheckedChanged);
            // 
            // btnWarnNext
            // 
            this.btnWarnNext.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnWarnNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnWarnNext.Image = global::Brareza.LogViewer.Properties.Resources.next;
            this.btnWarnNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWarnNext.Name = "btnWarnNext";
            this.btnWarnNext.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnWarnNext.Size = new System.Drawing.Size(23, 22);
            this.btnWarnNext.Text = "Down";
            this.btnWarnNext.Click += new System.EventHandler(this.btnWarnNext_Click);
            // 
            // stripErr
            // 
            this.stripErr.AllowMerge = false;
            this.stripErr.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.stripErr.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnErrPrev,
            this.chkErr,
            this.btnErrNext});
            this.stripErr.Location = new System.Drawing.Point(3, 17);
            this.stripErr.Name = "stripErr";
            this.stripErr.Size = new System.Drawing.Size(154, 25);
            this.stripErr.TabIndex = 0;
            this.stripErr.Text = "toolStrip1";
            // 
            // btnErrPrev
            // 
            this.btnErrPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnErrPrev.Image = global::Brareza.LogViewer.Properties.Resources.back;
            this.btnErrPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnErrPrev.Name = "btnErrPrev";
            this.btnErrPrev.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnErrPrev.Size = new System.Drawing.Size(23, 22);
            this.btnErrPrev.Text = "Up";
            this.btnErrPrev.Click += new System.EventHandler(this.btnErrPrev_Click);
            // 
            // chkErr
            // 
            this.chkErr.CheckOnClick = true;
            this.chkErr.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.chkErr.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.chkErr.ForeColor = System.Drawing.Color.Red;
            this.chkErr.Image = ((System.Drawing.Image)(resources.GetObject("chkErr.Image")));
            this.chkErr.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkErr.Name = "chkErr";
            this.chkErr.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkErr.Size = new System.Drawing.Size(48, 22);
            this.chkErr.Text = "Errors";
            this.chkErr.CheckedChanged += new System.EventHandler(this.chkErrors_CheckedChanged);
            // 
            // btnErrNext
            // 
            this.btnErrNext.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnErrNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnErrNext.Image = global::Brareza.LogViewer.Properties.Resources.next;
            this.btnErrNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnErrNext.Name = "btnErrNext";
            this.btnErrNext.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnErrNext.Size = new System.Drawing.Size(23, 22);
            this.btnErrNext.Text = "Down";
            this.btnErrNext.Click += new System.EventHandler(this.btnErrNext_Click);
            // 
            // layPreviewHeaderBody
            // 
            this.layPreviewHeaderBody.ColumnCount = 2;
            this.layPreviewHeaderBody.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layPreviewHeaderBody.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layPreviewHeaderBody.Controls.Add(this.txtPreview, 0, 1);
            this.layPreviewHeaderBody.Controls.Add(this.entryLabelPanel, 0, 0);
            this.layPreviewHeaderBody.Controls.Add(this.linkSymHelp, 1, 0);
            this.layPreviewHeaderBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layPreviewHeaderBody.Location = new System.Drawing.Point(3, 3);
            this.layPreviewHeaderBody.Name = "layPreviewHeaderBody";
            this.layPreviewHeaderBody.RowCount = 2;
            this.layPreviewHeaderBody.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layPreviewHeaderBody.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layPreviewHeaderBody.Size = new System.Drawing.Size(866, 210);
            this.layPreviewHeaderBody.TabIndex = 1;
            // 
            // txtPreview
            // 
            this.txtPreview.BackColor = System.Drawing.SystemColors.Window;
            this.layPreviewHeaderBody.SetColumnSpan(this.txtPreview, 2);
            this.txtPreview.ContainerName = null;
            this.txtPreview.ContextMenuStrip = this.ctxPreview;
            this.txtPreview.CurrentControl = this.txtPreview;
            this.txtPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtPreview.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPreview.Location = new System.Drawing.Point(3, 28);
            this.txtPreview.Name = "txtPreview";
            this.txtPreview.ReadOnly = true;
            this.txtPreview.Size = new System.Drawing.Size(860, 179);
            this.txtPreview.TabIndex = 1;
            this.txtPreview.Text = "";
            this.txtPreview.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.txtPreview_LinkClicked);
            this.txtPreview.DoubleClick += new System.EventHandler(this.txtPreview_DoubleClick);
            // 
            // ctxPreview
            // 
            this.ctxPreview.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPreviewCopy,
            this.mnuPreviewCopyGuid,
            this.mnuPreviewCopySub,
            this.toolStripSeparator12,
            this.mnuIncludeExclude,
            this.toolStripSeparator5,
            this.mnuLookup,
            this.mnuPreviewItemBrowser});
            this.ctxPreview.Name = "ctxPreview";
            this.ctxPreview.Size = new System.Drawing.Size(188, 148);
            this.ctxPreview.Opening += new System.ComponentModel.CancelEventHandler(this.ctxPreview_Opening);
            // 
            // mnuPreviewCopy
            // 
            this.mnuPreviewCopy.Image = global::Brareza.LogViewer.Properties.Resources.edit_copy;
            this.mnuPreviewCopy.Name = "mnuPreviewCopy";
            this.mnuPreviewCopy.Size = new System.Drawing.Size(187, 22);
            this.mnuPreviewCopy.Text = "&Copy";
            this.mnuPreviewCopy.Click += new System.EventHandler(this.mnuPreviewCopy_Click);
            // 
            // mnuPreviewCopyGuid
            // 
            this.mnuPreviewCopyGuid.Image = global::Brareza.LogViewer.Properties.Resources.edit_copy;
            this.mnuPreviewCopyGuid.Name = "mnuPreviewCopyGuid";
            this.mnuPreviewCopyGuid.Size = new System.Drawing.Size(187, 22);
            this.mnuPreviewCopyGuid.Text = "Copy Guid";
            this.mnuPreviewCopyGuid.Click += new System.EventHandler(this.mnuPreviewCopyGuid_Click);
            // 
            // mnuPreviewCopySub
            // 
            this.mnuPreviewCopySub.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPreviewCopyName,
            this.mnuPreviewCopyClassGuid,
            this.mnuPreviewCopyType,
            this.mnuPreviewCopyAssembly,
            this.toolStripSeparator8,
            this.mnuPreviewCopyTooltip});
            this.mnuPreviewCopySub.Image = global::Brareza.LogViewer.Properties.Resources.edit_copy;
            this.mnuPreviewCopySub.Name = "mnuPreviewCopySub";
            this.mnuPreviewCopySub.Size = new System.Drawing.Size(187, 22);
            this.mnuPreviewCopySub.Text = "Copy More ...";
            // 
            // mnuPreviewCopyName
            // 
            this.mnuPreviewCopyName.Name = "mnuPreviewCopyName";
            this.mnuPreviewCopyName.Size = new System.Drawing.Size(161, 22);
            this.mnuPreviewCopyName.Text = "Name";
            this.mnuPreviewCopyName.Click += new System.EventHandler(this.mnuPreviewCopyName_Click);
            // 
            // mnuPreviewCopyClassGuid
            // 
            this.mnuPreviewCopyClassGuid.Name = "mnuPreviewCopyClassGuid";
            this.mnuPreviewCopyClassGuid.Size = new System.Drawing.Size(161, 22);
            this.mnuPreviewCopyClassGuid.Text = "Class Guid";
            this.mnuPreviewCopyClassGuid.Click += new System.EventHandler(this.mnuPreviewCopyClassGuid_Click);
            // 
            // mnuPreviewCopyType
            // 
            this.mnuPreviewCopyType.Name = "mnuPreviewCopyType";
            this.mnuPreviewCopyType.Size = new System.Drawing.Size(161, 22);
            this.mnuPreviewCopyType.Text = "Type Name";
            this.mnuPreviewCopyType.Click += new System.EventHandler(this.mnuPreviewCopyType_Click);
            // 
            // mnuPreviewCopyAssembly
            // 
            this.mnuPreviewCopyAssembly.Name = "mnuPreviewCopyAssembly";
            this.mnuPreviewCopyAssembly.Size = new System.Drawing.Size(161, 22);
            this.mnuPreviewCopyAssembly.Text = "Assembly";
            this.mnuPreviewCopyAssembly.Click += new System.EventHandler(this.mnuPreviewCopyAssembly_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(158, 6);
            // 
            // mnuPreviewCopyTooltip
            // 
            this.mnuPreviewCopyTooltip.Name = "mnuPreviewCopyTooltip";
            this.mnuPreviewCopyTooltip.Size = new System.Drawing.Size(161, 22);
            this.mnuPreviewCopyTooltip.Text = "Copy everything";
            this.mnuPreviewCopyTooltip.Click += new System.EventHandler(this.mnuPreviewCopyTooltip_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(184, 6);
            // 
            // mnuIncludeExclude
            // 
            this.mnuIncludeExclude.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSelectionInclude,
            this.mnuSelectionExclude});
            this.mnuIncludeExclude.Image = global::Brareza.LogViewer.Properties.Resources.FilteredText_16;
            this.mnuIncludeExclude.Name = "mnuIncludeExclude";
            this.mnuIncludeExclude.Size = new System.Drawing.Size(187, 22);
            this.mnuIncludeExclude.Text = "Selection filter ...";
            // 
            // mnuSelectionInclude
            // 
            this.mnuSelectionInclude.Name = "mnuSelectionInclude";
            this.mnuSelectionInclude.Size = new System.Drawing.Size(114, 22);
            this.mnuSelectionInclude.Text = "Include";
            this.mnuSelectionInclude.Click += new System.EventHandler(this.mnuSelectionInclude_Click);
            // 
            // mnuSelectionExclude
            // 
            this.mnuSelectionExclude.Name = "mnuSelectionExclude";
            this.mnuSelectionExclude.Size = new System.Drawing.Size(114, 22);
            this.mnuSelectionExclude.Text = "Exclude";
            this.mnuSelectionExclude.Click += new System.EventHandler(this.mnuSelectionExclude_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(184, 6);
            // 
            // mnuLookup
            // 
            this.mnuLookup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuLookupGoogle,
            this.mnuLookupEtrack,
            this.mnuLookupKB});
            this.mnuLookup.Image = global::Brareza.LogViewer.Properties.Resources.Search_16;
            this.mnuLookup.Name = "mnuLookup";
            this.mnuLookup.Size = new System.Drawing.Size(187, 22);
            this.mnuLookup.Text = "Lookup using ...";
            // 
            // mnuLookupGoogle
            // 
            this.mnuLookupGoogle.Image = global::Brareza.LogViewer.Properties.Resources.google;
            this.mnuLookupGoogle.Name = "mnuLookupGoogle";
            this.mnuLookupGoogle.Size = new System.Drawing.Size(160, 22);
            this.mnuLookupGoogle.Text = "Google";
            this.mnuLookupGoogle.Click += new System.EventHandler(this.mnuLookupGoogle_Click);
            // 
            // mnuLookupEtrack
            // 
            this.mnuLookupEtrack.Image = global::Brareza.LogViewer.Properties.Resources.syvenor2;
            this.mnuLookupEtrack.Name = "mnuLookupEtrack";
            this.mnuLookupEtrack.Size = new System.Drawing.Size(160, 22);
            this.mnuLookupEtrack.Text = "Etrack";
            this.mnuLookupEtrack.Click += new System.EventHandler(this.mnuLookupEtrack_Click);
            // 
            // mnuLookupKB
            // 
            this.mnuLookupKB.Image = global::Brareza.LogViewer.Properties.Resources.syvenor;
            this.mnuLookupKB.Name = "mnuLookupKB";
            this.mnuLookupKB.Size = new System.Drawing.Size(160, 22);
            this.mnuLookupKB.Text = "Knowledge Base";
            this.mnuLookupKB.Click += new System.EventHandler(this.mnuLookupKB_Click);
            // 
            // mnuPreviewItemBrowser
            // 
            this.mnuPreviewItemBrowser.Image = global::Brareza.LogViewer.Properties.Resources.icnView;
            this.mnuPreviewItemBrowser.Name = "mnuPreviewItemBrowser";
            this.mnuPreviewItemBrowser.Size = new System.Drawing.Size(187, 22);
            this.mnuPreviewItemBrowser.Text = "Open Item Browser ...";
            this.mnuPreviewItemBrowser.Click += new System.EventHandler(this.mnuPreviewItemBrowser_Click);
            // 
            // entryLabelPanel
            // 
            this.entryLabelPanel.AutoSize = true;
            this.entryLabelPanel.BackColor = System.Drawing.SystemColors.Control;
            this.entryLabelPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.entryLabelPanel.Controls.Add(this.entryLabel);
            this.entryLabelPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.entryLabelPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.entryLabelPanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.entryLabelPanel.Location = new System.Drawing.Point(3, 3);
            this.entryLabelPanel.Name = "entryLabelPanel";
            this.entryLabelPanel.Size = new System.Drawing.Size(826, 19);
            this.entryLabelPanel.TabIndex = 0;
            this.entryLabelPanel.Text = "[8] 12/12/2012 Text";
            // 
            // entryLabel
            // 
            this.entryLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.entryLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.entryLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.entryLabel.Location = new System.Drawing.Point(0, 0);
            this.entryLabel.Name = "entryLabel";
            this.entryLabel.ReadOnly = true;
            this.entryLabel.Size = new System.Drawing.Size(822, 15);
            this.entryLabel.TabIndex = 0;
            this.entryLabel.Text = "...";
            this.entryLabel.WordWrap = false;
            // 
            // linkSymHelp
            // 
            this.linkSymHelp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.linkSymHelp.AutoSize = true;
            this.linkSymHelp.Enabled = false;
            this.linkSymHelp.Location = new System.Drawing.Point(835, 6);
            this.linkSymHelp.Name = "linkSymHelp";
            this.linkSymHelp.Size = new System.Drawing.Size(28, 13);
            this.linkSymHelp.TabIndex = 2;
            this.linkSymHelp.TabStop = true;
            this.linkSymHelp.Text = "Help";
            this.linkSymHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkSymHelp_LinkClicked);
            this.linkSymHelp.MouseLeave += new System.EventHandler(this.linkSymHelp_MouseLeave);
            this.linkSymHelp.MouseHover += new System.EventHandler(this.linkSymHelp_MouseHover);
            // 
            // layFind
            // 
            this.layFind.ColumnCount = 6;
            this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layFind.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layFind.Controls.Add(this.findLabel, 1, 0);
            this.layFind.Controls.Add(this.edFind, 2, 0);
            this.layFind.Controls.Add(this.toolStripFind, 5, 0);
            this.layFind.Controls.Add(this.pictureBox1, 0, 0);
            this.layFind.Dock = System.Windows.Forms.DockStyle.Top;
            this.layFind.Location = new System.Drawing.Point(0, 229);
            this.layFind.Margin = new System.Windows.Forms.Padding(0);
            this.layFind.Name = "layFind";
            this.layFind.RowCount = 1;
            this.layFind.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layFind.Size = new System.Drawing.Size(1038, 32);
            this.layFind.TabIndex = 1;
            // 
            // findLabel
            // 
            this.findLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.findLabel.AutoSize = true;
            this.findLabel.Location = new System.Drawing.Point(28, 9);
            this.findLabel.Margin = new System.Windows.Forms.Padding(2);
            this.findLabel.Name = "findLabel";
            this.findLabel.Size = new System.Drawing.Size(31, 13);
            this.findLabel.TabIndex = 0;
            this.findLabel.Text = "Find:";
            this.findLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // edFind
            // 
            this.edFind.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.edFind.Location = new System.Drawing.Point(63, 5);
            this.edFind.Margin = new System.Windows.Forms.Padding(2);
            this.edFind.Name = "edFind";
            this.edFind.Size = new System.Drawing.Size(849, 21);
            this.edFind.TabIndex = 1;
            this.edFind.EnterPress += new System.EventHandler(this.edFind_EnterPress);
            this.edFind.TextChanged += new System.EventHandler(this.findText_SettingsChanged);
            // 
            // toolStripFind
            // 
            this.toolStripFind.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.toolStripFind.CanOverflow = false;
            this.toolStripFind.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripFind.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripFind.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFindNext,
            this.btnFindPrev,
            this.toolStripSeparator13,
            this.chkCase,
            this.chkRegex,
            this.chkFilterFind});
            this.toolStripFind.Location = new System.Drawing.Point(914, 3);
            this.toolStripFind.Name = "toolStripFind";
            this.toolStripFind.Size = new System.Drawing.Size(124, 25);
            this.toolStripFind.TabIndex = 4;
            this.toolStripFind.Text = "toolStrip4";
            // 
            // btnFindNext
            // 
            this.btnFindNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFindNext.Image = global::Brareza.LogViewer.Properties.Resources.back;
            this.btnFindNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFindNext.Name = "btnFindNext";
            this.btnFindNext.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnFindNext.Size = new System.Drawing.Size(23, 22);
            this.btnFindNext.Text = "Prev";
            this.btnFindNext.ToolTipText = "Search up";
            this.btnFindNext.Click += new System.EventHandler(this.findNext_Click);
            // 
            // btnFindPrev
            // 
            this.btnFindPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFindPrev.Image = global::Brareza.LogViewer.Properties.Resources.next;
            this.btnFindPrev.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFindPrev.Name = "btnFindPrev";
            this.btnFindPrev.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.btnFindPrev.Size = new System.Drawing.Size(23, 22);
            this.btnFindPrev.Text = "Next";
            this.btnFindPrev.ToolTipText = "Search down";
            this.btnFindPrev.Click += new System.EventHandler(this.findPrevious_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.toolStripSeparator13.Size = new System.Drawing.Size(6, 25);
            // 
            // chkCase
            // 
            this.chkCase.CheckOnClick = true;
            this.chkCase.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.chkCase.Image = global::Brareza.LogViewer.Properties.Resources._case;
            this.chkCase.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkCase.Name = "chkCase";
            this.chkCase.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkCase.Size = new System.Drawing.Size(23, 22);
            this.chkCase.Text = "Match case";
            this.chkCase.ToolTipText = "Case sensitive search";
            this.chkCase.CheckedChanged += new System.EventHandler(this.findText_SettingsChanged);
            // 
            // chkRegex
            // 
            this.chkRegex.CheckOnClick = true;
            this.chkRegex.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.chkRegex.Image = global::Brareza.LogViewer.Properties.Resources.SearchByExpression_16;
            this.chkRegex.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkRegex.Name = "chkRegex";
            this.chkRegex.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkRegex.Size = new System.Drawing.Size(23, 22);
            this.chkRegex.Text = "Regex";
            this.chkRegex.ToolTipText = "Use text as regular expression";
            this.chkRegex.CheckedChanged += new System.EventHandler(this.findText_SettingsChanged);
            // 
            // chkFilterFind
            // 
            this.chkFilterFind.CheckOnClick = true;
            this.chkFilterFind.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.chkFilterFind.Image = global::Brareza.LogViewer.Properties.Resources.FilteredText_16;
            this.chkFilterFind.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.chkFilterFind.Name = "chkFilterFind";
            this.chkFilterFind.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.chkFilterFind.Size = new System.Drawing.Size(23, 22);
            this.chkFilterFind.Text = "Filter mode";
            this.chkFilterFind.ToolTipText = "Text is a set of filters with +/- ops";
            this.chkFilterFind.CheckedChanged += new System.EventHandler(this.findText_SettingsChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pictureBox1.BackgroundImage = global::Brareza.LogViewer.Properties.Resources.Search_16;
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Location = new System.Drawing.Point(3, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(20, 20);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.picFind_Click);
            // 
            // logOverview
            // 
            this.logOverview.Cursor = System.Windows.Forms.Cursors.Hand;
            this.logOverview.Dock = System.Windows.Forms.DockStyle.Top;
            this.logOverview.Errors = true;
            this.logOverview.Filter = ((PriorityFilter)((PriorityFilter.Errors | PriorityFilter.Warnings)));
            this.logOverview.Location = new System.Drawing.Point(3, 0);
            this.logOverview.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.logOverview.Name = "logOverview";
            this.logOverview.Overview = null;
            this.logOverview.Size = new System.Drawing.Size(1032, 13);
            this.logOverview.TabIndex = 0;
            this.logOverview.Traces = false;
            this.logOverview.Warnings = true;
            this.logOverview.HashClicked += new System.Action<System.Guid>(this.logOverview_HashClicked);
            this.logOverview.HashHover += new System.Action<System.Guid>(this.logOverview_HashHover);
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 500;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.loggingToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.bookmarksToolStripMenuItem,
            this.feedsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(1038, 24);
            this.mainMenu.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuImportFiles,
            this.mnuImportFolder,
            this.mnuWatchFolders,
            this.mnuLogSegments,
            this.toolStripSeparator2,
            this.mnuExit});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // mnuImportFiles
            // 
            this.mnuImportFiles.Image = global::Brareza.LogViewer.Properties.Resources.open;
            this.mnuImportFiles.Name = "mnuImportFiles";
            this.mnuImportFiles.Size = new System.Drawing.Size(178, 22);
            this.mnuImportFiles.Text = "Import Log Files...";
            this.mnuImportFiles.Click += new System.EventHandler(this.btnImportFile_Click);
            // 
            // mnuImportFolder
            // 
            this.mnuImportFolder.Image = global::Brareza.LogViewer.Properties.Resources.open;
            this.mnuImportFolder.Name = "mnuImportFolder";
            this.mnuImportFolder.Size = new System.Drawing.Size(178, 22);
            this.mnuImportFolder.Text = "Import Log Folder...";
            this.mnuImportFolder.Click += new System.EventHandler(this.btnImportFolder_Click);
            // 
            // mnuWatchFolders
            // 
            this.mnuWatchFolders.Image = global::Brareza.LogViewer.Properties.Resources.zoom;
            this.mnuWatchFolders.Name = "mnuWatchFolders";
            this.mnuWatchFolders.Size = new System.Drawing.Size(178, 22);
            this.mnuWatchFolders.Text = "Watch Folders...";
            this.mnuWatchFolders.Click += new System.EventHandler(this.btnWatch_Click);
            // 
            // mnuLogSegments
            // 
            this.mnuLogSegments.Image = global::Brareza.LogViewer.Properties.Resources.import;
            this.mnuLogSegments.Name = "mnuLogSegments";
            this.mnuLogSegments.Size = new System.Drawing.Size(178, 22);
            this.mnuLogSegments.Text = "Walk Log Files...";
            this.mnuLogSegments.ToolTipText = "Open special window to choose files and walk on them.";
            this.mnuLogSegments.Click += new System.EventHandler(this.mnuLogSegments_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(175, 6);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(178, 22);
            this.mnuExit.Text = "E&xit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // loggingToolStripMenuItem
            // 
            this.loggingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuStart,
            this.mnuStop,
            this.toolStripSeparator3,
            this.mnuClear});
            this.loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";
            this.loggingToolStripMenuItem.Size = new System.Drawing.Size(63, 20);
            this.loggingToolStripMenuItem.Text = "&Logging";
            // 
            // mnuStart
            // 
            this.mnuStart.Image = global::Brareza.LogViewer.Properties.Resources.start;
            this.mnuStart.Name = "mnuStart";
            this.mnuStart.Size = new System.Drawing.Size(190, 22);
            this.mnuStart.Text = "Start Auto-Updating...";
            this.mnuStart.Click += new System.EventHandler(this.toolBarStart_Click);
            // 
            // mnuStop
            // 
            this.mnuStop.Image = global::Brareza.LogViewer.Properties.Resources.stop;
            this.mnuStop.Name = "mnuStop";
            this.mnuStop.Size = new System.Drawing.Size(190, 22);
            this.mnuStop.Text = "Stop Auto-Updating...";
            this.mnuStop.Click += new System.EventHandler(this.toolBarStop_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(187, 6);
            // 
            // mnuClear
            // 
            this.mnuClear.Image = global::Brareza.LogViewer.Properties.Resources.clear;
            this.mnuClear.Name = "mnuClear";
            this.mnuClear.Size = new System.Drawing.Size(190, 22);
            this.mnuClear.Text = "Clear";
            this.mnuClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRecent,
            this.mnuFilters,
            this.mnuColorize,
            this.mnuSmpVerboseLevels,
            this.mnuItemBrowser,
            this.mnuClearItemCache,
            this.toolStripSeparator4,
            this.mnuLogOptions});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.optionsToolStripMenuItem.Text = "&Options";
            // 
            // mnuRecent
            // 
            this.mnuRecent.CheckOnClick = true;
            this.mnuRecent.Image = global::Brareza.LogViewer.Properties.Resources.recent;
            this.mnuRecent.Name = "mnuRecent";
            this.mnuRecent.Size = new System.Drawing.Size(210, 22);
            this.mnuRecent.Text = "Monitor Recent Files Only";
            this.mnuRecent.CheckedChanged += new System.EventHandler(this.mnuRecent_CheckedChanged);
            // 
            // mnuFilters
            // 
            this.mnuFilters.Image = global::Brareza.LogViewer.Properties.Resources.filters;
            this.mnuFilters.Name = "mnuFilters";
            this.mnuFilters.Size = new System.Drawing.Size(210, 22);
            this.mnuFilters.Text = "Filters...";
            this.mnuFilters.Click += new System.EventHandler(this.toolBarFilters_Click);
            // 
            // mnuColorize
            // 
            this.mnuColorize.Image = global::Brareza.LogViewer.Properties.Resources.color;
            this.mnuColorize.Name = "mnuColorize";
            this.mnuColorize.Size = new System.Drawing.Size(210, 22);
            this.mnuColorize.Text = "Colorization settings...";
            this.mnuColorize.Click += new System.EventHandler(this.mnuColorize_Click);
            // 
            // mnuSmpVerboseLevels
            // 
            this.mnuSmpVerboseLevels.Image = global::Brareza.LogViewer.Properties.Resources.tape;
            this.mnuSmpVerboseLevels.Name = "mnuSmpVerboseLevels";
            this.mnuSmpVerboseLevels.Size = new System.Drawing.Size(210, 22);
            this.mnuSmpVerboseLevels.Text = "Extended Verbosities...";
            this.mnuSmpVerboseLevels.Click += new System.EventHandler(this.mnuSmpVerboseLevels_Click);
            // 
            // mnuItemBrowser
            // 
            this.mnuItemBrowser.Image = global::Brareza.LogViewer.Properties.Resources.metadata;
            this.mnuItemBrowser.Name = "mnuItemBrowser";
            this.mnuItemBrowser.Size = new System.Drawing.Size(210, 22);
            this.mnuItemBrowser.Text = "Item Browser...";
            this.mnuItemBrowser.Click += new System.EventHandler(this.itemBrowserItem_Click);
            // 
            // mnuClearItemCache
            // 
            this.mnuClearItemCache.Image = global::Brareza.LogViewer.Properties.Resources.clear;
            this.mnuClearItemCache.Name = "mnuClearItemCache";
            this.mnuClearItemCache.Size = new System.Drawing.Size(210, 22);
            this.mnuClearItemCache.Text = "Clear Item Cache";
            this.mnuClearItemCache.ToolTipText = "Clear internal item cache to update name of detected guids";
            this.mnuClearItemCache.Click += new System.EventHandler(this.mnuClearItemCache_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(207, 6);
            // 
            // mnuLogOptions
            // 
            this.mnuLogOptions.Name = "mnuLogOptions";
            this.mnuLogOptions.Size = new System.Drawing.Size(210, 22);
            this.mnuLogOptions.Text = "Log &Options...";
            this.mnuLogOptions.Click += new System.EventHandler(this.serverSettingsItem_Click);
            // 
            // bookmarksToolStripMenuItem
            // 
            this.bookmarksToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuBookmarksExport,
            this.mnuBookmarksImport,
            this.toolStripSeparator1,
            this.mnuBookmarksClear});
            this.bookmarksToolStripMenuItem.Name = "bookmarksToolStripMenuItem";
            this.bookmarksToolStripMenuItem.Size = new System.Drawing.Size(78, 20);
            this.bookmarksToolStripMenuItem.Text = "&Bookmarks";
            // 
            // mnuBookmarksExport
            // 
            this.mnuBookmarksExport.Image = global::Brareza.LogViewer.Properties.Resources.export;
            this.mnuBookmarksExport.Name = "mnuBookmarksExport";
            this.mnuBookmarksExport.Size = new System.Drawing.Size(119, 22);
            this.mnuBookmarksExport.Text = "Export...";
            this.mnuBookmarksExport.ToolTipText = "Export bookmarks";
            this.mnuBookmarksExport.Click += new System.EventHandler(this.mnuBookmarksExport_Click);
            // 
            // mnuBookmarksImport
            // 
            this.mnuBookmarksImport.Image = global::Brareza.LogViewer.Properties.Resources.import;
            this.mnuBookmarksImport.Name = "mnuBookmarksImport";
            this.mnuBookmarksImport.Size = new System.Drawing.Size(119, 22);
            this.mnuBookmarksImport.Text = "Import...";
            this.mnuBookmarksImport.ToolTipText = "Import bookmarks";
            this.mnuBookmarksImport.Click += new System.EventHandler(this.mnuBookmarksImport_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(116, 6);
            // 
            // mnuBookmarksClear
            // 
            this.mnuBookmarksClear.Image = global::Brareza.LogViewer.Properties.Resources.clear;
            this.mnuBookmarksClear.Name = "mnuBookmarksClear";
            this.mnuBookmarksClear.Size = new System.Drawing.Size(119, 22);
            this.mnuBookmarksClear.Text = "Clear";
            this.mnuBookmarksClear.ToolTipText = "Clear all bookmarks";
            // 
            // feedsToolStripMenuItem
            // 
            this.feedsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFeeds,
            this.mnuNewFeed});
            this.feedsToolStripMenuItem.Name = "feedsToolStripMenuItem";
            this.feedsToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.feedsToolStripMenuItem.Text = "F&eeds";
            // 
            // mnuFeeds
            // 
            this.mnuFeeds.Image = global::Brareza.LogViewer.Properties.Resources.feed;
            this.mnuFeeds.Name = "mnuFeeds";
            this.mnuFeeds.Size = new System.Drawing.Size(202, 22);
            this.mnuFeeds.Text = "Remote Log Feeds...";
            this.mnuFeeds.Click += new System.EventHandler(this.toolBarFeeds_Click);
            // 
            // mnuNewFeed
            // 
            this.mnuNewFeed.Image = global::Brareza.LogViewer.Properties.Resources.newfeed;
            this.mnuNewFeed.Name = "mnuNewFeed";
            this.mnuNewFeed.Size = new System.Drawing.Size(202, 22);
            this.mnuNewFeed.Text = "Start Remote Log Feed...";
            this.mnuNewFeed.Click += new System.EventHandler(this.toolBarFeedSource_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDebugConsole,
            this.mnuExportSettings,
            this.mnuImportSettings,
            this.mnuClone,
            this.toolStripSeparator6,
            this.mnuCheckForUpdatesNow,
            this.mnuAbout});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // mnuDebugConsole
            // 
            this.mnuDebugConsole.CheckOnClick = true;
            this.mnuDebugConsole.Image = global::Brareza.LogViewer.Properties.Resources.terminal;
            this.mnuDebugConsole.Name = "mnuDebugConsole";
            this.mnuDebugConsole.Size = new System.Drawing.Size(208, 22);
            this.mnuDebugConsole.Text = "Toggle Debug Console";
            this.mnuDebugConsole.Click += new System.EventHandler(this.mnuDebugConsole_Click);
            // 
            // mnuExportSettings
            // 
            this.mnuExportSettings.Image = global::Brareza.LogViewer.Properties.Resources.export;
            this.mnuExportSettings.Name = "mnuExportSettings";
            this.mnuExportSettings.Size = new System.Drawing.Size(208, 22);
            this.mnuExportSettings.Text = "&Export Settings...";
            this.mnuExportSettings.Click += new System.EventHandler(this.mnuExportSettings_Click);
            // 
            // mnuImportSettings
            // 
            this.mnuImportSettings.Image = global::Brareza.LogViewer.Properties.Resources.import;
            this.mnuImportSettings.Name = "mnuImportSettings";
            this.mnuImportSettings.Size = new System.Drawing.Size(208, 22);
            this.mnuImportSettings.Text = "&Import Settings...";
            this.mnuImportSettings.Click += new System.EventHandler(this.mnuImportSettings_Click);
            // 
            // mnuClone
            // 
            this.mnuClone.Image = global::Brareza.LogViewer.Properties.Resources.icn20Package;
            this.mnuClone.Name = "mnuClone";
            this.mnuClone.Size = new System.Drawing.Size(208, 22);
            this.mnuClone.Text = "Clone Log Viewer...";
            this.mnuClone.ToolTipText = "Copy current Log Viewer into specified folder";
            this.mnuClone.Click += new System.EventHandler(this.mnuClone_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(205, 6);
            // 
            // mnuCheckForUpdatesNow
            // 
            this.mnuCheckForUpdatesNow.Image = global::Brareza.LogViewer.Properties.Resources.find_next1;
            this.mnuCheckForUpdatesNow.Name = "mnuCheckForUpdatesNow";
            this.mnuCheckForUpdatesNow.Size = new System.Drawing.Size(208, 22);
            this.mnuCheckForUpdatesNow.Text = "Check for Updates Now...";
            this.mnuCheckForUpdatesNow.Click += new System.EventHandler(this.mnuCheckForUpdatesNow_Click);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Image = global::Brareza.LogViewer.Properties.Resources.help;
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(208, 22);
            this.mnuAbout.Text = "&About";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Brareza Log Viewer";
            this.notifyIcon.Visible = true;
            this.notifyIcon.Click += new System.EventHandler(this.notifyIcon_DoubleClick);
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // bgSearch
            // 
            this.bgSearch.WorkerReportsProgress = true;
            this.bgSearch.WorkerSupportsCancellation = true;
            this.bgSearch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgSearch_DoWork);
            this.bgSearch.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgSearch_ProgressChanged);
            this.bgSearch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSearch_RunWorkerCompleted);
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(1038, 637);
            this.Controls.Add(this.splitViewPreview);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.toolBar);
            this.Controls.Add(this.mainMenu);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.LastNormalPosition = new System.Drawing.Rectangle(15, 15, 1054, 675);
            this.Location = new System.Drawing.Point(0, 0);
            this.MainMenuStrip = this.mainMenu;
            this.MinimumSize = new System.Drawing.Size(400, 200);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Brareza Log Viewer";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MainForm_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MainForm_DragEnter);
            this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.MainForm_GiveFeedback);
            this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.MainForm_QueryContinueDrag);
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.ctxStatusContext.ResumeLayout(false);
            this.toolBar.ResumeLayout(false);
            this.toolBar.PerformLayout();
            this.splitViewPreview.Panel1.ResumeLayout(false);
            this.splitViewPreview.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitViewPreview)).EndInit();
            this.splitViewPreview.ResumeLayout(false);
            this.ctxLogMenu.ResumeLayout(false);
            this.layLow.ResumeLayout(false);
            this.layPreviewFilters.ResumeLayout(false);
            this.groupJump.ResumeLayout(false);
            this.groupJump.PerformLayout();
            this.stripDebugFilter.ResumeLayout(false);
            this.stripDebugFilter.PerformLayout();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolWarn.ResumeLayout(false);
            this.toolWarn.PerformLayout();
            this.stripErr.ResumeLayout(false);
            this.stripErr.PerformLayout();
            this.layPreviewHeaderBody.ResumeLayout(false);
            this.layPreviewHeaderBody.PerformLayout();
            this.ctxPreview.ResumeLayout(false);
            this.entryLabelPanel.ResumeLayout(false);
            this.entryLabelPanel.PerformLayout();
            this.layFind.ResumeLayout(false);
            this.layFind.PerformLayout();
            this.toolStripFind.ResumeLayout(false);
            this.toolStripFind.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
