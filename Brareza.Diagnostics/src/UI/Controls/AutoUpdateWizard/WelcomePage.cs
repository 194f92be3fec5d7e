using System.Drawing;
using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls.AutoUpdateWizard
{
	/// <summary>
	/// First page of the update wizard.
	/// </summary>
	public class WelcomePage : Brareza.Diagnostics.UI.Controls.StandardWizardBasePage
	{
		private Label label1;
		private Label label2;

		public WelcomePage()
		{
			this.label1 = new Label();
			this.label2 = new Label();
			this.SuspendLayout();
			this.label1.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new Point(16, 72);
			this.label1.Size = new Size(464, 23);
			this.label1.Text = "Check for Updates";
			this.label2.Location = new Point(16, 104);
			this.label2.Size = new Size(464, 48);
			this.label2.Text = "To look for available updates, click Next.";
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "WelcomePage";
			this.TopBarBackColor = Color.Black;
			this.ResumeLayout(false);
		}
	}
}
