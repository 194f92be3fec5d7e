using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brareza.LogViewer.Monitoring;
using Brareza.LogViewer.Settings;
using Brareza.LogViewer.Utility;

namespace Brareza.LogViewer.UI.Forms
{
	/// <summary>
	/// Edits the watched folders (checked = active) and the recursive flag; the list is kept in the
	/// settings as "1|folder" / "0|folder" lines.
	/// </summary>
	public class WatchFoldersForm : DialogBase
	{
		private const string SettingsPath = "watch/folders";
		private readonly CheckedListBox _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
		private readonly CheckBox _recursive = new CheckBox { Text = "Include sub-folders", AutoSize = true };

		public WatchFoldersForm()
		{
			Text = "Watched Folders";
			ClientSize = new Size(520, 300);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			var add = new Button { Text = "&Add...", AutoSize = true };
			add.Click += (s, e) =>
			{
				string folder = OpenFolder.BrowseFolder(this, "Folder to watch", RecentDirectory);
				if (!string.IsNullOrEmpty(folder) && !_list.Items.Contains(folder))
					_list.Items.Add(folder, true);
			};
			var remove = new Button { Text = "&Remove", AutoSize = true };
			remove.Click += (s, e) =>
			{
				if (_list.SelectedIndex >= 0)
					_list.Items.RemoveAt(_list.SelectedIndex);
			};
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			buttons.Controls.AddRange(new Control[] { add, remove, _recursive, ok, cancel });
			Controls.Add(_list);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The stored list; without one, the project's log folders that this machine has.
		/// </summary>
		public static List<WatchedFoldersManager.WatchedFolderEntry> WatchedFolders()
		{
			var result = new List<WatchedFoldersManager.WatchedFolderEntry>();
			foreach (string line in ProjectSettings.Settings.GetValues(SettingsPath) ?? new List<string>())
				if (line.Length > 2 && line[1] == '|')
					result.Add(new WatchedFoldersManager.WatchedFolderEntry(line.Substring(2), line[0] == '1'));
			if (result.Count == 0)
				foreach (string folder in new[] { LogMonitor.NSLogDirectory, LogMonitor.NSAgentLogDirectory, LogMonitor.SimLogDirectory })
					if (!string.IsNullOrEmpty(folder) && !result.Any(f => string.Equals(f.Folder, folder, StringComparison.CurrentCultureIgnoreCase)))
						result.Add(new WatchedFoldersManager.WatchedFolderEntry(folder, System.IO.Directory.Exists(folder)));
			return result;
		}

		/// <summary>The edited list (also stored), or null when cancelled.</summary>
		public static List<WatchedFoldersManager.WatchedFolderEntry> EditWatchFolders(IWin32Window owner, IList<WatchedFoldersManager.WatchedFolderEntry> folders, ref bool recursive)
		{
			using (var form = new WatchFoldersForm())
			{
				foreach (var f in folders)
					form._list.Items.Add(f.Folder, f.Active);
				form._recursive.Checked = recursive;
				if (form.ShowDialog(owner) != DialogResult.OK)
					return null;
				var result = new List<WatchedFoldersManager.WatchedFolderEntry>();
				for (int i = 0; i < form._list.Items.Count; i++)
					result.Add(new WatchedFoldersManager.WatchedFolderEntry((string) form._list.Items[i], form._list.GetItemChecked(i)));
				recursive = form._recursive.Checked;
				ProjectSettings.SetValues(SettingsPath, result.Select(f => (f.Active ? "1|" : "0|") + f.Folder).ToList());
				return result;
			}
		}

		/// <summary>
		/// Zips the log files of the folders into a file the user picks, in the background.
		/// </summary>
		public static void Compress(DialogBase owner, IList<string> folders)
		{
			using (var dialog = new SaveFileDialog { DefaultExt = "zip", Filter = "Zip Files (*.zip)|*.zip|All Files (*.*)|*.*", Title = "Compress Watched Log Folders" })
			{
				if (dialog.ShowDialog(owner) != DialogResult.OK)
					throw new OperationCanceledException();
				ZipOps.ZipFolders(owner, null, dialog.FileName, folders, true);
				MainForm.ShowBalloonTip("Compressing log folders to " + dialog.FileName);
			}
		}
	}
}
