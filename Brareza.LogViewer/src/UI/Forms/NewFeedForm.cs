using System;
using System.Drawing;
using System.Windows.Forms;
using Brareza.LogViewer.Feeds;

namespace Brareza.LogViewer.UI.Forms
{
	/// <summary>
	/// Asks for the host, port and password of a remote feed source.
	/// </summary>
	public class NewFeedForm : DialogBase
	{
		private readonly TextBox _host = new TextBox { Text = "127.0.0.1", Width = 220 };
		private readonly NumericUpDown _port = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = FeedProtocol.DefaultPort, Width = 100 };
		private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true, Width = 220 };

		public NewFeedForm()
		{
			Text = "New Log Feed";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Remote host:", AutoSize = true, Anchor = AnchorStyles.Left });
			layout.Controls.Add(_host);
			layout.Controls.Add(new Label { Text = "Port:", AutoSize = true, Anchor = AnchorStyles.Left });
			layout.Controls.Add(_port);
			layout.Controls.Add(new Label { Text = "Password:", AutoSize = true, Anchor = AnchorStyles.Left });
			layout.Controls.Add(_password);
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			layout.Controls.Add(ok);
			layout.Controls.Add(cancel);
			Controls.Add(layout);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>The feed to add, not yet connected; null when cancelled.</summary>
		public static LogFeed CreateFeed(IWin32Window owner)
		{
			using (var form = new NewFeedForm())
			{
				if (form.ShowDialog(owner) != DialogResult.OK || string.IsNullOrEmpty(form._host.Text.Trim()))
					return null;
				return new LogFeed(form._host.Text.Trim(), (int) form._port.Value, form._password.Text);
			}
		}
	}
}
