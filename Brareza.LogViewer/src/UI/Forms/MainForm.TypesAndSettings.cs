/*
 * Defines the main form's nested helper types and moves its settings between a
 * SettingsAccessHelper store and the form's controls, static fields and the log monitor.
 * LoadSettings and SaveSettings handle the form's own keys and hand monitoring options to
 * MonitoredSettings, which keeps folder, severity and recent-file limits in static fields.
 * MonitoredSettings.Apply pushes the recent limits to LogMonitor under its lock. IsCurrent
 * recomputes the same values to see whether LogMonitor still matches. Check, called from the
 * vitality callback, re-imposes folder and severity while Override is on. Status methods render
 * row, limit and capacity figures into the status bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.DebugLog;
using Brareza.LogViewer.Feeds;
using Brareza.LogViewer.Framework;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;
using Brareza.Profiling.Support;
using Brareza.Profiling.Threading;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Forms
{
    public partial class MainForm : DialogBase
    {
        #region Types
        /// <summary>
        /// Combinable flags; All sets all four bits (15), and AllButFocus leaves out Focus, giving
        /// 1 + 4 + 8 = 13.
        /// </summary>
        [Flags]
        public enum ECenterGrid
        {
            None = 0,
            SelRow = 1,
            Focus = 2,
            FreePins = 4,
            ForceRedraw = 8,
            All = SelRow | Focus | FreePins | ForceRedraw,
            AllButFocus = SelRow | FreePins | ForceRedraw,
        }

        /// <summary>
        /// Snapshot of a single monitor event; From overwrites all three fields, so one instance
        /// can be reused for each new event.
        /// </summary>
        private class RecentLogMonitorEvent
        {
            public String File;
            public Boolean MajorAction;
            public LogMonitorEventType Type;

            public void From(LogMonitorEventType e, String file)
            {
                this.Type = e;
                this.File = file;
                // MajorAction is true when any bit of the MajorAction mask appears in the event
                // type, not only when all of its bits do.
                this.MajorAction = (e & LogMonitorEventType.MajorAction) != 0;
            }
        }

        /// <summary>
        /// Process-wide monitoring options shared by the form and the vitality callback; the recent
        /// limits use their sign as an on/off switch, see Value.
        /// </summary>
        internal static class MonitoredSettings
        {
            public const Int32 DefaultRecentFileLimit = 10;
            /// <summary>
            /// Negative, so with the defaults the day limit stays off while the file limit of 10
            /// becomes positive once recent monitoring is turned on.
            /// </summary>
            public const Int32 DefaultRecentDaysLimit = -3;

            internal static PriorityFilter Filters;
            internal static String LogFolder;

            private static Boolean _override = false;

            /// <summary>
            /// Volatile so that reads in IsCurrent and Apply see the latest value written by
            /// LoadSettings without taking a lock.
            /// </summary>
            internal static volatile Int32 RecentFileLimit = DefaultRecentFileLimit;
            internal static volatile Int32 RecentDaysLimit = DefaultRecentDaysLimit;

            internal static Boolean Override
            {
                get { return _override; }
                set
                {
                    if (_override != value)
                        _override = value;
                }
            }

            /// <summary>
            /// Tells whether LogMonitor's recent limits equal what Apply would set right now; the
            /// derivation here must stay identical to Apply's, or this will disagree with what
            /// Apply just set.
            /// </summary>
            public static Boolean IsCurrent
            {
                get
                {
                    Boolean recentOn = RegistrySettings.MonitorRecentFiles;

                    // Recent monitoring off: both limits are expected as negative magnitudes, e.g.
                    // stored 10 and -3 become -10 and -3.
                    if (!recentOn)
                    {
                        Int32 f = Value(false, RecentFileLimit);
                        Int32 d = Value(false, RecentDaysLimit);

                        return LogMonitor.RecentFileLimit == f && LogMonitor.RecentDaysLimit == d;
                    }
                    else
                    {
                        // Recent monitoring on: the file limit keeps its stored sign only when the
                        // day limit is positive, otherwise it is forced positive; the day limit
                        // then keeps its sign only if the file limit ended up positive. This
                        // leaves at least one result positive unless both are zero: file -10 with
                        // days -3 gives 10 and -3, while file -10 with days 5 gives -10 and 5.
                        Int32 f = 0 < RecentDaysLimit ? RecentFileLimit : Value(true, RecentFileLimit);
                        Int32 d = 0 < f ? RecentDaysLimit : Value(true, RecentDaysLimit);

                        return LogMonitor.RecentFileLimit == f && LogMonitor.RecentDaysLimit == d;
                    }
                }
            }

            internal static void SaveSettings(SettingsAccessHelper set)
            {
                // Stores the raw Override flag; LoadSettings combines it again with the
                // administrator check.
                set.SetValue("monset/active", Override);
                set.SetValue("monset/folder", LogFolder);
                set.SetValue("monset/severity", Filters);

                set.SetValue("monset/rfiles", RecentFileLimit);
                set.SetValue("monset/rdays", RecentDaysLimit);
            }

            internal static void LoadSettings(SettingsAccessHelper set)
            {
                LogFolder = set.GetValue("monset/folder", (String)null);
                // The fallback is the current Filters value, so a missing key leaves the field
                // unchanged.
                Filters = (PriorityFilter)set.GetInt("monset/severity", (Int32)Filters);
                // Override can only come back on when the process was started as administrator,
                // whatever flag was saved.
                Override = set.GetBool("monset/active", false) && EntryPoint.IsStartedAsAdministrator;

                RecentFileLimit = set.GetInt("monset/rfiles", DefaultRecentFileLimit);
                RecentDaysLimit = set.GetInt("monset/rdays", DefaultRecentDaysLimit);
            }

            /// <summary>
            /// Runs on each vitality callback; it does nothing unless Override is on, and it writes
            /// to LogMonitor only when the current value differs from the wanted one.
            /// </summary>
            internal static void Check()
            {
                if (!Override)
                    return;

                try
                {
                    // PriorityFilter.None and an empty folder both mean leave LogMonitor as it is,
                    // not clear it.
                    if (Filters != PriorityFilter.None)
                    {
                        PriorityFilter v = LogMonitor.NsLogOptions;

                        if (v != Filters)
                            LogMonitor.NsLogOptions = Filters;
                    }

                    if (!String.IsNullOrEmpty(LogFolder))
                    {
                        string d = LogMonitor.NSLogDirectory;

                        if (LogFolder != d)
                            LogMonitor.NSLogDirectory = LogFolder;
                    }
                }
                catch (System.Security.SecurityException x)
                {
                    // A security failure turns Override off, so later checks stop repeating the
                    // write; other exceptions are only shown, and the next check tries again.
                    ShowExternal(x);
                    Override = false;
                }
                catch (Exception x)
                {
                    ShowExternal(x);
                }
            }

            /// <summary>
            /// Encodes on/off in the sign of the magnitude: Value(true, -3) is 3 and Value(false,
            /// 10) is -10; zero stays zero either way.
            /// </summary>
            internal static Int32 Value(Boolean on, Int32 v)
            {
                return (on ? 1 : -1) * Math.Abs(v);
            }

            /// <summary>
            /// When the watch list has active entries, files, store and scan results are cleared
            /// before applying; otherwise the limits are applied without clearing.
            /// </summary>
            internal static void Apply()
            {
                Apply(LogMonitor.WatchList.HaveActive ? EClear.Files | EClear.Store | EClear.Scan : EClear.None);
            }

            internal static void Apply(EClear clear)
            {
                // Read once, so the locked section and the button states below use the same value.
                Boolean recentOn = RegistrySettings.MonitorRecentFiles;

                // With no form instance nothing is cleared or applied, and the buttons are left
                // alone.
                if (Instance != null)
                    lock (LogMonitor.SyncRoot)
                    {
                        if (clear != EClear.None)
                            Instance.Clear(clear);

                        if (!recentOn)
                        {
                            LogMonitor.SetRecentSettings(Value(false, RecentFileLimit), Value(false, RecentDaysLimit), false);
                        }
                        else
                        {
                            // Same derivation as IsCurrent; keep the two in step.
                            Int32 f = 0 < RecentDaysLimit ? RecentFileLimit : Value(true, RecentFileLimit);
                            Int32 d = 0 < f ? RecentDaysLimit : Value(true, RecentDaysLimit);

                            LogMonitor.SetRecentSettings(f, d, true);
                        }
                    }

                if (Instance != null)
                {
                    Instance.btnRecent.Checked = recentOn;
                    Instance.mnuRecent.Checked = recentOn;
                }
            }
        }

        private class CollectClipboardData
        {
            public String Type;
            public Int32 Count;
            public DataObject Result;
        }

        private class ExportRequest
        {
            public String FileName;
            public Boolean OnlySelection;
        }

        internal class SearchRequest
        {
            public SearchReplaceParams Params;
            public Guid Result;
            public Int32 Version;
        }

        #endregion

        #region Delegates

        private delegate void ActivateNotifyIconDelegate(LogData data);

        private delegate void SyncFeedErrorHandlerDelegate(LogFeed feed);

        #endregion

        #region Public members

        /// <summary>
        /// File dialog filter made of description and pattern pairs separated by '|'.
        /// </summary>
        public static string BookmarksFileFilter = "LogViewer Bookmarks|*.lvbm|All files|*.*";

        #endregion

        #region Internal members

        /// <summary>
        /// 300 ms expressed in TimeSpan ticks of 100 ns, i.e. 3,000,000 ticks.
        /// </summary>
        private static readonly long _tickThrottle = TimeSpan.FromMilliseconds(300).Ticks;
        private static readonly List<LogFeed> _feeds = new List<LogFeed>();
        /// <summary>
        /// Handler delegates are created once and reused, instead of allocating a new delegate each
        /// time one is attached.
        /// </summary>
        private static readonly EventHandler _onFeedError = OnFeedError;
        private static readonly SyncFeedErrorHandlerDelegate _onFeedSyncError = OnFeedSyncError;
        private static readonly NewDataEventHandler _onFeedNewData = OnFeedNewData;
        /// <summary>
        /// Static builder with an initial capacity of 1024 characters; every use of it shares this
        /// one buffer.
        /// </summary>
        private static readonly StringBuilder FooterBuilder = new StringBuilder(1024);

        public static string SettingsLocation
        {
            get
            {
                // With the override flag set, the path comes from a registry value, with an empty
                // string as fallback; otherwise it is the settings file in the startup folder.
                return OverrideSettingsLocation ? StringOps.ToString(RegistryOps.GetValue("SOFTWARE\\Brareza\\LogViewer\\SettingsPath", String.Empty)) : Path.Combine(ProjectSettings.StartupPath, "logview_settings.xml");
            }
            set
            {
                // Writes the registry value whatever OverrideSettingsLocation is, so the stored
                // path is only used once that flag is true.
                RegistryOps.SetValue("SOFTWARE\\Brareza\\LogViewer\\SettingsPath", value);
            }
        }

        /// <summary>
        /// Forwards to DebugMonitor; the form keeps no copy of this state, and CaptureOwnDebug
        /// works the same way.
        /// </summary>
        public static bool CaptureDebug
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return DebugMonitor.CaptureDebug;
            }
            set
            {
                DebugMonitor.CaptureDebug = value;
            }
        }

        public static bool CaptureOwnDebug
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return DebugMonitor.CaptureOwnDebug;
            }
            set
            {
                DebugMonitor.CaptureOwnDebug = value;
            }
        }

        /// <summary>
        /// Suggests a row limit of 250,000 per whole GiB of installed memory, kept between
        /// 1,000,000 and 50,000,000, and traces the memory size.
        /// </summary>
        public static int GetRecommendedMaxEntries()
        {
            UInt64 b1 = Win32.GetInstalledMemory();
            string s = StringOps.Format("[LV2 {0}] Installed memory: {1}", ProfilingPerformance.ProcessId, b1.ToString("N00"));

            Trace.WriteLine(s);

            // Integer division drops any partial GiB before multiplying: 8 GiB gives 2,000,000,
            // 3.5 GiB gives 3 × 250,000 = 750,000, and 256 GiB gives 64,000,000, which is capped
            // to 50,000,000.
            UInt64 v1 = Math.Min((b1 / 1073741824UL /* 1024 * 1024 * 1024 */) * 250000UL, 50000000UL);
            // Raises small results to 1,000,000, so 750,000 becomes 1,000,000; the cap above keeps
            // the cast to Int32 in range.
            Int32 v2 = (Int32)Math.Max(1000000UL, v1);

            return v2;
        }

        #endregion

        /// <summary>
        /// Settings mode restores the controls and static options, while layout mode restores only
        /// the grid header; base settings load first.
        /// </summary>
        public override void LoadSettings(SettingsAccessHelper set, ELoadSaveMode mo)
        {
            base.LoadSettings(set, mo);

            if (mo.IsSettings())
            {
                // Any failure when applying the stored splitter distance is ignored, and the
                // current distance is kept.
                try
                {
                    splitViewPreview.SplitterDistance = set.GetInt(DSP("viewh"), splitViewPreview.SplitterDistance);
                }
                catch
                {
                }

                // A stored connection string takes priority, and a discovered one is used when it
                // is empty; either is applied only when the options dialog's remdb flag (default
                // true) is set.
                String o = set.GetSecureValue(DSP("remotedb"), String.Empty);

                if (String.IsNullOrEmpty(o))
                    o = OptionsForm.DiscoverDatabaseConnectionString();

                if (!String.IsNullOrEmpty(o) && set.GetBool(@"dialogs/OptionsForm/remdb", true))
                    DBSupport.RemoteDB = o;

                DBSupport.Credentials.LoadSettings(set, mo);

				btnColorize.Checked = set.GetBool(DSP("high"), false);
                LogGridViewData.Colorize = btnColorize.Checked;
                ReloadColorization(set);

                // An empty filter pair is stored as null, so DataStore sees no filters at all.
                LogFilterPair p = new LogFilterPair(set.GetValue(DSP("incfi")), set.GetValue(DSP("excfi")));
                DataStore.Filters = p.IsEmpty ? null : p;

                // The default depends on installed memory, see GetRecommendedMaxEntries.
                MaxEntries = set.GetInt(DSP("max"), GetRecommendedMaxEntries());
                DeepSearch = btnDeepSearch.Checked = set.GetBool(DSP("deep"), false);

                RemoveHelpLinks = set.GetBool(DSP("nocedurl"), false);

                // The selection pin is turned on at every load; SaveSettings does not store it.
                SelectionPin = true;
                PriorityFilter = (PriorityFilter)set.GetInt(DSP("prio"), 7);

                MainForm.MonitoredSettings.LoadSettings(set);

                CaptureDebug = set.GetBool(DSP("dbg"), false);
                CaptureOwnDebug = set.GetBool(DSP("owndbg"), false);

                LogMonitor.RecursiveMonitor = btnRecursive.Checked = set.GetBool(DSP("recursive"), true);

                MainColor = ColorOps.ToColor(set.GetValue(DSP("mclr")), SystemColors.ControlText);
                DetailsColor = ColorOps.ToColor(set.GetValue(DSP("dclr")), SystemColors.ControlDark);
                BackgroundColor = ColorOps.ToColor(set.GetValue(DSP("bclr")), SystemColors.Window);

                // Defaults to half the processor count, but at least one: 1 core gives 1 and 8
                // cores give 4.
                MaxThreads = set.GetInt(DSP("parsers"), Math.Max(1, Environment.ProcessorCount / 2));
                // The loaded value is floored at 2,048, so a stored 1,000 becomes 2,048.
                PreviewLimit = Math.Max(2 * 1024, set.GetInt(DSP("pvlimit"), MainForm.DefaultPreviewLimit));

                edFind.Text = set.GetValue(DSP("find"));
                chkCase.Checked = set.GetBool(DSP("sense"));
                chkRegex.Checked = set.GetBool(DSP("regex"));
                chkFilterFind.Checked = set.GetBool(DSP("ffind"));

                btnNotifyActive.Checked = set.GetBool(DSP("alert"), false);

                edFind.LoadSettings(set, this, true, true);

                ChangeLogFontHeight((float)set.GetDouble(DSP("fontSize"), 8.25), true);

                txtPreview.ZoomFactor = (float)set.GetDouble(DSP("pzoom"), 1);

                LogGridViewData.LogSourceTime = EnumOps.Parse<EViewTimeMode>(set.GetValue(DSP("utc"), null), EViewTimeMode.SourceMachine);
                LogGridViewData.PreciseTime = btnPreciseTime.Checked = set.GetBool(DSP("precise"), false);
                btnHightPreview.Checked = set.GetBool(DSP("hprev"), true);
                ShowProcess = btnShowProcess.Checked = set.GetBool(DSP("procmod"), true);
                btnShowPid.Checked = set.GetBool(DSP("pidmod"), true);

                // Called directly with a null sender, so the loaded PID checkbox state takes
                // effect as if it had been toggled.
                btnShowPid_CheckStateChanged(null, EventArgs.Empty);
                // The recent-monitoring state comes from the registry setting, not from this
                // settings store.
                SetMonitorRecent(RegistrySettings.MonitorRecentFiles);

                FirstUpdateButtons();
            }

            if (mo.IsLayout())
            {
                gridLog.HeaderControl.LoadSettings(set, mo);
            }
        }

        /// <summary>
        /// Mirrors LoadSettings, except that the grid header is saved in every mode and base
        /// settings are saved last rather than first.
        /// </summary>
        public override void SaveSettings(SettingsAccessHelper set, ELoadSaveMode mo)
        {
            if (mo.IsSettings())
            {
                // While toolbar filtering is active the current filters are temporary, so the
                // saved inclusions and exclusions keep their earlier values.
                if (!InToolbarFiltering)
                {
                    set.SetValue(DSP("incfi"), Inclusions);
                    set.SetValue(DSP("excfi"), Exclusions);
                }

                set.SetValue(DSP("viewh"), splitViewPreview.SplitterDistance);
                set.SetValue(DSP("max"), MaxEntries);

                set.SetValue(DSP("high"), btnColorize.Checked);
                // Colorization lines are written here but read back through ReloadColorization in
                // LoadSettings.
                gridLog.View.Colorization.SaveSettings(set, DSP("highLines/values"));
                set.SetValue(DSP("hprev"), btnHightPreview.Checked);
                set.SetValue(DSP("utc"), LogGridViewData.LogSourceTime.ToString());
                set.SetValue(DSP("precise"), btnPreciseTime.Checked);
                set.SetValue(DSP("procmod"), ShowProcess);
                set.SetValue(DSP("pidmod"), LogGridViewData.ShowPID);
                set.SetValue(DSP("deep"), btnDeepSearch.Checked);
                set.SetValue(DSP("prio"), (Int32)PriorityFilter);

                MainForm.MonitoredSettings.SaveSettings(set);

                set.SetValue(DSP("dbg"), CaptureDebug);
                set.SetValue(DSP("owndbg"), CaptureOwnDebug);
                set.SetValue(DSP("recursive"), LogMonitor.RecursiveMonitor);

                set.SetValue(DSP("mclr"), ColorOps.ToHexString(MainColor));
                set.SetValue(DSP("dclr"), ColorOps.ToHexString(DetailsColor));
                set.SetValue(DSP("bclr"), ColorOps.ToHexString(BackgroundColor));

                set.SetValue(DSP("nocedurl"), RemoveHelpLinks);

                // The connection string goes through the secure setter, matching GetSecureValue on
                // load.
                set.SetSecure(DSP("remotedb"), DBSupport.RemoteDB);

                set.SetValue(DSP("parsers"), MaxThreads);
                set.SetValue(DSP("pvlimit"), PreviewLimit);

                set.SetValue(DSP("find"), edFind.Text);
                set.SetValue(DSP("sense"), chkCase.Checked);
                set.SetValue(DSP("regex"), chkRegex.Checked);
                set.SetValue(DSP("ffind"), chkFilterFind.Checked);
                set.SetValue(DSP("alert"), btnNotifyActive.Checked);

                edFind.SaveSettings(set, this);

                set.SetValue(DSP("pzoom"), txtPreview.ZoomFactor);
            }

            // The header control receives the mode itself, so this call sits outside the
            // settings-only branch.
            gridLog.HeaderControl.SaveSettings(set, mo);

            base.SaveSettings(set, mo);
        }

        /// <summary>
        /// Saves every open DialogBase form and then the settings file, and asks EntryPoint.Clone
        /// to start a new process with the admin flag. On success the application exits and true is
        /// returned; otherwise an error box is shown and false is returned.
        /// </summary>
        public static Boolean SaveAndRestart(Boolean admin)
        {
            foreach (Form f in Application.OpenForms)
            {
                DialogBase db = f as DialogBase;

                if (db != null)
                    db.SaveSettings(ProjectSettings.Settings, ELoadSaveMode.All);
            }

            ProjectSettings.Settings.SaveSettings();

            if (EntryPoint.Clone(admin))
            {
                ProjectSettings.Settings.Unsaveable = true;

                Application.Exit();

                return true;
            }

            MessageBox.Show("Unable to restart Log Viewer as administrator.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            return false;
        }

        /// <summary>
        /// Shows visible / total and the visible share as a percentage, treating a total of 0 as 1
        /// so the division is defined. Example: 250 of 1,000 gives 25, and the bar colour is picked
        /// from the hidden share, 75.
        /// </summary>
        public void UpdateRowCount(int visible, int total)
        {
            countPanel.Text = visible.ToString("N00") + " / " + total.ToString("N00");
            countPanel.Value = (Int32)(visible * 100.0 / (total > 0 ? total : 1));
            countPanel.BarColor = ColorOps.PctLightColor(100 - countPanel.Value);
        }

        /// <summary>
        /// Refreshes the status-bar panels; returns early until the window has been created.
        /// </summary>
        private void UpdateStatus()
        {
            if (!WindowCreated)
                return;

            UpdateVitalityVisuals();

            Int32 pins = gridLog.View.Bookmarks.Count;

            // The tooltip starts with the toolbar-filtering flag and the bookmark count, and the
            // filter text is appended when filters exist.
            String toolTip = StringOps.Format("Temporary: {0}, Bookmarks: {1}", InToolbarFiltering, pins);

            LogFilterPair sets = DataStore.Filters;

            if (sets != null && 0 < sets.Count)
            {
                filtersPanel.Text = StringOps.Format("Filters: {0}", sets.Count);

                toolTip += ", " + sets.DisplayString();
            }
            else
            {
                filtersPanel.Text = "No filters.";
            }

            filtersPanel.ToolTipText = toolTip;
            filtersPanel.ForeColor = InToolbarFiltering ? Color.Red : SystemColors.ControlText;

            // A mismatch between transformed rows and grid rows marks the log as changed, see
            // LogChanged.
            if (Transform.Count != gridLog.View.TotalRows)
                LogChanged = true;

            panLimit.Text = "Limit: " + MemoryStore.MaxCount.FormatLargeNumber();
            // Store usage as a percentage of its limit, e.g. 500,000 of 2,000,000 gives 25; here
            // the colour uses the used share directly, unlike UpdateRowCount.
            panLimit.Value = (Int32)(MemoryStore.Count * 100.0 / MemoryStore.MaxCount);
            panLimit.BarColor = ColorOps.PctLightColor(panLimit.Value);

            barProgress.Value = Transform.CapacityUsage;
            barProgress.BarColor = ColorOps.PctLightColor(barProgress.Value);
            barProgress.Text = Transform.Capacity.FormatLargeNumber() + " / " + MemoryStore.Capacity.FormatLargeNumber();

            UpdateRowCount(Transform.Count, MemoryStore.Count);
        }

        /// <summary>
        /// The getter asks LogGridViewData whether its version is newer than UpdateGridVersion. The
        /// setter advances LogGridViewData's version without reading the assigned value, so
        /// assigning false also marks a change.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Boolean LogChanged
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return LogGridViewData.IsNewerVersion(UpdateGridVersion.Value);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            set
            {
                LogGridViewData.NextVersion();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Boolean SelectionPin
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return gridLog.SelectionPin;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            set
            {
                gridLog.SelectionPin = value;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private String SarchFilterText()
        {
            return SearchParams.Text;
        }

        /// <summary>
        /// Returns the filter display text only while toolbar filtering is active and the filters
        /// are non-empty; otherwise null.
        /// </summary>
        private String ToolbarFilterText()
        {
            LogFilterPair flt = InToolbarFiltering ? DataStore.Filters : null;
            return flt != null && !flt.IsEmpty ? flt.DisplayString() : null;
        }

        /// <summary>
        /// Subscribes OnVitality and starts the vitality service; any failure is shown rather than
        /// thrown.
        /// </summary>
        private void RunVitality()
        {
            try
            {
                VitalityOps.OnVitality += OnVitality;
                VitalityOps.EnsureRunning();
            }
            catch (Exception x)
            {
                ShowException(x);
            }
        }

        /// <summary>
        /// Refreshes the CPU/RAM text, then calls MonitoredSettings.Check, so monitored overrides
        /// are re-imposed on each callback.
        /// </summary>
        private static void OnVitality()
        {
            VitalityOps.VitalityValues.VitalityText = StringOps.Format("CPU: {0}%, RAM: {1}", VitalityOps.VitalityValues.CpuUsage, FormatOps.FormatMemorySize(VitalityOps.VitalityValues.MemoryUsage, 2));

            MonitoredSettings.Check();
        }

        /// <summary>
        /// Runs garbage collection, intern-table packing and item-view housekeeping, then hands
        /// CacheCleanupDone to AsyncInvoke; exceptions are shown instead of escaping the thread.
        /// </summary>
        private void CacheCleanupThreadProc(object state)
        {
            try
            {
                InternOps.CollectGarbage(true, true);
                LogViewerInterns.Pack();
                CItemViewThread.DoHouseKeeping();

                AsyncInvoke(new Action(CacheCleanupDone));
            }
            catch (Exception x)
            {
                ShowException(x);
            }
        }

        /// <summary>
        /// Reports completion in a balloon tip that includes CItemViewThread's tooltip text.
        /// </summary>
        private void CacheCleanupDone()
        {
            try
            {
                ShowBalloonTip("Item and string caches cleanup done:\n" + CItemViewThread.ToolTip);
            }
            catch (Exception x)
            {
                ShowException(x);
            }
        }

        #region Fields

        /// <summary>
        /// When true, SettingsLocation reads the settings path from the registry instead of the
        /// startup folder.
        /// </summary>
        public static bool OverrideSettingsLocation = false;
        /// <summary>
        /// Preview length limit; LoadSettings never lets it fall below 2,048.
        /// </summary>
        public static int PreviewLimit = DefaultPreviewLimit;
        public static Color MainColor = SystemColors.ControlText;
        public static Color DetailsColor = SystemColors.ControlDark;
        public static Color BackgroundColor = SystemColors.Window;
        public static Color GridColor = SystemColors.ControlLight;
        public static Boolean RemoveHelpLinks = false;

        /// <summary>
        /// Version counter that LogChanged compares against LogGridViewData's version.
        /// </summary>
        private static readonly InterlockedLong UpdateGridVersion = new InterlockedLong();

        #endregion
    }
}
