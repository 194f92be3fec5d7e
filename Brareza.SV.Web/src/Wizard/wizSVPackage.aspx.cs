/*
 * Runs the package step of a wizard: the user either picks an existing package in a tree, or
 * points at a .VSA layer file from which the page builds the package's programs, each command line
 * carrying the layer's GUID. State lives in [Persist] fields that SavePage fills from the posted
 * controls before Page_Load runs. Page_Load restores the controls on first display, the event
 * handlers run next, and Page_PreRender calls CreatePrograms when the location control reports a
 * change. Programs being edited are cached in m_editedPrograms and mirrored by the ddPrograms list
 * and the slot order in m_ProgramGuids. SetProgram writes the editor values back into the program
 * that was on screen before LoadProgram shows another one.
 */
using System;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.UI.Controls;
using Brareza.NS.Security;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Common;
using Brareza.SV.Web.Controls;
using System.Collections.Specialized;
using Brareza.SV.Tasks;
using Brareza.SV.Resources;
using Brareza.SV.Utilities;
using System.IO;
using System.Text;
using System.Web.UI.WebControls;

namespace Brareza.SV.Web.Wizard
{
    /// <summary>
    ///		Summary description for wizSVPackage.
    /// </summary>
    public partial class wizSVPackage : WebWizardPage
    {
        /// <summary>
        /// Protected fields bound by ID to the server controls of the .aspx page, following the
        /// usual Web Forms code-behind pattern.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblBeginText; 
        protected System.Web.UI.WebControls.RadioButton rdoPkgExisting;
        protected System.Web.UI.WebControls.RadioButton rdoPkgNew;
        protected System.Web.UI.WebControls.Label lblExistingPackageTitle;
        protected Brareza.NS.UI.Controls.TreeViewCtrl3 SVPackageTree;
        /// <summary>
        /// Hidden inputs carry values between browser script and server code: SavePage parses
        /// tbPackageGuid for the tree selection and tbProgramGuid for the program on screen,
        /// LoadProgram writes tbProgramGuid, and PreRender and SetLocalizedStrings fill the client
        /// ID and path fields.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbHidden;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnOperation;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbNSImagesVirtualPath;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbNSVirtualPath;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbPackageGuid;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbServerHostName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnPackageLocation;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hidCommandLine;
        protected System.Web.UI.WebControls.Label lblNewPackageTitle;
		protected System.Web.UI.WebControls.Label lblRequiredField;
        protected System.Web.UI.HtmlControls.HtmlInputHidden tbProgramGuid;
        protected System.Web.UI.WebControls.Label lblNewProgramTitle;
        protected System.Web.UI.WebControls.DropDownList ddPrograms;
        protected System.Web.UI.WebControls.Label lblProgramName1;

        //
        // FS 2.0 controls
        //
        protected Brareza.SV.Web.Controls.ctrlPackageSourceLocationPurgingOption ctrlPackageSourceLocationPurgingOption;
        /// <summary>
        /// This control and ctrlPackageSourceLocationPurgingOption above do the real editing. The
        /// location control holds the source type, location, directory and purge value. This one
        /// edits one program at a time; LoadProgramScreen fills it and SetProgram reads it back.
        /// </summary>
        protected Brareza.SV.Web.Controls.ctrlProgramExecutionProperty ctrlProgramExecutionProperty;
        /// <summary>
        /// Passes straight through to the package item. It may only be used once m_PackageItem
        /// exists, which Page_Load guarantees by creating it on the first request of a run.
        /// </summary>
        public bool FSLFileChanged
        {
            get { return m_PackageItem.FSLFileChanged; }
            set { m_PackageItem.FSLFileChanged = value; }
        }

        /// <summary>
        /// Resource manager type ResourceManagerEx.
        /// </summary>
        protected ResourceManagerEx wizSVPackageResMgr = new ResourceManagerEx( typeof( wizSVPackage));

        /// <summary>
        /// Wizard Container
        /// </summary>
        private wizSVContainer m_pageContainer = null;
        /// <summary>
        /// Creates the container page on first access and restores its persisted state under the
        /// key "Container". Later reads in the same request share that one instance.
        /// </summary>
        public wizSVContainer ContainerPage
        {
            get
            {
                if( m_pageContainer == null )
                {
                    m_pageContainer = new wizSVContainer();
                    LoadPage( "Container", m_pageContainer );
                    return m_pageContainer;
                }
                return m_pageContainer;
            }
        }
        /// <summary>
        /// Whether an existing package is used.
        /// </summary>
        [Persist]
        public bool m_bPkgExisting = true;

		/// <summary>
		/// Present Item selected in SV VSA Folders tree. 
		/// </summary>
		[Persist]
        public Guid m_gSelectedPackageGuid = Guid.Empty;

        /// <summary>
        /// selected source type
        /// </summary>
        [Persist]
        public int m_iPackageSource = 2;

        /// <summary>
        /// selected location.
        /// </summary>
        [Persist]
        public string m_strPackageLocation = string.Empty;

        /// <summary>
        /// Name of the package.
        /// </summary>
        [Persist]
        public string m_strPackageName = string.Empty;

        /// <summary>
        /// Directory of the package.
        /// </summary>
        [Persist]
        public string m_strPackageDirectory = string.Empty;

        /// <summary>
        /// Command line.
        /// </summary>
        [Persist]
        public string m_strCommandLine = string.Empty;

		/// <summary>
		/// advertisement Task 
		/// </summary>
		/// <seealso cref="Brareza.SV.Tasks.SVTask"/>
		[Persist]
		public SVTask m_AdvItem = null;
		
		/// <summary>
		/// Package Task item
		/// </summary>
		/// <seealso cref="Brareza.SV.Resources.SVPackage"/>
		[Persist]
		public SVPackage m_PackageItem = null;

        /// <summary>
        /// Program GUID's
        /// </summary>
        [Persist]
	    public string[] m_ProgramGuids = new string[15];

        /// <summary>
        /// Default purge value given to the location control's PackageRemove on first display. It
        /// is replaced by whatever the control posts back, and it is kept as a string because the
        /// control exposes it as one.
        /// </summary>
        [Persist]
        public String m_strPackageRemove = "10080";

        /// <summary>
        /// Programs of the selected Package which are being edited.
        /// </summary>
        [Persist]
	    public Brareza.NS.StandardItems.SoftwareDelivery.ProgramItemCollection m_editedPrograms = null;

        /// <summary>
        /// ID of the program of the selected Package which has to be modified for advertisements
        /// </summary>
        [Persist]
	    public Guid m_gProgramGuid = new Guid();

        /// <summary>
        /// ID of the program that was created last.
        /// </summary>
        public Guid m_currentGuid = new Guid();

        /// <summary>
        /// Name of the loaded program.
        /// </summary>
        [Persist]
	    public String m_ProgramName = null;

        /// <summary>
        ///Flag for write permission. 
        /// </summary>
        private bool m_bHaveWritePermission;
         
