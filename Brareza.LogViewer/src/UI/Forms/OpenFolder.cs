using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Forms
{
	/// <summary>
	/// Folder selection for the import, clone and watch dialogs.
	/// </summary>
	public static class OpenFolder
	{
		/// <summary>The chosen folder, or null when the dialog was cancelled.</summary>
		public static string BrowseFolder(IWin32Window owner, string title, string initialFolder)
		{
			using (var dialog = new FolderBrowserDialog { Description = title, SelectedPath = initialFolder ?? string.Empty })
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedPath : null;
		}
	}
}
