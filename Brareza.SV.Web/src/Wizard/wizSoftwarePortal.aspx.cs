/*
 * A wizard step for software portal settings that keeps the control's trustee lists, access
 * entries, owner and two view-state datasets in fields marked for server-scope persistence.
 * Page_Load pushes those fields, plus the guid of a newly created program item, into
 * ctrlSoftwarePortalSettings. SavePage is wired to PageSave. On a postback it sets up the wizard
 * buttons, has the control gather its trustees, and copies the control's values back into the
 * fields. LoadPage is wired to PageLoad and attaches the Back, Next and Finish handlers, which
 * clear the messages and always allow navigation.
 */
using System;
using System.Resources;
using System.Collections.Specialized;
using System.Globalization;

using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls;
using Brareza.NS.StandardItems;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.NS.ItemManagement;

using Brareza.SV.Resources;
using Brareza.SV.Web.Controls;
using Brareza.SV.Utilities;
using Brareza.SV.Engine;

namespace Brareza.SV.Web.Wizard
{
	/// <summary>
	///	This wizard page is used to specify additional settings for a software portal.
	/// </summary>
	public class wizSoftwarePortal : WebWizardPage
	{
		#region Controls

		// HTML CONTROLS //////////////////////////////////////////
		protected System.Web.UI.WebControls.Label lblBeginText;
		protected System.Web.UI.WebControls.Label lblSubText;
		protected Brareza.SV.Web.Controls.ctrlSoftwarePortalSettings ctrlSoftwarePortalSettings;

		// VARIABLES //////////////////////////////////////////////
		protected System.Globalization.CultureInfo m_cultureCurrent = null;
		protected ResourceManagerEx wizSoftwarePortalResMgr = new ResourceManagerEx(typeof(wizSoftwarePortal));
		/// <summary>
		/// Cache behind PackagePage. It stays null until that property is first read.
		/// </summary>
		private wizSVPackage m_pagePackage = null;

		#endregion //Controls

		#region Accessors
		/// <summary>
		/// The AIS/RIS and AIOA/RIOA field pairs mirror the control properties of the same names.
		/// Each A field holds Trustee objects and each R field holds strings.
		/// </summary>
		[PersistAttribute(Scope.Server)]	
		public TrusteeCollection m_ATRIS = new TrusteeCollection();//Checked Trustees
		[PersistAttribute(Scope.Server)]	
		public StringCollection m_RTRIS = new StringCollection();//Unchecked Trustees
		[PersistAttribute(Scope.Server)]	
		public TrusteeCollection m_ATRIOA = new TrusteeCollection();//Checked Trustees
		[PersistAttribute(Scope.Server)]	
		public StringCollection m_RTRIOA = new StringCollection();//Unchecked Trustees
		/// <summary>
		/// These start as null and get values only when a postback runs SavePage.
		/// </summary>
		[PersistAttribute(Scope.Server)]	
		public AccessControlEntryCollection m_ACEs = null;
		[PersistAttribute(Scope.Server)]	
		public Trustee m_Owner = null;
		[PersistAttribute(Scope.Server)]	
		public System.Data.DataSet m_ISDataset = null;
		[PersistAttribute(Scope.Server)]	
		public System.Data.DataSet m_IOADataset = null;

		#endregion Accessors

		private void Page_Load(object sender, System.EventArgs e)
		{
			ctrlSoftwarePortalSettings.WizardType = ParentWebWizard.WizardMode;
			if(IsPostBack == false)
			{
				SetLocalisedStrings();
			}

			// A ProgramItemEx is created on every load, and only its Guid is passed to the
			// control.
			ProgramItemEx program = (ProgramItemEx)ProgramItemEx.CreateInstance(typeof(ProgramItemEx).GUID);
			ctrlSoftwarePortalSettings.Guid = program.Guid;
			// On a first visit these are the empty collections and nulls from the field
			// initializers, unless persisted values have replaced them.
			ctrlSoftwarePortalSettings.AIS = m_ATRIS;
			ctrlSoftwarePortalSettings.RIS = m_RTRIS;
			ctrlSoftwarePortalSettings.AIOA = m_ATRIOA;
			ctrlSoftwarePortalSettings.RIOA = m_RTRIOA;
			ctrlSoftwarePortalSettings.ACEs = m_ACEs;
			ctrlSoftwarePortalSettings.Owner = m_Owner;
			ctrlSoftwarePortalSettings.ISViewState = m_ISDataset;
			ctrlSoftwarePortalSettings.IOAViewState = m_IOADataset;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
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

			this.PageLoad += new Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage.PersistenceEventHandler(this.LoadPage);	
			this.PageSave += new Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage.PersistenceEventHandler(this.SavePage);	
		}