        /// <summary>
        ///Flag for write permission. 
        /// </summary>
        private bool HaveWritePermission
        {
            // Unlike the wizard fields, the backing flag carries no [Persist] attribute, so a new
            // page instance starts with false until SavePage sets it. LoadProgram, SetProgram
            // calls and UpdateUI all branch on it.
            get { return m_bHaveWritePermission; }
            set { m_bHaveWritePermission = value; }
        }

        /// <summary>
        /// Collection Schedule wizard page. 
        /// </summary>
        private wizSVCollectionSchedule1 m_pageCollectionSchedule = null;

        /// <summary>
        /// Collection Schedule wizard page. 
        /// </summary>
        /// <seealso cref="Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage"/>
        public wizSVCollectionSchedule1 CollectionSchedulePage
        {
            // Follows the same lazy pattern as ContainerPage, under the key "CollectionSchedule".
            // InitializeButtonProperties reads its SourceCollectionGUID to decide whether Finish
            // is enabled.
            get
            {
                if (m_pageCollectionSchedule == null)
                {
                    m_pageCollectionSchedule = new wizSVCollectionSchedule1();
                    LoadPage("CollectionSchedule", m_pageCollectionSchedule);
                    return m_pageCollectionSchedule;
                }
                return m_pageCollectionSchedule;
            }
        }
		#region OnInit
		
		/// <summary>
		/// This Method is used to activate the Page.
		/// parameters: EventArgs.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			
			InitializeComponent();
			// InitializeComponent has already attached the event handlers when base initialization
			// runs. An exception from base.OnInit is written into the response instead of failing
			// the request, and the localized strings are still set afterwards.
			try
			{
			    base.OnInit(e);
			}
			catch (Exception exInit)
			{
				Response.Write(exInit.Message);
			}
            SetLocalizedStrings();
		}

		#endregion
		
