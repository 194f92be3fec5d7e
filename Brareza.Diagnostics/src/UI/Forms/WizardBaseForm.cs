using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Brareza.Diagnostics.UI.Controls;

namespace Brareza.Diagnostics.UI.Forms
{
	/// <summary>
	/// A form that shows wizard pages one at a time in pnlWizard, with Back, Next and Cancel
	/// buttons, and keeps named data the pages share.
	/// </summary>
	public class WizardBaseForm : Form
	{
		protected Button btnBack;
		protected Button btnNext;
		protected Button btnCancel;
		protected Panel pnlWizard;

		private readonly ArrayList pages = new ArrayList();
		private readonly Hashtable wizardData = new Hashtable();
		private int currentPage = -1;

		public WizardBaseForm()
		{
			this.btnBack = new Button();
			this.btnNext = new Button();
			this.btnCancel = new Button();
			this.pnlWizard = new Panel();
			this.SuspendLayout();

			this.pnlWizard.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlWizard.Location = new Point(0, 0);
			this.pnlWizard.Size = new Size(497, 312);
			this.btnBack.Anchor = this.btnNext.Anchor = this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnBack.Location = new Point(248, 325);
			this.btnBack.Text = "< &Back";
			this.btnBack.Click += new EventHandler(this.BackClick);
			this.btnNext.Location = new Point(328, 325);
			this.btnNext.Text = "&Next >";
			this.btnNext.Click += new EventHandler(this.NextClick);
			this.btnCancel.Location = new Point(412, 325);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(this.CancelClick);
			this.ClientSize = new Size(497, 360);
			this.Controls.AddRange(new Control[] { this.pnlWizard, this.btnBack, this.btnNext, this.btnCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ResumeLayout(false);
		}

		public bool BackButtonEnabled
		{
			get { return this.btnBack.Enabled; }
			set { this.btnBack.Enabled = value; }
		}

		public bool NextButtonEnabled
		{
			get { return this.btnNext.Enabled; }
			set { this.btnNext.Enabled = value; }
		}

		public bool CancelButtonEnabled
		{
			get { return this.btnCancel.Enabled; }
			set { this.btnCancel.Enabled = value; }
		}

		public void AddWizardPage(StandardWizardBasePage page)
		{
			page.Wizard = this;
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			this.pages.Add(page);
			this.pnlWizard.Controls.Add(page);
		}

		public void SetWizardData(string name, object value)
		{
			this.wizardData[name] = value;
		}

		public object GetWizardData(string name)
		{
			return this.wizardData[name];
		}

		public string GetWizardDataString(string name, string defaultValue)
		{
			string value = this.wizardData[name] as string;
			return value != null ? value : defaultValue;
		}

		public bool GetWizardDataBoolean(string name, bool defaultValue)
		{
			object value = this.wizardData[name];
			return value is bool ? (bool)value : defaultValue;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (this.currentPage < 0 && this.pages.Count > 0)
				this.ShowPage(0);
		}

		private StandardWizardBasePage CurrentPage
		{
			get { return this.currentPage >= 0 ? (StandardWizardBasePage)this.pages[this.currentPage] : null; }
		}

		private void ShowPage(int index)
		{
			if (this.CurrentPage != null)
				this.CurrentPage.Visible = false;

			this.currentPage = index;
			this.btnBack.Enabled = index > 0;
			this.btnNext.Enabled = true;
			this.btnCancel.Enabled = true;
			this.btnNext.Text = index == this.pages.Count - 1 ? "&Finish" : "&Next >";
			this.CurrentPage.Visible = true;
			this.CurrentPage.PageActive();
		}

		private void NextClick(object sender, EventArgs e)
		{
			StandardWizardBasePage page = this.CurrentPage;
			if (page == null || !page.NextPage())
				return;

			if (this.currentPage < this.pages.Count - 1)
			{
				this.ShowPage(this.currentPage + 1);
			}
			else
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
		}

		private void BackClick(object sender, EventArgs e)
		{
			StandardWizardBasePage page = this.CurrentPage;
			if (page == null || this.currentPage == 0)
				return;

			page.BackPage();
			this.ShowPage(this.currentPage - 1);
		}

		private void CancelClick(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
