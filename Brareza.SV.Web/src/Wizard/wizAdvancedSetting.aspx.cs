/*
 * Wizard step for the agent name and description, status event tracking, and download and
 * execution options, with each choice kept in a server-scoped persisted field across requests.
 * Page_Init loads the localized text, Page_Load copies the persisted fields into the controls, and
 * Page_PreRender sets the control labels and refreshes ctrlDownloadExecutionOption. The base
 * PageSave event runs SavePage, which sets up the wizard buttons and progress text and, on a
 * postback, reads the controls back into the fields. Next validates the download options and then
 * picks the following step from two things: the package step's existing-package flag and the
 * user's privileges. Finish only validates.
 */
using System.Collections.Specialized;
using System.Data;
using System.Text;
using System.Web.UI;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.SV.Constants;
using Brareza.SV.Web.Controls;
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Common;
using Resources = Brareza.SV.Resources;

namespace Brareza.SV.Web.Wizard
{
	public class wizAdvancedSetting : Brareza.NS.UI.Controls.WebWizardPage
	{
		private wizSVPackage m_pagePackage = null;
		private wizSVCollectionSchedule1 m_pageCollectionSchedule = null;
		protected System.Web.UI.WebControls.Label lblSubHeading1;
		protected Brareza.SV.Resources.ResourceManagerEx m_ResMgr =new Brareza.SV.Resources.ResourceManagerEx(typeof (wizAdvancedSetting));
		protected System.Web.UI.WebControls.CheckBox cbTrackStatusEvent;
		/// <summary>
		/// Defaults to checked. Page_Load copies it into cbTrackStatusEvent, and SavePage reads it
		/// back on a postback.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public bool m_boolTrackstatusEvent = true;
		[PersistAttribute(Scope.Server)]
		public NS.StandardItems.SoftwareDelivery.MulticastOption m_eMulticastOption = MulticastOption.Default;
		[PersistAttribute(Scope.Server)]
		public bool m_boolUseClientDownloadDefaults = true;
		[PersistAttribute(Scope.Server)]
		public bool m_boolDownloadImmediately = true;
		[PersistAttribute(Scope.Server)]
		public NS.StandardItems.SoftwareDelivery.DownloadOption m_DownLoadOption = DownloadOption.Always;
		/// <summary>
		/// SavePage sets this and m_iMinimumDownloadSpeed to -1 whenever the specific download
		/// settings are not chosen.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public int m_iMinimumExecutionSpeed = 0;
		[PersistAttribute(Scope.Server)]
		public int m_iMinimumDownloadSpeed = 0;
		[PersistAttribute(Scope.Server)]
		public bool m_boolExecuteLocal = false;
		[PersistAttribute(Scope.Server)]
		public bool m_boolExecuteServer = false;
		[PersistAttribute(Scope.Server)]
		public string m_strExecuteBandwidth = string.Empty;
		[PersistAttribute(Scope.Server)]
		public string m_strDownloadBandwidth = string.Empty;
		protected Brareza.SV.Web.Controls.ctrlDownloadExecutionOption ctrlDownloadExecutionOption;
		protected Brareza.SV.Web.Controls.ctrlNameDescription ctrlNameDesc;
		[PersistAttribute(Scope.Server)]
		public string m_strAgentName;
		[PersistAttribute(Scope.Server)]
		public string m_strAgentDescription;
		private PrivilegeCollection privileges;
		#region Page Persistence Properties
		/// <summary>
		/// Built once per page instance. LoadPage fills a new wizSVPackage under the name
		/// "Package", and the field caches it so later reads in the same request reuse it.
		/// </summary>
		public wizSVPackage PackagePage
		{
			get
			{
				if(m_pagePackage == null)
				{
					m_pagePackage = new wizSVPackage();
					this.LoadPage("Package",m_pagePackage);
					return m_pagePackage;
				}
				return m_pagePackage;
			}
		}
		/// <summary>
		/// Same lazy pattern as PackagePage, filled under the name "CollectionSchedule".
		/// InitializeButtonProperties reads it to decide whether Finish is enabled.
		/// </summary>
		public wizSVCollectionSchedule1 CollectionSchedulePage
		{
			get
			{
				if(m_pageCollectionSchedule == null)
				{
					m_pageCollectionSchedule = new wizSVCollectionSchedule1();
					this.LoadPage("CollectionSchedule",m_pageCollectionSchedule);
					return m_pageCollectionSchedule;
				}
				return m_pageCollectionSchedule;
			}
		}
		#endregion Page Persistence Properties

