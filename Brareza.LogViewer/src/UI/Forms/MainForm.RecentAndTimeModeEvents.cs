/*
 * Event handlers on the main form for importing and watching log folders, zooming the grid,
 * opening options, live search updates, cancelling pending work, limiting the loaded range by
 * recent days or files, and switching the time display mode. Most handlers wrap their work in
 * try/catch and report failures through ShowException. Many then refresh the UI in a finally block
 * with UpdateButtons, UpdateStatus or UpdateRecentDays, so the controls match the monitor state
 * even after an error. Pending imports and major updates are cancelled by incrementing
 * LogMonitor.Version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brareza.LogViewer;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.Interfaces;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Transform;
using Brareza.LogViewer.UI.Controls;
using Brareza.LogViewer.Utility;

namespace Brareza.LogViewer.UI.Forms
{
	public partial class MainForm : DialogBase
	{
		/// <summary>
		/// Opens the folder browser at RecentDirectory. Only a non-empty path that exists is
		/// remembered and then imported as a one-element list, so cancelling the dialog changes
		/// nothing.
		/// </summary>
		private void btnImportFolder_Click(object sender, EventArgs e)
		{
			try
			{
				string folderPath = OpenFolder.BrowseFolder(this, "Import Log Folder", RecentDirectory);
				if (!String.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
				{
					RecentDirectory = folderPath;
					LogMonitor.ImportFilesAndFolders(new[] { folderPath });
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

		private void btnWatch_Click(object sender, EventArgs e)
		{
			try
			{
				bool recursive = LogMonitor.RecursiveMonitor;
				// recursive is passed by ref so the dialog can change it. A null list means the
				// dialog was cancelled, and then nothing is applied.
				List<WatchedFoldersManager.WatchedFolderEntry> list = WatchFoldersForm.EditWatchFolders(this, LogMonitor.WatchList.Get(false), ref recursive);
				if (list != null)
				{
					try
					{
						LogMonitor.WatchList.Locked = false;
						LogMonitor.WatchList.Set(list, false);
						btnRecursive.Checked = recursive;
						UpdateCaption();
					}
					finally
					{
						// InitMajorUpdate sits in the inner finally, so the monitor is refreshed
						// with the new list even if updating the checkbox or caption throws.
						LogMonitor.InitMajorUpdate(true, true);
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

		private void gridLog_Zoom(int v)
		{
			try
			{
				// Each zoom step changes the font by half a point: v = 2 on a 9pt font gives 10pt,
				// and v = -1 gives 8.5pt.
				ChangeLogFontHeight(gridLog.Font.Size + (0.5f * v), false);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void serverSettingsItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Settings are saved only when ShowOptions returns true. The status bar is
				// refreshed either way.
				if (OptionsForm.ShowOptions(this))
					SaveSettings(ProjectSettings.Settings, ELoadSaveMode.All);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateStatus();
			}
		}

		private void findText_SettingsChanged(object sender, EventArgs e)
		{
			try
			{
				// Skipped while edFind is adding an entry to its MRU list, so changes raised by
				// that don't rebuild the search. Otherwise the search parameters are rebuilt and
				// the grid repainted to show the new matches.
				if (!edFind.InAddMru)
				{
					PrepareSearchParams(false);
					gridLog.InvalidateClient();
				}
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void mnuCheckForUpdatesNow_Click(object sender, EventArgs e)
		{
			try
			{
				// A true result from the update wizard closes the whole application.
				if (DBSupport.AutoUpdateWizardForm(this))
					Application.Exit();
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

		private void mnuClearItemCache_Click(object sender, EventArgs e)
		{
		}

		private void ctxLogSmartBoth_Click(object sender, EventArgs e)
		{
			SetupSmartFilter("PIDTID");
		}

		private void ctxStatusContext_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Stop Import is enabled only while an import runs and the monitor is not active.
				// ctxStopImport_Click checks the same condition again, because the state can
				// change between opening the menu and clicking.
				ctxStopImport.Enabled = !LogMonitor.IsActive && LogMonitor.InImport;
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void ctxStopImport_Click(object sender, EventArgs e)
		{
			try
			{
				if (!LogMonitor.IsActive && LogMonitor.InImport)
				{
					// Bumping Version acts as the cancel signal, and the warning balloon confirms
					// it.
					LogMonitor.Version++;
					ShowBalloonWarning("Pending operation cancelled");
				}
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void lblClearTime_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// Resetting MinTime to DateTime.MinValue removes the lower time bound.
				LogMonitor.MinTime = DateTime.MinValue;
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

		private void countPanel_DoubleClick(object sender, EventArgs e)
		{
			try
			{
				// Unlike ctxStopImport_Click, this also cancels during a major update and does not
				// depend on IsActive.
				if (LogMonitor.InImport || LogMonitor.InMajorUpdate)
				{
					LogMonitor.Version++;
					ShowBalloonWarning("Pending operation cancelled");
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

		private void mnuSmpVerboseLevels_Click(object sender, EventArgs e)
		{
			try
			{
				VerboseLevelsBox.Show();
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

		private void gridLog_ScrollChanged()
		{
			logOverview.ScheduleInvalidate();
		}

		/// <summary>
		/// The recent-days handlers differ only in the day count passed to SetMonitorRecentDays.
		/// Each refreshes the menu through UpdateRecentDays in finally.
		/// </summary>
		private void mnuRecentDays1_Click(object sender, EventArgs e)
		{
			try
			{
				SetMonitorRecentDays(1);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void mnuRecentDays2_Click(object sender, EventArgs e)
		{
			try
			{
				SetMonitorRecentDays(2);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void mnuRecentDays3_Click(object sender, EventArgs e)
		{
			try
			{
				SetMonitorRecentDays(3);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void mnuRecentDays7_Click(object sender, EventArgs e)
		{
			try
			{
				SetMonitorRecentDays(7);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void mnuRecentDays14_Click(object sender, EventArgs e)
		{
			try
			{
				SetMonitorRecentDays(14);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void mnuRecentDays30_Click(object sender, EventArgs e)
		{
			try
			{
				SetMonitorRecentDays(30);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void mnuRecentFiles10_Click(object sender, EventArgs e)
		{
			try
			{
				// Limits the range by file count (10) instead of days, but still refreshes through
				// UpdateRecentDays.
				SetMonitorRecentFiles(10);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void filtersPanel_DoubleClick(object sender, EventArgs eventArgs)
		{
			try
			{
				EditFilters();
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void btnDebugNext_Click(object sender, EventArgs e)
		{
			Next(PriorityFilter.Debug);
		}

		private void btnDebugPrev_Click(object sender, EventArgs e)
		{
			Prev(PriorityFilter.Debug);
		}

		private void chkDebug_CheckedChanged(object sender, EventArgs e)
		{
			ChangePriorityFilter(PriorityFilter.Debug, chkDebug.Checked);
		}

		private void mnuRecentDaysAll_Click(object sender, EventArgs e)
		{
			try
			{
				// "All" is expressed as 10000 days rather than a separate unlimited mode.
				SetMonitorRecentDays(10000);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
			finally
			{
				UpdateRecentDays();
			}
		}

		private void ChangeViewTimeMode(EViewTimeMode mode)
		{
			try
			{
				// Choosing the mode already in use returns at once and avoids a needless clear and
				// reload.
				if (LogGridViewData.LogSourceTime == mode)
					return;

				// Holding the transform lock across the mode change, view clear and reload keeps
				// them together as one step, after which the rows are loaded again under the new
				// time mode.
				using (LogDataStoreTransform.Lock())
				{
					LogGridViewData.LogSourceTime = mode;
					Clear(EClear.View);
					LogMonitor.Reload();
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

		private void mnuTimeModeViewer_Click(object sender, EventArgs e)
		{
			// The three time-mode menu items each map to one EViewTimeMode value through
			// ChangeViewTimeMode.
			ChangeViewTimeMode(EViewTimeMode.ThisMachine);
		}

		private void mnuTimeModeSource_Click(object sender, EventArgs e)
		{
			ChangeViewTimeMode(EViewTimeMode.SourceMachine);
		}

		private void mnuTimeModeUTC_Click(object sender, EventArgs e)
		{
			ChangeViewTimeMode(EViewTimeMode.UTC);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Standard designer disposal: owned components are released only on explicit disposal,
			// not from the finalizer path.
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#endregion

	}

}
