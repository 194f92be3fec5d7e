using System.Drawing;
using System.Windows.Forms;
using Brareza.Diagnostics.UI.Forms;

namespace Brareza.Diagnostics.UI.Controls
{
	/// <summary>
	/// A page of a WizardBaseForm: a top bar of TopBarBackColor with TopBarImage at its left, and
	/// the page's own controls below it.
	/// </summary>
	public class StandardWizardBasePage : UserControl
	{
		private const int TopBarHeight = 64;

		private Color topBarBackColor = SystemColors.Window;
		private Image topBarImage;

		public StandardWizardBasePage()
		{
			this.Size = new Size(497, 312);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public WizardBaseForm Wizard { get; internal set; }

		public Color TopBarBackColor
		{
			get { return this.topBarBackColor; }
			set { this.topBarBackColor = value; this.Invalidate(); }
		}

		public Image TopBarImage
		{
			get { return this.topBarImage; }
			set { this.topBarImage = value; this.Invalidate(); }
		}

		/// <summary>Called when Next is clicked; false keeps the wizard on this page.</summary>
		protected virtual bool OnNextPage()
		{
			return true;
		}

		/// <summary>Called when Back is clicked, before the previous page is shown.</summary>
		protected virtual void OnBackPage()
		{
		}

		/// <summary>Called each time the page is shown.</summary>
		protected virtual void OnPageActive()
		{
		}

		internal bool NextPage()
		{
			return this.OnNextPage();
		}

		internal void BackPage()
		{
			this.OnBackPage();
		}

		internal void PageActive()
		{
			this.OnPageActive();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			using (Brush brush = new SolidBrush(this.topBarBackColor))
			{
				e.Graphics.FillRectangle(brush, 0, 0, this.Width, TopBarHeight);
			}
			if (this.topBarImage != null)
				e.Graphics.DrawImage(this.topBarImage, 0, 0, this.topBarImage.Width, System.Math.Min(this.topBarImage.Height, TopBarHeight));
		}
	}
}
