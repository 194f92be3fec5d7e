/*
 * Wizard step that selects package servers and whether package status events are tracked, with the
 * choices kept in server-scoped persisted fields between requests. Page_Init fills the localized
 * text. Page_Load derives the package source from the package step, which it reads lazily through
 * PackagePage, and pushes the persisted values into ctrlPackageServer and the checkbox. SavePage,
 * raised by the base PageSave event, refreshes the button and progress text and, on a postback,
 * copies the control state back into the fields. Next and Finish both run validation of
 * ctrlPackageServer and return false when it reports any message.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.SV.Constants;
using Brareza.SV.Web.Controls;
using Resources = Brareza.SV.Resources;

namespace Brareza.SV.Web.Wizard
{
	public class wizPackageServer : Brareza.NS.UI.Controls.WebWizardPage
	{
		private wizSVPackage m_pagePackage = null;
		private wizSVCollectionSchedule1 m_pageCollectionSchedule = null;
		protected System.Web.UI.WebControls.Label lblPackageServerTitle ;
		protected Brareza.SV.Resources.ResourceManagerEx m_ResMgr =new Brareza.SV.Resources.ResourceManagerEx(typeof (wizPackageServer));
		[PersistAttribute(Scope.Server)]
		public int iPageVisited = 0;
		[PersistAttribute(Scope.Server)]
		public GuidCollection m_collPackageServerGuid = new GuidCollection();
		[PersistAttribute(Scope.Server)]
		public bool m_boolAllPackageServer = true;
		[PersistAttribute(Scope.Server)]
		public bool m_boolSelectedPackageServer = false;		
		/// <summary>
		/// The default value also serves as a first-visit marker in Page_Load's source check.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public SourceType m_PackageSource = SourceType.SoftwareInventoryTracking;
		[PersistAttribute(Scope.Server)]
		public string m_strPackageDestination;
		protected Brareza.SV.Web.Controls.ctrlPackageServer ctrlPackageServer;
		[PersistAttribute(Scope.Server)]
		public bool m_boolTrackPackageStatusEvent = true;
		protected System.Web.UI.WebControls.CheckBox cbTrackPackageStatusEvent;
		[PersistAttribute(Scope.Server)]
		public int m_iVisited = 0;
		protected System.Web.UI.WebControls.Label lblEventTracking;
		#region Page Persistence Properties
		/// <summary>
		/// Lazily fills a wizSVPackage under the name "Package" and caches it for the rest of the
		/// request.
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
		/// Lazily fills the collection schedule step, which is read only to enable or disable
		/// Finish.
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
		/// Sets the localized label, checkbox text and tooltip during Init. The access key is
		/// derived from the checkbox text.
		/// </summary>
		private void Page_Init(object sender, System.EventArgs e)
		{
			#region Resource Manager String
			lblPackageServerTitle.Text=m_ResMgr.GetString("wizPackageServerTitle");
			lblEventTracking.Text = m_ResMgr.GetString("lblEventTracking");
			cbTrackPackageStatusEvent.Text = m_ResMgr.GetString("cbTrackPackageStatusEvent");
            cbTrackPackageStatusEvent.AccessKey = Brareza.Common.UIUtilities.GetAccessKey(cbTrackPackageStatusEvent.Text);
			cbTrackPackageStatusEvent.ToolTip = m_ResMgr.GetString("TTcbTrackPackageStatusEvent");
			#endregion

		}

		/// <summary>
		/// Runs on each request. It syncs the package source from the package step before pushing
		/// the persisted values into the controls.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			ctrlPackageServer.UIMode = Brareza.SV.Constants.UIMode.Basic;
			// Converts the package step's m_iPackageSource to SourceType through its string form.
			// Enum.Parse accepts either an enum name or a numeric string.
			SourceType pkgServerPackageSource = (SourceType) System.Enum.Parse(typeof(SourceType), PackagePage.m_iPackageSource.ToString());
				// The && binds tighter than ||, so the branch runs on a first load with the
				// default source, or whenever the stored source differs from the package step's.
				// Example: if the package step switched to OrgUnitManaged, the mismatch re-enters
				// the branch and clears AllPackageServers.
				if(!this.Page.IsPostBack && m_PackageSource == SourceType.SoftwareInventoryTracking ||m_PackageSource != pkgServerPackageSource)
				{
					m_PackageSource = pkgServerPackageSource;
					if((SourceType) System.Enum.Parse(typeof(SourceType), PackagePage.m_iPackageSource.ToString())== SourceType.OrgUnitManaged)
					{
						PackagePage.m_PackageItem.AllPackageServers = false;
					}
					else if(this.PackagePage.m_bPkgExisting && iPageVisited == 0)
					{
						// On the first pass for an existing package, the destination is copied
						// from the package item's PackageServerLocation. Later passes go to the
						// else branch instead.
						iPageVisited++;
						m_strPackageDestination = PackagePage.m_PackageItem.PackageServerLocation;
					}
					else
						PackagePage.m_PackageItem.AllPackageServers = true;

				}
			// On the first non-postback visit for an existing package, the flag is seeded from the
			// item's StatusEventsEnabled. After that the persisted user choice is kept.
			if(!this.Page.IsPostBack && m_iVisited == 0 &&this.PackagePage.m_bPkgExisting)
			{
				m_boolTrackPackageStatusEvent = PackagePage.m_PackageItem.StatusEventsEnabled;
				m_iVisited++;
			}
			// The control receives the parsed source and the package item whose AllPackageServers
			// flag may have just been changed.
			ctrlPackageServer.PackageSourceType = pkgServerPackageSource;
			ctrlPackageServer.PackageItem = PackagePage.m_PackageItem;
			this.ClearMessages();
			// Restores the previous selection and destination from the persisted fields.
			ctrlPackageServer.SelectedPackageServerGuids = m_collPackageServerGuid;
			ctrlPackageServer.PackageDestination = m_strPackageDestination;
			cbTrackPackageStatusEvent.Checked = this.m_boolTrackPackageStatusEvent;
		}

		/// <summary>
		/// Method to intialize the controls
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			ctrlPackageServer.lblPackageServersText=m_ResMgr.GetString("SubTitle1");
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
			this.PageLoad+=new PersistablePage.PersistenceEventHandler(LoadPage);
			this.Init += new System.EventHandler(this.Page_Init);
			this.PreRender+=new System.EventHandler(this.Page_PreRender);
			this.PageSave+=new PersistablePage.PersistenceEventHandler(SavePage);
		}
		#endregion
		#region Page Persist
		/// <summary>
		/// Attaching event to the Wizard Button
		/// </summary>
		public void LoadPage()
		{
			// Finish is routed to OnWizardNext as well, so it runs the same validation as Next.
			this.WizardBack.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardBack);
			this.WizardNext.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardNext);
			this.WizardFinish.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardNext);
		}

		/// <summary>
		/// Saving the page in the persister
		/// </summary>
		public void SavePage()
		{
			// Button setup runs on every save. The control state is copied into the fields only on
			// a postback.
			InitializeButtonProperties();
			// Only save state on a postback (from the UI), not a redirect postback
			if(this.Page.IsPostBack)
			{
				this.m_boolAllPackageServer = ctrlPackageServer.AllPkgServers;
				this.m_boolSelectedPackageServer = ctrlPackageServer.SelectedPkgServers;
				this.m_strPackageDestination = ctrlPackageServer.PackageDestination;
				// Stores the control's collection as the persisted selection, and Page_Load hands
				// it back on the next request.
				this.m_collPackageServerGuid = ctrlPackageServer.SelectedPackageServerGuids;
				this.m_boolTrackPackageStatusEvent = cbTrackPackageStatusEvent.Checked;
				
			}
		}
		#endregion Page Persist
		protected bool OnWizardBack()
		{
				this.ClearMessages();
				return true;
			}

		/// <summary>
		/// Returns false when ctrlPackageServer reports any validation message.
		/// </summary>
		protected bool OnWizardNext()
		{
			this.ClearMessages();
			return DoValidations();
		}
		/// <summary>
		/// Messages from ctrlPackageServer.Validate are added with MessageType.Information and
		/// shown. Any message at all makes the method return false.
		/// </summary>
		private bool DoValidations()
		{
			StringCollection strCol = new StringCollection();
			ctrlPackageServer.Validate(strCol);
			if(strCol.Count > 0)
			{
				foreach(string strMessage in strCol)
				{
					this.AddMessage(strMessage ,MessageType.Information);
				}
				this.ShowMessages();
				return false;
			}
			return true;
		}

		private void InitializeButtonProperties()
		{
			this.WizardNext.RequiresPostBack = true;
			this.WizardBack.RequiresPostBack = true;
			this.WizardFinish.RequiresPostBack = true;
            // Finish is enabled only if the collection schedule step has at least one source
            // collection GUID.
            if (this.CollectionSchedulePage.SourceCollectionGUID.Count > 0)
                this.WizardFinish.Enabled = true;
            else
                this.WizardFinish.Enabled = false;
            // The progress format differs for an existing package and a new one.
            if (this.PackagePage.m_bPkgExisting)
				this.ParentWebWizard.ProgressDisplayFormat = this.m_ResMgr.GetString("lblProgressFormatExistingPackageStep3");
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
	}
}
