/*
 * Sets up a multi-step web wizard page and keeps its settings through the persister. OnInit runs
 * the designer setup, fills the query-string-bound properties through CommandLineParser and copies
 * the wizard's instance guid. Page_Load then sets the mode, title and loading message, and adds
 * the step pages in order. It reads FolderGuid and a comma-separated itemguid list, and finally
 * saves the page state under the name "Container".
 */
namespace Brareza.SV.Web.Wizard
{
	using System;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
	using Brareza.NS.UI.Controls.Utilities.Persister;
    using Brareza.NS.UI.Controls.Utilities;
    using Brareza.NS.UI.Controls.Utilities.Converters;
	using Brareza.Common;
	using Brareza.SV.Resources;
	using Brareza.NS.UI.Controls;
	using Brareza.SV.Utilities;
	using GuidConverter = Brareza.NS.UI.Controls.Utilities.Converters.GuidConverter;
	using GuidCollectionConverter = Brareza.SV.Converters.GuidCollectionConverter;

	public class wizSVContainer : PersistablePage
	{
		protected Brareza.NS.UI.Controls.WebWizard webWizard;


		/// <summary>
		/// Resources are looked up by this page's type and supply the wizard title, the wait
		/// message and the Apply button text.
		/// </summary>
		protected ResourceManagerEx resMgrSVWizard = new ResourceManagerEx(typeof(wizSVContainer));

		protected System.Guid	m_guidFolderGuid			= System.Guid.Empty;
		/// <summary>
		/// Can be filled twice: once from the query string in OnInit, then again in Page_Load from
		/// Request.Params when a FolderGuid value is present there.
		/// </summary>
		[ CommandLineArgument( typeof(GuidConverter) ) ]
		[ Persist ]
		public System.Guid FolderGuid
		{
			get
			{
				return m_guidFolderGuid;
			}
			set
			{
				m_guidFolderGuid = value;
			}
		}

		private System.Guid		m_guidResourceGuid			= System.Guid.Empty;
		[ Persist ]
		[ CommandLineArgument( typeof( GuidConverter ) ) ]
		public System.Guid ResourceGuid
		{
			get
			{
				return m_guidResourceGuid;
			}
			set
			{
				m_guidResourceGuid = value;
			}
		}

		/// <summary>
		/// Has no CommandLineArgument, so the parser never sets it; Page_Load appends parsed
		/// itemguid values to the existing collection without clearing it first.
		/// </summary>
		private GuidCollection	m_collItemGuids				= new GuidCollection();
		[ Persist ]
		public GuidCollection ItemGuids
		{
			get
			{
				return m_collItemGuids;
			}
			set
			{
				m_collItemGuids = value;
			}
		}
		
		private System.Guid		m_guidPackageGuid			=  System.Guid.Empty;
		[ Persist ]
		[ CommandLineArgument( typeof(GuidConverter) ) ]
		public System.Guid Package
		{
			get
			{
				return m_guidPackageGuid;
			}
			set
			{
				m_guidPackageGuid = value;
			}
		}

		private System.Guid		m_guidProgramGuid			=  System.Guid.Empty;
		[ CommandLineArgument( typeof(GuidConverter) ) ]
		[ Persist ]
		public System.Guid Program
		{
			get
			{
				return m_guidProgramGuid;
			}
			set
			{
				m_guidProgramGuid = value;
			}
		}

		private System.Guid		m_guidDestCollectionGuid	= System.Guid.Empty;
		private System.Guid		m_guidSourceCollectionGuid	= System.Guid.Empty;


		/// <summary>
		/// A list of guids parsed by the GuidCollectionConverter, unlike CollectionGuid below,
		/// which holds a single guid.
		/// </summary>
		private GuidCollection	m_collForCollection			= new GuidCollection();
		[ CommandLineArgument( typeof( GuidCollectionConverter ) ) ]
		[ Persist ]
		public GuidCollection Collection
		{
			get
			{
				return m_collForCollection;
			}
			set
			{
				m_collForCollection = value;
			}
		}

		private System.Guid m_guidCollection = System.Guid.Empty;
		[ Persist ]
		[ CommandLineArgument( typeof( GuidConverter ) ) ]
		public System.Guid CollectionGuid
		{
			get { return m_guidCollection; }
			set { m_guidCollection = value; }
		}


		private GuidCollection	m_collForComputer			= new GuidCollection();
		[ CommandLineArgument( typeof(GuidCollectionConverter) ) ]
		[ Persist ]
		public GuidCollection Computer
		{
			get
			{
				return m_collForComputer;
			}
			set
			{
				m_collForComputer = value;
			}
		}

