using System;
using System.Drawing;
using System.Windows.Forms;
using Brareza.LogViewer.Feeds;

namespace Brareza.LogViewer.UI.Forms
{
	/// <summary>
	/// Runs this process's LogFeedSource: its folders, port, password and encryption, and how many
	/// viewers are connected.
	/// </summary>
	public class FeedSourceForm : DialogBase
	{
		private readonly LogFeedSource _source = LogFeedSource.Create();
		private readonly ListBox _folders = new ListBox { Dock = DockStyle.Fill };
		private readonly NumericUpDown _port = new NumericUpDown { Minimum = 1, Maximum = 65535, Width = 100 };
		private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true, Width = 200 };
		private readonly CheckBox _encrypted = new CheckBox { Text = "Encrypted", AutoSize = true };
		private readonly Button _run = new Button { Width = 100 };
		private readonly Label _status = new Label { AutoSize = true, Anchor = AnchorStyles.Left };
		private readonly Timer _timer = new Timer { Interval = 1000 };

		public FeedSourceForm()
		{
			Text = "Log Feed Source";
			ClientSize = new Size(520, 300);
			StartPosition = FormStartPosition.CenterScreen;
			_port.Value = _source.Port;
			_password.Text = _source.Password;
			_encrypted.Checked = _source.Encrypted;
			foreach (string folder in _source.WatchList)
				_folders.Items.Add(folder);

			var add = new Button { Text = "&Add folder...", AutoSize = true };
			add.Click += (s, e) =>
			{
				string folder = OpenFolder.BrowseFolder(this, "Folder to serve", null);
				if (!string.IsNullOrEmpty(folder))
				{
					_source.AddWatch(folder);
					_folders.Items.Add(folder);
				}
			};
			_run.Click += (s, e) => Toggle();
			_timer.Tick += (s, e) => UpdateButtons();

			var settings = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			settings.Controls.AddRange(new Control[] { add, new Label { Text = "Port:", AutoSize = true }, _port, new Label { Text = "Password:", AutoSize = true }, _password, _encrypted, _run, _status });
			Controls.Add(_folders);
			Controls.Add(settings);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Opened to serve: the source starts with what the command line or the viewer gave it.
			Toggle();
			_timer.Start();
		}

		private void Toggle()
		{
			try
			{
				if (_source.IsRunning)
					_source.Stop();
				else
				{
					_source.Port = (int) _port.Value;
					_source.Password = _password.Text;
					_source.Encrypted = _encrypted.Checked;
					_source.Start();
				}
			}
			catch (Exception ex)
			{
				ShowExternal("Failed to activate feed: ", ex);
				_status.Text = ex.Message;
			}
			UpdateButtons();
		}

		public override void UpdateButtons()
		{
			bool running = _source.IsRunning;
			_run.Text = running ? "&Stop" : "&Start";
			_port.Enabled = _password.Enabled = _encrypted.Enabled = !running;
			if (running)
				_status.Text = string.Format("Serving on port {0}, viewers: {1}", _source.Port, _source.ClientCount);
		}

		protected override void OnClosed(EventArgs e)
		{
			_timer.Dispose();
			_source.Stop();
			base.OnClosed(e);
		}
	}
}
