/*
 * Wizard page that lists the updates available for a product and lets the user pick one and view
 * its release notes. On first activation it reads ProductName, Version and any cached Updates from
 * the wizard's shared data. If no updates are cached, it fetches them through UpdateService behind
 * a wait form and stores the array back under "Updates", so later visits reuse it. List rows map
 * by index to updateDescriptors, so the selected row gives the descriptor that Next stores as
 * "SelectedUpdate".
 */
namespace Brareza.Diagnostics.UI.Controls.AutoUpdateWizard
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Brareza.Diagnostics.UI.Forms;
	using Brareza.Diagnostics.AutoUpdate;

	public class UpdateListPage : Brareza.Diagnostics.UI.Controls.StandardWizardBasePage
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListView updateList;
		private System.Windows.Forms.ColumnHeader columnProduct;
		private System.Windows.Forms.ColumnHeader columnVersion;
		private System.Windows.Forms.ColumnHeader columnImportance;
		private System.Windows.Forms.Button buttonDetails;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Row i of updateList shows updateDescriptors[i]; the selection handlers, Next and Details
		/// all index this array with the list's selected index.
		/// </summary>
		private UpdateDescriptor[] updateDescriptors;
		/// <summary>
		/// Set only once the list is filled, so coming back to this page keeps the rows and the
		/// user's selection instead of reloading them.
		/// </summary>
		private bool updateListPopulated;

		public UpdateListPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if(disposing && components != null)
			{
                components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UpdateListPage));
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.updateList = new System.Windows.Forms.ListView();
            this.columnImportance = new System.Windows.Forms.ColumnHeader();
            this.columnProduct = new System.Windows.Forms.ColumnHeader();
            this.columnVersion = new System.Windows.Forms.ColumnHeader();
            this.buttonDetails = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(464, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Select Updates";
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
            this.textBox1.Text = "Use this page to select from available updates.";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 280);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(472, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "To continue, click Next.";
            this.label2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // updateList
            // 
            this.updateList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnImportance,
            this.columnProduct,
            this.columnVersion});
            this.updateList.FullRowSelect = true;
            this.updateList.HideSelection = false;
            this.updateList.Location = new System.Drawing.Point(16, 136);
            this.updateList.Name = "updateList";
            this.updateList.Size = new System.Drawing.Size(464, 104);
            this.updateList.TabIndex = 3;
            this.updateList.View = System.Windows.Forms.View.Details;
            this.updateList.SelectedIndexChanged += new System.EventHandler(this.updateList_SelectedIndexChanged);
            // 
            // columnImportance
            // 
            this.columnImportance.Text = "Importance";
            this.columnImportance.Width = 80;
            // 
            // columnProduct
            // 
            this.columnProduct.Text = "Product";
            this.columnProduct.Width = 258;
            // 
            // columnVersion
            // 
            this.columnVersion.Text = "Version";
            this.columnVersion.Width = 122;
            // 
            // buttonDetails
            // 
            this.buttonDetails.Enabled = false;
            this.buttonDetails.Location = new System.Drawing.Point(16, 248);
            this.buttonDetails.Name = "buttonDetails";
            this.buttonDetails.Size = new System.Drawing.Size(72, 24);
            this.buttonDetails.TabIndex = 4;
            this.buttonDetails.Text = "&Details";
            this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
            // 
            // UpdateListPage
            // 
            this.Controls.Add(this.buttonDetails);
            this.Controls.Add(this.updateList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label2);
            this.Name = "UpdateListPage";
            this.TopBarBackColor = System.Drawing.Color.Black;
            this.TopBarImage = ((System.Drawing.Image)(resources.GetObject("$this.TopBarImage")));
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.textBox1, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.updateList, 0);
            this.Controls.SetChildIndex(this.buttonDetails, 0);
            this.ResumeLayout(false);
        }
		#endregion

		protected override bool OnNextPage()
		{
			// Anything other than exactly one selected row keeps the wizard on this page.
			if(updateList.SelectedIndices.Count != 1)
			{
				MessageBox.Show(this.FindForm(), "Please select an update to continue.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			// Later pages read the chosen descriptor from the wizard data under "SelectedUpdate".
			Wizard.SetWizardData("SelectedUpdate", updateDescriptors[updateList.SelectedIndices[0]]);
			return base.OnNextPage();
		}

		protected override void OnBackPage()
		{
			base.OnBackPage();
		}

		protected override void OnPageActive()
		{
			base.OnPageActive();

			if(!updateListPopulated)
			{
				PopulateUpdateList();
			}

			// Syncs the Next button with the current selection each time the page is shown.
			Wizard.NextButtonEnabled = updateList.SelectedIndices.Count > 0;
		}

		private void PopulateUpdateList()
		{
			updateList.Items.Clear();

			string productName = Wizard.GetWizardDataString("ProductName", null);

			object o = Wizard.GetWizardData("Version");
			Version version;

			if(o == null)
			{
				// When the wizard data has no Version, 9999.9999.9999.9999 is sent to the update
				// service.
				version = new Version(9999, 9999, 9999, 9999);
			}
			else
			{
				version = (Version) o;
			}

			updateDescriptors = (UpdateDescriptor[]) Wizard.GetWizardData("Updates");

			if(updateDescriptors == null)
			{
				string message = "Retrieving update list...";
				// The wait form shows the message while calling RetrieveUpdateDescriptors with
				// productName and version; the lines below read updateDescriptors as that call's
				// result.
				WaitForm.Invoke(message, this.FindForm(), new RetrieveUpdateDescriptorsDelegate(RetrieveUpdateDescriptors), productName, version);
			}

			updateList.Items.Clear();

			// A failed retrieval leaves an empty array, so it also ends here: the user is told and
			// the wizard closes.
			if(updateDescriptors == null || updateDescriptors.Length == 0)
			{
				MessageBox.Show(this.FindForm(), "No updates are available.", "Check for Updates", MessageBoxButtons.OK, MessageBoxIcon.Information);
				Wizard.Close();
				return;
			}

			Wizard.SetWizardData("Updates", updateDescriptors);

			foreach(UpdateDescriptor descriptor in updateDescriptors)
			{
				string importance = descriptor.Importance;

				// A null or empty importance is shown as "High".
				if(importance == null || importance.Length == 0)
				{
					importance = "High";
				}

				updateList.Items.Add(new ListViewItem(new string[3] {importance, descriptor.ProductName, descriptor.AvailableVersion.ToString()}));
			}

			// Preselecting the first row raises SelectedIndexChanged, which sets the Next and
			// Details buttons.
			updateList.Items[0].Selected = true;
			updateListPopulated = true;
		}

		private delegate void RetrieveUpdateDescriptorsDelegate(string productName, Version version);

		private void RetrieveUpdateDescriptors(string productName, Version version)
		{
			try
			{
				updateDescriptors = new UpdateService().GetUpdates(productName, version);
			}
			catch(Exception ex)
			{
				// The error goes to trace output and becomes an empty array, so the caller reports
				// "no updates" instead of seeing the exception.
				System.Diagnostics.Trace.WriteLine(ex.ToString());
				updateDescriptors = new UpdateDescriptor[0];
			}
		}

		private void updateList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			bool enabled = updateList.SelectedIndices.Count > 0;
			Wizard.NextButtonEnabled = enabled;

			if(enabled)
			{
				UpdateDescriptor descriptor = updateDescriptors[updateList.SelectedIndices[0]];

				// Details is enabled only when the selected descriptor has release notes text.
				if(descriptor.ReleaseNotes == null || descriptor.ReleaseNotes.Length == 0)
				{
					buttonDetails.Enabled = false;
				}
				else
				{
					buttonDetails.Enabled = true;
				}
			}
			else
			{
				buttonDetails.Enabled = false;
			}
		}

		private void buttonDetails_Click(object sender, System.EventArgs e)
		{
			// Ignores the click unless exactly one row is selected.
			if(updateList.SelectedIndices.Count != 1)
			{
				return;
			}

			UpdateDescriptor descriptor = updateDescriptors[updateList.SelectedIndices[0]];
			UpdateDetailsForm form = new UpdateDetailsForm(descriptor);
			// Shown modally, with the wizard as its owner.
			form.ShowDialog(Wizard);
		}
	}
}