		/// <summary>
		/// Simple unless the query string says otherwise; Advanced adds the server, advanced and
		/// portal steps.
		/// </summary>
		private Brareza.NS.UI.Controls.WizardMode	m_wizMode					= Brareza.NS.UI.Controls.WizardMode.Simple;
		[ CommandLineArgument( typeof(WizardModeConverter) ) ]
		[ Persist ]
		public Brareza.NS.UI.Controls.WizardMode SVWizardMode
		{
			get { return m_wizMode; }
			set { m_wizMode = value; }
		}



		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// Reads the query string and sets every property marked CommandLineArgument, using the
			// converter named in the attribute. This runs before Page_Load, so SVWizardMode is
			// already set from the query string when the pages are chosen.
			CommandLineParser clp = new CommandLineParser( Page.Request.QueryString );
			clp.LoadObjectFromCommandLine( this );
			// Copies the wizard control's instance guid onto the page, so the page and the wizard
			// share one instance identifier.
			InstanceGuid		= webWizard.InstanceGuid;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			Load		+= new System.EventHandler		( this.Page_Load		);

			// Customized Icons
			if ( webWizard.WarningIconURL == "Images\\icnExclaim16.gif" )
				webWizard.WarningIconURL = string.Format("{0}/icnExclaim16.gif",PathService.GetNSImagesVirtualDir());
			if ( webWizard.InformationIconURL == "Images\\icnInfo16.gif" )
				webWizard.InformationIconURL = string.Format("{0}/icn20Info16.gif",PathService.GetNSImagesVirtualDir());
			if ( webWizard.CriticalErrorIconURL == "Images\\Ani-Critical.gif" )
				webWizard.CriticalErrorIconURL = string.Format("{0}/icnExclaimAnimated.gif",PathService.GetNSImagesVirtualDir());
			if(webWizard.HeaderImageURL == "Images\\Wiz_Img_Small.gif")
				webWizard.HeaderImageURL = string.Format("{0}/wiz-cismall.gif",PathService.GetNSImagesVirtualDir());
			if(webWizard.FooterImageURL == "Images\\altirislogo4.gif")
				webWizard.FooterImageURL = string.Format("{0}/brareza_wizard_logo.gif",PathService.GetBrarezaImagesVirtualDir());
			webWizard.BehaviourPath = PathService.GetNSIncludesVirtualDir();
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The mode is copied before the pages are added, because the advanced-only steps are
			// chosen by webWizard.WizardMode.
			webWizard.WizardMode = this.SVWizardMode;
			// The title script is registered under the key "WillLoadFirst", so it is emitted only
			// once per page even if this line runs again.
			Page.RegisterClientScriptBlock("WillLoadFirst", "<script language='javascript'>window.document.title='" + resMgrSVWizard.GetString("SVWizard") + "';</script>");
			webWizard.WizardName	=	resMgrSVWizard.GetString("SVWizard");
			webWizard.DisableWizardButtonsWhileLoading = false;
			webWizard.PageLoadingMessage = resMgrSVWizard.GetString( "WaitMessage" );

			try
			{
				// Page order here is the step order; Summary is always added last, after the three
				// advanced-only steps when they are present.
				webWizard.WizardPages.Add("wizSVPackage.aspx?ConsoleGuid=00000000-0000-0000-0000-000000000000&TabGuid=00000000-0000-0000-0000-000000000000", "Package");
				webWizard.WizardPages.Add("wizSVProgram.aspx", "Program");
				webWizard.WizardPages.Add("wizSVCollectionSchedule1.aspx", "CollectionSchedule");
				
				if(webWizard.WizardMode == Brareza.NS.UI.Controls.WizardMode.Advanced)
				{
					webWizard.WizardPages.Add("wizPackageServer.aspx", "PackageServer");
					webWizard.WizardPages.Add("wizAdvancedSetting.aspx", "AdvanceSetting");
					webWizard.WizardPages.Add("wizSoftwarePortal.aspx", "SoftwarePortal");
				}
				
				webWizard.WizardPages.Add("wizSVSummary.aspx", "Summary");												

				webWizard.ApplyButtonText = resMgrSVWizard.GetString("ApplyButtonText");

			}
			catch(Exception ex)
			{
				// Any failure while building the page list is written into the response, and
				// loading then continues. FriendlyName, the guid parsing and SavePage still run
				// after it.
				Response.Write(ex.Message);
			}
			
			// This name is the key that SavePage stores the persisted state under.
			FriendlyName = "Container";


			// Folder Guid
			if(Request.Params["FolderGuid"] != null)
				FolderGuid = new System.Guid(Request.Params["FolderGuid"]);			

			// For Item Guids
			if(Request.QueryString["itemguid"] != null)
			{
				string strGuids = Request.QueryString["itemguid"];
				// Splits on commas only and trims each piece. For example, "a-guid, b-guid" gives
				// two entries. An empty piece or a malformed value makes the Guid constructor
				// throw, and nothing here catches it.
				string[] guids = strGuids.Split(new char[]{','});
			
				foreach(string guid in guids)
				{
					m_collItemGuids.Add(new System.Guid(guid.Trim()));
				}
			}


			// save this page through the persister
			SavePage(FriendlyName, this);

		}	

	}
}