		/// <summary>
		/// Runs on each request and pushes the persisted fields into the controls. Each option pair
		/// is set as complements, so exactly one side of each pair is on.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			ctrlNameDesc.Name = m_strAgentName;
			ctrlNameDesc.Description = m_strAgentDescription;
			cbTrackStatusEvent.Checked = this.m_boolTrackstatusEvent;
			// Mode and platform are fixed here and do not come from any persisted field.
			ctrlDownloadExecutionOption.TaskUIMode = Brareza.SV.Constants.UIMode.Basic;
			ctrlDownloadExecutionOption.TaskPlatform = Platforms.Windows;
			ctrlDownloadExecutionOption.UseDefaults = m_boolUseClientDownloadDefaults;
			// Example: if m_boolUseClientDownloadDefaults is true, UseSpecific becomes false. The
			// same applies below, where Immediate false gives BeforeExecution true.
			ctrlDownloadExecutionOption.UseSpecific = !ctrlDownloadExecutionOption.UseDefaults;
			ctrlDownloadExecutionOption.Immediate = m_boolDownloadImmediately;
			ctrlDownloadExecutionOption.BeforeExecution = !ctrlDownloadExecutionOption.Immediate;
			ctrlDownloadExecutionOption.MulticastPackage = m_eMulticastOption;
		}

		/// <summary>
		/// Fills the localized text during Init, before Page_Load sets values. The access key is
		/// derived from the checkbox text that was just loaded.
		/// </summary>
		private void Page_Init(object sender, System.EventArgs e)
		{
			#region Resource Manager String
			lblSubHeading1.Text = m_ResMgr.GetString("SubHeading1");
			cbTrackStatusEvent.Text = m_ResMgr.GetString("cbTrackStatusEvent");
            cbTrackStatusEvent.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(cbTrackStatusEvent.Text);
			cbTrackStatusEvent.ToolTip = m_ResMgr.GetString("TTcbTrackStatusEvent");
			#endregion
		}

