/*
 * Shows the choices made on earlier wizard pages as rows of a grid and, on Finish, writes the
 * package, program and task items they describe. Sibling pages load lazily through the Get Pages
 * properties, while values typed here sit in server-scoped persisted fields that SavePage
 * refreshes from the posted form. On the first request LoadUIControls builds an in-memory table,
 * adds one row per setting with the URL of its page, and fills default names. Finish validates,
 * then either reuses an existing package and adds a task for it, or creates a new package, program
 * copies, optional portal permissions and a task.
 */
namespace Brareza.SV.Web.Wizard
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Brareza.NS.UI;
	using Brareza.NS.StandardItems;
	using Brareza.NS.StandardItems.Policies;
	using Brareza.NS.StandardItems.SoftwareDelivery;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.UI.Controls;
	using Brareza.SV;
	using Brareza.SV.Constants;
	using Brareza.SV.Resources;
	using Brareza.SV.Tasks;
	using Brareza.SV.Utilities;
	using Brareza.NS.Logging;
	using Brareza.NS.UI.Controls.Utilities.Persister;
	using Brareza.NS.Utilities;
	using Brareza.NS.Exceptions;
	using Brareza.NS.Exceptions;
	using Brareza.Common;
	using CEUTILITYLib;

	/// <summary>
	///		Summary page of the software virtualization task wizard.
	/// </summary>
	public class wizSVSummary : WebWizardPage
	{
		/// <summary>
		/// Passed as the second argument to the Encrypt call that stores the password of a
		/// specified run-as account on each new program copy.
		/// </summary>
		private const string S_ERROR_GUID = "<ENCRYPTION_KEY>";
		/// <summary>
		/// Source of every localized label, message, format string and summary cell text on this
		/// page; all lookups are by key name.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx wizSVSummaryResMgr = new Brareza.SV.Resources.ResourceManagerEx(typeof(wizSVSummary));
		protected Label lblSVTitle;
		protected Label lblSVTaskName;
		protected TextBox tbSVTaskName;
		protected Label lblPackageName;
		protected TextBox tbPackageName;
		protected Label lblSummaryTitle;
		protected DataGrid dgSummary;
		protected Label lblRequiredField;
		protected HtmlInputHidden tbHidden;
		protected CheckBox cbEnabled;
		protected Panel pnlPackageProgramName;
		protected Label lblProgramName;
		protected TextBox tbProgramName;
		protected Brareza.SV.Web.Controls.ctrlNameDescription ctrlNameDesc;
		/// <summary>
		/// Cached sibling pages, null until the matching Get Pages property first creates and loads
		/// one; they are ordinary fields, so each new instance of this page starts without them.
		/// </summary>
		private wizSVPackage m_pagePackage = null;
		private wizSVProgram m_pageProgram = null;
		private wizSVContainer m_pageContainer = null;
		private wizSVCollectionSchedule1 m_pageCollectionSchedule = null;
		private wizPackageServer m_pagePackageServer = null;
		private wizAdvancedSetting m_pageAdvanceSetting = null;
		private wizSoftwarePortal m_pageSoftwarePortal = null;

		/// <summary>
		/// Server scope, so the flag outlives the other controls' state; it is set only once
		/// finishing has written every item.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public bool    m_bCloseWizard = false;
		/// <summary>
		/// Enabled state of the task; Page_Load pushes it into cbEnabled on every request, SavePage
		/// reads the checkbox back on postback, and both task-creating methods copy it to the
		/// task's Enabled flag.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public bool    m_bEnabled = true;
		/// <summary>
		/// Task name; filled from the posted tbSVTaskName field or by PopulateDefaultValues, and
		/// written as both Name and Description of the created task.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public string  m_strSVTaskName = "";
		/// <summary>
		/// Name for a new package, taken from the form only while no existing package is chosen;
		/// the new package gets it as both Name and Description.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public string  m_strPackageName = "";
		/// <summary>
		/// Name given to the copy of the program selected on the package page; other copies keep
		/// their source names.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public string  m_strProgramName = "";
		/// <summary>
		/// Priority chosen in ctrlNameDesc, saved on postback and restored into that control by
		/// LoadUIControls in advanced mode; the task's priority itself is parsed from
		/// ctrlNameDesc.PriorityValue.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public int  m_intSVPriority = 1;
		/// <summary>
		/// Becomes true in SavePage once the posted form contains a task name field.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public bool    m_bFinishStatus = false;
		[PersistAttribute(Scope.Server)]
		public bool	   m_boolSummaryVisited = false;

		#region Get Pages
		/// <summary>
		/// Created on first read and handed to base.LoadPage under the key "Container"; later reads
		/// in the same instance return the cached object, so LoadPage runs at most once per page.
		/// Its SVWizardMode and FolderGuid steer the summary rows and the folder that receives the
		/// task.
		/// </summary>
		public wizSVContainer ContainerPage
		{
			get
			{
				if (m_pageContainer == null)
				{
					m_pageContainer = new wizSVContainer();
					base.LoadPage("Container",m_pageContainer);
					return m_pageContainer;
				}
				else
				{
					return m_pageContainer;
				}
			}
		}

		/// <summary>
		/// Same lazy pattern under "Package". Its m_bPkgExisting flag splits nearly every step here
		/// between the existing-package and new-package paths, and its m_PackageItem and m_AdvItem
		/// are the objects Finish fills in and saves.
		/// </summary>
		public wizSVPackage PackagePage
		{
			get
			{
				if (m_pagePackage == null)
				{
					m_pagePackage = new wizSVPackage();
					base.LoadPage("Package",m_pagePackage);
					return m_pagePackage;
				}
				else
				{
					return m_pagePackage;
				}
			}
		}

		/// <summary>
		/// Same lazy pattern under "Program"; supplies the run-as, after-run, restart, window and
		/// run-restriction values copied onto new program items.
		/// </summary>
		public wizSVProgram ProgramPage
		{
			get
			{
				if (m_pageProgram == null)
				{
					m_pageProgram = new wizSVProgram();
					base.LoadPage("Program",m_pageProgram);
					return m_pageProgram;
				}
				else
				{
					return m_pageProgram;
				}
			}
		}

		/// <summary>
		/// Same lazy pattern under "CollectionSchedule"; supplies target collections, schedule,
		/// validity dates and power settings for the task.
		/// </summary>
		public wizSVCollectionSchedule1 CollectionSchedulePage
		{
			get
			{
				if (m_pageCollectionSchedule == null)
				{
					m_pageCollectionSchedule = new wizSVCollectionSchedule1();
					base.LoadPage("CollectionSchedule",m_pageCollectionSchedule);
					return m_pageCollectionSchedule;
				}
				else
				{
					return m_pageCollectionSchedule;
				}
			}
		}
		/// <summary>
		/// Same lazy pattern under "PackageServer"; supplies package server choices, destination
		/// and package status-event setting.
		/// </summary>
		public wizPackageServer PackageServerPage
		{
			get
			{
				if (m_pagePackageServer == null)
				{
					m_pagePackageServer = new wizPackageServer();
					base.LoadPage("PackageServer",m_pagePackageServer);
					return m_pagePackageServer;
				}
				else
				{
					return m_pagePackageServer;
				}
			}
		}

		/// <summary>
		/// Same lazy pattern under "AdvanceSetting"; its agent name, download and multicast values
		/// reach the task only in advanced mode.
		/// </summary>
		public wizAdvancedSetting AdvanceSettingPage
		{
			get
			{
				if (m_pageAdvanceSetting == null)
				{
					m_pageAdvanceSetting = new wizAdvancedSetting();
					base.LoadPage("AdvanceSetting",m_pageAdvanceSetting);
					return m_pageAdvanceSetting;
				}
				else
				{
					return m_pageAdvanceSetting;
				}
			}
		}

		/// <summary>
		/// Same lazy pattern under "SoftwarePortal"; its trustee lists feed SaveIS and SaveIOA, and
		/// its m_ACEs field serves as the working entry list while they run.
		/// </summary>
		public wizSoftwarePortal SoftwarePortalPage
		{
			get
			{
				if (m_pageSoftwarePortal == null)
				{
					m_pageSoftwarePortal = new wizSoftwarePortal();
					base.LoadPage("SoftwarePortal", m_pageSoftwarePortal);
					return m_pageSoftwarePortal;
				}
				else
				{
					return m_pageSoftwarePortal;
				}
			}
		}
		#endregion

		/// <summary>
		/// GUID of the program that portal permissions are written to, kept in ViewState under a
		/// key prefixed with this type's full name; reads Guid.Empty when never set.
		/// CreatePackageAndProgramItem sets it and SaveIS, SaveIOA and SaveDACL read it, so it must
		/// be set before SavePermission runs.
		/// </summary>
		private Guid ProgGuid
		{
			get
			{	
				object o = ViewState[GetType().FullName + "m_guid"];
				if (o == null) return Guid.Empty;
				return (Guid)o;
			}
			set
			{	
				ViewState[GetType().FullName + "m_guid"] = value;
			}
		}

		/// <summary>
		/// Program item kept in ViewState under a type-prefixed key, null when unset; SaveIS and
		/// SaveIOA load it from ProgGuid and use its SecurityGuid when removing role entries.
		/// </summary>
		private Brareza.NS.ItemManagement.Item ProgItem
		{
			get
			{	
				object o = ViewState[GetType().FullName + "m_item"];
				if (o != null) return (Brareza.NS.ItemManagement.Item)o;
				return null;
			}
			set
			{	
				ViewState[GetType().FullName + "m_item"] = value;
			}
		}

		/// <summary>
		/// View over the in-memory summary table; the constructor creates it empty and
		/// CreateAndBindDataSourceToSummaryGrid attaches its table, which must happen before
		/// AddRowInSummaryGrid adds any row.
		/// </summary>
		protected DataView m_dvWizardSummary;
		/// <summary>
		/// Effective privileges, fetched again before each check for guidSWRDefinition rather than
		/// once per request.
		/// </summary>
		private NS.Security.PrivilegeCollection privileges;
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public wizSVSummary() : base()
		{
			m_dvWizardSummary = new DataView();
		}
		#endregion

		#region Page_Load
		/// <summary>
		/// Event Page_Load
		/// Remarks:
		/// -Initialize and populate Summary Grid HtmlTable.
		/// -Wire up event handler for the back and finish buttons.
		/// Params:
		///		sender - event source
		///		e - event support for page Load
		/// </summary>
		/// 
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The client handler's return value decides whether the browser completes the click.
			cbEnabled.Attributes.Add("onclick","javascript:return cbEnabled_onclick();");
			// Load the various pages and set the values for the labels.
			if (!IsPostBack)
			{
				// Only on the first request: builds the grid and computes default names, then
				// copies the persisted names into the text boxes; this order lets defaults set
				// inside LoadUIControls reach the boxes.
				LoadUIControls();
				tbSVTaskName.Text = m_strSVTaskName;
				tbPackageName.Text = m_strPackageName;
				tbProgramName.Text = m_strProgramName;
			}
			// Applied on every request, postbacks included, from the persisted flag.
			cbEnabled.Checked = m_bEnabled; 
			
			// Register event handler for back and finish buttons
			WizardBack.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardBack);
			// Handlers are attached on each load because event subscriptions do not survive
			// between requests.
			WizardFinish.ServerClick +=new WizardButton.WizardNavigationEventHandler(	OnWizardFinish);
		}
		#endregion Page_Load

		#region Page_Init
		/// <summary>
		/// Event Page_Init
		/// Remarks:
		/// Initialize page resources.
		/// Params:
		///		sender - event source
		///		e - event support for page Init
		/// </summary>
		private void Page_Init(object sender, System.EventArgs e)
		{
			// Initialize the labels with resource strings.
			lblSVTaskName.Text = wizSVSummaryResMgr.GetString("lblSVTaskName");
			lblPackageName.Text = wizSVSummaryResMgr.GetString("PackageNameColon");
			lblProgramName.Text = wizSVSummaryResMgr.GetString("lblProgramName");

			// Packs three localized strings, each followed by ';', into the hidden field so they
			// reach the browser with the page; with texts A, B and C the value is "A;B;C;".
			tbHidden.Value = wizSVSummaryResMgr.GetString("lblEnabled") + ";";
			tbHidden.Value = tbHidden.Value + wizSVSummaryResMgr.GetString("lblDisabled") + ";";
			tbHidden.Value = tbHidden.Value + wizSVSummaryResMgr.GetString("errSVTaskName") + ";";			
			lblRequiredField.Text = wizSVSummaryResMgr.GetString("lblRequiredField");

			// Each access key is derived from the localized caption text, so it follows the
			// current language.
			cbEnabled.AccessKey = UIUtilities.GetAccessKey(wizSVSummaryResMgr.GetString("SWDTaskEnabled"));
			tbSVTaskName.AccessKey = UIUtilities.GetAccessKey(lblSVTaskName.Text);
			tbPackageName.AccessKey = UIUtilities.GetAccessKey(lblPackageName.Text);
			tbProgramName.AccessKey = UIUtilities.GetAccessKey(lblProgramName.Text);
		}
		#endregion

		#region Page_PreRender
		/// <summary>
		/// Event Page_PreRender
		/// Remarks:
		/// Perform any operations before the controls contents are rendered
		/// Params:
		///		sender - event source
		///		e - event support for page PreRender
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			// The priority caption is set on every render, after any setup of ctrlNameDesc during
			// load.
			ctrlNameDesc.PriorityLText = wizSVSummaryResMgr.GetString("lblPriorityTitle");
		}
		#endregion

		#region Initialize
		/// <summary>
		/// Event OnInit
		/// Remarks:
		/// -Wire up the page event handlers.
		/// Params:
		///		e - event support for page Init
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// InitializeComponent must run before base.OnInit, which raises Init; in the other
			// order Page_Init would be attached too late and the labels would not be localized.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Event InitializeComponent
		/// </summary>
		private void InitializeComponent()
		{
			dgSummary.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(dgSummary_ItemCommand);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.Page_Init);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			this.PageSave += new Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage.PersistenceEventHandler(this.SavePage);
		}
		#endregion 

		/// <summary>
		/// Handler for the PageSave event, also called before a grid row redirects. Button captions
		/// and the progress format are reset on every call; form values are copied only on
		/// postback.
		/// </summary>
		public void SavePage()
		{
			InitializeButtonProperties();
			if (IsPostBack)
			{
				string text = "";
				m_intSVPriority = ctrlNameDesc.Priority;

				// Request reads the raw posted field by name; it is null when the field was not
				// posted, for example when the panel holding it is hidden, and the persisted value
				// is then kept.
				text = Request["tbSVTaskName"];
				if (text!=null)
				{
					m_strSVTaskName = text;
					m_bFinishStatus = true;
				}

				// Package and program names are taken only for a new package; for an existing one
				// they come from that package.
				if (!PackagePage.m_bPkgExisting)
				{
					text = Request["tbPackageName"];
					if (text!=null)
					{
						m_strPackageName = text;
					}

					text = Request["tbProgramName"];
					if (text!=null)
					{
						m_strProgramName = text;
					}
				}
				m_bEnabled = cbEnabled.Checked;
			}
		}

		/// <summary>
		/// Chooses the page Back goes to in advanced mode: for a new package SoftwarePortal when
		/// the user holds the guidSWRDefinition privilege, else AdvanceSetting; for an existing
		/// package AdvanceSetting. In simple mode NextActivePage is left as is. Always returns
		/// true.
		/// </summary>
		protected bool OnWizardBack()
		{
			ClearMessages();
			privileges = Brareza.NS.Security.PrivilegePermission.GetEffectivePrivileges();
			if ((PackagePage.m_bPkgExisting==false) && (ParentWebWizard.WizardMode==WizardMode.Advanced))
			{
				if (privileges.Contains(Brareza.SV.Constants.Guids.guidSWRDefinition))
				{
					ParentWebWizard.NextActivePage = "SoftwarePortal";
				}
				else
				{
					ParentWebWizard.NextActivePage = "AdvanceSetting";
				}
			}
			if (PackagePage.m_bPkgExisting==true && (ParentWebWizard.WizardMode==WizardMode.Advanced))
			{
				ParentWebWizard.NextActivePage = "AdvanceSetting";
			}
			return true;
		}

		#region OnWizardFinish
		/// <summary>
		/// Remarks:
		/// -Handles event when wizard button finish is clicked.
		/// -Initialize datavalues for all pages.
		/// -Update/Create SVS task, packages and programs.
		/// Parameters:
		///		none
		/// </summary>
		protected bool OnWizardFinish()
		{
			// DoValidations shows its own messages, so returning false here keeps the user on this
			// page with the errors visible.
			if (!DoValidations()) {return false;}
			if (IsAnyMessageReported()) 
			{
				ShowMessages();
				return false;
			}
			// An existing package is only edited in advanced mode; in simple mode the task is
			// built against it unchanged. EditPackageItem logs its errors without adding a
			// message, so a failure there does not stop the task from being created.
			if (PackagePage.m_bPkgExisting)
			{
				if (ParentWebWizard.WizardMode == WizardMode.Advanced) 
				{
					//save package settings
					EditPackageItem();
				}
				CreateSVSItemFromExisting();
			}
			else
			{
				CreateNewSVSItem();
			}
			// The creation methods catch their exceptions and turn them into critical messages, so
			// this check is where a failed write is noticed and the wizard stays open with the
			// messages shown. Items saved before the failure are not removed here.
			if (IsAnyMessageReported())
			{
				ShowMessages();
				return false;
			}
			// Set only after every write succeeded, then persisted through the base SavePage
			// overload with this page's URL.
			m_bCloseWizard = true;
			SavePage(PageURL, this);
			return true;
		}
		#endregion OnWizardFinish

		#region InitializeButtonProperties
		/// <summary>
		/// All three navigation buttons post back so the server-side handlers run. The progress
		/// format is one of four resource strings, picked by whether the package exists and whether
		/// the wizard is in advanced mode.
		/// </summary>
		private void InitializeButtonProperties()
		{
			WizardNext.RequiresPostBack = true;
			WizardFinish.RequiresPostBack = true;
			WizardBack.RequiresPostBack = true;
			
			ParentWebWizard.WizardSubTitle = wizSVSummaryResMgr.GetString("WizardSubTitle");
			ParentWebWizard.WizardTitle = wizSVSummaryResMgr.GetString("WizardTitle");
			if (PackagePage.m_bPkgExisting)
			{
				if (ParentWebWizard.WizardMode == WizardMode.Advanced) 
				{
					ParentWebWizard.ProgressDisplayFormat = wizSVSummaryResMgr.GetString("lblProgressFormatExistingPackageAdvMode");
				}
				else
				{
					ParentWebWizard.ProgressDisplayFormat = wizSVSummaryResMgr.GetString("lblProgressFormatExistingPackageSimpleMode");
				}
			}
			else
			{
				if (ParentWebWizard.WizardMode == WizardMode.Advanced) 
				{
					ParentWebWizard.ProgressDisplayFormat = wizSVSummaryResMgr.GetString("lblProgressFormatNewPackageForAdvMode");
				}
				else
				{
					ParentWebWizard.ProgressDisplayFormat = wizSVSummaryResMgr.GetString("lblProgressFormatNewPackageSimpleMode");
				}
			}
			WizardBack.InnerHTML = wizSVSummaryResMgr.GetString("Back");
			WizardCancel.InnerHTML = wizSVSummaryResMgr.GetString("Cancel");
			WizardNext.InnerHTML = wizSVSummaryResMgr.GetString("Next");
			WizardFinish.InnerHTML = wizSVSummaryResMgr.GetString("FinishButtonText");
		}
		#endregion InitializeButtonProperties

		/// <summary>
		/// Only the header row is changed: its first two cells get the localized titles of the name
		/// and value columns; other rows render their bound data unchanged.
		/// </summary>
		public void DoItemDataBound(object sender, DataGridItemEventArgs e)
		{
			if(e.Item.ItemType == ListItemType.Header)
			{
				// Set the data title for the header cells
				e.Item.Cells[0].Text = wizSVSummaryResMgr.GetString("Summary.dgdHeadCell1");
				e.Item.Cells[1].Text = wizSVSummaryResMgr.GetString("Summary.dgdHeadCell2");
			}
		}

		private void dgSummary_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// Posted input is saved first so it survives the redirect; the target is the clicked
			// row's data key, cast to string.
			SavePage();
			Response.Redirect((string)dgSummary.DataKeys[e.Item.ItemIndex]);
		}

		private void CreateAndBindDataSourceToSummaryGrid()
		{
			// Create a new in-memory table
			DataTable tblWizardPageData = new DataTable("WizardPageData");
			// ItemName and SelectedValues hold the two shown texts and PageURL the page that owns
			// the setting; AddRowInSummaryGrid fills exactly these three columns.
			tblWizardPageData.Columns.Add("ItemName", typeof(string));
			tblWizardPageData.Columns.Add("SelectedValues", typeof(string));
			tblWizardPageData.Columns.Add("PageURL", typeof(string));

			m_dvWizardSummary.Table = tblWizardPageData;
			// Set it as the datasource of the summary datagrid
			dgSummary.DataSource = m_dvWizardSummary;
		}
		
		/// <summary>
		/// Rows appear in the order of these calls. Package rows come first and collection and
		/// schedule rows always appear; package server, advanced-setting and status rows only in
		/// advanced mode; program rows only for a new package; portal rows only in advanced mode
		/// for a new package when the user holds guidSWRDefinition. The mode here is read from
		/// ContainerPage, not ParentWebWizard.
		/// </summary>
		private void PopulateSummaryGrid()
		{
			ClearMessages();
			ShowPackagePageSummary();
			if (ContainerPage.SVWizardMode == WizardMode.Advanced)
			{
				ShowPackageServerPageSummary();
			}
			//if package exists no need to combine program and package names
			if (!PackagePage.m_bPkgExisting)
			{
				ShowProgramPageSummary();
			}
			if (ContainerPage.SVWizardMode == WizardMode.Advanced)
			{
				ShowAdvanceSettingPageSummary();
			}
			if (ContainerPage.SVWizardMode == WizardMode.Advanced)
			{
				ShowVerboseSummary();
			}
			ShowCollectionSchedulePageSummary();
			privileges=Brareza.NS.Security.PrivilegePermission.GetEffectivePrivileges();
			if (ContainerPage.SVWizardMode == WizardMode.Advanced && PackagePage.m_bPkgExisting==false 
				&& privileges.Contains(Brareza.SV.Constants.Guids.guidSWRDefinition))
			{
				ShowSoftwarePortalPageSummary();
			}
		}

		/// <summary>
		/// Checks the text boxes' current values and collects every missing field before showing
		/// anything, so one click reports all of them. The task name is always required; package
		/// and program names only for a new package.
		/// </summary>
		private bool DoValidations()
		{
			ClearMessages();
			System.Collections.Specialized.StringCollection strErrors = new System.Collections.Specialized.StringCollection();
			if (this.tbSVTaskName.Text.Equals(string.Empty))
				strErrors.Add(wizSVSummaryResMgr.GetString("errSVTaskName"));
			if (PackagePage.m_bPkgExisting == false)
			{
				if (this.tbPackageName.Text.Equals(string.Empty))
					strErrors.Add(wizSVSummaryResMgr.GetString("errPackageName"));
				if (this.tbProgramName.Text.Equals(string.Empty))
					strErrors.Add(wizSVSummaryResMgr.GetString("errProgramName"));
			}

			if(strErrors.Count > 0)
			{
				foreach(string strError in strErrors)
				{
					AddMessage(strError, MessageType.CriticalError);
				}
				ShowMessages();
				return false;
			}
			return true;
		}

		private void ShowPackageServerPageSummary()
		{
			string strPackageServerDisplay = string.Empty;

			// Determine Category URL
			string strCategoryURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("PackageServer");
			// m_iPackageSource is turned into text and parsed back into SourceType; Enum.Parse
			// accepts both a member name and its numeric text.
			SourceType srcPkgSourceType = (SourceType)Enum.Parse(typeof(SourceType),PackagePage.m_iPackageSource.ToString());
			
			// "All package servers" is shown only when that option is on and the source is neither
			// DirectFromLocation nor CopyToLocationDirectly; otherwise the cell shows the number
			// of selected servers, so three chosen GUIDs fill the format with "3".
			if (PackageServerPage.m_boolAllPackageServer && (srcPkgSourceType != SourceType.DirectFromLocation && srcPkgSourceType != SourceType.CopyToLocationDirectly))
			{
				strPackageServerDisplay	= wizSVSummaryResMgr.GetString("AllPackageServers");
			}
			else
			{
				strPackageServerDisplay	= string.Format(wizSVSummaryResMgr.GetString("SelectedPackageServers"), this.PackageServerPage.m_collPackageServerGuid.Count.ToString());
			}
		
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.PakageServer"), strPackageServerDisplay, strCategoryURL);
		}

		private void ShowVerboseSummary()
		{
			// Determine URLs of the wizard pages
			string packageServerpageURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("PackageServer");
			// Two rows, one for package status events from the package server page and one for
			// task status events from the advanced-setting page, each shown as the localized
			// Enabled or Disabled text and linked to its own page.
			string advanceTasksetupURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("AdvanceSetting");
			
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("PackageVerbose"), PackageServerPage.m_boolTrackPackageStatusEvent == true ? wizSVSummaryResMgr.GetString("Enabled") : wizSVSummaryResMgr.GetString("Disabled"), packageServerpageURL);
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("TaskVerbose"), AdvanceSettingPage.m_boolTrackstatusEvent == true ? wizSVSummaryResMgr.GetString("Enabled") : wizSVSummaryResMgr.GetString("Disabled"), advanceTasksetupURL);
		}

		private void ShowAdvanceSettingPageSummary()
		{	
			string strAdvSummary = string.Empty;

			// Determine URLs of the wizard pages
			string advanceTasksetupURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("AdvanceSetting");

			// First row: the agent name, with the advanced-setting page as link target.
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.AdvanceSetting"), AdvanceSettingPage.m_strAgentName, advanceTasksetupURL);

			// With client download defaults the cell is one fixed text. Otherwise server and local
			// parts are combined: both flags give "server text, local text", where the local part
			// uses the ASAP wording when downloading immediately; one flag gives only its part;
			// neither gives an empty string. The result is then wrapped in the multicast or
			// non-multicast template.
			if (AdvanceSettingPage.m_boolUseClientDownloadDefaults)
			{
				strAdvSummary = wizSVSummaryResMgr.GetString("UseDefaultsDownload");
			}
			else
			{
				if (AdvanceSettingPage.m_boolExecuteServer && AdvanceSettingPage.m_boolExecuteLocal)
				{
					System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
					sBuilder = sBuilder.Append(string.Format(wizSVSummaryResMgr.GetString("ExecuteServer"), AdvanceSettingPage.m_strExecuteBandwidth));   
					if(AdvanceSettingPage.m_boolDownloadImmediately)
					{
						sBuilder = sBuilder.Append(", ");
						sBuilder = sBuilder.Append(string.Format(wizSVSummaryResMgr.GetString("ExecuteLocalASAP"), AdvanceSettingPage.m_strDownloadBandwidth));    
					}
					else
					{
						sBuilder = sBuilder.Append(", ");
						sBuilder = sBuilder.Append(string.Format(wizSVSummaryResMgr.GetString("ExecuteLocal"), AdvanceSettingPage.m_strDownloadBandwidth));   
					}
					strAdvSummary = sBuilder.ToString();
				}
				else if (AdvanceSettingPage.m_boolExecuteServer)
				{
					strAdvSummary = string.Format(wizSVSummaryResMgr.GetString("ExecuteServer"), AdvanceSettingPage.m_strExecuteBandwidth);   
				}
				else if (AdvanceSettingPage.m_boolExecuteLocal)
				{	
					if(AdvanceSettingPage.m_boolDownloadImmediately)
					{
						strAdvSummary = string.Format(wizSVSummaryResMgr.GetString("ExecuteLocalASAP"), AdvanceSettingPage.m_strDownloadBandwidth);   
					}
					else
					{
						strAdvSummary = string.Format(wizSVSummaryResMgr.GetString("ExecuteLocal"), AdvanceSettingPage.m_strDownloadBandwidth);   
					}
				}

				// Compared by enum member name, so only the member named "Enable" selects the
				// multicast wording.
				if (AdvanceSettingPage.m_eMulticastOption.ToString() == "Enable")
				{                            
					strAdvSummary = string.Format(wizSVSummaryResMgr.GetString("UsingMulticast"), strAdvSummary);  
				}
				else
				{   
					strAdvSummary = string.Format(wizSVSummaryResMgr.GetString("NotUsingMulticast"), strAdvSummary);  
				}
			}	
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.DownLoadExecute"), strAdvSummary , advanceTasksetupURL);
		}
		
		/// <summary>
		/// Errors are logged and reported as messages, and Guid.Empty is returned. The caller ignores the
		/// result.
		/// </summary>
		private Guid CreateSVSItemFromExisting()
		{
			try
			{
				// No package or program is written on this path; the task refers to the program
				// already chosen on the package page.
				Guid tmpPrgGuid = CreateAdvertisementItemFromExisting();
				return tmpPrgGuid;
			}
			catch (Exception ex)
			{
				AddMessage(ex.Message, MessageType.CriticalError);
				string strErrorMessage = "Failed in creating new SVS Item" + ex.Message;
				EventLog.ReportError(strErrorMessage, "SWManagement");
				return Guid.Empty;
			}
		}

		private Guid CreateNewSVSItem()
		{
			try
			{
				// Package and programs are written first because this sets ProgGuid, which
				// SavePermission reads, and returns the program GUID the task must point to.
				Guid tmpPrgGuid=CreatePackageAndProgramItem();
				privileges=Brareza.NS.Security.PrivilegePermission.GetEffectivePrivileges();
				// Portal permissions are written only when the user holds guidSWRDefinition, the
				// same check OnWizardBack and PopulateSummaryGrid use for the portal page.
				if (privileges.Contains(Brareza.SV.Constants.Guids.guidSWRDefinition))
				{
					SavePermission();
				}
				// The task is created last, pointing at the GUID returned for the selected
				// program's copy.
				Guid tmpAdvGuid=CreateAdvertisementItem(tmpPrgGuid);
				return tmpAdvGuid;
			}
			catch (Exception ex)
			{
				AddMessage(ex.Message, MessageType.CriticalError);
				string strErrorMessage = "Failed in creating new SVS Item" + ex.Message;
				EventLog.ReportError(strErrorMessage, "SWManagement");			
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Fills the package item prepared by the package page, creates it, then writes a new
		/// program item for every edited program and links each to the package. Returns the GUID of
		/// the selected program's copy. Exceptions are caught here only around distribution points;
		/// the rest reach CreateNewSVSItem.
		/// </summary>
		private Guid CreatePackageAndProgramItem()
		{
			string strUserPassword = string.Empty;
			SVPackage	curPackageItem = PackagePage.m_PackageItem;
			if(curPackageItem != null)
			{
				// The package name doubles as its description.
				curPackageItem.Name = m_strPackageName;
				curPackageItem.Description = m_strPackageName;

				SourceType srcPkgSourceType = (SourceType)Enum.Parse(typeof(SourceType),PackagePage.m_iPackageSource.ToString());
				// Sets the source type and a first all-servers value: PackageServer and
				// CopyToLocation start with all servers, DirectFromLocation and
				// CopyToLocationDirectly without, and only DirectFromLocation also empties the
				// server list. Any other value leaves the item's source type as it was.
				switch(srcPkgSourceType)
				{
					case SourceType.DirectFromLocation:
						curPackageItem.SourceType = SourceType.DirectFromLocation;
						curPackageItem.AllPackageServers = false;
						curPackageItem.PackageServerGuids.Clear();
						break;

					case SourceType.PackageServer:
						curPackageItem.SourceType = SourceType.PackageServer;
						curPackageItem.AllPackageServers = true;
						break;

					case SourceType.CopyToLocation:
						curPackageItem.SourceType = SourceType.CopyToLocation;
						curPackageItem.AllPackageServers = true;
						break;

					case SourceType.CopyToLocationDirectly :
						curPackageItem.SourceType = SourceType.CopyToLocationDirectly;
						curPackageItem.AllPackageServers = false;
						break;

				}
				if (ParentWebWizard.WizardMode == WizardMode.Advanced) 
				{
					// The retention interval is parsed from text; non-numeric text throws, and
					// CreateNewSVSItem turns that into a message.
					curPackageItem.DeleteAfterInterval = int.Parse(PackagePage.m_strPackageRemove);
				}
				//package server page settings
				if (ContainerPage.SVWizardMode == WizardMode.Advanced)
				{
					// In advanced mode the package server page overrides the all-servers value.
					// With no destination the server location is emptied and the two direct source
					// types are forced back to no servers.
					curPackageItem.AllPackageServers = this.PackageServerPage.m_boolAllPackageServer;
					if (PackageServerPage.m_strPackageDestination == null)
					{
						if (srcPkgSourceType.Equals(SourceType.DirectFromLocation) || srcPkgSourceType.Equals(SourceType.CopyToLocationDirectly))
						{
							curPackageItem.AllPackageServers = false; 
						}
						curPackageItem.PackageServerLocation = string.Empty;
					}
					else
					{
						curPackageItem.PackageServerLocation = this.PackageServerPage.m_strPackageDestination.Trim();
					}
					// The server list is rebuilt from scratch so earlier entries never survive,
					// and is filled only when not all servers are used.
					curPackageItem.PackageServerGuids.Clear(); 
					if (curPackageItem.AllPackageServers == false)
					{
						//update PackageServerGUIDs
						Brareza.Common.GuidCollection pkgServerGuids = PackageServerPage.m_collPackageServerGuid;
						for (int i = 0; i < pkgServerGuids.Count; i++)
						{
							curPackageItem.PackageServerGuids.Add(pkgServerGuids[i]);
						}
					}
					curPackageItem.StatusEventsEnabled = this.PackageServerPage.m_boolTrackPackageStatusEvent;
				}
				//set location and SVS file to the approiate values
				if ( !(srcPkgSourceType.Equals(SourceType.DirectFromLocation)) && !(srcPkgSourceType.Equals(SourceType.CopyToLocationDirectly)) )
				{
					// Splits the trimmed location into folder and file name: the reversed text is
					// read up to its first slash or backslash, and reversing that part gives the
					// last path segment. For "C:\pkgs\app.vsa" the reversed text is
					// "asv.ppa\sgkp\:C", the collected part "asv.ppa", and the file name
					// "app.vsa".
					curPackageItem.Location = PackagePage.m_strPackageLocation.Trim();
					char[] charArray = PackagePage.m_strPackageLocation.Trim().ToCharArray();
					Array.Reverse(charArray);
					string reverseString = new string(charArray);
					string forwardString = "";
					for(int i = 0; i < reverseString.Length; i++)
					{
						if (reverseString.Substring(i,1).ToString() == "\\" || reverseString.Substring(i,1).ToString() == "/")
							break;
						else
							forwardString = forwardString + reverseString.Substring(i,1).ToString();
					}
					charArray = forwardString.ToCharArray();
					Array.Reverse(charArray);
					curPackageItem.SVFileName = new string(charArray);
					// The file name must be longer than four characters and end in ".VSA" in any
					// letter case; "a.vsa" passes, while ".vsa" alone or "app.zip" clears the name
					// and throws the localized error.
					if (curPackageItem.SVFileName.Length <= 4 || curPackageItem.SVFileName.Substring(curPackageItem.SVFileName.Length -4).ToUpper() != ".VSA")
					{
						curPackageItem.SVFileName = "";
						throw new Exception(wizSVSummaryResMgr.GetString("PleaseSelectVSAFile"));
					}
								
					// The file name is removed from the location and the trailing separator
					// dropped, so "C:\pkgs\app.vsa" becomes "C:\pkgs".
					curPackageItem.Location = (curPackageItem.Location).Replace(curPackageItem.SVFileName,"");
					curPackageItem.Location = (curPackageItem.Location).Substring(0, (curPackageItem.Location).Length - 1);
				}
				else if (srcPkgSourceType.Equals(SourceType.CopyToLocationDirectly) )
				{
					// For CopyToLocationDirectly the location is kept whole and PackageDirectory
					// becomes the directory text up to and including its last backslash, so
					// "D:\vsa\app.vsa" gives "D:\vsa\". The ".vsa" ending is checked
					// case-sensitively here.
					curPackageItem.Location = PackagePage.m_strPackageLocation.Trim();
					string strTempDirectory = PackagePage.m_strPackageDirectory.Trim();
					if (strTempDirectory.EndsWith(".vsa"))
					{
						strTempDirectory = strTempDirectory.Substring(0,(strTempDirectory.LastIndexOf("\\") + 1));
						curPackageItem.PackageDirectory = strTempDirectory;
					}
					else
						throw new Exception(wizSVSummaryResMgr.GetString("PleaseSelectVSAFile"));
				}
				else
				{
					// For DirectFromLocation the location is left untouched and no package
					// directory is kept.
					curPackageItem.PackageDirectory = string.Empty;
				}
				// The package is created before the programs so its GUID exists for their
				// PackageGuid and the references below.
				curPackageItem.Create(Guids.Product);

				// One new program item per entry of m_ProgramGuids, looked up by that GUID in
				// m_editedPrograms; each copy gets a fresh GUID from Create, and the edited item
				// only supplies values.
				for(int i =0;i<PackagePage.m_editedPrograms.Count; i++)
				{
					ProgramItemEx otmpPrgItemFromPackage = PackagePage.m_editedPrograms[new Guid(PackagePage.m_ProgramGuids.GetValue(i).ToString())] as Brareza.SV.Resources.ProgramItemEx;    

					ProgramItemEx otmpPrgItem = (ProgramItemEx)Item.CreateInstance(typeof(ProgramItemEx).GUID);
					otmpPrgItem.Create(Guids.Product);

					// When the source is the selected program, m_gProgramGuid is moved to the
					// copy's GUID and the copy takes m_strProgramName; later checks in this loop
					// and the task therefore point at the copy.
					if(otmpPrgItemFromPackage.Guid == PackagePage.m_gProgramGuid)
					{
						PackagePage.m_gProgramGuid = otmpPrgItem.Guid;
						otmpPrgItem.Name =  m_strProgramName;
					}
					else
					{
						otmpPrgItem.Name = otmpPrgItemFromPackage.Name;
					}

					// Settings from the program page apply only to the selected program's copy,
					// whatever name it was given. Other programs keep their own after-run action.
					// Values outside 0 to 2 leave the new item's default.
					if (PackagePage.m_gProgramGuid == otmpPrgItem.Guid)
					{
						//set programitem properties accordingly as user may have changed properties.
						switch(this.ProgramPage.m_intAfterRunning)
						{
							case 0:
								otmpPrgItem.ActionAfterRun = ActionAfterRun.NoAction;
								break;
							case 1:
								otmpPrgItem.ActionAfterRun = ActionAfterRun.Restart;
								break;
							case 2:
								otmpPrgItem.ActionAfterRun = ActionAfterRun.Logoff;
								break;
						}
					}
					else
					{
						otmpPrgItem.ActionAfterRun = otmpPrgItemFromPackage.ActionAfterRun;
					}

					//set programItem values and account for the case where action after run is not required, rest to default;
					otmpPrgItem.CommandLine = otmpPrgItemFromPackage.CommandLine;
					otmpPrgItem.WorkingDirectory = otmpPrgItemFromPackage.WorkingDirectory;
					// Restart settings apply to every copy: NoAction forces ForceRestart off and a
					// deferral of 0, any other action takes the program page's values.
					if (ActionAfterRun.NoAction == otmpPrgItem.ActionAfterRun)
					{
						otmpPrgItem.ForceRestart = false;
						otmpPrgItem.MaximumRestartDeferal = 0;
					}
					else
					{
						otmpPrgItem.ForceRestart = this.ProgramPage.m_boolForceQuit;
						otmpPrgItem.MaximumRestartDeferal = this.ProgramPage.m_intMaxRestartDeferral;
					}
					// The window value is cast directly from the page's integer, and the execution
					// context is parsed from its text as an integer; non-numeric text throws.
					otmpPrgItem.StartWindow = (StartWindow) this.ProgramPage.m_intStartingWindowValue;
					otmpPrgItem.ExecutionContext = (ExecutionContext) int.Parse(this.ProgramPage.m_strRunWithRights);
					// Credentials are kept only for SpecifiedAccount; other contexts blank domain,
					// name and password. The password passes through the CEUTILITYLib Encrypt call
					// before it is stored.
					if (ExecutionContext.SpecifiedAccount != otmpPrgItem.ExecutionContext)
					{
						otmpPrgItem.UserDomain = "";
						otmpPrgItem.UserName = "";
						otmpPrgItem.UserPassword = "";
					}
					else
					{
						otmpPrgItem.UserDomain = this.ProgramPage.m_strUserDomain;
						otmpPrgItem.UserName = this.ProgramPage.m_strUserName;

						CEUTILITYLib.Utilities objUtilities1;
						objUtilities1 = new CEUTILITYLib.UtilitiesClass();
						otmpPrgItem.UserPassword = objUtilities1.Encrypt( this.ProgramPage.m_strPassword, S_ERROR_GUID);
					}
					otmpPrgItem.RunOnceForEachLoggedOnUser =  otmpPrgItemFromPackage.RunOnceForEachLoggedOnUser;
					// Every copy is saved as non-interactive, whatever the source program had.
					otmpPrgItem.IsInteractive = false;

					otmpPrgItem.PackageGuid = curPackageItem.Guid;		// Set the relationship between the Program item and the package item
					strUserPassword = otmpPrgItem.Guid.ToString();
										
					// update description
					otmpPrgItem.Description = otmpPrgItemFromPackage.Description;
					// The run restriction is parsed from the program page's text by member name or
					// number and applies to every copy.
					otmpPrgItem.ProgramCanRun = (RunRestriction)Enum.Parse(typeof(RunRestriction),ProgramPage.m_strProgramCanRun);
					// The program is saved before the package references it; the package is then
					// saved once per program, so each link is written as soon as its program
					// exists.
					otmpPrgItem.Save();
					curPackageItem.References.Add(otmpPrgItem.Guid,"packagecontainsprogram", ItemReferenceType.DependentChild);
					curPackageItem.ProgramGuids.Add(otmpPrgItem.Guid);
					curPackageItem.Save();
					// Once the selected program's copy exists, ProgGuid holds its GUID;
					// SavePermission later applies the portal entries to it.
					ProgGuid = PackagePage.m_gProgramGuid;
				}

				try
				{
					// Distribution point failures are only logged, so they do not undo or block
					// the package.
					Brareza.NS.StandardItems.SoftwareDelivery.SWDSupport.ManageDistributionPoints(curPackageItem);
				}
				catch ( Exception ex)
				{
					EventLog.ReportError(ex.Message);
				}

				Guid guidPackageFolder = new Guid("{911595a4-de5d-4843-abf9-e76473a7a89b}");
				// Every new package is moved into the folder with this fixed GUID.
				NS.ItemManagement.Folder.MoveToFolder(curPackageItem.Guid, guidPackageFolder);
				string tmpstring = curPackageItem.Location;
				// Returns m_gProgramGuid, which now names the selected program's copy when that
				// program was among the edited ones.
				return this.PackagePage.m_gProgramGuid;			 
			}
			else
			{
				string tmpstring = curPackageItem.Location;
			}
			return new Guid(strUserPassword);
		}

		// Used to create an Advertisement Item From an Existing Package & Program.
		private Guid CreateAdvertisementItemFromExisting()
		{
			// The task item prepared by the package page is filled and saved, targeting the
			// program chosen on the package page.
			SVTask tmpAdvItem = PackagePage.m_AdvItem;
			ProgramItem tmpProgItem =(ProgramItem)Item.GetItem(PackagePage.m_gProgramGuid);
					
			// Create runs before any property is set.
			tmpAdvItem.Create(Guids.Product);
					
			// Target collections are replaced rather than merged: each selected collection is
			// added as a related child and also gets a separate "PolicyAppliesToCollection"
			// reference.
			tmpAdvItem.AppliesToCollections.Clear();
			foreach(Guid xGUID in CollectionSchedulePage.SourceCollectionGUID)
			{
				tmpAdvItem.AppliesToCollections.Add(xGUID, AdvertisementItem.CollectionReferenceHint, ItemReferenceType.RelatedChild);
			}
					
			//update the ManagementItem references, this will tell us how many tasks are targeting a collection.
			foreach(Guid xGUID in CollectionSchedulePage.SourceCollectionGUID)
			{
				tmpAdvItem.References.Add(new ItemReference(xGUID, "PolicyAppliesToCollection"));
			}

			// A scheduled task copies the schedule page's settings, including its schedule XML,
			// Wake-on-LAN and Tickle flags. A manual task gets fixed values: independent execution
			// allowed, no deferral, no user activation, an empty "<Schedule/>" and retries
			// allowed; Wake-on-LAN and Tickle are not set in that branch.
			if (!(CollectionSchedulePage.m_boolScheduledManual))
			{
				tmpAdvItem.AllowIndependentExecution = CollectionSchedulePage.m_boolAllowIndependantExecution;
				tmpAdvItem.NotifyWhenAvailable = CollectionSchedulePage.m_boolNotifyWhenAvailableSchedule;
				tmpAdvItem.NotifyBeforeExecution = CollectionSchedulePage.m_boolNotifyBeforeExecution;
				tmpAdvItem.MaximumExecutionDeferral = CollectionSchedulePage.m_iMaximumExecutionDeferral;
				tmpAdvItem.RequiresUserActivation = CollectionSchedulePage.m_boolRequiresUserActivation;
				tmpAdvItem.AllowScheduleRetry = CollectionSchedulePage.m_boolScheduleASAP;
				tmpAdvItem.ClientScheduleXml = CollectionSchedulePage.m_strClientScheduleXml;
						
				tmpAdvItem.WakeOnLAN = CollectionSchedulePage.m_boolWakeOnLAN;
				tmpAdvItem.Tickle = CollectionSchedulePage.m_boolTickle;
						
			}
			else
			{
				tmpAdvItem.AllowIndependentExecution = true;
				tmpAdvItem.NotifyWhenAvailable = CollectionSchedulePage.m_boolNotifyWhenAvailableManual;
				tmpAdvItem.NotifyBeforeExecution = CollectionSchedulePage.m_boolNotifyBeforeExecution;
				tmpAdvItem.MaximumExecutionDeferral = 0;
				tmpAdvItem.RequiresUserActivation = false;
				tmpAdvItem.ClientScheduleXml = "<Schedule/>";
				tmpAdvItem.AllowScheduleRetry = true;
			}
					
			tmpAdvItem.Snapshot = CollectionSchedulePage.m_boolSnapshot;
			tmpAdvItem.RemoveAfterRun = CollectionSchedulePage.m_boolTaskRemoval;
			// Flags are reset to None and StartDate is always added; EndDate and its value only
			// when m_intExpiresOn is 1, so that case yields StartDate | EndDate.
			tmpAdvItem.ValidPeriodFlags = ValidPeriodFlags.None;
			tmpAdvItem.ValidPeriodFlags |= ValidPeriodFlags.StartDate;
			tmpAdvItem.ValidPeriodStart = CollectionSchedulePage.m_dtFromDateTime;
			if (CollectionSchedulePage.m_intExpiresOn == 1)
			{
				tmpAdvItem.ValidPeriodFlags |= ValidPeriodFlags.EndDate;
				tmpAdvItem.ValidPeriodEnd = CollectionSchedulePage.m_dtToDateTime;
			}
			tmpAdvItem.ValidDatesAreUTC = CollectionSchedulePage.m_boolDateTimeFormat;
					
			if (ContainerPage.SVWizardMode == WizardMode.Advanced) 
			{
				// Advanced mode parses the priority control's value as a short, which throws on
				// non-numeric text; simple mode always uses 2.
				tmpAdvItem.Priority =  short.Parse(ctrlNameDesc.PriorityValue);
			}
			else
			{
				tmpAdvItem.Priority =  short.Parse("2");
			}
			tmpAdvItem.ProgramGuid = PackagePage.m_gProgramGuid;
					
			tmpAdvItem.ItemAttributes = ItemAttributes.Normal;
			tmpAdvItem.Name =m_strSVTaskName;
			tmpAdvItem.Description = m_strSVTaskName;
					
			// Agent, status-event, download and multicast settings come from the advanced-setting
			// page only in advanced mode; simple mode sets multicast to Default and leaves the
			// rest as the item already had them.
			if (ContainerPage.SVWizardMode == WizardMode.Advanced) 
			{
				tmpAdvItem.DisplayName = this.AdvanceSettingPage.m_strAgentName;
				tmpAdvItem.DisplayDescription = this.AdvanceSettingPage.m_strAgentDescription;
				tmpAdvItem.StatusEventsEnabled = this.AdvanceSettingPage.m_boolTrackstatusEvent;
				tmpAdvItem.UseClientDownloadDefaults = this.AdvanceSettingPage.m_boolUseClientDownloadDefaults;
				tmpAdvItem.DownloadImmediately = this.AdvanceSettingPage.m_boolDownloadImmediately;
				tmpAdvItem.DownloadOption = this.AdvanceSettingPage.m_DownLoadOption;
				tmpAdvItem.MinimumDownloadSpeed = this.AdvanceSettingPage.m_iMinimumDownloadSpeed;
				tmpAdvItem.MinimumExecutionSpeed = this.AdvanceSettingPage.m_iMinimumExecutionSpeed;
				tmpAdvItem.MulticastDownload = this.AdvanceSettingPage.m_eMulticastOption;
			}
			else
			{
				tmpAdvItem.MulticastDownload = MulticastOption.Default;
			}
					
			tmpAdvItem.Enabled =	m_bEnabled;
					
			// Saved before it is moved and before SupportTickleAndWOL, which reads its references
			// and may save it again.
			tmpAdvItem.Save();
					
			// Comparing the string forms matches comparing the GUIDs: an empty container folder
			// sends the task to the default SV tasks folder.
			if(this.ContainerPage.FolderGuid.ToString() !=System.Guid.Empty.ToString())
			{
				tmpAdvItem.MoveToFolder(this.ContainerPage.FolderGuid);
			}
			else
			{
				tmpAdvItem.MoveToFolder(Guids.SVTasksFolder);
			}
					
			// Tickle and Wake-on-LAN handling runs only when at least one of them is on.
			if (tmpAdvItem.Tickle || tmpAdvItem.WakeOnLAN)
			{
				SupportTickleAndWOL(tmpAdvItem);
			}
			return tmpAdvItem.Guid;
		}

		/// <summary>
		/// Same steps as CreateAdvertisementItemFromExisting, except that the program GUID comes
		/// from the parameter and every step is skipped when the package page holds no task item.
		/// </summary>
		private Guid CreateAdvertisementItem(Guid parmPrgGuid)
		{
			SVTask tmpAdvItem = PackagePage.m_AdvItem;
			if (tmpAdvItem != null)
			{
				tmpAdvItem.Create(Guids.Product);
				
				tmpAdvItem.AppliesToCollections.Clear();
				foreach(Guid xGUID in CollectionSchedulePage.SourceCollectionGUID)
				{
					tmpAdvItem.AppliesToCollections.Add(xGUID, AdvertisementItem.CollectionReferenceHint, ItemReferenceType.RelatedChild);
				}
				
				//update the ManagementItem references, this will tell us how many tasks are targeting a collection.
				foreach(Guid xGUID in CollectionSchedulePage.SourceCollectionGUID)
				{
					tmpAdvItem.References.Add(new ItemReference(xGUID, "PolicyAppliesToCollection"));
				}

				if (!(CollectionSchedulePage.m_boolScheduledManual))
				{
					tmpAdvItem.AllowIndependentExecution = CollectionSchedulePage.m_boolAllowIndependantExecution;
					tmpAdvItem.NotifyWhenAvailable = CollectionSchedulePage.m_boolNotifyWhenAvailableSchedule;
					tmpAdvItem.NotifyBeforeExecution = CollectionSchedulePage.m_boolNotifyBeforeExecution;
					tmpAdvItem.MaximumExecutionDeferral = CollectionSchedulePage.m_iMaximumExecutionDeferral;
					tmpAdvItem.RequiresUserActivation = CollectionSchedulePage.m_boolRequiresUserActivation;
					tmpAdvItem.AllowScheduleRetry = CollectionSchedulePage.m_boolScheduleASAP;
					tmpAdvItem.ClientScheduleXml = CollectionSchedulePage.m_strClientScheduleXml;
					
					tmpAdvItem.WakeOnLAN = CollectionSchedulePage.m_boolWakeOnLAN;
					tmpAdvItem.Tickle = CollectionSchedulePage.m_boolTickle;
					
				}
				else
				{
					tmpAdvItem.AllowIndependentExecution = true;
					tmpAdvItem.NotifyWhenAvailable = CollectionSchedulePage.m_boolNotifyWhenAvailableManual;
					tmpAdvItem.NotifyBeforeExecution = CollectionSchedulePage.m_boolNotifyBeforeExecution;
					tmpAdvItem.MaximumExecutionDeferral = 0;
					tmpAdvItem.RequiresUserActivation = false;
					tmpAdvItem.ClientScheduleXml = "<Schedule/>";
					tmpAdvItem.AllowScheduleRetry = true;
				}
				
				tmpAdvItem.Snapshot = CollectionSchedulePage.m_boolSnapshot;
				tmpAdvItem.RemoveAfterRun = CollectionSchedulePage.m_boolTaskRemoval;
				tmpAdvItem.ValidPeriodFlags = ValidPeriodFlags.None;
				tmpAdvItem.ValidPeriodFlags |= ValidPeriodFlags.StartDate;
				tmpAdvItem.ValidPeriodStart = CollectionSchedulePage.m_dtFromDateTime;
				if (CollectionSchedulePage.m_intExpiresOn == 1)
				{
					tmpAdvItem.ValidPeriodFlags |= ValidPeriodFlags.EndDate;
					tmpAdvItem.ValidPeriodEnd = CollectionSchedulePage.m_dtToDateTime;
				}
				tmpAdvItem.ValidDatesAreUTC = CollectionSchedulePage.m_boolDateTimeFormat;
				
				if (ContainerPage.SVWizardMode == WizardMode.Advanced) 
				{
					tmpAdvItem.Priority =  short.Parse(ctrlNameDesc.PriorityValue);
				}
				else
				{
					tmpAdvItem.Priority =  short.Parse("2");
				}
				tmpAdvItem.ProgramGuid = parmPrgGuid;
				
				tmpAdvItem.ItemAttributes = ItemAttributes.Normal;
				tmpAdvItem.Name =m_strSVTaskName;
				tmpAdvItem.Description = m_strSVTaskName;
				
				if (ContainerPage.SVWizardMode == WizardMode.Advanced) 
				{
					tmpAdvItem.DisplayName = this.AdvanceSettingPage.m_strAgentName;
					tmpAdvItem.DisplayDescription = this.AdvanceSettingPage.m_strAgentDescription;
					tmpAdvItem.StatusEventsEnabled = this.AdvanceSettingPage.m_boolTrackstatusEvent;
					tmpAdvItem.UseClientDownloadDefaults = this.AdvanceSettingPage.m_boolUseClientDownloadDefaults;
					tmpAdvItem.DownloadImmediately = this.AdvanceSettingPage.m_boolDownloadImmediately;
					tmpAdvItem.DownloadOption = this.AdvanceSettingPage.m_DownLoadOption;
					tmpAdvItem.MinimumDownloadSpeed = this.AdvanceSettingPage.m_iMinimumDownloadSpeed;
					tmpAdvItem.MinimumExecutionSpeed = this.AdvanceSettingPage.m_iMinimumExecutionSpeed;
					tmpAdvItem.MulticastDownload = this.AdvanceSettingPage.m_eMulticastOption;
				}
				else
				{
					tmpAdvItem.MulticastDownload = MulticastOption.Default;
				}
				
				tmpAdvItem.Enabled =	m_bEnabled;
				
				tmpAdvItem.Save();
				
				if(this.ContainerPage.FolderGuid.ToString() != System.Guid.Empty.ToString())
				{
					tmpAdvItem.MoveToFolder(this.ContainerPage.FolderGuid);
				}
				else
				{
					tmpAdvItem.MoveToFolder(Guids.SVTasksFolder);
				}
				
				if (tmpAdvItem.Tickle || tmpAdvItem.WakeOnLAN)
				{
					SupportTickleAndWOL(tmpAdvItem);
				}
			}
			return tmpAdvItem.Guid;
		}

		/// <summary>
		/// Nothing happens for a disabled task. Tickle without Wake-on-LAN calls TickleCollections
		/// on the target collections; with Wake-on-LAN on, ClientConnector.CreateWOLSchedulerItem
		/// is called instead, with the tickle flag passed along.
		/// </summary>
		private void SupportTickleAndWOL(SVTask advItem)
		{
			if (advItem.Tickle == true && advItem.WakeOnLAN == false)
			{
				if (advItem.Enabled == true)
				{
					ItemUtilities.TickleCollections(advItem.AppliesToCollections);
				}
			}
			
			if (advItem.WakeOnLAN == true)
			{
				if(advItem.Enabled == true)
				{
					Guid pmSchedulerItem = Guid.Empty;
					// An existing scheduler item is found through the named reference and the
					// first one is reused; otherwise Guid.Empty is passed and the returned GUID is
					// recorded below.
					ItemReferenceCollection refs = advItem.References["swditem uses powermanagerscheduler item"];
					if (refs.Count > 0)
					{
						pmSchedulerItem = System.Linq.Enumerable.First(refs).ChildItemGuid;
					}
					pmSchedulerItem = ClientConnector.CreateWOLSchedulerItem(pmSchedulerItem, advItem.Name, advItem.AppliesToCollections, advItem.ClientScheduleXml, advItem.Tickle);
					// The reference is added, and the task saved again, only when none existed, so
					// repeated runs do not duplicate it.
					if (refs.Count == 0)
					{
						advItem.References.Add(new ItemReference(pmSchedulerItem, "swditem uses powermanagerscheduler item"));
						advItem.Save();
					}
				}
			}
		}

		/// <summary>
		/// Writes package server settings from the package server page onto an existing package.
		/// Any failure is logged under "SVS wizard" and swallowed, so OnWizardFinish goes on to
		/// create the task.
		/// </summary>
		private void EditPackageItem()
		{
			try
			{
				SVPackage tmpPackageItem = PackagePage.m_PackageItem;
				SourceType srcPkgSourceType = (SourceType)Enum.Parse(typeof(SourceType),PackagePage.m_iPackageSource.ToString());
				// Only DirectFromLocation drops all servers here; every other source type takes
				// the package server page's choice, and the server list is refilled only when not
				// all servers are used.
				if(srcPkgSourceType == SourceType.DirectFromLocation)
				{
					tmpPackageItem.AllPackageServers = false; 
					tmpPackageItem.PackageServerGuids.Clear(); 
				}
				else
				{
					tmpPackageItem.AllPackageServers = this.PackageServerPage.m_boolAllPackageServer;
					tmpPackageItem.PackageServerGuids.Clear(); 
					if (tmpPackageItem.AllPackageServers == false)
					{
						//update PackageServerGUIDs
						Brareza.Common.GuidCollection pkgServerGuids = PackageServerPage.m_collPackageServerGuid;
						for (int i = 0; i < pkgServerGuids.Count; i++)
						{
							tmpPackageItem.PackageServerGuids.Add(pkgServerGuids[i]);
						}
					}
				}
						
				if (ContainerPage.SVWizardMode == WizardMode.Advanced)
				{
					tmpPackageItem.StatusEventsEnabled = this.PackageServerPage.m_boolTrackPackageStatusEvent;
				}
				tmpPackageItem.PackageServerLocation = this.PackageServerPage.m_strPackageDestination.Trim();
				tmpPackageItem.Save();
				EventLog.ReportInfo("package updated", "SVWizard");
				try
				{
					Brareza.NS.StandardItems.SoftwareDelivery.SWDSupport.ManageDistributionPoints(tmpPackageItem);
				}
				catch ( Exception ex)
				{
					EventLog.ReportError(ex.Message);
				}
			}
			catch(Exception e)
			{
				EventLog.ReportError(e.Message, "SVS wizard");
			}
		}


		/// <summary>
		/// Prepares the page on the first request: the priority control and section numbers depend
		/// on the container's mode, the name panel on whether a package exists; then the grid is
		/// built and default names are computed.
		/// </summary>
		private void LoadUIControls()
		{
			if (ContainerPage.SVWizardMode.Equals(WizardMode.Advanced))
			{
				this.ctrlNameDesc.Visible = true;
				// SetupDDLBs, ShowPriority and SetPriorityOnly run before the saved priority is
				// restored into the control.
				ctrlNameDesc.SetupDDLBs();
				ctrlNameDesc.ShowPriority = true;
				ctrlNameDesc.SetPriorityOnly();
				ctrlNameDesc.Priority = m_intSVPriority;
			}
			else
			{
				this.ctrlNameDesc.Visible = false;
			}

			if(ContainerPage.SVWizardMode.Equals(WizardMode.Advanced))
			{
				// The localized titles take their section number from the mode: "2." and "3." in
				// advanced mode, "1." and "2." in simple mode.
				lblSVTitle.Text = string.Format(wizSVSummaryResMgr.GetString("lblSVTitle"), "2.");
				lblSummaryTitle.Text = string.Format(wizSVSummaryResMgr.GetString("lblSummaryTitle"), "3.");
			}
			else
			{
				lblSVTitle.Text = string.Format(wizSVSummaryResMgr.GetString("lblSVTitle"), "1.");
				lblSummaryTitle.Text = string.Format(wizSVSummaryResMgr.GetString("lblSummaryTitle"), "2.");
			}

			if(PackagePage.m_bPkgExisting)
			{
				// The name panel is hidden for an existing package, whose names are not edited
				// here; SavePage and DoValidations skip those fields to match.
				pnlPackageProgramName.Visible = false;
			}
			else
			{
				pnlPackageProgramName.Visible = true;
			}

			// Create our datasource and bind it to the summary datagrid
			CreateAndBindDataSourceToSummaryGrid();
			// Populate the HTML Table with summary of wizard page settings.
			PopulateSummaryGrid();

			//Populate programme and filename defaults
			Brareza.NS.StandardItems.SoftwareDelivery.ProgramItem curProgramItem = this.PackagePage.m_editedPrograms[PackagePage.m_gProgramGuid];

			// For a new package not read directly from its location, default names start from the
			// name Layer or GetFSLName returns for the package file: m_strPackageLocation when no
			// package directory is set, else m_strPackageDirectory. Files under 2147483648 bytes
			// go to Layer, larger ones to GetFSLName; FileInfo.Length throws when the path names
			// no existing file.
			string tmpFileLocation = string.Empty;
			SourceType srcPkgSourceType = (SourceType)Enum.Parse(typeof(SourceType),this.PackagePage.m_iPackageSource.ToString());
			if (!(srcPkgSourceType.Equals(SourceType.DirectFromLocation)) && (PackagePage.m_bPkgExisting==false))
			{
				if (this.PackagePage.m_strPackageDirectory == "")
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(this.PackagePage.m_strPackageLocation.Trim());
					if (fi.Length < 2147483648L)
					{
						Brareza.SV.Utilities.Layer tmpLayer = new  Brareza.SV.Utilities.Layer(this.PackagePage.m_strPackageLocation.ToString());
						tmpFileLocation =tmpLayer.Name;
					}
					else
					{
						FSLUTILLib.FSLUtilityClass o_FSLUtilityClass = new FSLUTILLib.FSLUtilityClass();
						o_FSLUtilityClass.GetFSLName(this.PackagePage.m_strPackageLocation, ref tmpFileLocation);
					}
				}
				else
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(this.PackagePage.m_strPackageDirectory.Trim());
					if (fi.Length < 2147483648L)
					{
						Brareza.SV.Utilities.Layer tmpLayer = new  Brareza.SV.Utilities.Layer(this.PackagePage.m_strPackageDirectory.ToString());
						tmpFileLocation =tmpLayer.Name;
					}
					else
					{
						FSLUTILLib.FSLUtilityClass o_FSLUtilityClass = new FSLUTILLib.FSLUtilityClass();
						o_FSLUtilityClass.GetFSLName(this.PackagePage.m_strPackageDirectory, ref tmpFileLocation);
					}
				}
			}
			// Only on the first request for a new package: the task name is cleared and defaults
			// are built from the layer name and the selected program's name, or for a direct
			// source from the location and command line.
			if (!PackagePage.m_bPkgExisting && !IsPostBack)
			{
				this.m_strSVTaskName = "";
				if (m_strSVTaskName.Equals(string.Empty))
				{
					if (!(srcPkgSourceType.Equals(SourceType.DirectFromLocation)))
					{
						PopulateDefaultValues(tmpFileLocation,curProgramItem.Name);
					}
					else
					{
						PopulateDefaultValues(PackagePage.m_strPackageLocation, PackagePage.m_strCommandLine);
					}
				}
			}
		}

		/// <summary>
		/// Adds the package-page rows. With a selected existing package that loads, it shows the
		/// package, its location, the chosen program and its command line, and may fill default
		/// names; otherwise it shows the location, directory and command line typed for a new
		/// package.
		/// </summary>
		private void ShowPackagePageSummary()
		{
			string strPackageFinalLocation = string.Empty;
			string strPackageName = string.Empty;
			string strProgramName = string.Empty;
			string strProgramCommandLine = string.Empty;
			SVPackage objItemPackage = null;
			ProgramItem objItemProgram = null;

			// Determine Category URL
			string strCategoryURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("Package");

			if (PackagePage.m_gSelectedPackageGuid != System.Guid.Empty)
			{
				objItemPackage =  (SVPackage) Item.GetItem(PackagePage.m_gSelectedPackageGuid);
			}

			if(objItemPackage != null)
			{
				strPackageName = StringManager.GetString(objItemPackage.Guid, objItemPackage.Name);
				AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem6Cell"), strPackageName, strCategoryURL);

				// The shown location joins folder and file name with a backslash unless the folder
				// already ends in a slash, so "C:\pkgs" and "C:\pkgs\" both give
				// "C:\pkgs\app.vsa". Without a file name the location is shown alone; a file name
				// with an empty location leaves the text empty and the "no location" string is
				// shown.
				if (objItemPackage.SVFileName.Trim()!="")
				{
					if(objItemPackage.Location.Trim().Length != 0)
					{
						string tmpPackageLocation = "";
						tmpPackageLocation = objItemPackage.Location.Trim().Substring(objItemPackage.Location.Trim().Length-1);
						if (tmpPackageLocation == "\\" || tmpPackageLocation=="/")
						{
							strPackageFinalLocation = (objItemPackage.Location) + objItemPackage.SVFileName.Trim();
						}
						else
						{
							strPackageFinalLocation = (objItemPackage.Location) + "\\" + objItemPackage.SVFileName.Trim();
						}
					}
				}
				else
				{
					strPackageFinalLocation = (objItemPackage.Location);
				}
				
				if(strPackageFinalLocation.Trim() == "")
				{
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem1Cell"), wizSVSummaryResMgr.GetString("strNoPackageLocation"), strCategoryURL);
				}
				else
				{
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem1Cell"), strPackageFinalLocation, strCategoryURL);
				}

				if (PackagePage.m_gProgramGuid != System.Guid.Empty)
				{
					objItemProgram = (ProgramItem)Item.GetItem(PackagePage.m_gProgramGuid);

					if(objItemProgram != null)
					{
						strProgramName = StringManager.GetString(objItemProgram.Guid, objItemProgram.Name);
						AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem7Cell"), strProgramName, strCategoryURL);

						strProgramCommandLine = (objItemProgram.CommandLine);
						AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem2Cell"), strProgramCommandLine, strCategoryURL);

						// The layer name replaces strPackageName: it is read from
						// Location\SVFileName when the package has no directory, else from
						// PackageDirectory\SVFileName, with the same size split as in
						// LoadUIControls.
						if (objItemPackage.PackageDirectory == "")
						{
							if (objItemPackage.Location.Trim() != "" && objItemPackage.SVFileName.Trim() != "")
							{
								string tmpPackageFinalLocation = objItemPackage.Location + "\\" + objItemPackage.SVFileName;
								//Layer Management added

								System.IO.FileInfo fi = new System.IO.FileInfo(tmpPackageFinalLocation);
								if (fi.Length < 2147483648L)
								{
									Brareza.SV.Utilities.Layer tmplayer = new  Brareza.SV.Utilities.Layer(tmpPackageFinalLocation.ToString());
									strPackageName = tmplayer.Name;
								}
								else
								{
									FSLUTILLib.FSLUtilityClass o_FSLUtilityClass = new FSLUTILLib.FSLUtilityClass();
									o_FSLUtilityClass.GetFSLName(tmpPackageFinalLocation, ref strPackageName);
								}
							}
						}
						else
						{
							string tmpPackageLocation = objItemPackage.PackageDirectory + "\\" + objItemPackage.SVFileName;
							//Layer Management added
							System.IO.FileInfo fi = new System.IO.FileInfo(tmpPackageLocation);
							if (fi.Length < 2147483648L)
							{
								Brareza.SV.Utilities.Layer tmplayer = new  Brareza.SV.Utilities.Layer(tmpPackageLocation.ToString());
								strPackageName = tmplayer.Name;
							}
							else
							{
								FSLUTILLib.FSLUtilityClass o_FSLUtilityClass = new FSLUTILLib.FSLUtilityClass();
								o_FSLUtilityClass.GetFSLName(tmpPackageLocation, ref strPackageName);
							}
						}

						// The task name is taken from the text box; defaults are computed only
						// when it is empty, from the layer name and program name.
						m_strSVTaskName = tbSVTaskName.Text.ToString();
						if (m_strSVTaskName.Equals(string.Empty))
						{
							PopulateDefaultValues(strPackageName, objItemProgram.Name);
						}
					}
				}
				else
				{
					// With no program chosen, defaults use the shown location and an empty command
					// line, so "C:\pkgs\app.vsa" gives the task name "C:\pkgs\app.vsa ()".
					if (m_strSVTaskName.Equals(string.Empty))
					{
						PopulateDefaultValues(strPackageFinalLocation, "");
					}
				}
			}
			else
			{
				// New-package rows: the location or a "no source files" text, the directory only
				// when one was given, and the command line.
				strPackageFinalLocation =  PackagePage.m_strPackageLocation.Trim();
				if(strPackageFinalLocation.Trim() == "")
				{
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("PackageLocation"), wizSVSummaryResMgr.GetString("NoSourceFiles"), strCategoryURL);
				}
				else
				{
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("PackageLocation"), strPackageFinalLocation, strCategoryURL);
				}
				if (PackagePage.m_strPackageDirectory.CompareTo(string.Empty) != 0)
				{
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("PackageDirectory"), PackagePage.m_strPackageDirectory, strCategoryURL);
				}

				strProgramCommandLine = PackagePage.m_strCommandLine;
				AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("CommandLine"), strProgramCommandLine, strCategoryURL);
			}
		}

		/// <summary>
		/// Adds the program-page rows for a new package: execution environment, action after
		/// running, and in advanced mode the estimates.
		/// </summary>
		private void ShowProgramPageSummary()
		{
			// Determine URLs of the wizard pages
			string programpageURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("Program");
    
		  // Execution context
			string executionContext = wizSVSummaryResMgr.GetString("Summary.ExecutionContext1");
			string strProContext = "";
			ExecutionContext eExecutionContext = (ExecutionContext)Enum.Parse(typeof(ExecutionContext),ProgramPage.m_strRunWithRights);
			switch( eExecutionContext )
			{
				case Brareza.NS.StandardItems.SoftwareDelivery.ExecutionContext.SystemAccount:
					strProContext = "\"" + wizSVSummaryResMgr.GetString("SystemAccount") + "\"";
					break;
				case Brareza.NS.StandardItems.SoftwareDelivery.ExecutionContext.LoggedInAccount:
					strProContext = "\"" + wizSVSummaryResMgr.GetString("LoggedInUser") + "\"";
					break;
				case Brareza.NS.StandardItems.SoftwareDelivery.ExecutionContext.SpecifiedAccount:
					strProContext = " \"" + ProgramPage.m_strUserDomain + "\\" + ProgramPage.m_strUserName + "\"";
					break;
			}
			RunRestriction eProgramCanRun = (RunRestriction)Enum.Parse(typeof(RunRestriction),ProgramPage.m_strProgramCanRun);
			
			string strPrgrc = string.Empty;
			switch(eProgramCanRun)
			{
				case Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.None: 
					strPrgrc = wizSVSummaryResMgr.GetString("WhetherLoggedOn");
					break; 
				case Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.UserIsLoggedOn: 
					strPrgrc = wizSVSummaryResMgr.GetString("CommaOnlyWhenUserLoggedOn");
					break; 
				case Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.UserIsNotLoggedOn:
					strPrgrc = wizSVSummaryResMgr.GetString("OnlyNotLoggedOn");
					break; 
			}

			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("ExecutionEnvironment"), executionContext+strProContext+strPrgrc, programpageURL);

			// After Running
			int intAfterRunning = ProgramPage.m_intAfterRunning;
			// Values 0, 1 and 2 each add a row; any other value adds no after-running row.
			switch(intAfterRunning)
			{
				case 0:
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem4Cell"), wizSVSummaryResMgr.GetString("NoActionRequired"), programpageURL);
					break;
				case 1:
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem4Cell"), wizSVSummaryResMgr.GetString("Summary.AfterRunning1"), programpageURL);
					break;
				case 2:
					AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem4Cell"), wizSVSummaryResMgr.GetString("Summary.AfterRunning2"), programpageURL);
					break;
			}		
			if (ContainerPage.SVWizardMode == WizardMode.Advanced) 
			{
				System.Text.StringBuilder mySB = new System.Text.StringBuilder();
				mySB = mySB.Append("<br>");
				// Estimated disk space, run time and terminate-after values fill one localized
				// format, placed after a line break.
				mySB = mySB.Append(string.Format(wizSVSummaryResMgr.GetString("EstimatedSpace"), ProgramPage.m_strEstDiskSpace,ProgramPage.m_strEstRunTime,ProgramPage.m_strTerminateAfter));
				AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("ProgramSummary"), mySB.ToString(), programpageURL);
			}
		}
		/// <summary>
		/// Adds the collection-schedule rows: target collections, delivery, power management, task
		/// removal in advanced mode, and availability dates.
		/// </summary>
		private void ShowCollectionSchedulePageSummary()
		{
			string strCollections = string.Empty;

			strCollections =GetSelectedConnectionNameString(CollectionSchedulePage.SourceCollectionGUID);

			string strCategoryURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("CollectionSchedule");

			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.dgdItem5Cell"), strCollections , strCategoryURL);

			//Scheduled Availability             
			string strCollectionScheduledatchtime="";    
			// Checked in order: manual wins over any schedule; ASAP and a schedule together give
			// the schedule description followed by the ASAP text; either alone gives its own text;
			// neither leaves the cell empty.
			if (CollectionSchedulePage.m_boolScheduledManual)
			{
				strCollectionScheduledatchtime = wizSVSummaryResMgr.GetString("Summary.ManualTask");
			}
			else if (CollectionSchedulePage.m_boolASAP && CollectionSchedulePage.m_boolSchedule)
			{
				strCollectionScheduledatchtime = wizSVSummaryResMgr.GetString("Summary.ScheduledTask1") + "\"" + CollectionSchedulePage.m_strClientScheduleDescription + "," + wizSVSummaryResMgr.GetString("Summary.ScheduledTask2") + "\"";
			}
			else if (CollectionSchedulePage.m_boolSchedule)
			{
				strCollectionScheduledatchtime = wizSVSummaryResMgr.GetString("Summary.ScheduledTask1") + "\"" + CollectionSchedulePage.m_strClientScheduleDescription + "\"";
			}
			else if (CollectionSchedulePage.m_boolASAP)
			{
				strCollectionScheduledatchtime = wizSVSummaryResMgr.GetString("Summary.ScheduledTask1") + "\"" + wizSVSummaryResMgr.GetString("Summary.ScheduledTask2") + "\"";
			}
			
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Delivery"),strCollectionScheduledatchtime,strCategoryURL);

			//Power management settings
			System.Text.StringBuilder mySB = new System.Text.StringBuilder();

			// Wake-on-LAN and immediate notification each take the Enabled or Disabled text,
			// separated by a line break in one cell.
			if (CollectionSchedulePage.m_boolWakeOnLAN)
			{
				mySB = mySB.Append(string.Format(wizSVSummaryResMgr.GetString("WakeOnLan"),wizSVSummaryResMgr.GetString("Enabled"))); 
			}
			else
			{
				mySB = mySB.Append(string.Format(wizSVSummaryResMgr.GetString("WakeOnLan"),wizSVSummaryResMgr.GetString("Disabled"))); 
			}
			mySB = mySB.Append("<br>");

			if (CollectionSchedulePage.m_boolTickle)
			{
				mySB = mySB.Append(string.Format(wizSVSummaryResMgr.GetString("ImmediateNotify"),wizSVSummaryResMgr.GetString("Enabled"))); 
			}
			else
			{
				mySB = mySB.Append(string.Format(wizSVSummaryResMgr.GetString("ImmediateNotify"),wizSVSummaryResMgr.GetString("Disabled"))); 
			}

			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("PowerManagement"),mySB.ToString(),strCategoryURL);

			//task removal is shown only in advanced mode
			if (ContainerPage.SVWizardMode == WizardMode.Advanced) 
			{
				mySB = new System.Text.StringBuilder();
				if (CollectionSchedulePage.m_boolTaskRemoval)
				{
					mySB = mySB.Append(wizSVSummaryResMgr.GetString("TaskRemove"));
				}
				else
				{
					mySB = mySB.Append(wizSVSummaryResMgr.GetString("NoTaskRemove"));
				}
				AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("TaskRemoveSummary"),mySB.ToString(),strCategoryURL);
			}
			//If end date is selected we need both times else just the Start Date
			mySB = new System.Text.StringBuilder();

			// Convert the times to a human readable equivalent
			string strFromHour;
			//Internationalization
			if (CollectionSchedulePage.m_dtFromDateTime.Hour >= 10)
			{
				// Hour and minute are zero-padded to two digits, so 9 and 7 become "09" and "07";
				// day and month are not padded.
				strFromHour = CollectionSchedulePage.m_dtFromDateTime.Hour.ToString();
			}
			else
			{
				strFromHour = "0" + CollectionSchedulePage.m_dtFromDateTime.Hour.ToString();
			}

			string strFromMinute;
			if (CollectionSchedulePage.m_dtFromDateTime.Minute >= 10)
			{
				strFromMinute = CollectionSchedulePage.m_dtFromDateTime.Minute.ToString();
			}
			else
			{
				strFromMinute = "0" + CollectionSchedulePage.m_dtFromDateTime.Minute.ToString();
			}		

			string strFromTime="";
			// The date order follows the first Accept-Language entry, tested in order by
			// substring: "en" gives month/day/year, "pt" day-month-year, "de" day.month.year, "zh"
			// year-month-day, "ja" year/month/day, anything else day/month/year.
			if (this.Request.UserLanguages[0].IndexOf("en") != -1)
			{
				strFromTime = CollectionSchedulePage.m_dtFromDateTime.Month+"/"+CollectionSchedulePage.m_dtFromDateTime.Day+"/"+CollectionSchedulePage.m_dtFromDateTime.Year+" "+strFromHour+":"+strFromMinute;
			}
			else if (this.Request.UserLanguages[0].IndexOf("pt") != -1)
			{
				strFromTime = CollectionSchedulePage.m_dtFromDateTime.Day+"-"+CollectionSchedulePage.m_dtFromDateTime.Month+"-"+CollectionSchedulePage.m_dtFromDateTime.Year+" "+strFromHour+":"+strFromMinute;
			}
			else if (this.Request.UserLanguages[0].IndexOf("de") != -1)
			{
				strFromTime = CollectionSchedulePage.m_dtFromDateTime.Day+"."+CollectionSchedulePage.m_dtFromDateTime.Month+"."+CollectionSchedulePage.m_dtFromDateTime.Year+" "+strFromHour+":"+strFromMinute;
			}
            else if (this.Request.UserLanguages[0].IndexOf("zh") != -1)
            {
                strFromTime = CollectionSchedulePage.m_dtFromDateTime.Year+"-"+CollectionSchedulePage.m_dtFromDateTime.Month+"-"+CollectionSchedulePage.m_dtFromDateTime.Day+" "+strFromHour+":"+strFromMinute;
            }
            else if (this.Request.UserLanguages[0].IndexOf("ja") != -1)
            {
                strFromTime = CollectionSchedulePage.m_dtFromDateTime.Year+"/"+CollectionSchedulePage.m_dtFromDateTime.Month+"/"+CollectionSchedulePage.m_dtFromDateTime.Day+" "+strFromHour+":"+strFromMinute;
            }
            else 
            {
                strFromTime = CollectionSchedulePage.m_dtFromDateTime.Day+"/"+CollectionSchedulePage.m_dtFromDateTime.Month+"/"+CollectionSchedulePage.m_dtFromDateTime.Year+" "+strFromHour+":"+strFromMinute;
            }

			string strToHour;
			if (CollectionSchedulePage.m_dtToDateTime.Hour >= 10)
			{
				strToHour = CollectionSchedulePage.m_dtToDateTime.Hour.ToString();
			}
			else
			{
				strToHour = "0" + CollectionSchedulePage.m_dtToDateTime.Hour.ToString();
			}

			string strToMinute;
			if (CollectionSchedulePage.m_dtToDateTime.Minute >= 10)
			{
				strToMinute = CollectionSchedulePage.m_dtToDateTime.Minute.ToString();
			}
			else
			{
				strToMinute = "0" + CollectionSchedulePage.m_dtToDateTime.Minute.ToString();
			}		

			string strToTime = "";
			// The end time uses the same padding and language rules as the start time.
			if (this.Request.UserLanguages[0].IndexOf("en") != -1)
			{
				strToTime = CollectionSchedulePage.m_dtToDateTime.Month+"/"+CollectionSchedulePage.m_dtToDateTime.Day+"/"+CollectionSchedulePage.m_dtToDateTime.Year+" "+strToHour+":"+strToMinute;
			}
			else if (this.Request.UserLanguages[0].IndexOf("pt") != -1)
			{
				strToTime = CollectionSchedulePage.m_dtToDateTime.Day+"-"+CollectionSchedulePage.m_dtToDateTime.Month+"-"+CollectionSchedulePage.m_dtToDateTime.Year+" "+strToHour+":"+strToMinute;
			}
			else if (this.Request.UserLanguages[0].IndexOf("de") != -1)
			{
				strToTime = CollectionSchedulePage.m_dtToDateTime.Day+"."+CollectionSchedulePage.m_dtToDateTime.Month+"."+CollectionSchedulePage.m_dtToDateTime.Year+" "+strToHour+":"+strToMinute;
			}
            else if (this.Request.UserLanguages[0].IndexOf("zh") != -1)
            {
                strToTime = CollectionSchedulePage.m_dtToDateTime.Year+"-"+CollectionSchedulePage.m_dtToDateTime.Month+"-"+CollectionSchedulePage.m_dtToDateTime.Day+" "+strToHour+":"+strToMinute;
            }
            else if (this.Request.UserLanguages[0].IndexOf("ja") != -1)
            {
                strToTime = CollectionSchedulePage.m_dtToDateTime.Year+"/"+CollectionSchedulePage.m_dtToDateTime.Month+"/"+CollectionSchedulePage.m_dtToDateTime.Day+" "+strToHour+":"+strToMinute;
            }
            else 
            {
                strToTime = CollectionSchedulePage.m_dtToDateTime.Day+"/"+CollectionSchedulePage.m_dtToDateTime.Month+"/"+CollectionSchedulePage.m_dtToDateTime.Year+" "+strToHour+":"+strToMinute;
            }

			// Valid Timing
			if (CollectionSchedulePage.m_intExpiresOn == 1)
			{
				// The end time is passed only when m_intExpiresOn is 1; otherwise the third format
				// argument is an empty string.
				mySB = mySB.Append(string.Format(wizSVSummaryResMgr.GetString("Availability"), strFromTime, this.CollectionSchedulePage.m_strUntilSelected, strToTime));
			}
			else
			{
				mySB = mySB.Append(string.Format(wizSVSummaryResMgr.GetString("Availability"), strFromTime, this.CollectionSchedulePage.m_strUntilSelected,""));
			}
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("TaskAvailability"),mySB.ToString(),strCategoryURL);
		}

		/// <summary>
		/// Appends one row and rebinds the grid after each row, so the grid shows all rows added so
		/// far. The table must already be attached by CreateAndBindDataSourceToSummaryGrid.
		/// </summary>
		private void AddRowInSummaryGrid(string strCategoryName, string strSelectedValue, string strPageURL)
		{
			DataRow dr = m_dvWizardSummary.Table.NewRow();
				
			dr["ItemName"] = strCategoryName;
			dr["SelectedValues"] = strSelectedValue;
			dr["PageURL"] = strPageURL;

			m_dvWizardSummary.Table.Rows.Add(dr);

			dgSummary.DataBind();
		}
		/// <summary>
		/// Fills task, package and program names from a package text and a command line. With "App"
		/// and "setup" the task is "App (setup)", the package "App" and the program "setup". An
		/// empty package text gives the localized default package name, and the command line
		/// becomes both program and task name. If anything throws, only the task name falls back to
		/// its localized default.
		/// </summary>
		private void PopulateDefaultValues(string parmPackageLocation, string parmCommandLine)
		{
			try
			{
				string packageLocation = parmPackageLocation;
				string commandLine = parmCommandLine;
				if (packageLocation == "")
				{
					m_strPackageName = (wizSVSummaryResMgr.GetString("strDefaultPackageName"));
					m_strProgramName = commandLine;
					m_strSVTaskName = commandLine; 
				}
				else
				{
					m_strSVTaskName = packageLocation + " (" + commandLine + ")";
					//populate new package name and new program name
					m_strPackageName = packageLocation;
					m_strProgramName = commandLine;
				}
			}
			catch
			{
				m_strSVTaskName = (wizSVSummaryResMgr.GetString("strDefaultTaskName"));
			}
		}
		
		/// <summary>
		/// Lists the display names of at most the first three collections, separated by ", ". With
		/// more than three a separator stays after the third and " ...&amp;nbsp;" follows;
		/// otherwise "&amp;nbsp;" ends the text. Five collections give "A, B, C,  ...&amp;nbsp;",
		/// two give "A, B&amp;nbsp;", none gives "&amp;nbsp;".
		/// </summary>
		internal static string GetSelectedConnectionNameString (Brareza.Common.GuidCollection collections)
		{
			System.Text.StringBuilder sbMain = new System.Text.StringBuilder();
			int limit=3;
			for (int i = 0; i < limit && i<collections.Count; i++)
			{
				IItem item = Item.GetItem(collections[i]);

				string str = StringManager.GetString (item.Guid, item.Name);
				sbMain.Append(str);

				if (i != collections.Count - 1)
					sbMain.Append(", ");			
			}
			if(collections.Count>limit)
			{
				sbMain.Append(" ...&nbsp;");
			}
			else
			{
				sbMain.Append("&nbsp;");
			}
			return sbMain.ToString();
		}

		private void ShowSoftwarePortalPageSummary()
		{
			// Determine URLs of the wizard pages
			string softwarePortalURL = ParentWebWizard.WizardPages.GetURLByFriendlyName("SoftwarePortal");
			string strSWR = string.Empty;
			// Install Software key
			strSWR = string.Format(wizSVSummaryResMgr.GetString("Summary.SoftwarePortal"), SoftwarePortalPage.m_ATRIS.Count.ToString());
			// Each row shows a count: the number of m_ATRIS trustees under the install key and of
			// m_ATRIOA trustees under the approval key.
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.InstallSoftware"), strSWR, softwarePortalURL);
			// Install Software after approval key
			strSWR = string.Format(wizSVSummaryResMgr.GetString("Summary.SoftwarePortal"), SoftwarePortalPage.m_ATRIOA.Count.ToString());
			AddRowInSummaryGrid(wizSVSummaryResMgr.GetString("Summary.ApprovalSoftware"), strSWR, softwarePortalURL);
		}

		/// <summary>
		/// Runs SaveIOA first, then SaveIS, then nulls the portal page's lists and working entries.
		/// </summary>
		private void SavePermission()
		{
			SaveIOA();
			SaveIS();
			ClearSWRSettings();
		}

		#region SaveIS
		private void SaveIS()
		{
			// The access set holds execute and read permission; if either cannot be created, both
			// are left out, the set stays empty and no new entry is added below.
			Brareza.NS.Security.ItemPermissionAccess executeAccess
				= Brareza.NS.Security.SecurityActivator.CreateItemPermissionAccess (
				Brareza.SV.Constants.Guids.ExecutePermission);

			Brareza.NS.Security.ItemPermissionAccess readAccess
				= Brareza.NS.Security.SecurityActivator.CreateItemPermissionAccess (
				Brareza.NS.Security.SecurityPermissionConstant.ReadPermissions);

			Brareza.NS.Security.ItemPermissionAccessCollection itemPermissionAccesses
				= new Brareza.NS.Security.ItemPermissionAccessCollection();

			if (executeAccess != null && readAccess != null)
			{
				itemPermissionAccesses.Add (executeAccess);
				itemPermissionAccesses.Add (readAccess);
			}

			Brareza.NS.Security.Trustee tstee = null;

			Brareza.NS.Security.AllowAccessControlEntry newACE;
			Brareza.NS.Security.SecurityDescriptor secDesc = null;
			// For each trustee in m_ATRIS: build an allow entry, reload the program's current
			// entries into m_ACEs, drop that trustee's own non-inherited entries, add the new
			// entry and write the list with SaveDACL. Writing once per trustee means each trustee
			// starts from the list the previous one saved.
			foreach (Brareza.NS.Security.Trustee trust in SoftwarePortalPage.m_ATRIS)
			{
				tstee = trust;
				try
				{
					newACE
						= new Brareza.NS.Security.AllowAccessControlEntry (
						tstee,
						itemPermissionAccesses
						);
					secDesc = null;
					try
					{
						// The descriptor is read with defaults worked out; on failure the error is
						// logged and m_ACEs keeps whatever it held.
						if(ProgGuid!= Guid.Empty)
						{
							bool figureDefaults = true;

							secDesc
								= Brareza.NS.Security.SecurityHierarchyManager.GetEntitySecurityDescriptor (
								ProgGuid,
								figureDefaults
								);


							if (secDesc != null)
							{
								SoftwarePortalPage.m_ACEs = secDesc.DiscretionaryAccessControlList.AccessControlEntries;
								SoftwarePortalPage.m_Owner = secDesc.Owner;
							}

						}
					}
					catch(Exception exc)
					{
						EventLog.ReportError(exc.Message);
					}

					// Check to see if any of the old ACEs apply to the new tstee and is not null if so remove it.
					for (int k = SoftwarePortalPage.m_ACEs.Count - 1; k >= 0; k--)
					{
						// Walks backwards so removing an entry does not shift the ones still to be
						// checked; inherited entries, those with a non-empty InheritsFrom, are
						// kept.
						Brareza.NS.Security.AllowAccessControlEntry ae
							= (Brareza.NS.Security.AllowAccessControlEntry)SoftwarePortalPage.m_ACEs[k];
						if ( newACE.Trustee.Identity == ae.Trustee.Identity && ae.InheritsFrom == Guid.Empty)
						{
							SoftwarePortalPage.m_ACEs.Remove(ae);
						}
					}
					// Add the new ace object to the list
					if(itemPermissionAccesses.Count != 0)
					{
						SoftwarePortalPage.m_ACEs.Add(newACE);
					}
				}
				catch(Exception exc)
				{
					EventLog.ReportError(exc.Message);
				}
				// Create a new black ADCL and add updated ACEs to ACL and set Item ACES
				SaveDACL();
			}
			// Check all the roles. if ACE existed for the role remove it
			Brareza.NS.Security.SecurityDescriptor editSecDesc;
			// For each trustee name in m_RTRIS, non-inherited entries whose identity matches the
			// name, ignoring case, are removed from the program item's descriptor and the list is
			// written back.
			foreach( string trustee in SoftwarePortalPage.m_RTRIS)
			{
				editSecDesc = null;
				try
				{
					if(ProgGuid!=Guid.Empty)
					{
						// The program item is loaded again from ProgGuid and kept in ProgItem; its
						// SecurityGuid selects the descriptor.
						ProgItem = (Brareza.NS.ItemManagement.Item)Item.GetItem(ProgGuid);
						if (ProgItem == null)
						{
							EventLog.ReportError("Program Item is NULL");
						}

						bool figureDefaults = true;
						editSecDesc
							= Brareza.NS.Security.SecurityHierarchyManager.GetEntitySecurityDescriptor (
							ProgItem.SecurityGuid,
							figureDefaults
							);
						if ( editSecDesc != null)
						{
							SoftwarePortalPage.m_ACEs = editSecDesc.DiscretionaryAccessControlList.AccessControlEntries;
							for (int i=0,j=SoftwarePortalPage.m_ACEs.Count;i<j;i++)
							{
								Brareza.NS.Security.AllowAccessControlEntry ae
									= (Brareza.NS.Security.AllowAccessControlEntry)SoftwarePortalPage.m_ACEs[i];
								Brareza.NS.Security.Trustee t = ae.Trustee;
								Guid activeParentGuid=	ae.InheritsFrom;
								if ( String.Compare(trustee,t.Identity,true)==0 && activeParentGuid == Guid.Empty)
								{
									SoftwarePortalPage.m_ACEs.Remove(ae);
								}
							}
						}
					}
				}
				catch(Exception exc)
				{
					EventLog.ReportError(exc.Message);
				}

				// Create a new black ADCL and add updated ACEs to ACL and set Item ACES
				SaveDACL();
			}
		}
		#endregion SaveIS

		#region SaveIOA
		/// <summary>
		/// Same steps as SaveIS, but with the execute-on-approval permission and the m_ATRIOA and
		/// m_RTRIOA lists.
		/// </summary>
		private void SaveIOA()
		{
			Brareza.NS.Security.ItemPermissionAccess executeAccess
				= Brareza.NS.Security.SecurityActivator.CreateItemPermissionAccess (
				Brareza.SV.Constants.Guids.ExecuteOnApprovalPermission);

			Brareza.NS.Security.ItemPermissionAccess readAccess
				= Brareza.NS.Security.SecurityActivator.CreateItemPermissionAccess (
				Brareza.NS.Security.SecurityPermissionConstant.ReadPermissions);

			Brareza.NS.Security.ItemPermissionAccessCollection itemPermissionAccesses
				= new Brareza.NS.Security.ItemPermissionAccessCollection();

			if (executeAccess != null && readAccess != null)
			{
				itemPermissionAccesses.Add (executeAccess);
				itemPermissionAccesses.Add (readAccess);
			}

			Brareza.NS.Security.Trustee tstee = null;

			Brareza.NS.Security.AllowAccessControlEntry newACE;
			Brareza.NS.Security.SecurityDescriptor secDesc = null;
			foreach (Brareza.NS.Security.Trustee trust in SoftwarePortalPage.m_ATRIOA)
			{
				tstee = trust;
				try
				{
					newACE
						= new Brareza.NS.Security.AllowAccessControlEntry (
						tstee,
						itemPermissionAccesses
						);
					secDesc = null;
					try
					{
						if(ProgGuid!= Guid.Empty)
						{
							bool figureDefaults = true;

							secDesc
								= Brareza.NS.Security.SecurityHierarchyManager.GetEntitySecurityDescriptor (
								ProgGuid,
								figureDefaults
								);


							if (secDesc != null)
							{
								SoftwarePortalPage.m_ACEs = secDesc.DiscretionaryAccessControlList.AccessControlEntries;
								SoftwarePortalPage.m_Owner = secDesc.Owner;
							}

						}
					}
					catch(Exception exc)
					{
						EventLog.ReportError(exc.Message);
					}

					// Check to see if any of the old ACEs apply to the new tstee and is not null if so remove it.
					for (int k = SoftwarePortalPage.m_ACEs.Count - 1; k >= 0; k--)
					{
						Brareza.NS.Security.AllowAccessControlEntry ae
							= (Brareza.NS.Security.AllowAccessControlEntry)SoftwarePortalPage.m_ACEs[k];
						if ( newACE.Trustee.Identity == ae.Trustee.Identity && ae.InheritsFrom == Guid.Empty)
						{
							SoftwarePortalPage.m_ACEs.Remove(ae);
						}
					}

					// Add the new ace object to the list
					if(itemPermissionAccesses.Count != 0)
					{
						SoftwarePortalPage.m_ACEs.Add(newACE);
					}
				}
				catch(Exception exc)
				{
					EventLog.ReportError(exc.Message);
				}
				// Create a new black ADCL and add updated ACEs to ACL and set Item ACES
				SaveDACL();
			}
			// Check all the roles. if ACE existed for the role remove it
			Brareza.NS.Security.SecurityDescriptor editSecDesc;
			foreach( string trustee in SoftwarePortalPage.m_RTRIOA)
			{
				editSecDesc = null;
				try
				{
					if(ProgGuid!=Guid.Empty)
					{
						ProgItem = (Brareza.NS.ItemManagement.Item)Item.GetItem(ProgGuid);
						if (ProgItem == null)
						{
							EventLog.ReportError("Program Item is NULL");						
						}

						bool figureDefaults = true;
						editSecDesc
							= Brareza.NS.Security.SecurityHierarchyManager.GetEntitySecurityDescriptor (
							ProgItem.SecurityGuid,
							figureDefaults
							);
						if ( editSecDesc != null)
						{
							SoftwarePortalPage.m_ACEs = editSecDesc.DiscretionaryAccessControlList.AccessControlEntries;
							for (int i=0,j=SoftwarePortalPage.m_ACEs.Count;i<j;i++)
							{
								Brareza.NS.Security.AllowAccessControlEntry ae
									= (Brareza.NS.Security.AllowAccessControlEntry)SoftwarePortalPage.m_ACEs[i];
								Brareza.NS.Security.Trustee t = ae.Trustee;
								Guid activeParentGuid=	ae.InheritsFrom;
								if ( String.Compare(trustee,t.Identity,true)==0 && activeParentGuid == Guid.Empty)
								{
									SoftwarePortalPage.m_ACEs.Remove(ae);
								}
							}
						}						
					}
				}
				catch (Exception exc)
				{
					EventLog.ReportError(exc.Message);
				}

				// Create a new black ADCL and add updated ACEs to ACL and set Item ACES
				SaveDACL();
			}
		}
		#endregion SaveIOA

		/// <summary>
		/// Writes m_ACEs as the discretionary list of the program's descriptor: the current
		/// descriptor is read, its list replaced by a new one holding m_ACEs, and only that part
		/// written back with default hierarchy flags. Errors are only logged.
		/// </summary>
		private void SaveDACL()
		{
			try
			{
				Brareza.NS.Security.SecurityDescriptor newSD = null;
				Brareza.NS.Security.DiscretionaryAccessControlList dacl = new Brareza.NS.Security.DiscretionaryAccessControlList();
				newSD = Brareza.NS.Security.SecurityHierarchyManager.GetEntitySecurityDescriptor(ProgGuid);
				newSD.Copy();
				dacl.AccessControlEntries = SoftwarePortalPage.m_ACEs;
				newSD.DiscretionaryAccessControlList = dacl;
				Brareza.NS.Security.SecurityHierarchyFlag eFlags = new Brareza.NS.Security.SecurityHierarchyFlag();
				Brareza.NS.Security.SecurityHierarchyManager.SetEntitySecurityDescriptor(ProgGuid, newSD, Brareza.NS.Security.SecurityDescriptorFlag.DiscretionaryAccessControlList,eFlags);
			}
			catch(Exception exc)
			{
				EventLog.ReportError(exc.Message);
			}
		}

		/// <summary>
		/// Nulls the portal page's working entries and all four trustee lists once permissions have
		/// been written.
		/// </summary>
		private void ClearSWRSettings()
		{
			SoftwarePortalPage.m_ACEs = null;
			SoftwarePortalPage.m_ATRIOA = null;
			SoftwarePortalPage.m_ATRIS = null;
			SoftwarePortalPage.m_RTRIOA = null;
			SoftwarePortalPage.m_RTRIS = null;
		}

	}
}