		#region Web Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.ddPrograms.SelectedIndexChanged += new System.EventHandler(this.ddPrograms_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PageLoad += new Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage.PersistenceEventHandler(this.LoadPage);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
			this.PageSave += new Brareza.NS.UI.Controls.Utilities.Persister.PersistablePage.PersistenceEventHandler(this.SavePage);
			SVPackageTree.WebService = Brareza.SV.Utilities.PathService.GetNSVirtualDir() + "/Console.asmx";
			SVPackageTree.TreeLicenceFilePath = Brareza.SV.Utilities.PathService.GetNSVirtualDir() + @"/NSCap/Bin/Win32/X86/AeXNSConsoleTree.lpk";
			SVPackageTree.CabPath = Brareza.SV.Utilities.PathService.GetNSVirtualDir() + @"/NSCap/Bin/Win32/x86/AeXNSAdminContext.cab";
			SVPackageTree.BehaviorPath = Brareza.SV.Utilities.PathService.GetNSIncludesVirtualDir() + "/";
		}
        /// <summary>
        /// Order matters here. The edited-program collection and the package item must exist before
        /// FillProgramsForPackage, LoadProgram and FSLFileChanged touch them, and UpdateUI runs on
        /// every request so the editor's enabled state follows the current dropdown selection.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // The collection is persisted between requests, so it is only created when nothing was
            // restored.
            if (m_editedPrograms == null)
            {
                m_editedPrograms = new Brareza.NS.StandardItems.SoftwareDelivery.ProgramItemCollection();
            }
            // A wizard run starts with the new package and task it builds; the package takes its
            // guid now, as its programs' command lines name it.
            if (m_PackageItem == null)
            {
                m_PackageItem = Item.CreateInstance<SVPackage>(Guid.NewGuid());
                m_AdvItem = Item.CreateInstance<SVTask>();
            }
            // Restoring controls only on the first display keeps persisted values from overwriting
            // what the user posted on later requests.
            if (!IsPostBack)
            {
                rdoPkgExisting.Checked = m_bPkgExisting;
                rdoPkgNew.Checked = !m_bPkgExisting;
                // Coming back to this step shows the source, location and program chosen before.
                ctrlPackageSourceLocationPurgingOption.PackageSourceLocation = m_iPackageSource.ToString();
                ctrlPackageSourceLocationPurgingOption.PackageLocation = m_strPackageLocation;
                ctrlPackageSourceLocationPurgingOption.PackageDirectory = m_strPackageDirectory;
                ctrlPackageSourceLocationPurgingOption.PackageRemove = m_strPackageRemove;
                // Shows the package folder tree and preselects m_gSelectedPackageGuid when one was
                // stored earlier.
                UpdateTree(Brareza.SV.Constants.Guids.PackageTreeGuid);
                // Rebuilds the program list from the cached programs. When a program ends up
                // selected, its values are put into the editor.
                FillProgramsForPackage();
                if (ddPrograms.SelectedIndex >= 0)
                {
                    LoadProgram(new Guid(ddPrograms.SelectedValue), string.Empty);
                }
            }
            UpdateUI();
        }

        // Hooked to the PageSave persistence event: keeps what the page's controls hold in the persisted fields the later steps read.
        public void SavePage()
        {
            // Set here, as this runs before Page_Load on each request.
            HaveWritePermission = true;
            // Button setup runs before the IsPostBack check, so the wizard buttons are configured
            // on first display as well as on postbacks.
            InitializeButtonProperties();
            if (IsPostBack)
            {
                m_bPkgExisting = rdoPkgExisting.Checked;
                // An empty hidden value leaves the stored guid unchanged instead of clearing it,
                // which also holds for the program guid below.
                if (tbPackageGuid.Value != string.Empty)
                {
                    m_gSelectedPackageGuid = new Guid(tbPackageGuid.Value);
                }
                // The program shown on the screen, whose values are posted (LoadProgram keeps it here).
                if (tbProgramGuid.Value != string.Empty)
                {
                    m_gProgramGuid = new Guid(tbProgramGuid.Value);
                }
                // int.Parse requires the control to post a numeric source value; anything else
                // throws here.
                m_iPackageSource = int.Parse(ctrlPackageSourceLocationPurgingOption.PackageSourceLocation);
                m_strPackageLocation = ctrlPackageSourceLocationPurgingOption.PackageLocation;
                m_strPackageDirectory = ctrlPackageSourceLocationPurgingOption.PackageDirectory;
                m_strPackageRemove = ctrlPackageSourceLocationPurgingOption.PackageRemove;
                m_strCommandLine = ctrlProgramExecutionProperty.CommandLine;
                // The flag was set just above. SetProgram writes the posted editor values into the
                // program named by m_gProgramGuid, which was just refreshed from tbProgramGuid, so
                // the edits land on the program that was on screen when the form was posted.
                if (HaveWritePermission)
                {
                    SetProgram();
                }
            }
        }

        /// <summary>
        /// PreRender runs after the postback events. CreatePrograms therefore sees the location and
        /// directory that SavePage stored, plus any program edits already applied.
        /// </summary>
        private void Page_PreRender(object sender, System.EventArgs e)
        {
            // The client ID lets browser script find the location input inside the user control.
            tbHdnPackageLocation.Value = ctrlPackageSourceLocationPurgingOption.PackageLocationClientID;

            // A new location names the package from its layer and gives it its programs.
            if (ctrlPackageSourceLocationPurgingOption.IsPackageLocationChange)
            {
                CreatePrograms();
            }

            //Localizing FS 2.0 widget strings.
            ctrlProgramExecutionProperty.CommandLineLabelText = wizSVPackageResMgr.GetString("lblCommandLine");
            // These labels belong to the user controls, so they are set on every render rather
            // than in SetLocalizedStrings.
            ctrlPackageSourceLocationPurgingOption.lblRemoveTimeDropdownText = wizSVPackageResMgr.GetString("lblPackagePurgeText");   

			//Registering a variable name sCommandlineClientID, with the clientId of the commandline in FS 2.0 widget. used for injecting the extra commandlines.
            this.Page.RegisterClientScriptBlock("DefineVar","<script>var sCommandlineClientID = '" + ctrlProgramExecutionProperty.CommandlineClientID + "';</script>");
        }

        /// <summary>
        /// Loads programs per a Package.
        /// </summary>
        private void FillProgramsForPackage()
        {
            // Refills the list only when it is empty and the source is not 0. It walks
            // m_ProgramGuids in slot order, so the list keeps the order CreatePrograms stored;
            // slot 0 holds the first program created. Each slot read must name a ProgramItemEx
            // cached in m_editedPrograms.
            if (ddPrograms.Items.Count == 0 && m_iPackageSource != 0)
            {
                ddPrograms.Items.Clear();
                for (long i = 0; i < m_editedPrograms.Count; i++)
                {
                    ProgramItemEx programItem = (ProgramItemEx)m_editedPrograms[new System.Guid((m_ProgramGuids.GetValue(i)).ToString())];
                    ddPrograms.Items.Add(new ListItem(programItem.Name, programItem.Guid.ToString()));
                }
                // Reselects the program last shown. FindByValue gives null when that guid is not
                // listed.
                ddPrograms.SelectedIndex = ddPrograms.Items.IndexOf(ddPrograms.Items.FindByValue(m_gProgramGuid.ToString()));
            }
        }

        /// <summary>
        /// Intialize the buttons on Container.
        /// </summary>
        private void InitializeButtonProperties()
        {
            // Enabling and disabling the back and next buttons.
            WizardNext.RequiresPostBack = true;
            // Every navigation button posts back, so SavePage and the server-side handlers run.
            // Next and Finish also run the client function OnWizardNext first.
            WizardBack.RequiresPostBack = true;
            WizardFinish.RequiresPostBack = true;
			WizardNext.OnClientClick = "OnWizardNext";
            WizardFinish.OnClientClick = "OnWizardNext";
            WizardFinish.InnerHTML = wizSVPackageResMgr.GetString("FinishButtonText");

            // Finish is only enabled when collections have been chosen
            if (CollectionSchedulePage.SourceCollectionGUID.Count > 0)
            {
                // Finish depends on the collection schedule step: while no source collections are
                // chosen there, finishing from this step stays disabled.
                WizardFinish.Enabled = true;
            }
            else
            {
                WizardFinish.Enabled = false;
            }

            // Form the title and subtitle of package config wizard
            ParentWebWizard.WizardSubTitle = wizSVPackageResMgr.GetString("WizardSubTitle");
            // Titles are set on the hosting wizard, so showing this step retitles the whole
            // wizard.
            ParentWebWizard.WizardTitle = wizSVPackageResMgr.GetString("WizardTitle");
            // Refering the strings from the Resource manager file(.resx file)
			WizardBack.InnerHTML = wizSVPackageResMgr.GetString("Back");
			WizardCancel.InnerHTML = wizSVPackageResMgr.GetString("Cancel");
			WizardFinish.InnerHTML = wizSVPackageResMgr.GetString("Finish");
			WizardNext.InnerHTML = wizSVPackageResMgr.GetString("Next");
            
		}
        
		/// <summary>
		/// Event handler to handle load event on the page. 
        /// Writes some status to event log and attaches the wizard navigation handlers.
		/// </summary>
		public void LoadPage()
		{
			// Attach Events that are used to perform to collect data and building the package
			EventLog.ReportInfo("Page Load ");
			// Attached whenever the persistence layer raises PageLoad. Both handlers run
			// DoValidations, and Next also chooses the following step.
			WizardNext.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardNext);
			WizardFinish.ServerClick += new WizardButton.WizardNavigationEventHandler(OnWizardFinish);
			EventLog.ReportInfo("Page Load ends ");
		}


        /// <summary>
        /// Validations. Eg:-existing package radio button is checked; it should do a check if packageGuid is empty then display a error message , for programguid too
        /// </summary>
        /// <returns></returns>
        protected bool OnWizardNext()
        {
            // Clear messages.
            ClearMessages();

            // Do validations
            // If validations fail, go back to the same page
        	if (!DoValidations())
            {
                return false;
            }

            // Only the existing-package path jumps straight to the collection schedule step. For a
            // new package the wizard's next page is left as it was.
            if (m_bPkgExisting)
            {
                ParentWebWizard.NextActivePage = "CollectionSchedule";
            }
            return true;
        }

        /// <summary>
        /// Do validations for new/Advertise Package option
        /// </summary>
        /// <returns></returns>
        protected bool OnWizardFinish()
        {
            // Clear messages.
            ClearMessages();
			
            // Do validations
            return DoValidations();						
        }

        /// <summary>
        /// This is a method to  to validate the user entered values. It is called by OnWizardNext(existing Package) and OnWizardNext(newPackage)
        /// </summary>
        /// <returns>bool</returns>
        private bool DoValidations()
        {
            // Stays false only when no package guid was selected, because every branch that
            // handles a selected guid sets it. As a result, the missing-program check further down
            // can only fire alongside the no-package message.
            Boolean flagIsRefreshPackage = false;
            
            try
            {
                // If new package radio button chosen, validate source type control
                if (!m_bPkgExisting)
                {
                    // New-package path: gathers messages from both user controls and requires a
                    // program list unless the source dropdown is at index 0.
                    StringCollection stringCol = new StringCollection();
                    
                    try
                    {
                        // Exceptions from either Validate call are rethrown as BrireRenException and
                        // reported by the outer catch. Messages gathered in stringCol are added as
                        // errors.
                        ctrlPackageSourceLocationPurgingOption.Validate();
                        ctrlPackageSourceLocationPurgingOption.Validate(stringCol);
                    }
                    catch (Exception exPkgLocValidate)
                    {
                        throw new BrireRenException(exPkgLocValidate.Message);
                    }
                    foreach (string strValue in stringCol)
                    {
                        AddMessage(strValue, MessageType.CriticalError);
                    }

                    stringCol = new StringCollection();
                    ctrlProgramExecutionProperty.Validate(stringCol);
                    foreach (string strValue in stringCol)
                    {
                        AddMessage(strValue, MessageType.CriticalError);
                    }

                    // ddPDM is found by its control ID inside the location control. At index 0
                    // CreatePrograms builds a single program from the command line, so an empty
                    // program list is only an error for the other indexes.
                    DropDownList ddCol = (DropDownList)ctrlPackageSourceLocationPurgingOption.FindControl("ddPDM");
                    if (ddPrograms.Items.Count == 0 && (ddCol.SelectedIndex != 0))
                    {
                        AddMessage(wizSVPackageResMgr.GetString("PleaseSelectVSAFile"), MessageType.CriticalError);
                    }
                }
                else
                {
                    // If existing package radio button chosen, validate tree control and program control
                    if (m_gSelectedPackageGuid == Guid.Empty)
                    {
                        AddMessage(wizSVPackageResMgr.GetString("errPackageNotSelected"), MessageType.CriticalError);
                    }
                    else
                    {
                        // Existing-package path: the stored guid must still name an item. That
                        // item is cast to SVPackage before the PackageItem check, so an item of
                        // another type throws there and is reported through the outer catch.
                        if (Item.ItemExists(m_gSelectedPackageGuid))
                        {
                            //This funtion will return PackageItem while editing the package.
                            IItem oItem = Item.GetItem(m_gSelectedPackageGuid);
                            SVPackage objPackage = (SVPackage)oItem;
                            String strPackageActualLocation = "";
                            // Builds the path to check. With no file name the location is used as
                            // is; otherwise the file name is appended to the directory (directory
                            // source) or to the location. For example, "\\srv\pkgs" and "app.vsa"
                            // give "\\srv\pkgs\app.vsa", and "\\srv\pkgs\" gets no second
                            // backslash.
                            if (objPackage.SVFileName.Trim() == "")
                            {
                                strPackageActualLocation = objPackage.Location;
                            }
                            else
                            {
                                String strTestLocn = "";
                                if (objPackage.SourceType == Brareza.NS.StandardItems.SoftwareDelivery.SourceType.directory)
                                {
                                    strTestLocn = objPackage.PackageDirectory;
                                }
                                else
                                {
                                    strTestLocn = objPackage.Location;
                                }
                                if ((strTestLocn.Trim()).EndsWith("\\"))
                                {
                                    strPackageActualLocation = strTestLocn + objPackage.SVFileName;
                                }
                                else
                                {
                                    strPackageActualLocation = strTestLocn + "\\" + objPackage.SVFileName;
                                }
                            }

                            if (!(oItem is PackageItem))
                            {
                                flagIsRefreshPackage = true;
                                // This is not a refresh but an update of the package, perform the update and exit. By reaching here, PackageItem is selected
                                // and it does not have a programGuid.
                                AddMessage(wizSVPackageResMgr.GetString("errPackageItemNotSelected"), MessageType.CriticalError);
                            }
                            else
                            {
                                // For a PackageItem the source file must exist unless the source
                                // type is Distribution. An exception while building or probing the
                                // FileInfo, such as an invalid path, becomes an error message
                                // instead of ending validation.
                                flagIsRefreshPackage = true;

                                try
                                {
                                    if (objPackage.SourceType != SourceType.Distribution)
                                    {
                                        System.IO.FileInfo fiRefreshPackage = new System.IO.FileInfo(strPackageActualLocation.Trim());
                                        if (!fiRefreshPackage.Exists)
                                        {
                                            AddMessage(wizSVPackageResMgr.GetString("errSourceNotFound"), MessageType.CriticalError);
                                        }

                                    }
                                }
                                catch (Exception exRefPkg)
                                {
                                    AddMessage(exRefPkg.Message, MessageType.CriticalError);
                                }
                            }
                        }
                        else
                        {
                            flagIsRefreshPackage = true;
                            // This is not a refresh but an update of the package, perform the update and exit
                            AddMessage(wizSVPackageResMgr.GetString("errPackageItemNotSelected"), MessageType.CriticalError);
                        }
                    }

                    if ((m_gProgramGuid == Guid.Empty) && (!flagIsRefreshPackage))
                    {
                        AddMessage(wizSVPackageResMgr.GetString("errProgramNotSelected"), MessageType.CriticalError);
                    }
                }
                // Did we post any error ? 
                if (IsAnyMessageReported())
                {
                    // Display the error
                    ShowMessages();
                    // Errors added by either path are shown together, and the false result holds
                    // the wizard on this step.
                    return false;
                }
            }
            catch (Exception exOnNext)
            {
                // Exceptions from the controls' Validate calls, rethrown as BrireRenException, and
                // failed casts end up here as one displayed error.
                AddMessage(exOnNext.Message, MessageType.CriticalError);
                ShowMessages();
                return false;
            }

            return true;
        }

        	#endregion
        
        /// <summary>
        /// Method to set the local strings.
        /// </summary>
        private void SetLocalizedStrings()
        {

            // Called from OnInit, so the texts are in place before view state and postback data
            // are processed.
            lblBeginText.Text = wizSVPackageResMgr.GetString("lblBeginText");
            rdoPkgExisting.Text = wizSVPackageResMgr.GetString("rdoPkgExisting");
            rdoPkgNew.Text = wizSVPackageResMgr.GetString("rdoPkgNew");
            lblExistingPackageTitle.Text = wizSVPackageResMgr.GetString("lblExistingPackageTitle");
            lblNewPackageTitle.Text = wizSVPackageResMgr.GetString("lblNewPackageTitle");
            lblNewProgramTitle.Text = wizSVPackageResMgr.GetString("lblNewProgramTitle");
            lblRequiredField.Text = wizSVPackageResMgr.GetString("lblRequiredField");
            // Access keys are derived from the localized texts, so changing a resource string can
            // change the key. The dropdown borrows the key of the program title label.
            rdoPkgExisting.AccessKey = UIUtilities.GetAccessKey(rdoPkgExisting.Text);
            rdoPkgNew.AccessKey = UIUtilities.GetAccessKey(rdoPkgNew.Text);
            ddPrograms.AccessKey = UIUtilities.GetAccessKey(lblNewProgramTitle.Text);
            // Hands the virtual directories to browser script.
            tbNSImagesVirtualPath.Value = Brareza.SV.Utilities.PathService.GetNSImagesVirtualDir();
            tbNSVirtualPath.Value = Brareza.SV.Utilities.PathService.GetNSVirtualDir();
        }
 
        /// <summary>
        /// Indicates the selection has changed.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event arguments</param>
        private void ddPrograms_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        	// Runs after SavePage has set m_gProgramGuid to the program that was on screen.
        	// SetProgram therefore saves the editor into that previous program before LoadProgram
        	// switches m_gProgramGuid, tbProgramGuid and the editor to the new selection.
        	try
            {
                ListItem selectedProgramItem = ddPrograms.Items.FindByValue(m_gProgramGuid.ToString());
                if (ddPrograms.SelectedIndex >= 0)
                {
                    if (HaveWritePermission)
                    {
                        SetProgram();
                    }
                    LoadProgram(new Guid(ddPrograms.SelectedItem.Value), string.Empty);
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as BrireRenException, keeping the original as the inner
                // exception.
                throw new BrireRenException(ex.Message, ex);
            }

        }

        /// <summary>
        /// Fills the program grid for that object.
        /// </summary>
        /// <param name="bPrepareForEdit">To decide wether to update the control context or not.</param>
        private void LoadPrograms(bool bPrepareForEdit)
        {
            // Builds the list from the package's stored program guids. Names and guids go into
            // parallel arrays; entries that are not ProgramItem keep Guid.Empty and a null name,
            // and Array.Sort(temp, guidArr) orders by name while each guid moves with its name.
            ItemCollection itemCollection = Item.GetItems(((PackageItem)m_PackageItem).GetProgramGuids());
            string[] temp = new string[itemCollection.Count];
            Guid[] guidArr = new Guid[itemCollection.Count];
            for (int i = 0; i < itemCollection.Count; i++)
            {
                IItem vsItem = (IItem)itemCollection[i];
                if (vsItem is ProgramItem)
                {
                    // Since this is happening when we are modifing, Add the object to Edited programe collection
                    if (bPrepareForEdit && !m_editedPrograms.Contains(((ProgramItem)vsItem).Guid))
                    {
                        // When preparing an edit, each program is cached once; a guid already in
                        // m_editedPrograms keeps its cached copy, including unsaved changes.
                        m_editedPrograms.Add(vsItem as ProgramItem);
                    }

                    // A blank name gets a placeholder built from the guid, as in "Unnamed Program
                    // (Guid: ...)". A blank-named entry with an empty guid is skipped and so never
                    // reaches the list.
                    if (vsItem.Name.Trim().Length <= 0)
                    {
                        if (vsItem.Guid.Equals(System.Guid.Empty))
                            continue;
                        else
                            vsItem.Name = String.Format("Unnamed Program (Guid: {0})", vsItem.Guid.ToString());
                    }
                    temp[i] = vsItem.Name;
                    guidArr[i] = vsItem.Guid;
                }
                else
                {
                    guidArr[i] = System.Guid.Empty;
                }
            }
            // Null names sort before any text, and the filter below drops every Guid.Empty slot.
            // Only real programs reach the dropdown, in name order.
            Array.Sort(temp, guidArr);
            ddPrograms.Items.Clear();
            for (int i = 0; i < guidArr.Length; i++)
            {
                if (!guidArr[i].Equals(Guid.Empty))
                {
                    ddPrograms.Items.Add(new ListItem(temp[i], guidArr[i].ToString()));
                }
            }
            if (bPrepareForEdit)
            {
                ViewState["EditedPrograms"] = m_editedPrograms;
            }
            // After Clear and Add, a DropDownList reports its first entry as selected, so the
            // program with the first name is shown.
            if (ddPrograms.Items.Count > 0)
                LoadProgram((new Guid(ddPrograms.SelectedItem.Value)), string.Empty);
        }

        /// <summary>
        /// Loads the program into the screen controls and updates the UI.
        /// </summary>
        /// <param name="programGuid">Guid of the program item.</param>
        /// <param name="strSVGuid">SVGuid is calculated when the package location exists</param>
        /// <example>
        /// LoadProgram(new Guid(ddPrograms.SelectedItem.Value), "");
        /// </example>
        /// <seealso cref="LoadProgramScreen"/>
        public void LoadProgram(Guid programGuid, string strSVGuid)
        {
            ProgramItem objItem = null;
            try
            {
                // If we have write permission, retrieve the program object from the collection instead of item manager
                if (HaveWritePermission)
                {
                    //Get the program item information from cached collection
                    objItem = m_editedPrograms[programGuid];
                    
                    if (objItem == null)
                    {
                        // Since for the program object we selected, we do not have its information in collection, renewing the context.
                        throw new BrireRenException(wizSVPackageResMgr.GetString("errLoadViewState"));
                    }
                }
                else
                {
                    // Get the program item information id not in cached collection
                    objItem = Item.GetItem(programGuid) as ProgramItem;
                    if ( objItem == null )
                    {
                        throw new BrireRenException(wizSVPackageResMgr.GetString("errLoadItemManager"));
                    }
                }
                // Fills the program screen controls with the data from the program item
                LoadProgramScreen(objItem, strSVGuid);
                // save the guid of the loaded program item.
                m_gProgramGuid = objItem.Guid;
                // store this program GUID to Hidden Field
                tbProgramGuid.Value = m_gProgramGuid.ToString();
				
                
                // Since the same values are also used to determine the program guid that has been modified, we cache
                // the new currently displayed program item. Hence, the modified program can be identitifed regardless of
                // the selection changed event that has been fired.
                ViewState["CurrentProgramGuid"] = m_gProgramGuid;
                // UpdateUI runs last so the editor's enabled state matches the program just
                // selected.
                UpdateUI();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the program boxes ctrlProgramExecutionProperty.
        /// </summary>
        /// <param name="program">ProgramItem context.</param>
        /// <param name="strSVGuid"></param>
        public void LoadProgramScreen(ProgramItem program, string strSVGuid)
        {
            // The command line goes through the control and is read back, so program.CommandLine
            // takes the form the control returns.
            ctrlProgramExecutionProperty.CommandLine = program.CommandLine;

            String tempCommandLines = ((TextBox)ctrlProgramExecutionProperty.FindControl("tbCommandLine")).Text;
            program.CommandLine = ctrlProgramExecutionProperty.CommandLine;
            // A command line containing "import" in any case is rebuilt to point at this package's
            // cache folder. It keeps the text before "import", then adds IMPORT -PATH with the
            // agent cache token, the package guid in braces (format "B"), the Cache folder and the
            // current SVFileName, then everything after the last ".VSA". For example, a line
            // ending `old.vsa" AUTOACTIVATE -Y` with SVFileName new.vsa ends `new.vsa"
            // AUTOACTIVATE -Y`.
            if(program.CommandLine.ToLower().IndexOf("import") != -1)
            {
                String strCommandLine = program.CommandLine;
                StringBuilder sbCommandLine = new StringBuilder();
                sbCommandLine.Append(strCommandLine.Substring(0, strCommandLine.ToLower().IndexOf("import")).Trim());
                sbCommandLine.Append(" IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\" + m_PackageItem.Guid.ToString("B") + "\\Cache\\");
                sbCommandLine.Append(m_PackageItem.SVFileName.Trim());
                // Adding 4 skips the four characters of ".VSA", so the closing quote and any flags
                // after it carry over.
                int intTF = strCommandLine.ToUpper().LastIndexOf(".VSA") + 4;
                sbCommandLine.Append(strCommandLine.Substring(intTF));
                
                ctrlProgramExecutionProperty.CommandLine = sbCommandLine.ToString();
                program.CommandLine = sbCommandLine.ToString();
            }
			
            m_ProgramName = program.Name;
            ctrlProgramExecutionProperty.EstDiskSpace = program.Size.ToString();
            // Zero or negative values show as empty boxes. SetProgram turns an empty terminate box
            // back into 360.
            ctrlProgramExecutionProperty.EstRunTime = (program.Duration > 0) ? program.Duration.ToString() : "";
            ctrlProgramExecutionProperty.TerminateAfter = (program.TerminateAfter > 0) ? program.TerminateAfter.ToString() : "";
            
        }

        /// <summary>
        /// Saves the program to its object collection.
        /// </summary>
        private void SetProgram()
        {
            // Writes the editor values into the cached program that m_gProgramGuid names; when
            // that guid is not cached, nothing changes. Size keeps its old value when the box is
            // not numeric, Duration falls back to 0, and TerminateAfter falls back to 360. For
            // example, "abc" or "" in the terminate box give 360, while "45" gives 45.
            ProgramItem objItem = m_editedPrograms[m_gProgramGuid];
            if (objItem != null)
            {
                objItem.CommandLine = ctrlProgramExecutionProperty.CommandLine;
                // Store the Estimated Disk Space
                if (StringUtils.IsNumeric(ctrlProgramExecutionProperty.EstDiskSpace))
                {
                    objItem.Size = Int32.Parse(ctrlProgramExecutionProperty.EstDiskSpace);
                }
                if (StringUtils.IsNumeric(ctrlProgramExecutionProperty.EstRunTime))
                {
                    objItem.Duration = System.Int32.Parse(ctrlProgramExecutionProperty.EstRunTime);
                }
                else
                {
                    objItem.Duration = 0;
                }
                if (ctrlProgramExecutionProperty.TerminateAfter.Trim() != string.Empty)
                {
                    if (StringUtils.IsNumeric(ctrlProgramExecutionProperty.TerminateAfter.Trim()))
                    {
                        objItem.TerminateAfter = Int32.Parse(ctrlProgramExecutionProperty.TerminateAfter);
                    }
                    else
                    {
                        objItem.TerminateAfter = 360;
                    }
                }
                else
                {
                    objItem.TerminateAfter = 360;
                }
				
                // Stores the same object back under its own guid.
                m_editedPrograms[objItem.Guid] = objItem;
            }
        }

        /// <summary>
        /// Checks for valid file.
        /// </summary>
        /// <param name="PackageLocation">Location to be checked.</param>
        /// <returns></returns>
        private string CheckForVSA(string PackageLocation)
        {
            // Takes the last path segment by reversing the string, collecting characters up to the
            // first slash or backslash and reversing back; "C:\pkgs\app.vsa" yields "app.vsa". The
            // segment must be longer than four characters and end in .VSA in any case. ".vsa"
            // alone or "app.txt" adds an error message and returns an empty string, which callers
            // treat as failure.
            string strPackageName = "";
            char[] charArray = PackageLocation.Trim().ToCharArray();
            System.Array.Reverse(charArray);
            string strTempName = new string(charArray);
            string strTempName2 = "";
            for (int i = 0; i < strTempName.Length; i++)
            {
                if (strTempName.Substring(i, 1).ToString() == @"\" || strTempName.Substring(i, 1).ToString() == "/")
                {
                    break;
                }
                strTempName2 += strTempName.Substring(i, 1).ToString();
            }
            charArray = strTempName2.ToCharArray();
            System.Array.Reverse(charArray);
            strPackageName = new string(charArray);
            if (strPackageName.Length <= 4 || (strPackageName.Substring(strPackageName.Length - 4)).ToUpper() != ".VSA")
            {
                strPackageName = "";
                AddMessage(wizSVPackageResMgr.GetString("PleaseSelectVSAFile"), MessageType.CriticalError);
                return "";
            }
            return strPackageName;
            
        }

        /// <summary>
        /// Creates new programs for given object.
        /// </summary>
        private void CreatePrograms()
        {
            // Every failure in here, including the exceptions thrown after clearing the lists,
            // lands in the outer catch. There it is logged and the gathered messages are shown, so
            // the page still renders.
            try
            {
                // ddPDM is the source dropdown inside the location control, and its index steers
                // everything below. Index 0 builds one program from the command line, 1 and 2 read
                // the layer from PackageLocation, other indexes read it from PackageDirectory, and
                // 3 skips validation and needs a directory to continue.
                DropDownList ddCol = (DropDownList)ctrlPackageSourceLocationPurgingOption.FindControl("ddPDM");
                try
                {
                    if(!m_bPkgExisting )
                    {
                        if(ddCol.SelectedIndex != 3)
                        {
                            ctrlPackageSourceLocationPurgingOption.Validate();
                        }
                    }
                }
                catch (Exception exValidate)
                {
                    // A failed location check drops the cached programs, the package's program
                    // guids, the list and the command line. No programs of an earlier location
                    // stay behind, and the rethrow then reaches the outer catch.
                    AddMessage(exValidate.Message, MessageType.CriticalError);
                    m_editedPrograms.Clear();
                    ((PackageItem)m_PackageItem).ProgramGuids.Clear();
                    ddPrograms.Items.Clear();
                    ctrlProgramExecutionProperty.CommandLine = "";
                    throw new Exception(exValidate.Message);
                }
				
                ProgramItemEx progItem;
                // Index 0 replaces any cached programs with one program whose name and command
                // line are the current command line, and stores it in slot 0 of m_ProgramGuids.
                if(ddCol.SelectedIndex == 0)
                {
                    m_editedPrograms.Clear();
                    progItem = Item.CreateInstance<ProgramItemEx>(Guid.NewGuid());
					
                    progItem.PackageGuid = m_PackageItem.Guid;
                    progItem.Name = ctrlProgramExecutionProperty.CommandLine;
                    progItem.Description = "";
                    progItem.ProgramCanRun = Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.None;
                    progItem.CommandLine = ctrlProgramExecutionProperty.CommandLine;
                    m_editedPrograms.Add(progItem);
                    ddPrograms.Items.Add(new ListItem(progItem.Name, progItem.Guid.ToString()));
                    tbProgramGuid.Value = progItem.Guid.ToString();
					
                    ddPrograms.SelectedIndex = ddPrograms.Items.IndexOf(ddPrograms.Items.FindByValue(progItem.Guid.ToString()));
                    m_gProgramGuid = progItem.Guid;
					
                    m_currentGuid = progItem.Guid;
                    ViewState["EditedPrograms"] = m_editedPrograms;
                    m_ProgramGuids.SetValue(progItem.Guid.ToString(), (int)0);
                }
				
                string PackageName = "";
				
                // Continues unless index 3 is chosen with an empty directory, and then only if a
                // location or directory is set.
                if(ddCol.SelectedIndex != 3 || !(PackageDirectory.Trim() == ""))
                {
                    if( !(PackageLocation == "") || !(PackageDirectory == ""))
                    {
                        string strGuid = string.Empty;
                        string strType = "";
                        if(ddCol.SelectedIndex == 1 || ddCol.SelectedIndex == 2)
                        {
                            PackageName = CheckForVSA(PackageLocation);
                            if(PackageName == "")
                            {
                                m_editedPrograms.Clear();
                                ((PackageItem)m_PackageItem).ProgramGuids.Clear();
                                ddPrograms.Items.Clear();
                                ctrlProgramExecutionProperty.CommandLine = "";
                                throw new Exception(wizSVPackageResMgr.GetString("PleaseSelectVSAFile"));                                
                            }
                            
                            // Files under 2147483648 bytes (2^31) are read with Layer; larger ones
                            // go through the FSLUtilityClass COM helper, which fills the guid,
                            // type and name through ref parameters. FileInfo.Length throws when
                            // the file does not exist, which ends in the outer catch.
                            FileInfo testPkgLocn = new FileInfo(PackageLocation.Trim());
                            if(testPkgLocn.Length < 2147483648)
                            {
                                Layer layPackage = new Layer(PackageLocation.ToString());
                                strGuid = layPackage.GUID.ToString("D");
                                strType = layPackage.TYPE.ToString();
                                // The layer's name becomes the package name here. In the directory
                                // branch below, the package name is set only on the large-file
                                // path.
                                m_strPackageName = layPackage.Name;
                                ((PackageItem)m_PackageItem).Name = layPackage.Name;
                            }
                            else
                            {
                                FSLUTILLib.FSLUtilityClass objFSLUtility = new FSLUTILLib.FSLUtilityClass();
                                objFSLUtility.GetFSLGUID(PackageLocation, ref strGuid);
                                objFSLUtility.GetFSLType(PackageLocation, ref strType);
                                objFSLUtility.GetFSLName(PackageLocation, ref m_strPackageName);
                                ((PackageItem)m_PackageItem).Name = m_strPackageName;
                            }
                        }
                        else
                        {
                            PackageName = CheckForVSA(PackageDirectory);

                            if(PackageName == "")
                            {
                                m_editedPrograms.Clear();
                                ((PackageItem)m_PackageItem).ProgramGuids.Clear();
                                ddPrograms.Items.Clear();
                                ctrlProgramExecutionProperty.CommandLine = "";
                                throw new Exception(wizSVPackageResMgr.GetString("PleaseSelectVSAFile"));                                
                            }
                            FileInfo testPkgDirn = new FileInfo(PackageDirectory.Trim());
                            if(testPkgDirn.Length < 2147483648)
                            {
                                Layer layPackage = new Layer(PackageDirectory.ToString());
                                strGuid = layPackage.GUID.ToString("D");
                                strType = layPackage.TYPE.ToString();
                            }
                            else
                            {
                                FSLUTILLib.FSLUtilityClass objFSLUtility = new FSLUTILLib.FSLUtilityClass();
                                objFSLUtility.GetFSLGUID(PackageDirectory, ref strGuid);
                                objFSLUtility.GetFSLType(PackageDirectory, ref strType);
                                string strFSLFileName = String.Empty;
                                objFSLUtility.GetFSLName(PackageDirectory, ref strFSLFileName);
                                ((PackageItem)m_PackageItem).Name = (string)strFSLFileName;
                            }

                        }

                        Guid gGuid;
                        try
                        {
                            // Normalises the guid text to the hyphenated "D" form. Text that does
                            // not parse clears the programs and reports ErrorGuidNotFound.
                            gGuid = new Guid(strGuid.Trim());
                            strGuid = gGuid.ToString("D");
                        }
                        catch(Exception exErrorGuidNotFound)
                        {
                            m_editedPrograms.Clear();
                            ((PackageItem)m_PackageItem).ProgramGuids.Clear();
                            ddPrograms.Items.Clear();
                            ctrlProgramExecutionProperty.CommandLine ="";
                            AddMessage(wizSVPackageResMgr.GetString("ErrorGuidNotFound"), MessageType.CriticalError);
                            ShowMessages();
                            throw new BrireRenException(wizSVPackageResMgr.GetString("ErrorGuidNotFound"), exErrorGuidNotFound);
                        }
						
                        // Reset the programs if it is an update
                        if (strType.Trim().ToString().ToLower() == "2" && ddPrograms.Items.Count == 15)
                        {
                            m_editedPrograms.Clear();
                            ((PackageItem)m_PackageItem).ProgramGuids.Clear();
                            ddPrograms.Items.Clear();
                        }
                        else if (strType.Trim().ToString().ToUpper() != "2" && ddPrograms.Items.Count == 11)
                        {
                            m_editedPrograms.Clear();
                            ((PackageItem)m_PackageItem).ProgramGuids.Clear();
                            ddPrograms.Items.Clear();
                        }
                        else  if (ddPrograms.Items.Count == 1)
                        {
                            m_editedPrograms.Clear();
                            ((PackageItem)m_PackageItem).ProgramGuids.Clear();
                            ddPrograms.Items.Clear();
                        }

                        // Kept programs take the new layer guid. The loop walks the list from the
                        // end, and its first pass saves the editor through SetProgram. In each
                        // command line, the first space-separated token, never the last one, that
                        // parses as a Guid is replaced everywhere in that line by strGuid; "X
                        // <old> "Activate"" becomes "X <new> "Activate"".
                        for(int iCount = ddPrograms.Items.Count - 1; iCount >= 0; iCount--)
                        {
                            if (new Guid(ddPrograms.Items[iCount].Value) != Guid.Empty)
                            {
								try
								{
									if(iCount == (ddPrograms.Items.Count - 1) ) 
										SetProgram();
                                    ProgramItem progItems = m_editedPrograms[new Guid(ddPrograms.Items[iCount].Value)];
                                    string sTemp = string.Empty;
                                    sTemp = progItems.CommandLine;
                                    string strTempSplit = " ";
                                    char[] charArr = strTempSplit.ToCharArray();
                                    string[] strArrSplit = sTemp.ToString().Split(charArr);
                                    string sTempGUID = "";
                                    for (int iTemp = 0; iTemp < strArrSplit.Length - 1; iTemp++)
                                    {
                                        try
                                        {
                                            sTempGUID = new Guid(strArrSplit[iTemp]).ToString();
                                            break;
								}
								catch(Exception ex)
								{
                                            string strEMessage = ex.Message;
								}
                                    }
                                    if (sTempGUID != "")
                                    {
                                        sTemp = sTemp.Replace(sTempGUID, strGuid);
                                    }
                                    progItems.CommandLine = sTemp;
                                    sTemp = "";
								}
								catch(Exception err)
								{
									// A failure on one program is logged and the loop continues.
									// The finally block reloads the selected program on every
									// pass, which also applies LoadProgramScreen's import-path
									// rewrite.
									EventLog.ReportException(err.Message, err);
								}
								finally
								{
									LoadProgram(new Guid(ddPrograms.SelectedValue), "");
								}
							}
						}
                        // Set before any programs are generated, because the import command lines
                        // below embed SVFileName.
                        m_PackageItem.SVFileName = PackageName;
					
                        ddPrograms.Items.Remove(ddPrograms.Items.FindByValue(Guid.Empty.ToString()));

                        // Generation only happens when nothing survived above: a first location, a
                        // count that did not fit the type, or a cleared list.
                        if (m_editedPrograms.Count <= 0)
                        {
                            m_editedPrograms.Clear();
                            ddPrograms.Items.Clear();
                            int k = 0;
                            String[] arrSettings;

							// Type "2" leaves out the four Reset-based entries, so 15 names shrink
							// to 11. The running index skips their slots, so the array fills
							// without gaps.
							if(strType.ToLower().Trim() == "2")
                            {
                                arrSettings = new string[11];
                            }
                            else
                            {
                                arrSettings = new string[15];
                            }

                            int iTempCount = 0;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsImportActiveOnStart"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsActivate"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsDeactivate"); iTempCount++;
							if(strType.ToLower().Trim() != "2")
                            {
                                arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsRefresh"); iTempCount++;
                            }
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsDelete"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsImport"); iTempCount++;
							if(strType.ToLower().Trim() != "2")
                            {
                                arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsRefreshActivate"); iTempCount++;
							}
							if(strType.ToLower().Trim() != "2")
                            {
                                arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsDeactivateRefresh"); iTempCount++;
							}
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsImportActivate"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsImportOnStart"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsActiveOnStart"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsDeactivateStart"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsDeactivateForce"); iTempCount++;
                            arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsDeleteForce"); iTempCount++;
							if(strType.ToLower().Trim() != "2")
							{
								arrSettings[iTempCount] = wizSVPackageResMgr.GetString("SettingsRefreshForce");
							}
                            // After reversing, the force entries come first and the
                            // ImportActiveOnStart entry comes last, so the loop finishes with that
                            // program selected and loaded.
                            Array.Reverse(arrSettings);
                            foreach (string Programname in arrSettings)
                            {
                                progItem = Item.CreateInstance<ProgramItemEx>(Guid.NewGuid());
								progItem.PackageGuid = m_PackageItem.Guid;
                                progItem.Name = Programname;
                                progItem.Description = "";
								progItem.ProgramCanRun = Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction.None;
                                // The command line is picked by matching the name against the same
                                // resource strings used to fill the array. Every line starts with
                                // the tool name and the layer guid, and the import variants add
                                // the package cache path ending in SVFileName.
                                if (Programname == wizSVPackageResMgr.GetString("SettingsActivate"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " \"Activate\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsDeactivate"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe  " + strGuid + " \"Deactivate\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsRefresh"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe  " + strGuid + " \"Reset\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsDelete"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe  " + strGuid + " \"Delete\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsImport"))
                                {
                                    // The package guid goes in braces, matching the "B" format
                                    // LoadProgramScreen uses when it rewrites this path later.
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_PackageItem.Guid.ToString() + "}\\Cache\\" + m_PackageItem.SVFileName + "\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsRefreshActivate"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " \"Reset\" \"Activate\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsImportActivate"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_PackageItem.Guid.ToString() + "}\\Cache\\" + m_PackageItem.SVFileName + "\" \"Activate\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsDeactivateRefresh"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " \"Reset\" \"Deactivate\"";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsImportOnStart"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_PackageItem.Guid.ToString() + "}\\Cache\\" + m_PackageItem.SVFileName + "\" AUTOACTIVATE -Y";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsImportActiveOnStart"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_PackageItem.Guid.ToString() + "}\\Cache\\" + m_PackageItem.SVFileName + "\" \"Activate\" AUTOACTIVATE -Y";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsActiveOnStart"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " AUTOACTIVATE -Y";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsDeactivateStart"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " AUTOACTIVATE -N";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsDeactivateForce"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " \"Deactivate\" -Force";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsDeleteForce"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " \"Delete\" -Force";
                                }
                                else if (Programname == wizSVPackageResMgr.GetString("SettingsRefreshForce"))
                                {
                                    progItem.CommandLine = "SVSCMD.exe " + strGuid + " \"Reset\" -Force";
                                }
                                m_editedPrograms.Add(progItem);
                                ddPrograms.Items.Add(new ListItem(progItem.Name, progItem.Guid.ToString()));
								ddPrograms.AccessKey="1";
                                tbProgramGuid.Value = progItem.Guid.ToString();
						
                                ddPrograms.SelectedIndex = ddPrograms.Items.IndexOf(ddPrograms.Items.FindByValue(progItem.Guid.ToString()));
                                m_gProgramGuid = progItem.Guid;
                                // LoadProgram reads from m_editedPrograms, so the program must be
                                // added before this call. Its command line also passes through
                                // LoadProgramScreen's rewrite.
                                LoadProgram(progItem.Guid, "");
					
                                m_currentGuid = progItem.Guid;
                                ViewState["EditedPrograms"] = m_editedPrograms;
                                // Slot k follows creation order, which FillProgramsForPackage uses
                                // to rebuild the list; the 15 slots hold the larger set exactly.
                                m_ProgramGuids.SetValue(progItem.Guid.ToString(), (int)k);
                                k++;
                            }
                            
                        }
                    }

                }
            }
            catch (Exception exError)
            {
                // Shows whatever messages were gathered before the failure and logs the exception.
                ShowMessages();
                EventLog.ReportException(exError.Message, exError);
            }
	    }

        
        /// <summary>
        /// Updates the UI as per the previous and current state.
        /// </summary>
        private void UpdateUI()
        {
            // The dropdown follows the permission alone. The program editor is also disabled when
            // nothing, or an empty-guid entry, is selected.
            bool bWeHaveWritePermission = HaveWritePermission;
            ddPrograms.Enabled = bWeHaveWritePermission;
			if(ddPrograms.SelectedItem == null || ddPrograms.SelectedItem.Value == Guid.Empty.ToString())
            {
				bWeHaveWritePermission = false;
			}
            ctrlProgramExecutionProperty.UpdateUI(bWeHaveWritePermission);
        }

        /// <summary>
        /// Package location.
        /// </summary>
        public string  PackageLocation
        {
            get
            {
               // Read by CreatePrograms; SavePage refreshes the field from the location control on
               // each postback.
               return this.m_strPackageLocation;
            }
        }

		public string PackageDirectory
		{
			get
			{
				// The directory counterpart of PackageLocation, read by CreatePrograms for indexes
				// other than 1 and 2.
				return this.m_strPackageDirectory ; 
			}
		}
        /// <summary>
        /// UpdatesTree.
        /// </summary>
        /// <param name="treeGuid"></param>
        private void UpdateTree(Guid treeGuid)
        {
            // The selected node is given as lower-case guid text. With no stored selection, the
            // tree keeps its default.
            SVPackageTree.TreeGuid = treeGuid;
            if (m_gSelectedPackageGuid != Guid.Empty)
            {
                SVPackageTree.SelectedNode = m_gSelectedPackageGuid.ToString().ToLower();
            }
        }
        
        /// <summary>
        /// Clear Programs
        /// </summary>
	    protected void ClearPrograms()
	    {
	    	// Clears the list and the cached collection together so the two stay in step.
	    	ddPrograms.Items.Clear();
            // clear the cached collection as well
		    m_editedPrograms.Clear();
	    }

    }
}
