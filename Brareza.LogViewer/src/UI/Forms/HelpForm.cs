using System.Drawing;
using System.Windows.Forms;

namespace Brareza.LogViewer.UI.Forms
{
	/// <summary>
	/// The command line usage, shown for -? and -h.
	/// </summary>
	public class HelpForm : DialogBase
	{
		private const string Usage =
			"BrarezaLogViewer [folder | file]...\r\n" +
			"    Views the log files of the folders (watched for new entries) and files given.\r\n\r\n" +
			"BrarezaLogViewer -f [-q] [-p password] [-e] [-l port] folder...\r\n" +
			"    Serves the new entries of the folders to remote viewers (Feeds menu).\r\n" +
			"    -q  runs without a window\r\n" +
			"    -p  password the viewers must prove\r\n" +
			"    -e  encrypts the entries with the password\r\n" +
			"    -l  port to listen on (default 7781)\r\n\r\n" +
			"BrarezaLogViewer -? | -h\r\n" +
			"    Shows this help.";

		public HelpForm()
		{
			Text = "Brareza Log Viewer - Usage";
			ClientSize = new Size(560, 260);
			StartPosition = FormStartPosition.CenterScreen;
			CloseOnEscape = true;
			var text = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = Usage, Font = new Font(FontFamily.GenericMonospace, 9f) };
			var close = new Button { Text = "&Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			close.Click += (s, e) => Close();
			Controls.Add(text);
			Controls.Add(close);
			AcceptButton = close;
		}
	}
}
