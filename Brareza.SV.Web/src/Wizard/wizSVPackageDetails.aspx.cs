/*
 * Shows one package and its programs inside a Web Forms wizard. On the first request, Page_Load
 * reads the PackageGuid query value into view state and sets the persisted m_bEnabled flag from
 * the item's type. It then saves the page and calls ShowPackageDetails. That method fills the
 * package labels, has LoadPrograms fill the program dropdown, picks a program and hands it to
 * ShowProgramDetails, which also runs whenever the dropdown selection changes. Page_Init fills the
 * static caption labels on every request. Long values are cut to a short prefix plus "..." and
 * keep their full text in the tooltip.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.SV;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.SV.Resources;

namespace Brareza.SV.Web.Wizard
{
	/// <summary>
	/// Wizard page that shows the details of a package and its programs.
	/// </summary>
	public class wizSVPackageDetails : PersistablePage
	{
        #region Variable Declarations
        protected Label lblCommandStep;
        protected Label lblPackageDetails;
        protected Label lblDetailName;


        /// <summary>
        /// Every caption, message and user-rights phrase on the page comes from this resource
        /// manager, looked up by key.
        /// </summary>
        protected ResourceManagerEx wizSVPackageResMgr = new ResourceManagerEx(typeof(wizSVPackageDetails));

        /// <summary>
        /// Starts null and is filled on first use by ContainerPage.
        /// </summary>
        private wizSVContainer m_pageContainer = null;

        protected Label lblPkgDetailHeader;
        protected Label lblPkgInformationHeader;
        protected Label lblPackageName;
        protected Label lblPackageNameValue;
        protected Label lblPackageDescription;
        protected Label lblPackageDescriptionValue;
        protected Label lblPackageLocation;
        protected Label lblPackageLocationValue;
        protected Label lblPrgDetailHeader;
        protected Label lblPrgInformationHeader;
        protected Label lblProgramName;
        protected Label lblProgramNameValue;
        protected Label lblProgramDescription;
        protected Label lblProgramDescriptionValue;
        protected Label lblCommandLine;
        protected Label lblCommandLineValue;
        protected Label lblUserRights;
        protected Label lblUserRightsValue;
        protected DropDownList ddProgramList;

        /// <summary>
        /// Marked for server-scoped persistence. ShowPackageDetails treats Guid.Empty here as "no
        /// program chosen on this page yet" and then falls back to the container's program.
        /// </summary>
        [Persist( Scope.Server )]
        public Guid m_guidSelectedProgramGuid = Guid.Empty;
        /// <summary>
        /// Starts true, and Page_Load changes it only when the item lookup succeeds; a missing or
        /// unparsable id leaves it true.
        /// </summary>
        [Persist( Scope.Server )]
        public bool m_bEnabled = true;

	    /// <summary>
	    /// Set only by ShowPackageDetails, and only for SVPackage items. LoadPrograms reads it, so
	    /// it must be set before LoadPrograms runs; it is not marked for persistence.
	    /// </summary>
	    protected SVPackage m_pkgItem = null;
	    /// <summary>
	    /// Set by ShowProgramDetails from the selected dropdown value; it is not marked for
	    /// persistence.
	    /// </summary>
	    protected ProgramItem m_prgItem = null;
        protected Label lblPkg;

        #endregion

        /// <summary>
        /// Creates the container on first access and restores its saved state with LoadPage under
        /// the name "Container". Later accesses on the same page instance reuse that object.
        /// </summary>
        public wizSVContainer ContainerPage 
        {
            get
            {
                if (m_pageContainer == null)
                {
                    m_pageContainer = new wizSVContainer();
                    this.LoadPage("Container", m_pageContainer);
                    return m_pageContainer;
                }
                else
                    return m_pageContainer;
            }
        }

        #region Tracked RPD Variables

        /// <summary>
        /// Kept in ViewState so the package id survives postbacks, because it is read from the
        /// query string only on the first request. It is null when PackageGuid was absent.
        /// </summary>
        protected string SelectedNodeId
        {
            set
            {
                ViewState["SelectedNodeId"] = value;
            }

            get
            {
                return (string) ViewState["SelectedNodeId"];
            }
        }

        #endregion

        /// <summary>
        /// Page_Load event handler
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Postbacks skip all of this; on a postback only the dropdown handler refreshes the
            // program details.
            if (!this.IsPostBack)
            {
                this.FriendlyName = "PackageDetails";
                this.SelectedNodeId = Request.QueryString["PackageGuid"] ;
                try
                {
                    // new Guid throws on a null or malformed id, and the empty catch swallows it,
                    // so m_bEnabled keeps its previous value.
                    IItem item = Item.GetItem( new Guid( this.SelectedNodeId ) );
                    
                    if (item != null)
                    {
                        // Any item that exists but is not a PackageItem marks the page as
                        // disabled.
                        if ( item is Brareza.NS.StandardItems.SoftwareDelivery.PackageItem )
                        {
                            this.m_bEnabled = true;
                        }
                        else
                        {
                            this.m_bEnabled = false;
                        }
                    }
                 }
                catch (Exception )
                {
                }
 
                // This runs after m_bEnabled is decided, so the value handed to SavePage under the
                // "PackageDetails" name reflects the item check.
                this.SavePage(
                    this.FriendlyName,
                    this
                    );

                //Load the Selected Package Details Screen
                if (this.SelectedNodeId != null && this.SelectedNodeId != string.Empty)
                    this.ShowPackageDetails();
            }
        }

        protected override void OnInit(EventArgs e)
        {			
            // InitializeComponent must run before base.OnInit, because it attaches Page_Init to
            // the Init event that base.OnInit raises; reversing the order would leave the captions
            // unset.
            InitializeComponent();
            base.OnInit(e);
        }

        #region Designer Generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.ddProgramList.SelectedIndexChanged += new System.EventHandler(this.ddProgramList_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init +=new EventHandler(Page_Init);
		}
        #endregion



        #region Event Handlers

        private void Page_Init(object sender, System.EventArgs e)
		{
			// Captions are assigned on every request, postbacks included, since Init runs each
			// time.
			this.BehaviourPath = Brareza.SV.Utilities.PathService.GetNSIncludesVirtualDir();
		
			//Set the Label texts
			lblPackageDetails.Text = wizSVPackageResMgr.GetString("lblPackageDetails");
			lblCommandStep.Text = wizSVPackageResMgr.GetString("lblCommandStep");
			lblPkgDetailHeader.Text = wizSVPackageResMgr.GetString("Details");
			lblPkgInformationHeader.Text = wizSVPackageResMgr.GetString("Information");
			lblPackageName.Text = wizSVPackageResMgr.GetString("lblPackageName");
			lblPackageDescription.Text = wizSVPackageResMgr.GetString("lblPackageDescription");
			lblPackageLocation.Text = wizSVPackageResMgr.GetString("lblPackageLocation");
			lblPkg.Text = wizSVPackageResMgr.GetString("lblPkg");

			// The program section reuses the "Details" and "Information" keys from the package
			// section.
			lblPrgDetailHeader.Text = wizSVPackageResMgr.GetString("Details");
			lblPrgInformationHeader.Text = wizSVPackageResMgr.GetString("Information");
			lblProgramName.Text = wizSVPackageResMgr.GetString("lblProgramName");
			lblProgramDescription.Text = wizSVPackageResMgr.GetString("lblProgramDescription");
			lblCommandLine.Text = wizSVPackageResMgr.GetString("lblCommandLine");
			lblUserRights.Text = wizSVPackageResMgr.GetString("lblUserRights");
		}

        /// <summary>
        /// Loads the package details and then loads the available programs into the programs dropdown.
        /// </summary>

        private void ShowPackageDetails()
        {
            // Nothing is shown when the id does not resolve to an item. A malformed id throws
            // here, because this path has no catch, unlike Page_Load.
            if (Item.ItemExists(new Guid(SelectedNodeId.ToString()))) 
            {
                IItem item = Item.GetItem(new Guid(SelectedNodeId.ToString()));
                // Items that exist but are not SVPackage get the else branch: the dropdown shows
                // the no-package message and is disabled, while the package labels stay blank.
                if (item is Brareza.SV.Resources.SVPackage)
                {
                    // The item is fetched a second time here instead of casting the one already
                    // loaded.
                    m_pkgItem = (Brareza.SV.Resources.SVPackage)Item.GetItem(new Guid(SelectedNodeId.ToString()));
                    lblDetailName.Text = Brareza.NS.Utilities.StringManager.GetString(m_pkgItem.Guid, m_pkgItem.Name);
                    
                    lblPackageNameValue.Text = lblDetailName.Text;
                    // Truncation rule used throughout: text over 200 characters is cut to 150 plus
                    // "...", with the full text kept in the tooltip. A 250-character name shows
                    // 153 characters, while text of 151 to 200 characters is shown whole.
                    if (lblDetailName.Text.Length > 200)
                    {
                        lblPackageNameValue.ToolTip = lblDetailName.Text;
                        lblPackageNameValue.Text = lblDetailName.Text.Substring(0,150) + "...";
                    }

                    lblPackageDescriptionValue.Text = Brareza.NS.Utilities.StringManager.GetString(m_pkgItem.Guid, m_pkgItem.Description);
                    if (lblPackageDescriptionValue.Text.Length > 200)
                    {
                        lblPackageDescriptionValue.ToolTip = lblPackageDescriptionValue.Text;
                        lblPackageDescriptionValue.Text = lblPackageDescriptionValue.Text.Substring(0,150) + "...";
                    }
                    // A blank SVFileName means Location alone is the path; otherwise the file name
                    // is joined onto a base directory.
                    if (m_pkgItem.SVFileName.Trim() == "")
                    {
                        lblPackageLocationValue.Text = m_pkgItem.Location;
                    }
                    else
                    {
                        string szLocation=string.Empty;
                    
                        // For SiliconImage sources the base directory is PackageDirectory; every
                        // other source type uses Location.
                        if (m_pkgItem.SourceType == SourceType.SiliconImage)
                            szLocation = m_pkgItem.PackageDirectory;
                        else
                            szLocation = m_pkgItem.Location;
                        // A backslash is added only when the base lacks one. For example, "Pkgs"
                        // becomes "Pkgs\a.vsa" and "Pkgs\" also becomes "Pkgs\a.vsa". The check
                        // uses the trimmed base, but the append goes onto the untrimmed string.
                        if (szLocation.Trim().EndsWith("\\") == true)
                            szLocation += m_pkgItem.SVFileName;
                        else
                            szLocation = szLocation + "\\" + m_pkgItem.SVFileName;
                        lblPackageLocationValue.Text = szLocation;
                    }
                    if (lblPackageLocationValue.Text.Length > 200)
                    {
                        lblPackageLocationValue.ToolTip = lblPackageLocationValue.Text;
                        lblPackageLocationValue.Text = lblPackageLocationValue.Text.Substring(0,150) + "...";
                    }

                    //Load the programs for the selected package
                    LoadPrograms();

                    // The container's program is preselected only when the container holds both a
                    // package and a program and this page has no stored choice. The lookup uses
                    // the same uppercase "B" format that LoadPrograms gives as item values.
                    // Otherwise the item whose text matches the "SettingsImportActiveOnStart"
                    // resource is chosen. When nothing matches, IndexOf returns -1 and the
                    // DropDownList reports its first item as selected.
                    if (!this.ContainerPage.Package.Equals(Guid.Empty)
                        && !this.ContainerPage.Program.Equals(Guid.Empty) && this.m_guidSelectedProgramGuid.Equals(Guid.Empty))
                    { 
                        ddProgramList.SelectedIndex = ddProgramList.Items.IndexOf(ddProgramList.Items.FindByValue(this.ContainerPage.Program.ToString("B").ToUpper()));
                    }
                    else
                        ddProgramList.SelectedIndex = ddProgramList.Items.IndexOf(ddProgramList.Items.FindByText(wizSVPackageResMgr.GetString("SettingsImportActiveOnStart")));
                    //Display the program for the action.
                    ShowProgramDetails();
                }
                else {
					// This message item gets no explicit value, so its value is its text;
					// ShowProgramDetails is not called on this path.
					ddProgramList.Items.Clear();
                    ddProgramList.Items.Add(new ListItem(wizSVPackageResMgr.GetString("msgNoPkgSelected")));
                    ddProgramList.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Loads the programs into the Program Dropdown
        /// </summary>
        private void LoadPrograms() 
        {
            // The dropdown is re-enabled first, since an earlier state may have disabled it.
            ddProgramList.Enabled = true;
            ddProgramList.Items.Clear();

            if (this.SelectedNodeId != null && this.SelectedNodeId != string.Empty)
            { 
                // Only ProgramItem entries are listed; any other item type among the package's
                // program guids is skipped.
                ItemCollection coll = Item.GetItems( m_pkgItem.GetProgramGuids() );
                foreach ( IItem item in coll )	
                {
                    if ( item is ProgramItem )
                        ddProgramList.Items.Add(
                            new ListItem(
                            Brareza.NS.Utilities.StringManager.GetString(item.Guid,item.Name),
                            item.Guid.ToString("B").ToUpper()
                            )
                            );
                }
            }
            // An empty list gets a placeholder whose value is Guid.Empty. ShowProgramDetails
            // recognises that value and skips loading, and the dropdown is disabled.
            if (ddProgramList.Items.Count <= 0)
            {
                ddProgramList.Items.Add(new ListItem(wizSVPackageResMgr.GetString("mnuNoPrograms"),Guid.Empty.ToString()));
                ddProgramList.Enabled = false;
            }
        }

        /// <summary>
        /// Programs dropdown change event handler
        /// </summary>
        private void ddProgramList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            //show the program detail
            ShowProgramDetails();
        }

        /// <summary>
        /// Loads the program details frame
        /// </summary>
        private void ShowProgramDetails()
        {
            // The placeholder's Guid.Empty value ends here, so the program labels are left as they
            // are.
            if( new Guid(ddProgramList.SelectedItem.Value) != Guid.Empty )
            {
                // The cast relies on LoadPrograms having added only ProgramItem entries.
                m_prgItem = (ProgramItem)Item.GetItem(new Guid(ddProgramList.SelectedItem.Value.ToString()));
                lblProgramNameValue.Text = Brareza.NS.Utilities.StringManager.GetString(m_prgItem.Guid, m_prgItem.Name);
                if (lblProgramNameValue.Text.Length > 200)
                {
                    lblProgramNameValue.ToolTip = lblProgramNameValue.Text;
                    lblProgramNameValue.Text = lblProgramNameValue.Text.Substring(0,150) + "...";
                }

                string szDesc;
                // A null program description becomes empty before lookup; the package description
                // gets no such guard.
                if (m_prgItem.Description != null)
                    szDesc = m_prgItem.Description;
                else
                    szDesc = String.Empty;
                lblProgramDescriptionValue.Text = Brareza.NS.Utilities.StringManager.GetString(m_prgItem.Guid, szDesc);
                if (lblProgramDescriptionValue.Text.Length > 200)
                {
                    lblProgramDescriptionValue.ToolTip = lblProgramDescriptionValue.Text;
                    lblProgramDescriptionValue.Text = lblProgramDescriptionValue.Text.Substring(0,150) + "...";
                }
                lblCommandLineValue.Text = m_prgItem.CommandLine;
                if (lblCommandLineValue.Text.Length > 200)
                {
                    lblCommandLineValue.ToolTip = lblCommandLineValue.Text;
                    lblCommandLineValue.Text = lblCommandLineValue.Text.Substring(0,150) + "...";
                }
                // The rights text is this prefix, then the account context, then the run
                // restriction. An enum value not matched by either switch contributes an empty
                // string.
                string szUserRights = wizSVPackageResMgr.GetString("strUserRights1");

                string szContext = string.Empty;
                string szRunRestriction = string.Empty;
                switch(m_prgItem.ExecutionContext)
                {
                    case ExecutionContext.SystemAccount:
                        szContext = wizSVPackageResMgr.GetString("SystemAccount");
                        break;
                    case ExecutionContext.LoggedInAccount:
                        szContext = wizSVPackageResMgr.GetString("LoggedInUser");
                        break;
                    case ExecutionContext.SpecifiedAccount:
                        szContext = " \"" + m_prgItem.UserDomain + "\\" + m_prgItem.UserName + "\"";
                        break;
                };

                switch (m_prgItem.ProgramCanRun)
                {
                    case RunRestriction.None:
                        szRunRestriction = wizSVPackageResMgr.GetString("WhetherLoggedOn");
                        break;
                    case RunRestriction.UserIsLoggedOn:
                        szRunRestriction = wizSVPackageResMgr.GetString("CommaOnlyWhenUserLoggedOn");
                        break;
                    case RunRestriction.UserIsNotLoggedOn:
                        szRunRestriction = wizSVPackageResMgr.GetString("OnlyNotLoggedOn");
                        break;
                };
            
                lblUserRightsValue.Text = szUserRights + szContext + szRunRestriction;
                // This label uses a tighter limit: over 30 characters it keeps 27 plus "...". A
                // 45-character text therefore shows 30 characters, with the full text in the
                // tooltip.
                if (lblUserRightsValue.Text.Length > 30)
                {
                    lblUserRightsValue.ToolTip = lblUserRightsValue.Text;
                    lblUserRightsValue.Text = lblUserRightsValue.Text.Substring(0,27) + "...";
                }
            }
        }

        #endregion
    }
}
