/*
 * Windows Forms wizard that walks through a welcome, update list and download page, passing the
 * product name, version and optionally supplied descriptors to the pages through the wizard's
 * shared data under string keys.
 */
namespace Brareza.Diagnostics.UI.Forms
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Brareza.Diagnostics.UI.Controls.AutoUpdateWizard;

	public class AutoUpdateWizardForm : WizardBaseForm
	{
		private Container components;
		private bool iconAcquired;

		public AutoUpdateWizardForm( string productName, Version version )
		{
			InitializeComponent();

			this.SetWizardData( "ProductName", productName );
			this.SetWizardData( "Version", version );

			this.AddWizardPage( new WelcomePage() );
			this.AddWizardPage( new UpdateListPage() );
			this.AddWizardPage( new DownloadPage() );
		}

		public AutoUpdateWizardForm( string productName, Version version, Brareza.Diagnostics.AutoUpdate.UpdateDescriptor[] descriptors ) :
			this( productName, version )
		{
			InitializeComponent();

			// Stored under "Updates" after the chained constructor has already added the three
			// pages.
			this.SetWizardData( "Updates", descriptors );
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AutoUpdateWizardForm));
			this.SuspendLayout();
			// 
			// btnNext
			// 
			this.btnNext.Name = "btnNext";
			// 
			// btnCancel
			// 
			this.btnCancel.Name = "btnCancel";
			// 
			// btnBack
			// 
			this.btnBack.Name = "btnBack";
			// 
			// pnlWizard
			// 
			this.pnlWizard.Name = "pnlWizard";
			// 
			// AutoUpdateWizardForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.BackButtonEnabled = true;
			this.ClientSize = new System.Drawing.Size(497, 360);
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.Name = "AutoUpdateWizardForm";
			this.ShowInTaskbar = true;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Check for Updates";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The icon is picked up when the form first becomes visible.
		/// </summary>
		protected override void SetVisibleCore( bool value )
		{
			if( value )
				this.AcquireIcon();

			base.SetVisibleCore (value);
		}


		/// <summary>
		/// The flag is set before the attempt, so a failure is not retried; if the process main
		/// window is a Form, its icon is copied, and otherwise the resource icon stays.
		/// </summary>
		private void AcquireIcon()
		{
			if( this.iconAcquired )
				return;

			this.iconAcquired = true;

			try
			{
				Form renderForm = Control.FromHandle( System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle ) as Form;
				if( renderForm != null )
					this.Icon = (Icon) renderForm.Icon.Clone();
			}
			catch
			{
			}
		}

		/// <summary>
		/// False unless a true value has been stored under "RestartRequired" in the wizard data.
		/// </summary>
		public bool RestartRequired
		{
			get
			{
				return this.GetWizardDataBoolean( "RestartRequired", false );
			}
		}
	}
}