		#endregion

		#region Pages

		// PAGES //////////////////////////////////////////////////
		public wizSVPackage PackagePage
		{
			get
			{
				// Created once and filled through the two-argument LoadPage under the key
				// "Package". Later reads return the same instance.
				if(m_pagePackage == null)
				{
					m_pagePackage = new wizSVPackage();
					LoadPage("Package", m_pagePackage);
					return m_pagePackage;
				}
				else
					return m_pagePackage;
			}
		}
		#endregion //Pages

		#region Methods
		// METHODS ////////////////////////////////////////////////
		public void LoadPage()
		{	this.WizardBack.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardBack);
			this.WizardNext.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardNext);
			// Finish uses the same handler as Next, so finishing also just clears the messages and
			// proceeds.
			this.WizardFinish.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardNext);
		}

		/// <summary>
		/// Executed when the Back button is clicked.
		/// </summary>
		/// <returns>true to proceed to the previous page, false to remain on the current page.</returns>
		protected bool OnWizardBack()
		{
			// Clears the messages before leaving this step and never blocks the move back.
			ClearMessages();

			return true;
		}
		/// <summary>
		/// Executed when the Next button is clicked.
		/// </summary>
		/// <returns>true to proceed to the next page, false to remain on the current page.</returns>
		protected bool OnWizardNext()
		{
			// There is no validation here, so Next and Finish always proceed.
			ClearMessages();

			return true; // proceed to the next page
		}

		private void SetLocalisedStrings()
		{
			/*Page Level Strings*/
			try
			{
				lblBeginText.Text = wizSoftwarePortalResMgr.GetString("lblBeginText"); 
				lblSubText.Text = wizSoftwarePortalResMgr.GetString("lblSubText"); 
			}
			catch(Exception ex)
			{
				// The log entry joins the exception message and the page name with a comma, e.g.
				// "message,wizSoftwarePortal".
				EventLog.ReportError(string.Format("{0},{1}",ex.Message,"wizSoftwarePortal"));
			}
		}
		
		private void InitializeButtonProperties()
		{
			// All three buttons post back, so each click reaches SavePage's IsPostBack branch.
			WizardNext.RequiresPostBack = true;
			WizardBack.RequiresPostBack = true;
			WizardFinish.RequiresPostBack = true;
			ParentWebWizard.WizardSubTitle = wizSoftwarePortalResMgr.GetString("WizardSubTitle");   
			ParentWebWizard.WizardTitle = wizSoftwarePortalResMgr.GetString("WizardTitle");         
			ParentWebWizard.ProgressDisplayFormat = wizSoftwarePortalResMgr.GetString("lblProgressFormatNewPackageForAdvMode");
			WizardBack.InnerHTML = wizSoftwarePortalResMgr.GetString("Back");                
			WizardCancel.InnerHTML = wizSoftwarePortalResMgr.GetString("Cancel");             
			WizardFinish.InnerHTML = wizSoftwarePortalResMgr.GetString("Finish");             
			WizardNext.InnerHTML = wizSoftwarePortalResMgr.GetString("Next");             
		}

		public void SavePage()
		{
			// Setup the buttons.
			InitializeButtonProperties();

			/*Security*/
			if(this.IsPostBack)
			{
				// Runs before the copies below, so they read whatever this call updates in the
				// control's properties.
				ctrlSoftwarePortalSettings.GetISIOATrustee();
				m_ATRIS = ctrlSoftwarePortalSettings.AIS;
				m_RTRIS = ctrlSoftwarePortalSettings.RIS;
				m_ATRIOA = ctrlSoftwarePortalSettings.AIOA;
				m_RTRIOA = ctrlSoftwarePortalSettings.RIOA;
				m_ACEs = ctrlSoftwarePortalSettings.ACEs;
				m_Owner = ctrlSoftwarePortalSettings.Owner;
				m_ISDataset = ctrlSoftwarePortalSettings.ISViewState;
				m_IOADataset = ctrlSoftwarePortalSettings.IOAViewState;
			}
		}
		#endregion //Methods
	}

}
