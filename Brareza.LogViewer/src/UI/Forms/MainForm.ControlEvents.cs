/*
 * Event handlers for the main log window: preview context commands that copy fields of the
 * previewed item to the clipboard, priority navigation and filter toggles, colorization, column
 * fitting, bookmarks, lookups, export, background search and file import. Most handlers wrap their
 * work in try/catch and pass failures to ShowException, and many call UpdateButtons in a finally
 * block so the toolbar is refreshed whether or not the action succeeded. Searching runs in
 * bgSearch_DoWork, which drains SearchRequests under a lock and hands each finished request
 * through ReportProgress to bgSearch_ProgressChanged, where requests whose version is no longer
 * current are ignored. Files arrive by drag and drop or the open dialog and go to
 * LogMonitor.ImportFilesAndFolders. A drop also switches the form into the external view once,
 * stopping live monitoring and fully clearing the store first.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Framework;
using Brareza.Profiling.Threading;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;
using Brareza.Diagnostics.Utility;


namespace Brareza.LogViewer.UI.Forms
{
    /// <summary>
    /// The main <see cref="MainForm"/> instance.
    /// </summary>
    public partial class MainForm : DialogBase
    {
        // Context

        private void mnuPreviewCopyClassGuid_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty ItemGuid means no item is previewed, so nothing is copied. A lookup
                // that returns null is also ignored without a message. The other preview copy
                // commands below follow this same pattern and differ only in the item member they
                // copy.
                if (txtPreview.ItemGuid != Guid.Empty)
                {
                    var item = CItemViewThread.GetItem(txtPreview.ItemGuid, false);
                    if (item != null)
                        System.Windows.Forms.Clipboard.SetText(item.ClassGuid.ToString());
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuPreviewCopyType_Click(object sender, EventArgs e)
        {
            try
            {
                if (txtPreview.ItemGuid != Guid.Empty)
                {
                    var item = CItemViewThread.GetItem(txtPreview.ItemGuid, false);
                    if (item != null)
                        System.Windows.Forms.Clipboard.SetText(item.Type);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuPreviewCopyAssembly_Click(object sender, EventArgs e)
        {
            try
            {
                if (txtPreview.ItemGuid != Guid.Empty)
                {
                    var item = CItemViewThread.GetItem(txtPreview.ItemGuid, false);
                    if (item != null)
                        System.Windows.Forms.Clipboard.SetText(item.Assembly);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Opens the item browser for the previewed GUID as a string. Unlike
        /// txtPreview_DoubleClick, this menu command does not also require SmpAPI.IsNs7.
        /// </summary>
        private void mnuPreviewItemBrowser_Click(object sender, EventArgs e)
        {
            try
            {
                if (txtPreview.ItemGuid != Guid.Empty)
                    DBSupport.ShowItemBrowser(txtPreview.ItemGuid.ToString());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        
        /// <summary>
        /// Double-clicking opens the same browser as mnuPreviewItemBrowser_Click, but only when a
        /// GUID is set and SmpAPI.IsNs7 is true; otherwise the click does nothing.
        /// </summary>
        private void txtPreview_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                if (txtPreview.ItemGuid != Guid.Empty && SmpAPI.IsNs7) DBSupport.ShowItemBrowser(txtPreview.ItemGuid.ToString());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The ten Prev/Next handlers differ only in the single PriorityFilter value they pass, so
        /// each button is tied to exactly one priority.
        /// </summary>
        private void btnErrPrev_Click(object sender, System.EventArgs e)
        {
            Prev(PriorityFilter.Errors);
        }

        private void btnErrNext_Click(object sender, System.EventArgs e)
        {
            Next(PriorityFilter.Errors);
        }

        private void btnWarnPrev_Click(object sender, System.EventArgs e)
        {
            Prev(PriorityFilter.Warnings);
        }

        private void btnWarnNext_Click(object sender, System.EventArgs e)
        {
            Next(PriorityFilter.Warnings);
        }

        private void btnInfoPrev_Click(object sender, System.EventArgs e)
        {
            Prev(PriorityFilter.Informational);
        }

        private void btnInfoNext_Click(object sender, System.EventArgs e)
        {
            Next(PriorityFilter.Informational);
        }

        private void btnTracePrev_Click(object sender, System.EventArgs e)
        {
            Prev(PriorityFilter.Trace);
        }

        private void btnTraceNext_Click(object sender, System.EventArgs e)
        {
            Next(PriorityFilter.Trace);
        }

        private void btnVerbPrev_Click(object sender, System.EventArgs e)
        {
            Prev(PriorityFilter.Verbose);
        }

        private void btnVerbNext_Click(object sender, System.EventArgs e)
        {
            Next(PriorityFilter.Verbose);
        }

        /// <summary>
        /// Each checkbox handler forwards its own PriorityFilter flag with the checkbox's new
        /// Checked value. Note that this handler reads chkErr, whose name differs from the
        /// handler's name.
        /// </summary>
        private void chkErrors_CheckedChanged(object sender, System.EventArgs e)
        {
            ChangePriorityFilter(PriorityFilter.Errors, chkErr.Checked);
        }

        private void chkWarnings_CheckedChanged(object sender, System.EventArgs e)
        {
            ChangePriorityFilter(PriorityFilter.Warnings, chkWarn.Checked);
        }

        private void chkInformational_CheckedChanged(object sender, System.EventArgs e)
        {
            ChangePriorityFilter(PriorityFilter.Informational, chkInfo.Checked);
        }

        private void chkTrace_CheckedChanged(object sender, System.EventArgs e)
        {
            ChangePriorityFilter(PriorityFilter.Trace, chkTrace.Checked);
        }
        
        private void chkVerbose_CheckedChanged(object sender, System.EventArgs e)
        {
            ChangePriorityFilter(PriorityFilter.Verbose, chkVerbose.Checked);
        }

        private void btnColorize_CheckedChanged(object sender, System.EventArgs e)
        {
            // The shared Colorize flag is set before the grid is invalidated, so the repaint that
            // follows uses the new value.
            LogGridViewData.Colorize = btnColorize.Checked;
            gridLog.InvalidateClient();
        }
        
        public void ReloadColorization()
        {
            // Overload that always reads from the current project settings.
            ReloadColorization( ProjectSettings.Settings );
        }
        public void ReloadColorization(SettingsAccessHelper set)
        {
            // Loads the grid view's colorization rules from the given settings. The section comes
            // from DSP("highLines"), the same argument mnuColorize_Click passes to ColorizeBox.
            gridLog.View.Colorization.LoadSettings( set, DSP("highLines") );
        }
        internal void OnColorizationChanged()
        {
            try
            {
                // Reloads from project settings and repaints the grid. Errors are shown rather
                // than rethrown, and the buttons are refreshed either way.
                ReloadColorization();
                gridLog.InvalidateClient();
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
        
        private void mnuColorize_Click(object sender, EventArgs e)
        {
            try
            {
                // ColorizeBox.Instance guards against a second window: an open box is brought to
                // the front instead of a new one being created.
                if (ColorizeBox.Instance != null)
                    ColorizeBox.Instance.BringToFront();
                else
                {
                    var colorizeBox = new ColorizeBox(DSP("highLines"));
                    // The new box is shown modeless, with this form as its owner.
                    colorizeBox.Show(this);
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

        internal static double GetPercentage(double total, double v)
        {
            // Returns v as a percentage of total. For example, total 800 and v 200 give 25. A
            // total of zero gives infinity or NaN under double arithmetic rather than throwing.
            return (v * 100) / total;
        }

        private void btnFitColumns_Click(object sender, System.EventArgs e)
        {
            try
            {
                // BeginUpdate and EndUpdate bracket every width change. EndUpdate sits in finally,
                // so the grid is released even if measuring throws.
                Win32.BeginUpdate(gridLog);
                Font font;
                using (Graphics g = gridLog.Measure(out font))
                {
                    // tw sums the real pixel widths of the columns sized in the loop. pw, the
                    // header's render width, is the 100 percent base for every width written here.
                    double tw = 0, pw = gridLog.HeaderControl.RenderWidth;
                    for (int i = 0, cc = gridLog.View.Columns.Count; i < cc; i++)
                    {
                        LogGridColumn col = gridLog.View.Columns[i];
                        // Column 1 is skipped because it is given the leftover space after the
                        // loop. Null or hidden columns keep their current widths.
                        if (col != null && !col.Hidden && i != 1)
                        {
                            // column width
                            double v = Math.Max(40, gridLog.View.ColumnAdvise(g, font, i));
                            // The advised width is clamped to 40..250. An advice of 300 becomes
                            // 250, and an advice of 12 becomes 40.
                            v = Math.Min(v, 250);

                            // Widths are written as negated percentages of pw: a 100-pixel column
                            // in a 1000-pixel header is stored as -10. CellWidth then reads back
                            // the resulting pixel width, which is added to tw.
                            gridLog.HeaderControl.Widths[i] = -GetPercentage(pw, v);
                            tw = tw + gridLog.HeaderControl.CellWidth(i);
                        }
                    }

                    // fit description column
                    gridLog.HeaderControl.Widths[1] = -GetPercentage(pw, Math.Max(pw - tw, 60));
                    // Before this, column 1 was given the remaining width with a floor of 60. With
                    // pw 1000 and tw 700 it gets 300, stored as -30; with tw 980 it still gets 60,
                    // stored as -6. The column list is then rebuilt from the new widths.
                    gridLog.HeaderControl.UpdateColumnList();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Win32.EndUpdate(gridLog, true);
            }
        }

        private void mnuClone_Click(object sender, System.EventArgs e)
        {
            try
            {
                string folder = OpenFolder.BrowseFolder(this, "Select folder to deploy Log Viewer", RecentDirectory);
                // A null or empty folder means the browse dialog was cancelled, so nothing is
                // copied.
                if (string.IsNullOrEmpty(folder))
                    return;

                // execute
                File.Copy(Application.ExecutablePath, Path.Combine(folder, Path.GetFileName(Application.ExecutablePath)), overwrite: true);
                // The current settings file is copied next to the copied executable under its own
                // file name. Both copies overwrite existing files of the same name.
                File.Copy(ProjectSettings.Settings.FileName, Path.Combine(folder, Path.GetFileName(ProjectSettings.Settings.FileName)), overwrite: true);
                // Starting a folder path opens it in the shell's file browser, so the user sees
                // the deployed files.
                Process.Start(folder);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuDebugConsole_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Passes the menu item's current Checked state straight to
                // DBSupport.OpenDebugConsole.
                DBSupport.OpenDebugConsole(mnuDebugConsole.Checked);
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

        private void mnuPreviewCopyName_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (txtPreview.ItemGuid != Guid.Empty)
                {
                    var item = CItemViewThread.GetItem(txtPreview.ItemGuid, false);
                    if (item != null)
                        System.Windows.Forms.Clipboard.SetText(item.Name);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuPreviewCopyTooltip_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (txtPreview.ItemGuid != Guid.Empty)
                {
                    var item = CItemViewThread.GetItem(txtPreview.ItemGuid, false);
                    // The tooltip text uses bare \n breaks. Converting them to \r\n keeps the line
                    // breaks when the text is pasted into Windows text controls.
                    if (item != null)
                        System.Windows.Forms.Clipboard.SetText(item.FormatTooltip(txtPreview.ItemGuid).Replace("\n", "\r\n"));
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnQuickFilter_Click(object sender, System.EventArgs e)
        {
            try
            {
                string text = edQuickFilter.Text;
                // Holding Ctrl, or leaving the box empty, clears the temporary filters. Otherwise
                // the box text becomes a smart temporary filter.
                if (IsControlDown || string.IsNullOrEmpty(text))
                    TemporaryClearFilters();
                else
                    SetSmartTempFilter(text);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                // Refresh and status update run in finally, so the grid is redrawn even when
                // applying or clearing the filter threw.
                RefreshGrid(false);
                UpdateStatus();
            }
        }

        private void edQuickFilter_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if ('\r' == e.KeyChar)
            {
                // Enter is marked handled so the text box does not process it further. The same
                // click handler then runs, so Enter and the button behave identically.
                e.Handled = true;
                btnQuickFilter_Click(sender, e);
            }
        }

        private void btnPreciseTime_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                LogGridViewData.PreciseTime = btnPreciseTime.Checked;
                // Switching precise time changes how wide the time text is drawn, so the columns
                // are refit right away through the fit handler.
                btnFitColumns_Click(sender, e);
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

        private void btnHightPreview_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Re-previews the current grid selection. Buttons are refreshed even if previewing
                // fails.
                PreviewSelection(select: true);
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

        private void ctxLogMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Clearing and jumping to the next bookmark are enabled only when at least one
                // bookmark exists. Both items share the same condition.
                mnuClearBookmarks.Enabled = gridLog.View.Bookmarks.Count > 0;
                mnuNextBookmark.Enabled = mnuClearBookmarks.Enabled;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuToggleBookmark_Click(object sender, System.EventArgs e)
        {
            try
            {
                ToggleBookmark();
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

        private void mnuClearBookmarks_Click(object sender, System.EventArgs e)
        {
            try
            {
                ClearBookmarks();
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

        private void mnuNextBookmark_Click(object sender, System.EventArgs e)
        {
            try
            {
                NextBookmark();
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

        private void btnNotifyActive_CheckStateChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Checking enables notification for all priorities. Unchecking sets none and also
                // resets NotifyPriorityActive, so no notification stays flagged as active.
                NotifyPriorities = btnNotifyActive.Checked ? PriorityFilter.All : PriorityFilter.None;
                if (!btnNotifyActive.Checked)
                    NotifyPriorityActive = false;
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

        private void mnuLogSegments_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Each click creates a new, separate LogSegmentsBox shown modeless without an
                // owner, so several can be open at once.
                LogSegmentsBox box = new LogSegmentsBox();
                box.BringToFront();
                box.Show();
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

        private void btnDeepSearch_CheckStateChanged(object sender, System.EventArgs e)
        {
            try
            {
                // The search parameters are updated in place rather than recreated. The grid is
                // then repainted and the selection previewed again, so both reflect the new
                // deep-search setting.
                DeepSearch = btnDeepSearch.Checked;
                PrepareSearchParams(recreate: false);
                gridLog.InvalidateClient();
                PreviewSelection(select: true);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnShowProcess_CheckStateChanged(object sender, System.EventArgs e)
        {
            try
            {
                ShowProcess = btnShowProcess.Checked;
                // Column 3 holds either process or module names, so its header caption follows the
                // toggle before the header and grid are repainted.
                gridLog.HeaderControl.Columns[3].Name = ShowProcess ? "Process" : "Module";
                gridLog.HeaderControl.Invalidate();

                gridLog.InvalidateClient();
                // Only a sort by process depends on this toggle, so only then is the data
                // retransformed into its new order.
                if (Transform.SortType == LogSortType.Process)
                    Retransform();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnShowPid_CheckStateChanged(object sender, System.EventArgs e)
        {
            try
            {
                LogGridViewData.ShowPID = btnShowPid.Checked;
                // Widths are negated percentages, as in btnFitColumns_Click. With PID shown,
                // column 3 goes from 10 to 8 percent and column 4 from 5 to 3.5 percent, which
                // frees space for column 5.
                gridLog.HeaderControl.Widths[3] = LogGridViewData.ShowPID ? -8 : -10;
                gridLog.HeaderControl.Widths[4] = LogGridViewData.ShowPID ? -3.5d : -5;
                gridLog.HeaderControl.UpdateColumnList();
                // Column 4 is captioned PID while PID is shown and TID otherwise. Column 5 is
                // visible only while PID is shown.
                gridLog.HeaderControl.Columns[4].Name = LogGridViewData.ShowPID ? "PID" : "TID";
                gridLog.HeaderControl.Columns[5].Hidden = !LogGridViewData.ShowPID;

                // When PID is turned on, a sort by Tid moves to Tid2 on column 5. When PID is
                // turned off, a sort by Tid2 returns to Tid on column 4.
                if (LogGridViewData.ShowPID && LogSortType.Tid == Transform.SortType)
                {
                    gridLog.HeaderControl.SortColumn = 5;
                    Transform.HelpSort(LogSortType.Tid2);
                }
                else if (!LogGridViewData.ShowPID)
                {
                    if (LogSortType.Tid2 == Transform.SortType)
                    {
                        gridLog.HeaderControl.SortColumn = 4;
                        Transform.HelpSort(LogSortType.Tid);
                    } 
                    else if (LogSortType.Tid == Transform.SortType) {
                        gridLog.HeaderControl.SortColumn = 5;
                        Transform.HelpSort(LogSortType.Tid2);
                    }
                }

                // The column refit runs only when the handler was raised with a non-null sender.
                if (sender != null)
                    btnFitColumns_Click(sender, e);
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

		private void Retransform()
		{
			try
			{
                // Bookmarks are resorted first, and then the transform rebuilds the view in its
                // current sort order. Failures are shown, not rethrown, so callers such as
                // btnShowProcess_CheckStateChanged continue.
                gridLog.View.Bookmarks.Resort(true);
                Transform.Retransform();
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void btnRecursive_CheckStateChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Copies the toggle to the static LogMonitor.RecursiveMonitor setting.
                LogMonitor.RecursiveMonitor = btnRecursive.Checked;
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

        private void statusItem_MouseHover(object sender, System.EventArgs e)
        {
            // The as-cast with ?. means a sender that is not a ToolStripItem is treated like an
            // item without tooltip text.
            string text = (sender as ToolStripItem)?.ToolTipText;
            if (!string.IsNullOrEmpty(text))
            {
                // The tooltip appears 16 pixels to the right of the cursor, in form coordinates,
                // for five seconds. Items without text hide any tip currently showing.
                Point pos = PointToClient(Cursor.Position);
                this.mainTip.Show(text, this, pos.X + 16, pos.Y, 5000);
            }
            else
            {
                this.mainTip.Hide(this);
            }
        }

        private void panelVitality_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                // Cache cleanup is queued on the thread pool, so the double-click returns at once
                // and the UI thread is not blocked while it runs.
                ThreadPool.QueueUserWorkItem(CacheCleanupThreadProc);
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

        private void linkSymHelp_MouseHover(object sender, System.EventArgs e)
        {
            try
            {
                // The help tooltip is offered only while the link is enabled. Otherwise any
                // tooltip already on the form is hidden.
                if (linkSymHelp.Enabled)
                {
                    Point pos = PointToClient(Cursor.Position);
                    mainTip.Show("Click to navigate for Alvovio help", this, pos.X + 16, pos.Y, 5000);
                }
                else
                {
                    mainTip.Hide(this);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void linkSymHelp_MouseLeave(object sender, System.EventArgs e)
        {
            this.mainTip.Hide(this);
        }

        private void linkSymHelp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The clicked link's LinkData is started through the shell, which opens it with
                // whatever handler is registered for it.
                Process.Start(e.Link.LinkData.ToString());
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ctxLogCopyRtf_Click_1(object sender, System.EventArgs e)
        {
            try
            {
                // Copies the grid selection in RTF form through CopySelection.
                CopySelection(copy: "rtf");
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnExport_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Ctrl held together with an existing selection exports only the selected rows. In
                // every other case OnlySelection is false.
                bool selection = IsControlDown && gridLog.View.HaveSelection;

                using (var saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.DefaultExt = "log";
                    saveFileDialog.Filter = "Log Files (*.log)|*.log|All Files (*.*)|*.*";
                    saveFileDialog.Title = "Export Log File";
                    if (DialogResult.OK == saveFileDialog.ShowDialog(this))
                    {
                        // The file is written by exportWorker on a thread-pool thread. The dialog
                        // is disposed before that work runs, so the request carries its own copy
                        // of the file name and the selection flag.
                        ShowBalloonTip("Exporting log data, please wait...");
                        ThreadPool.QueueUserWorkItem(new WaitCallback(exportWorker),
                            new ExportRequest {FileName = saveFileDialog.FileName, OnlySelection = selection});
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuBookmarksExport_Click(object sender, System.EventArgs e)
        {
            try
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.Filter = BookmarksFileFilter;
                    dialog.InitialDirectory = RecentDirectory;

                    // Cancelling returns early and leaves RecentDirectory unchanged. Only a
                    // confirmed path updates it.
                    if (DialogResult.OK != dialog.ShowDialog(this))
                        return;
                    RecentDirectory = Path.GetDirectoryName(dialog.FileName);

                    using (SettingsAccessHelper set = new SettingsAccessHelper(dialog.FileName))
                    {
                        // Bookmarks are stored as their list of hashes under the key "bookmarks",
                        // the same key mnuBookmarksImport_Click reads back.
                        set.SetValues("bookmarks", gridLog.View.Bookmarks.GetHashes().ToList());
                        set.SaveSettings();
                    }
                    ShowBalloonTip("Saved bookmarks: " + gridLog.View.Bookmarks.Count);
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

        private void mnuBookmarksImport_Click(object sender, System.EventArgs e)
        {
            try
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Filter = BookmarksFileFilter;
                    dialog.InitialDirectory = RecentDirectory;
                    
                    if (DialogResult.OK!=dialog.ShowDialog(this))
                        return;
                    RecentDirectory = Path.GetDirectoryName(dialog.FileName);
                    // The transform's key comparer is installed before clearing, so the bookmarks
                    // added below compare keys the same way the transform does.
                    gridLog.View.Bookmarks.Comparer = Transform.KeyComparer;
                    // Existing bookmarks are dropped, so an import replaces the current bookmarks
                    // rather than merging with them.
                    gridLog.View.Bookmarks.Clear();

                    // load values
                    using (SettingsAccessHelper set = new SettingsAccessHelper(dialog.FileName))
                    {
                        List<string> hashes = set.GetValues("bookmarks");
                        // allb is 0 for a missing or empty list, in which case nothing is scanned
                        // and the balloon reports 0 and 0.
                        int allb = hashes != null && hashes.Count > 0 ? hashes.Count : 0;
                        int found = 0;

                        // work it
                        if (allb > 0)
                        {
                            foreach (string str in hashes)
                            {
                                // Entries whose conversion yields Guid.Empty are skipped.
                                Guid guid = GuidOps.Obj2Guid(str);
                                if (Guid.Empty != guid)
                                {
                                    LogData item = MemoryStore.Retrieve(guid);
                                    // Only hashes still held by MemoryStore are restored, and each
                                    // GUID is added once. For example, a file of 10 hashes with 2
                                    // repeats and 3 entries no longer in memory reports total 10
                                    // and found 5.
                                    if (item != null && !gridLog.View.Bookmarks.ContainsKey(guid))
                                    {
                                        // bingo
                                        gridLog.View.Bookmarks.Add(item);
                                        found++;
                                    }
                                }
                            }
                        }
                        ShowBalloonTip("Total bookmarks: " + allb + "\nFound bookmarks: " + found);

                        // invalidate
                        if (found > 0)
                        {
                            // The grid is repainted only if something was added. Update forces the
                            // paint immediately instead of waiting for the next paint message.
                            gridLog.InvalidateClient();
                            gridLog.Update();
                        }
                    }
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

        private void bgSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The loop runs until cancellation is requested and handles at most one request
                // per pass.
                while (!bgSearch.CancellationPending)
                {
                    SearchRequest req = null;
                    // Count is tested outside the lock as a cheap check, then tested again inside
                    // the lock before Pop, because other threads may change it in between.
                    if (SearchRequests.Count > 0)
                    {
                        lock (SearchRequests)
                        {
                            // Pop takes one request and Clear discards every other queued one, so
                            // a burst of requests results in a single search.
                            req = SearchRequests.Count > 0 ? SearchRequests.Pop() : null;
                            if (req != null)
                                SearchRequests.Clear();
                        }
                    }

                    // With nothing queued, the worker waits on SearchRequestEvent for up to five
                    // seconds and then checks for cancellation again.
                    if (req != null)
                    {
                        try
                        {
                            req.Result = Search(req.Params, req.Version);
                        }
                        finally
                        {
                            // Progress is reported in finally, so the UI learns the request
                            // finished even when Search throws. In that case Result keeps whatever
                            // value it held before the call.
                            bgSearch.ReportProgress(100, req);
                        }
                    }
                    else
                        SearchRequestEvent.WaitOne(5000, true);
                }
            }
            catch (ProfilingShutdownException)
            {
                // NOOP
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the pending abort, so the worker method returns normally
                // instead of having the abort rethrown at the end of the catch.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void bgSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void bgSearch_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // A null UserState is a plain progress report: the bar value is set and the bar is
                // made visible. A SearchRequest as UserState marks a finished search.
                SearchRequest req = e.UserState as SearchRequest;

                // update
                barSearch.Value = e.ProgressPercentage;
                // A finished request whose version is no longer current is dropped without
                // touching the bar. A current one hides the bar before its result is examined.
                if (req != null)
                {
                    // request is obsolete
                    if (!IsCurrentSearch(req.Version))
                        return;
                    barSearch.Visible = false;

                    // not found
                    if (Guid.Empty==req.Result)
                    {
                        // Guid.Empty in Result is read as no match.
                        ShowBalloonTip("No matches found.");
                        return;
                    }

                    // found there
                    using (LogDataStoreTransform.Lock())
                    {
                        // show it!
                        int dataIndex = Transform.DataHashToIndex(req.Result);
                        // The hash is mapped to a row index and centred while
                        // LogDataStoreTransform.Lock() is held. A negative index, meaning the hash
                        // is not in the current view, leaves the position unchanged.
                        if (dataIndex >= 0)
                            CenterPosition(dataIndex, ECenterGrid.AllButFocus);
                    }
                    return;
                }

                barSearch.Visible = true;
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

        private void mnuExportSettings_Click(object sender, System.EventArgs e)
        {
            ExportApplicationSettings();
        }

        private void mnuImportSettings_Click(object sender, System.EventArgs e)
        {
            ImportApplicationSettings(true);
        }

        private void mnuLookupEtrack_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The selection is trimmed, so whitespace-only selections count as empty and show
                // a warning instead of opening anything.
                string text = txtPreview.SelectedText.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    ShowBalloonWarning("No text selected in preview.");
                    return;
                }
                // URL-encoding keeps spaces and reserved characters from breaking the query
                // string. For example, a b&c becomes a+b%26c.
                string textEncoded = HttpUtility.UrlEncode(text);
                string address = "https://tracker.example/Etrack/search.jsp?query=" + textEncoded;
                Process.Start(address);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuLookupKB_Click(object sender, System.EventArgs e)
        {
            try
            {
                string text = txtPreview.SelectedText.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    ShowBalloonWarning("No text selected in preview.");
                    return;
                }

                string textEncoded = HttpUtility.UrlEncode(text);
                // Same trimming and encoding as mnuLookupEtrack_Click, but the encoded text sits
                // inside the query and is followed by a fixed extra parameter.
                string address = "http://support.example/business/support/index?page=answers&startover=y&question_box=" + textEncoded + "&product_finder=Endpoint+Management+Family";
                Process.Start(address);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuLookupGoogle_Click(object sender, System.EventArgs e)
        {
            try
            {
                string text = txtPreview.SelectedText.Trim();
                if (string.IsNullOrEmpty(text))
                {
                    ShowBalloonWarning("No text selected in preview.");
                    return;
                }

                string textEncoded = HttpUtility.UrlEncode(text);
                // Same trimming and encoding as the other lookups, with the encoded text placed at
                // the end of the search address.
                string address = "http://www.google.com/search?as_q=" + textEncoded;
                Process.Start(address);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void btnCompress_Click(object sender, System.EventArgs e)
        {
            try
            {
                var watchedFolders = WatchFoldersForm.WatchedFolders();
                List<string> logFolders = new List<string>(
                    watchedFolders.Select(w => w.Folder));
                // The folder path of every watched folder is passed to Compress. A cancellation
                // there surfaces as OperationCanceledException and is ignored without a message.
                WatchFoldersForm.Compress( this, logFolders);
            }
            catch (OperationCanceledException)
            {
                // NOOP
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuSelectionInclude_Click(object sender, System.EventArgs e)
        {
            try
            {
                string text = txtPreview.SelectedText;
                // The selected preview text, untrimmed, becomes an include filter. Nothing happens
                // without a selection, and mnuSelectionExclude_Click does the same with Exclude.
                if ( !string.IsNullOrEmpty( text ))
                    SetFilter( text, EFilterMode.Include );
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void mnuSelectionExclude_Click(object sender, System.EventArgs e)
        {
            try
            {
                string text = txtPreview.SelectedText;
                if ( !string.IsNullOrEmpty( text ) )
                    SetFilter( text, EFilterMode.Exclude );
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void picFind_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Ctrl-click clears the find box. A plain click does nothing here.
                if ( IsControlDown)
                    edFind.Text = string.Empty; // reset find
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public string GetEntryTooltip(Guid hash)
        {
           // An empty hash, or a hash the transform cannot retrieve, yields an empty string
           // instead of a tooltip.
           if ( hash == Guid.Empty)
               return string.Empty;
           LogData itemData = Transform.Retrieve( hash);
           if ( null == itemData)
               return string.Empty;

            string n;
            int ml = itemData.Description.Length;
            // Descriptions longer than 128 characters are cut. A 200-character description yields
            // its first 128 characters followed by a line holding "...".
            if (ml > 128)
            {
                n = itemData.Description.Substring(0, 128) + "\n...";
            }
            else
            {
              n = itemData.Description;
            }

            // The first line is the bracketed priority, cells 0 and 3 as LogGridViewPaint renders
            // them, and the thread id, separated by slashes. The possibly shortened description
            // follows on the next line.
            return string.Format("[{0}] {1} / {2} / {3}\n{4}",
                itemData.Priority, 
                LogGridViewPaint.GetCell( itemData, 0), 
                LogGridViewPaint.GetCell( itemData, 3),
                itemData.ThreadId,
                n);
        }

        private void  logOverview_HashHover(Guid hash)
        {
            try
            {
                string tooltip = GetEntryTooltip(hash);
                // SetToolTip assigns the overview control's tooltip rather than showing one at
                // once. An empty string from GetEntryTooltip removes the tooltip from that
                // control.
                this.mainTip.SetToolTip(this.logOverview, tooltip);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void edFind_EnterPress(object sender, System.EventArgs e)
        {
            // Passes the find box's current caret position to OnFindEnter.
            OnFindEnter(edFind.SelectionStart);
        }

        private void notifyIcon_DoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                NotifyIconLinkTo();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private static bool CanDragDrop(System.Windows.Forms.IDataObject dataObject)
        {
            // Accepts only data that offers the file-drop format, allowing conversion from
            // compatible formats.
            return dataObject.GetDataPresent(DataFormats.FileDrop, true);
        }
        private static List<string> GetFiles(System.Windows.Forms.DragEventArgs e)
        {
            // Returns null both when the drop data is not a string array and when it is empty, so
            // callers need to test only one case.
            var dropData = e.Data.GetData( DataFormats.FileDrop, true ) as string[];
            if ( null == dropData || 0==dropData.Length)
                return null;
            return dropData.ToList();
        }

        // Events

        private void MainForm_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {
                if ( !CanDragDrop(e.Data))
                    return;

                List<string> files = GetFiles( e);
                if ( null==files || 0==files.Count )
                    return;

                // attach
                if ( !InExternalView )
                {
                    // mark external
                    InExternalView = true;
                    // The first drop switches to the external view exactly once. Under the
                    // transform lock, live monitoring is stopped if active and the store is fully
                    // cleared. Later drops add to what was already imported.
                    using( LogDataStoreTransform.Lock() )
                    {
                        // full restore
                        if ( LogMonitor.IsActive )
                            StopLogging(true);
                        Clear(EClear.Full);
                    }
                }

                // import files
                LogMonitor.ImportFilesAndFolders( files);
            }
            catch (Exception ex)
            {
                // Errors here go to ShowExternal with the full exception text instead of going
                // through ShowException.
                ShowExternal(ex.ToString());
            }
        }

        private void MainForm_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
        {
        }

        private void MainForm_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Copy is the only effect offered, and only for file drops. Anything else shows the
            // no-drop cursor.
            e.Effect = CanDragDrop(e.Data) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void MainForm_QueryContinueDrag(object sender, System.Windows.Forms.QueryContinueDragEventArgs e)
        {
        }

        private void btnImportFile_Click(object sender, System.EventArgs e)
        {
            try
            {
                // openLogDialog is a form field shown without an owner. Its selected names go to
                // the same ImportFilesAndFolders used for drops. Unlike a drop, this path does not
                // switch to the external view or clear the store first.
                if (DialogResult.OK != openLogDialog.ShowDialog())
                    return;

                // import files
                LogMonitor.ImportFilesAndFolders(openLogDialog.FileNames);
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
    }
}