		/// <summary>
		/// Method to intialize the controls
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			ctrlNameDesc.NameLText = m_ResMgr.GetString("lblAgentName");
			ctrlNameDesc.DescriptionLText = m_ResMgr.GetString("lblAgentDescription");
			ctrlDownloadExecutionOption.DownloadOptionText = m_ResMgr.GetString("DownloadTitle");
			// Called last, after the label text here and the values set in Page_Load, so the
			// control updates from the final settings.
			this.ctrlDownloadExecutionOption.UpdateUI(true);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// OnInit
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			this.PageLoad += new PersistablePage.PersistenceEventHandler(LoadPage);
			this.Init += new System.EventHandler(this.Page_Init);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			this.PageSave += new PersistablePage.PersistenceEventHandler(SavePage);

		}
		#endregion

		/// <summary>
		/// Clears messages and allows going back without validation.
		/// </summary>
		protected bool OnWizardBack()
		{
			this.ClearMessages();
			return true;
		}

		/// <summary>
		/// Validation comes first. If it fails, the method returns false before NextActivePage is
		/// changed.
		/// </summary>
		protected bool OnWizardNext()
		{
			this.ClearMessages();

			if(!DoValidations())
				return false;
			
			// 	We need to skip the Software Portal page for users that do not have
			//  rights to the portal rolling up the console.
			privileges = PrivilegePermission.GetEffectivePrivileges();
			// For a new package, the next step depends on the guidSWRDefinition privilege: if
			// present, the next step is "SoftwarePortal"; if absent, it is "Summary".
			if(!(this.PackagePage.m_bPkgExisting))//not existing pkg, add new pkg
			{
				// do the test for privileges.
				if( privileges.Contains( Brareza.SV.Constants.Guids.guidSWRDefinition )) 
				{
					this.ParentWebWizard.NextActivePage = "SoftwarePortal";
				}
				else
				{
					this.ParentWebWizard.NextActivePage = "Summary";
				}
			}
			// This is the complement of the check above, so an existing package goes to "Summary"
			// regardless of privileges.
			if(this.PackagePage.m_bPkgExisting) //existing pkg, only add new public task
			{
				this.ParentWebWizard.NextActivePage = "Summary";
			}


			return true;
		}


		/// <summary>
		/// Finish adds no navigation logic; it returns the result of validating the download
		/// options.
		/// </summary>
		protected bool OnWizardFinish()
		{
			this.ClearMessages();
			return DoValidations();
		}

		/// <summary>
		/// Collects messages from ctrlDownloadExecutionOption.Validate. An empty collection returns
		/// true. Otherwise each message is added as a CriticalError, the messages are shown, and
		/// the method returns false.
		/// </summary>
		private bool DoValidations()
		{
			StringCollection strCol = new StringCollection();
			ctrlDownloadExecutionOption.Validate(strCol);
			if(strCol.Count > 0)
			{
				foreach(string strMessage in strCol)
				{
					this.AddMessage(strMessage ,MessageType.CriticalError);
				}
				this.ShowMessages();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Forces a postback for Next, Back and Finish. It sets Finish's state and the wizard's
		/// progress, title and button text from the other steps and the resources.
		/// </summary>
		private void InitializeButtonProperties()
		{
			this.WizardNext.RequiresPostBack = true;
			this.WizardBack.RequiresPostBack = true;
			this.WizardFinish.RequiresPostBack = true;

            // Finish is enabled only when the collection schedule step holds at least one source
            // collection GUID; a count of 0 disables it.
            if (this.CollectionSchedulePage.SourceCollectionGUID.Count > 0)
                this.WizardFinish.Enabled = true;
            else
                this.WizardFinish.Enabled = false;

			// The progress format depends on whether the package step is working on an existing
			// package or a new one.
			if( this.PackagePage.m_bPkgExisting )
				this.ParentWebWizard.ProgressDisplayFormat = this.m_ResMgr.GetString("lblProgressFormatExistingPackageStep4");
			else
				this.ParentWebWizard.ProgressDisplayFormat = this.m_ResMgr.GetString("lblProgressFormatNewPackageForAdvMode");
            
			this.WizardFinish.InnerHTML = this.m_ResMgr.GetString("FinishButtonText");
			this.ParentWebWizard.WizardSubTitle = this.m_ResMgr.GetString("WizardSubTitle");
			this.ParentWebWizard.WizardTitle = this.m_ResMgr.GetString("WizardTitle");
			this.WizardBack.InnerHTML = this.m_ResMgr.GetString("Back");
			this.WizardCancel.InnerHTML = this.m_ResMgr.GetString("Cancel");
			this.WizardFinish.InnerHTML = this.m_ResMgr.GetString("Finish");
			this.WizardNext.InnerHTML = this.m_ResMgr.GetString("Next");
		}

		/// <summary>
		/// Attaching event to the Wizard Button
		/// </summary>
        public void LoadPage()
		{
			// Runs on the base PageLoad event and routes Next clicks to OnWizardNext and Finish
			// clicks to OnWizardFinish.
			this.WizardNext.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardNext);
			this.WizardFinish.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardFinish);
		}

		/// <summary>
		/// Saving the page in the persister
		/// </summary>
        public void SavePage()
		{
			// Button setup runs on every save, whether or not the request is a postback.
			InitializeButtonProperties();
			// Only save state on a postback (from the UI), not a redirect postback
			if(this.Page.IsPostBack)
			{
				// Trims name and description, so leading or trailing spaces are never persisted.
				m_strAgentName = ctrlNameDesc.Name.Trim();
				m_strAgentDescription = ctrlNameDesc.Description.Trim();

				m_boolTrackstatusEvent = this.cbTrackStatusEvent.Checked;

				m_eMulticastOption = ctrlDownloadExecutionOption.MulticastPackage;
				m_boolUseClientDownloadDefaults = ctrlDownloadExecutionOption.UseDefaults;
				// When specific settings are chosen, only the immediate-download flag is taken
				// from the control. Otherwise the fields are reset, for example to
				// DownloadOption.Always with both minimum speeds at -1.
				if(ctrlDownloadExecutionOption.UseSpecific)
				{
					m_boolDownloadImmediately = ctrlDownloadExecutionOption.Immediate;
				}
				else
				{
					m_boolDownloadImmediately = true;
					m_DownLoadOption = DownloadOption.Always;
					m_iMinimumDownloadSpeed = -1;
					m_iMinimumExecutionSpeed = -1;
				}
			}
		}
	}
}
