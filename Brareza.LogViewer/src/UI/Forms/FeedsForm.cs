/*
 * Shows a single non-modal window that lists the remote log feeds of a caller's collection, with
 * add, remove and start/stop. EditFeeds builds the form around an EditRequest that holds the
 * collection and the caller's data and error handlers. EditRequest keeps event subscriptions in
 * step with collection membership. Each list item carries its LogFeed in Tag. A five-second timer
 * refreshes the status column, and UpdateButtons sets Remove and the Start/Stop button from the
 * selected feeds' states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Brareza.LogViewer.Feeds;
using Brareza.LogViewer.Utility;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.UI.Forms
{
	public class FeedsForm : DialogBase
	{
		private Button cancelButton;
		private Button removeButton;
		private Button addButton;
		private FolderBrowserDialog browseDialog;
		private ListView feedsList;
		private ColumnHeader columnHost;
		private ColumnHeader columnPort;
		private ColumnHeader columnStatus;
		private IContainer components;
		/// <summary>
		/// Null when the form is built through the public constructor; the button handlers
		/// dereference it.
		/// </summary>
		private readonly EditRequest _req;
		private Timer statusTimer;
		private Button btnRun;

		/// <summary>
		/// Enforces one open window at a time; cleared in OnClosed.
		/// </summary>
		private static FeedsForm _instance;

		public FeedsForm()
		{
			InitializeComponent();
		}

		private FeedsForm(EditRequest req)
			: this()
		{
			_req = req;
			Init(req);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedsForm));
			this.cancelButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.browseDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.feedsList = new System.Windows.Forms.ListView();
			this.columnHost = new System.Windows.Forms.ColumnHeader();
			this.columnPort = new System.Windows.Forms.ColumnHeader();
			this.columnStatus = new System.Windows.Forms.ColumnHeader();
			this.statusTimer = new System.Windows.Forms.Timer(this.components);
			this.btnRun = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.Location = new System.Drawing.Point(544, 231);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 24);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "&Close";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// removeButton
			// 
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.removeButton.Enabled = false;
			this.removeButton.Location = new System.Drawing.Point(100, 231);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(72, 24);
			this.removeButton.TabIndex = 2;
			this.removeButton.Text = "&Remove";
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// addButton
			// 
			this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.addButton.Location = new System.Drawing.Point(20, 231);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(72, 24);
			this.addButton.TabIndex = 1;
			this.addButton.Text = "&Add";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// browseDialog
			// 
			this.browseDialog.Description = "Select Watch Folder";
			// 
			// feedsList
			// 
			this.feedsList.Anchor = (((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.feedsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHost,
			this.columnPort,
			this.columnStatus});
			this.feedsList.FullRowSelect = true;
			this.feedsList.HideSelection = false;
			this.feedsList.Location = new System.Drawing.Point(8, 8);
			this.feedsList.Name = "feedsList";
			this.feedsList.Size = new System.Drawing.Size(608, 215);
			this.feedsList.TabIndex = 5;
			this.feedsList.UseCompatibleStateImageBehavior = false;
			this.feedsList.View = System.Windows.Forms.View.Details;
			this.feedsList.SelectedIndexChanged += new System.EventHandler(this.feedsList_SelectedIndexChanged);
			// 
			// columnHost
			// 
			this.columnHost.Text = "Remote Host";
			this.columnHost.Width = 192;
			// 
			// columnPort
			// 
			this.columnPort.Text = "Port";
			this.columnPort.Width = 67;
			// 
			// columnStatus
			// 
			this.columnStatus.Text = "Status";
			this.columnStatus.Width = 317;
			// 
			// statusTimer
			// 
			this.statusTimer.Enabled = true;
			this.statusTimer.Interval = 5000;
			this.statusTimer.Tick += new System.EventHandler(this.statusTimer_Tick);
			// 
			// btnRun
			// 
			this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnRun.Enabled = false;
			this.btnRun.Location = new System.Drawing.Point(178, 231);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(72, 24);
			this.btnRun.TabIndex = 2;
			this.btnRun.Text = "&Start";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// FeedsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(624, 262);
			this.Controls.Add(this.feedsList);
			this.Controls.Add(this.btnRun);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.cancelButton);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.LastNormalPosition = new System.Drawing.Rectangle(15, 15, 640, 300);
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "FeedsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Remote Log Feeds";
			this.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Ties feed membership in the caller's collection to subscription of that caller's NewData
		/// and Error handlers.
		/// </summary>
		private sealed class EditRequest
		{
			public readonly ICollection<LogFeed> Feeds;
			public readonly NewDataEventHandler DataHandler;
			public readonly EventHandler ErrorHandler;

			public EditRequest(ICollection<LogFeed> feeds, NewDataEventHandler dataHandler, EventHandler errorHandler)
			{
				Feeds = feeds;
				// The field is still null here, so += acts as a plain assignment.
				DataHandler += dataHandler;
				ErrorHandler = errorHandler;
			}

			public void Unsubscribe(LogFeed feed)
			{
				feed.NewData -= DataHandler;
				feed.Error -= ErrorHandler;
			}

			public void Subscribe(LogFeed feed)
			{
				feed.NewData += DataHandler;
				feed.Error += ErrorHandler;
			}

			public bool Add(LogFeed feed)
			{
				if (feed == null)
				{
					return false;
				}
				// A feed with the same host id, compared case-insensitively, is unsubscribed,
				// removed and disposed first; the new one is then subscribed, added and run
				// without a Connect call here.
				RemoveSame(feed);
				Subscribe(feed);
				Feeds.Add(feed);
				feed.Run();

				return true;
			}

			public bool Remove(ref LogFeed feed)
			{
				if (feed == null)
				{
					return false;
				}
				Unsubscribe(feed);
				Feeds.Remove(feed);
				SafeOps.SafeDispose(ref feed);

				return true;
			}

			// true removed, otherwise not found
			public bool RemoveSame(LogFeed feed)
			{
				LogFeed lf = FindSame(feed);
				// Remove returns false for null, so this returns false when no match exists.
				return Remove(ref lf);
			}

			public LogFeed FindSame(LogFeed feed)
			{
				foreach (LogFeed f in Feeds)
				{
					// Returns the first match only.
					if (string.Compare(f.RemoteHostId, feed.RemoteHostId, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return f;
					}
				}
				return null;
			}
		}

		private static string GetStatus(LogFeed feed)
		{
			// Example: a connected, processing, encrypted feed reads "Connected, Active
			// (<Filter>), Encrypted".
			if (!feed.IsConnected)
			{
				return "Disconnected";
			}

			StringBuilder sb = new StringBuilder("Connected");
			sb.Append(feed.IsProcessing ? ", Active" : ", Inactive");
			sb.Append(" (").Append(feed.Filter).Append(')');
			if (feed.Encrypted)
			{
				sb.Append(", Encrypted");
			}
			if (feed.PasswordProtected)
			{
				sb.Append(", Password Protected");
			}
			return sb.ToString();
		}

		private void Init(EditRequest req)
		{
			feedsList.Items.Clear();
			// Rebuilds every row from the collection, so the current selection is lost.
			foreach (LogFeed feed in req.Feeds)
			{
				var item = new ListViewItem(new[]
				                            {
				                            	feed.RemoteHost,
				                            	feed.RemotePort.ToString(),
				                            	GetStatus(feed),
				                            });
				item.Tag = feed;
				feedsList.Items.Add(item);
			}
		}

		public static void EditFeeds(IWin32Window parent, ICollection<LogFeed> feeds, NewDataEventHandler dataHandler, EventHandler errorHandler)
		{
			if (feeds == null)
			{
				throw new ArgumentNullException("feeds");
			}
			// A second call only brings the open window forward; its arguments are ignored.
			if (_instance != null)
			{
				_instance.BringToFront();
				return;
			}
			_instance = new FeedsForm(new EditRequest(feeds, dataHandler, errorHandler));
			_instance.Show(parent);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			_instance = null;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// Closing with OK makes DialogBase.OnClosing save full settings rather than layout
			// only.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			try
			{
				LogFeed newFeed = NewFeedForm.CreateFeed(this);
				if (newFeed != null)
				{
					if (_req.Add(newFeed))
					{
						Init(_req);
					}
				}
			}
			catch (Exception ex)
			{
				ShowExternal(ex);
			}
		}

		public override void UpdateButtons()
		{
			try
			{
				base.UpdateButtons();
				int si = feedsList.SelectedIndices.Count;
				if (si > 0)
				{
					removeButton.Enabled = true;
					DiscoverRunnables();
				}
				else
				{
					removeButton.Enabled = false;
					btnRun.Enabled = false;
				}
			}
			catch (Exception ex)
			{
				ShowExternal(ex);
			}
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (feedsList.SelectedIndices.Count <= 0)
				{
					return;
				}
				// Removes rows from the highest index down so earlier removals do not shift the
				// remaining indices; selecting 1 and 3 removes 3 first, then 1.
				var indices = new List<int>();
				foreach (int i in feedsList.SelectedIndices)
				{
					indices.Add(i);
				}
				indices.Sort();
				indices.Reverse();
				foreach (int i in indices)
				{
					LogFeed feed = feedsList.Items[i].Tag as LogFeed;
					_req.Remove(ref feed);
					feedsList.Items.RemoveAt(i);
				}
			}
			catch (Exception ex)
			{
				ShowExternal(ex);
			}
			finally
			{
				UpdateButtons();
			}
		}

		private void feedsList_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void DiscoverRunnables()
		{
			int c = 0;
			int s = 0;
			// Any selected feed that is not both connected and processing makes the button Start;
			// it shows Stop only when every selected feed is running. For example, one running and
			// one stopped selection gives Start.
			foreach (int i in feedsList.SelectedIndices)
			{
				LogFeed feed = feedsList.Items[i].Tag as LogFeed;
				if (feed != null)
				{
					if (feed.IsConnected && feed.IsProcessing) // connected, and accepting data
					{
						c++;
					}
					else
					{
						s++;
					}
				}
			}
			if (s > 0)
			{
				btnRun.Text = "&Start";
				btnRun.Enabled = true;
			}
			else if (c > 0)
			{
				btnRun.Text = "&Stop";
				btnRun.Enabled = true;
			}
			else
			{
				btnRun.Enabled = false;
			}
		}

		private void statusTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				for (int i = 0, end = feedsList.Items.Count; i < end; i++)
				{
					ListViewItem item = feedsList.Items[i];
					LogFeed feed = item.Tag as LogFeed;
					if (feed != null)
					{
						// Sub-item 2 is the Status column; it is written only when the text has
						// changed.
						string text = item.SubItems[2].Text;
						string newText = GetStatus(feed);
						if (text != newText)
						{
							item.SubItems[2].Text = newText;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ShowExternal(ex);
			}
		}

		private void btnRun_Click(object sender, EventArgs e)
		{
			try
			{
				int count = 0;
				foreach (int i in feedsList.SelectedIndices)
				{
					LogFeed feed = feedsList.Items[i].Tag as LogFeed;
					if (feed != null)
					{
						try
						{
							// The action follows the button text set by DiscoverRunnables. Start
							// restarts stopped feeds by Close, Connect, Run; Stop closes only
							// connected ones. The inner catch lets one failing feed not stop the
							// rest.
							if (btnRun.Text == "&Start")
							{
								if (!feed.IsConnected || !feed.IsProcessing)
								{
									count++;
									feed.Close();
									feed.Connect();
									feed.Run();
								}
							}
							else
							{
								if (feed.IsConnected)
								{
									count++;
									feed.Close();
								}
							}
						}
						catch (Exception ex)
						{
							ShowExternal(ex);
						}
					}
				}
				if (count > 0)
				{
					// Refreshes statuses at once instead of waiting up to five seconds for the
					// timer.
					statusTimer_Tick(this, e);
				}
			}
			catch (Exception ex)
			{
				ShowExternal(ex);
			}
			finally
			{
				UpdateButtons();
			}
		}
	}
}
