using System.Drawing;
using System.Windows.Forms;
using Brareza.Diagnostics.AutoUpdate;

namespace Brareza.Diagnostics.UI.Forms
{
	/// <summary>
	/// Shows the release notes of one update.
	/// </summary>
	public class UpdateDetailsForm : Form
	{
		public UpdateDetailsForm(UpdateDescriptor descriptor)
		{
			TextBox notes = new TextBox();
			Button ok = new Button();
			this.SuspendLayout();
			notes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			notes.Location = new Point(8, 8);
			notes.Size = new Size(416, 232);
			notes.Multiline = true;
			notes.ReadOnly = true;
			notes.ScrollBars = ScrollBars.Vertical;
			notes.Text = descriptor.ReleaseNotes;
			ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			ok.Location = new Point(348, 248);
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			this.AcceptButton = ok;
			this.CancelButton = ok;
			this.ClientSize = new Size(432, 280);
			this.Controls.Add(notes);
			this.Controls.Add(ok);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = descriptor.ProductName + " (" + descriptor.AvailableVersion + ")";
			this.ResumeLayout(false);
		}
	}
}
