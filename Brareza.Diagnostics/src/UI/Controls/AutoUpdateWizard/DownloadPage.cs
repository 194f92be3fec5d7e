/*
 * Wizard page that downloads the update chosen earlier in the wizard and installs it when Next is
 * clicked. Becoming active starts an asynchronous retrieval with a progress callback and a
 * completion callback, and disables the navigation buttons. Progress reports arrive off the UI
 * thread and are marshalled back with BeginInvoke. Back or closing the wizard sets a flag, and the
 * next progress report then throws to stop the download. Completion stores the downloaded location
 * and re-enables buttons on the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Brareza.Diagnostics.AutoUpdate;

namespace Brareza.Diagnostics.UI.Controls.AutoUpdateWizard
{
	/// <summary>
	/// StandardUpdateApplication wizard page for when downloading updates.
	/// </summary>
	public class DownloadPage : Brareza.Diagnostics.UI.Controls.StandardWizardBasePage
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label downloadingLabel;
		private System.Windows.Forms.Label progressLabel;
		private System.Windows.Forms.ProgressBar downloadProgress;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Null until a download finishes with a location; Next is refused while it is null.
		/// </summary>
		private string updateLocation;
		private UpdateDescriptor selectedUpdate;
		private UpdateService updateService;
		private System.EventHandler formClosedEventHandler;
		private delegate void EndDownloadDelegate();
		private UpdateProgressCallback updateProgressCallback;
		private bool cancelled;
		/// <summary>
		/// -1 matches no real percentage, so the first progress report is always marshalled.
		/// </summary>
		private int lastProgress = -1;

		/// <summary>
		/// Constructor for DownloadPage.
		/// </summary>
		public DownloadPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Initialize component.
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager resources = new System.Resources.ResourceManager(typeof(DownloadPage));
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.downloadProgress = new System.Windows.Forms.ProgressBar();
			this.downloadingLabel = new System.Windows.Forms.Label();
			this.progressLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(16, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(464, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Download Updates";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.SystemColors.Control;
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Location = new System.Drawing.Point(16, 104);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(464, 24);
			this.textBox1.TabIndex = 1;
			this.textBox1.TabStop = false;
			this.textBox1.Text = "Please wait while updates are downloaded.";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 280);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(472, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "To complete installation, click Finish.";
			this.label2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// downloadProgress
			// 
			this.downloadProgress.Location = new System.Drawing.Point(16, 184);
			this.downloadProgress.Name = "downloadProgress";
			this.downloadProgress.Size = new System.Drawing.Size(464, 23);
			this.downloadProgress.TabIndex = 3;
			// 
			// downloadingLabel
			// 
			this.downloadingLabel.Location = new System.Drawing.Point(16, 152);
			this.downloadingLabel.Name = "downloadingLabel";
			this.downloadingLabel.Size = new System.Drawing.Size(464, 23);
			this.downloadingLabel.TabIndex = 4;
			this.downloadingLabel.Text = "Downloading: ";
			this.downloadingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// progressLabel
			// 
			this.progressLabel.Location = new System.Drawing.Point(16, 216);
			this.progressLabel.Name = "progressLabel";
			this.progressLabel.Size = new System.Drawing.Size(464, 24);
			this.progressLabel.TabIndex = 5;
			this.progressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// DownloadPage
			// 
			this.Controls.Add(this.progressLabel);
			this.Controls.Add(this.downloadingLabel);
			this.Controls.Add(this.downloadProgress);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label2);
			this.Name = "DownloadPage";
			this.TopBarBackColor = System.Drawing.Color.Black;
			this.TopBarImage = ((System.Drawing.Image)(resources.GetObject("$this.TopBarImage")));
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.textBox1, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.downloadProgress, 0);
			this.Controls.SetChildIndex(this.downloadingLabel, 0);
			this.Controls.SetChildIndex(this.progressLabel, 0);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Invoked when the user clicks next.
		/// </summary>
		/// <returns></returns>
		protected override bool OnNextPage()
		{
			// Blocks advancing until EndDownload has stored a location.
			if (updateLocation == null)
			{
				MessageBox.Show(FindForm(), "Please wait for your download to complete.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			Wizard.SetWizardData("UpdateLocation", updateLocation);

			try
			{
				// If installation throws, a message is shown, RestartRequired stays unset, and the
				// page still advances.
				updateService.InstallUpdate(updateLocation);
				Wizard.SetWizardData("RestartRequired", true);
			}
			catch (Exception)
			{
				MessageBox.Show(this, "Failed to install updates.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			return base.OnNextPage ();
		}

		/// <summary>
		/// Invoked when back is clicked.
		/// </summary>
		protected override void OnBackPage()
		{
			// A download still running stops at its next progress report.
			cancelled = true;
			base.OnBackPage ();
		}

		/// <summary>
		/// Invoked when the page becomes active.
		/// </summary>
		protected override void OnPageActive()
		{
			base.OnPageActive ();
			UpdateDescriptor descriptor = (UpdateDescriptor)Wizard.GetWizardData("SelectedUpdate");

			// Starts a new download on first activation, after an attempt that gave no location,
			// or when a different update was selected; a finished download of the same update is
			// kept.
			if (selectedUpdate == null || updateLocation == null || !selectedUpdate.Equals(descriptor))
			{
				selectedUpdate = descriptor;
				updateLocation = null;
				downloadingLabel.Text = "Downloading: " + selectedUpdate.ProductName + " (" + selectedUpdate.AvailableVersion + ")";
				progressLabel.Text = string.Empty;
				this.downloadProgress.Value = 0;
				this.lastProgress = -1;
				this.cancelled = false;
				// Both stay disabled until the completion handler on the UI thread sets them
				// again.
				this.Wizard.NextButtonEnabled = false;
				this.Wizard.BackButtonEnabled = false;
			
				BeginDownload();
			}
		}

		/// <summary>
		/// Begin the download operation.
		/// </summary>
		private void BeginDownload()
		{
			if (this.updateService == null)
			{
				this.updateService = new UpdateService();
			}

			if (this.updateProgressCallback == null)
			{
				this.updateProgressCallback = new UpdateProgressCallback(this.UpdateProgress);
			}

			if (this.formClosedEventHandler == null)
			{
				this.formClosedEventHandler = new EventHandler(this.WizardClosed);
			}

			// Lets closing the wizard mid-download set cancelled; removed again in the UI-thread
			// EndDownload.
			Wizard.Closed += this.formClosedEventHandler;
			new UpdateService().BeginRetrieveUpdate(this.selectedUpdate, this.updateProgressCallback, new AsyncCallback(EndDownload));
		}

		/// <summary>
		/// Invoked when we're finished with the download.
		/// </summary>
		/// <param name="asyncResult"></param>
		private void EndDownload(IAsyncResult asyncResult)
		{
			// Runs on the callback's thread, so the button updates are posted to the UI thread.
			updateLocation = updateService.EndRetrieveUpdate(asyncResult);
			this.BeginInvoke(new EndDownloadDelegate(EndDownload));
		}

		/// <summary>
		/// Invoked when the download is completed.
		/// </summary>
		private void EndDownload()
		{
			Wizard.Closed -= formClosedEventHandler;

			// No error message when the user cancelled.
			if (updateLocation == null && !cancelled)
			{
				MessageBox.Show(this, "An error occurred while downloading your updates.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			// Success allows only Next; failure allows Back and Cancel instead.
			this.Wizard.NextButtonEnabled = (updateLocation != null);
			this.Wizard.BackButtonEnabled = (updateLocation == null);
			this.Wizard.CancelButtonEnabled = (updateLocation == null);
		}
		
		/// <summary>
		/// Called to notify on progress episodes (typically from BeginRetrieveUpdate).
		/// </summary>
		/// <param name="bytesProcessed">Total number of bytes processed.</param>
		/// <param name="bytesTotal">Total number of bytes to process.</param>
		private void UpdateProgress(long bytesProcessed, long bytesTotal)
		{
			// Throwing inside the callback is how cancellation reaches the download code that
			// reports progress.
			if (this.cancelled)
			{
				throw new Exception("Operation cancelled.");
			}

			int percentage = 0;

			// 512 of 2048 bytes gives 25; a zero total, or processed at least equal to total,
			// counts as 100.
			if (bytesTotal != 0 && bytesTotal > bytesProcessed)
				percentage = (int)Math.Round((((double)bytesProcessed / (double)bytesTotal) * 100), 0);
			else
				percentage = 100;

			// Off the UI thread, a report is posted only when the rounded percentage changes. The
			// posted call re-enters this method on the UI thread and takes the else branch.
			if (this.InvokeRequired)
			{
				if (this.lastProgress == percentage)
					return;

				this.lastProgress = percentage;
				this.BeginInvoke(updateProgressCallback, new object[] { bytesProcessed, bytesTotal });
			}
			else
			{
				this.lastProgress = percentage;

				this.downloadProgress.Value = percentage;
				this.progressLabel.Text = string.Format("{2}% ({0} bytes / {1} bytes)",
					bytesProcessed, bytesTotal, percentage);
			}
		}

		/// <summary>
		/// Invoked when the form is closed.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void WizardClosed(object sender, System.EventArgs e)
		{
			cancelled = true;
		}
	}
}
