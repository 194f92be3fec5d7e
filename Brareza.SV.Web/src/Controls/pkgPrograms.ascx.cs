/*
 * Edits the programs of a software package on a package page: each program is a command line with
 * size, timing, after-run and run-as settings, shown through four child controls. The hosting
 * SVPackageUI page supplies the package, write permission and source paths. The working state
 * (current program guid, edited program copies, deleted guids and per-program dictionaries)
 * survives postbacks in ViewState. On postbacks CreatePrograms can generate a fixed set of SVSCMD
 * programs from the package's layer file. Switching programs first copies the form into the
 * current edited program with SetProgram, then shows the next one through LoadProgram and
 * LoadProgramScreen. SetPackage, called by the page, saves or creates every edited program, links
 * them to the package and marks dropped programs as not latest in the database.
 */
namespace Brareza.SV.Web.Controls
{
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;
	using System.Resources;
	using System.IO;

	using Brareza.SV;
	using Brareza.NS;
	using Brareza.NS.UI;
	using Brareza.NS.UI.Controls;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.Utilities;
	using Brareza.NS.Logging;
	using Brareza.NS.Exceptions;
	using Brareza.NS.ContextManagement;
	using Brareza.NS.StandardItems.SoftwareDelivery;
	using Brareza.Common;
	using Brareza.Resource;

	using Brareza.SV.Constants;
	using Brareza.SV.Resources;


	/// <summary>
	/// Abstract code-behind for the .ascx; the markup supplies the protected control fields, and
	/// every page access casts Page to SVPackageUI, so the control works only inside that page
	/// type.
	/// </summary>
	public abstract class pkgPrograms : System.Web.UI.UserControl
	{
		private string[] strDrives = Directory.GetLogicalDrives();
		/// <summary>
		/// Set to "1" when Page_Load preselects a program from the programGuid query parameter; the
		/// import command rebuild at the end of Page_Load is skipped in that case.
		/// </summary>
		private string prgDisplayCount = "0";

		/// <summary>
		/// Program whose values are in the form; read from and written to
		/// ViewState["CurrentProgramGuid"], and Guid.Empty when no program has been shown.
		/// </summary>
		private Guid m_currentProgramGuid = Guid.Empty;
		
		private SVPackage m_packageItem = null;
		/// <summary>
		/// Working copies of the package's programs keyed by guid, kept in
		/// ViewState["EditedPrograms"]; changes reach the store only when SetPackage saves them.
		/// </summary>
		private ProgramItemCollection m_editedPrograms = null;
		/// <summary>
		/// Guids of programs removed with the delete button, kept in
		/// ViewState["DeletedProgramGuids"].
		/// </summary>
		private GuidCollection m_deletedProgramGuids = null;

		protected Guid InstallerGuid = Guid.Empty;
		/// <summary>
		/// Key string handed to the utility's Encrypt in SetProgram and Decrypt in
		/// LoadProgramScreen for the run-as password; both calls must use the same value or stored
		/// passwords can't be read back.
		/// </summary>
		private const string S_ERROR_GUID = "{ENCRYPTION-KEY-PLACEHOLDER}";
		protected System.Web.UI.WebControls.Button btnDelProgram;
		protected System.Web.UI.WebControls.Button btnNewProgram;
		protected System.Web.UI.WebControls.DropDownList ddPrograms;
		protected System.Web.UI.WebControls.Label lblConfirmPassword;
		protected System.Web.UI.WebControls.Label lblPassword;
		protected System.Web.UI.WebControls.Label lblProgram;
		protected System.Web.UI.WebControls.Label lblUserName;
		protected System.Web.UI.WebControls.Panel pnlControls;
		protected System.Web.UI.WebControls.TextBox tbConfirmPassword;
		protected System.Web.UI.WebControls.TextBox tbPassword;
		protected System.Web.UI.WebControls.TextBox tbUserName;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hidPrgGuid;
		/// <summary>
		/// Created in Page_Init; every later handler reads localized text through it, so it must
		/// exist before Page_Load runs.
		/// </summary>
		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbSourceType;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hidPkgGuid;

		/// <summary>
		/// Child controls for command line and estimates, name and description, window and rights,
		/// and after-run behaviour; each is cast to its own type before use.
		/// </summary>
		protected ctrlProgramExecutionProperty ctrlProgramExecutionProperty;
		protected ctrlNameDescription ctrlNameDescriptions;
		protected ctrlProgramExecutionEnvironment ctrlProgramExecutionEnvironment;
		protected ctrlAfterRunOptions ctrlAfterRunOption;

		/// <summary>
		/// Per-program application tables keyed by program guid, filled in SetProgram from
		/// Session["PrgApplications" + guid] and kept in ViewState["ProgramApplication"].
		/// </summary>
		private HybridDictionary m_programApplication = null;
		/// <summary>
		/// Per-program installer text from Session["Installer" + guid], kept in
		/// ViewState["ProgramInstaller"]; a null value means none was chosen.
		/// </summary>
		private HybridDictionary m_programInstaller = null;
		/// <summary>
		/// Per-program selection dictionaries restored from ViewState, emptied on first load; a
		/// program's entry is removed when that program is saved or left.
		/// </summary>
		private HybridDictionary m_programSeleApp = null;
		private HybridDictionary m_programSeleInst = null;
		/// <summary>
		/// Per-program install/uninstall text from Session["InstallUnInstall" + guid], kept in
		/// ViewState["InstallUninstall"].
		/// </summary>
		private HybridDictionary m_InstallUninstall = null;
		protected System.Web.UI.WebControls.Panel pnlControlsOne;
		protected System.Web.UI.WebControls.Label lblHea;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label lblExecution;
		protected System.Web.UI.WebControls.Label lblEnvironment;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hidPackageLocation;

		protected ctrlPackageSourceLocationPurgingOption ctrlPackageSourceLocationPurgingOption;

		
		/// <summary>
		/// Copy of the page's PackageInstaller table taken in Page_Load; getInstallerName filters
		/// it and it is placed in Session["dtPkgApp"].
		/// </summary>
		private DataTable m_dtPackageInstaller;
		/// <summary>
		/// InitializeComponent must come before base.OnInit, because base.OnInit raises the Init
		/// event and Page_Init is only subscribed inside InitializeComponent.
		/// </summary>
		protected override void OnInit (EventArgs e)
		{
			InitializeComponent();
			base.OnInit (e);
		}
		private void InitializeComponent ()
		{
			this.ddPrograms.SelectedIndexChanged += new System.EventHandler (this.ddPrograms_SelectedIndexChanged);
			this.btnNewProgram.Click += new System.EventHandler (this.btnNewProgram_Click);
			this.btnDelProgram.Click += new System.EventHandler (this.btnDelProgram_Click);
			this.Load += new System.EventHandler (this.Page_Load);
			this.Init += new System.EventHandler (this.Page_Init);
			this.PreRender += new System.EventHandler (this.Page_PreRender);
		}

		/// <summary>
		/// Decides whether the dropdown, buttons and child controls are editable and whether
		/// programs come from the edited copies or straight from the store.
		/// </summary>
		private bool HaveWritePermission
		{
			get{ return ((SVPackageUI)this.Page).HaveWritePermission; }
		}

		/// <summary>
		/// Doubles each backslash of the page's path, so C:\pkg\a.vsa becomes C:\\pkg\\a.vsa;
		/// CreatePrograms turns the pairs back into single backslashes with Replace(@"\\", "\\")
		/// before opening the layer.
		/// </summary>
		public string PackageLocation
		{
			get{ return ((SVPackageUI)this.Page).PackageLocation.Replace("\\","\\\\"); }
		}
		/// <summary>
		/// Same backslash doubling as PackageLocation, applied to the package directory.
		/// </summary>
		public string PackageDirectory
		{
			get{ return ((SVPackageUI)this.Page).PackageDirectory.Replace("\\","\\\\"); }
		}

		/// <summary>
		/// Reads and writes the table held by the page, so a value set here is what the page and
		/// other readers see.
		/// </summary>
		public DataTable PackageInstaller
		{
			get { return ((SVPackageUI)this.Page).PackageInstaller; }
			set { ((SVPackageUI)this.Page).PackageInstaller = value; }
		}

		#region - Handlers -

		/// <summary>
		/// Localizes button and label text; any exception is logged and swallowed so the control
		/// still renders.
		/// </summary>
		private void Page_Init ( object sender, System.EventArgs e )
		{
			try
			{
				m_resMgr = new Brareza.SV.Resources.ResourceManagerEx(typeof(pkgPrograms));
				btnDelProgram.Text = m_resMgr.GetString("Delete");
				btnNewProgram.Text = m_resMgr.GetString("New");
				lblProgram.Text = m_resMgr.GetString("lblProgram");
				lblEnvironment.Text = m_resMgr.GetString("lblEnvironment");
				lblExecution.Text = m_resMgr.GetString("lblExecution");

				// The dropdown's access key is taken from the localized label text, so it follows
				// the language of the resources.
				ddPrograms.AccessKey = Common.UIUtilities.GetAccessKey(lblProgram.Text);
				btnDelProgram.ToolTip = m_resMgr.GetString("btnDelProgramTT");
				btnNewProgram.ToolTip = m_resMgr.GetString("NewProgram");

				((ctrlNameDescription)ctrlNameDescriptions).HideRequiredFieldStar = false;
			}
			catch ( Exception ex ) 
			{
				EventLog.ReportError(ex.Message + ex.StackTrace, "pkprogram:pageinit");
			}
		}

		/// <summary>
		/// Runs in a fixed order each request: put child controls in edit mode, sync the dropdown
		/// text on postback, restore state from ViewState, do first-load setup, regenerate programs
		/// on postback, then rebuild the current import command line.
		/// </summary>
		private void Page_Load ( object sender, System.EventArgs e )
		{
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).PackageUIMode = UIMode.Edit;
			((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).PackageUIMode = UIMode.Edit;
			// The purging option control is found by searching the parent's first child control;
			// if that layout changes FindControl returns null and the next line throws.
			ctrlPackageSourceLocationPurgingOption purgingOption = (ctrlPackageSourceLocationPurgingOption)this.Parent.Controls[0].FindControl("ctrlPackageSourceLocationPurgingOption");
			purgingOption.PackageUIMode = UIMode.Edit;
			((ctrlNameDescription)ctrlNameDescriptions).PageUIMode = UIMode.Edit;
			
			// On postback the selected entry shows the name typed in the name box, so a rename
			// appears in the list before any save; with an empty list or blank name SetupDDLBs
			// adds the placeholder entry instead.
			if(IsPostBack)
			{	
				if(ddPrograms.Items.Count != 0 && ((ctrlNameDescription)ctrlNameDescriptions).Name.Trim() != String.Empty)
				{	
					ddPrograms.SelectedItem.Text = (((ctrlNameDescription)ctrlNameDescriptions).Name).Trim();
				}
				else
				{
					SetupDDLBs();
				}
			}

			// Errors anywhere in this block are shown on the page with the errProgramsTab prefix
			// instead of ending the request.
			try
			{
				// The package is taken fresh from the page on each request; only the editing state
				// below comes from ViewState.
				m_packageItem = ((SVPackageUI) this.Page).Package;
				hidPkgGuid.Value = ( (Item)m_packageItem ).Guid.ToString().ToLower(); 
				// On the first request the key is absent and the ?? falls back to Guid.Empty.
				m_currentProgramGuid = (Guid)(ViewState["CurrentProgramGuid"] ?? Guid.Empty);
				// These may be null: ViewState has no entry for them on the first request or
				// whenever PrepareForEdit never ran.
				m_editedPrograms = (ProgramItemCollection)ViewState["EditedPrograms"];
				m_deletedProgramGuids = (GuidCollection)ViewState["DeletedProgramGuids"];
				m_programApplication = (HybridDictionary)ViewState["ProgramApplication"];
				m_programInstaller = (HybridDictionary)ViewState["ProgramInstaller"];
				// Unlike the entries above, these fall back to new empty dictionaries, so later
				// Contains and Remove calls need no null check.
				m_programSeleApp = (HybridDictionary)(ViewState["ProgramsApplications"]??(new HybridDictionary()));
				m_programSeleInst = (HybridDictionary)(ViewState["ProgramsInstaller"]??(new HybridDictionary()));
				m_InstallUninstall = (HybridDictionary)(ViewState["InstallUninstall"]??(new HybridDictionary()));
				m_dtPackageInstaller = PackageInstaller;
				// First request only: reset the selection dictionaries, then either build editable
				// copies (write permission) or show the stored programs read-only.
				if (!IsPostBack ) 
				{							
					SetupDDLBs();
					PrepareForApplicationInstallerInfo();
					if ( HaveWritePermission ) PrepareForEdit();
					else if ( m_packageItem != null) LoadPackage( false );
					// A programGuid query parameter preselects that program; text that isn't a
					// guid raises an error that the outer catch shows, and a guid not in the list
					// is ignored.
					if ( Request.Params["programGuid"] != null ) 
					{
						Guid programGuid;
						try 
						{
							programGuid = new Guid( Request.Params["programGuid"] );
						}
						catch ( Exception ) 
						{
							throw new BrireRenException( "The programGuid parameter is not a valid guid" );
						}
						ListItem programItem = ddPrograms.Items.FindByValue( programGuid.ToString() );
						if ( programItem != null ) 
						{
							ddPrograms.SelectedIndex = ddPrograms.Items.IndexOf( programItem );
							// Passing "1" keeps the stored command line as it is, and the flag
							// below stops Page_Load from rewriting it further down.
							LoadProgram(new Guid( ddPrograms.SelectedValue ), "1");
							prgDisplayCount = "1";
						}
					}
				}
				// Set by lbtnPkgApplication_Click; while ViewState holds "Application", each
				// request registers the client call lbtnPkgApplicationClick again.
				if(ViewState["ProgramSelect"] != null && ViewState["ProgramSelect"].ToString() == "Application" &&
					ViewState["ProgramSelect"].ToString() != "")
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("<script language = 'javascript'>lbtnPkgApplicationClick()</script>");
					Page.RegisterStartupScript("SetFocusFortbCommandLine",sb.ToString());
				}
				// Hidden fields give client script the current program guid, the package guid and
				// the source type.
				hidPrgGuid.Value = m_currentProgramGuid.ToString().ToLower();
				tbSourceType.Value = ((SVPackageUI)this.Page).PackageSourceType.ToString();
			}
			catch ( Exception ex ) 
			{
				((SVPackageUI) this.Page).SetMessage(m_resMgr.GetString("errProgramsTab") + ex.Message, false);
			}
			// CreatePrograms needs the package and edited programs restored above, so it runs
			// after that block and only on postbacks.
			if(IsPostBack)
			{
				CreatePrograms();
			}
			// The command line is read from the child's tbCommandLine text box, so it holds what
			// was posted or just loaded.
			string strCmdLen = ((TextBox)((System.Web.UI.Control)this.ctrlProgramExecutionProperty).FindControl("tbCommandLine")).Text;
			strCmdLen = strCmdLen.ToLower();
			// Rebuilds an import command so its path follows the current download choice. Example:
			// svscmd.exe {g} import -path "c:\x\old.vsa" "activate", with no alternate download
			// and SVFileName new.vsa, becomes SVSCMD.exe g IMPORT -PATH
			// "$Brareza_Agent_Cache_Path$\{p}\Cache\new.vsa" "activate", with p the package guid;
			// the tail stays lowercase because the whole text was lowercased.
			if(strCmdLen.IndexOf("import") != -1 && prgDisplayCount != "1")
			{
				string delimStr = " ";
				char[] delimited = delimStr.ToCharArray();
				string[] spValue = strCmdLen.ToString().Split(delimited);
				string m_strGUID = "";
				// Takes the first space-separated token that parses as a guid, written without
				// braces; the last token is not tried, and m_strGUID stays empty if none parses.
				for(int iTemp=0;iTemp<spValue.Length-1;iTemp++){
					try
					{
						m_strGUID = new Guid(spValue[iTemp]).ToString();
					}
					catch( Exception ex2)
					{
						string strEx0 = ex2.Message;
						continue;
					}
					break;
				}
				string pkgCmd = strCmdLen;
				StringBuilder sbCmd = new StringBuilder();
				// The ".exe" suffix is kept only when the old command had it.
				if(strCmdLen.ToLower().IndexOf("svscmd.exe") != -1)
				{
					sbCmd.Append("SVSCMD.exe " + m_strGUID);
				}
				else
				{
					sbCmd.Append("SVSCMD " + m_strGUID);
				}
				sbCmd.Append(" IMPORT -PATH \"");
				// The alternate download controls are looked up in the parent's third child
				// control (Controls[2]).
				if(((CheckBox)(this.Parent.Controls[2].FindControl("cbAlternateDownload"))).Checked)
				{
					// An empty alternate path falls back to the package's DestinationOnClient;
					// otherwise the typed path gets a trailing backslash unless it already ends in
					// \ or /.
					if(((TextBox)(this.Parent.Controls[2].FindControl("tbAlternateDownload"))).Text.Trim() == "")
					{
						sbCmd.Append(((SVPackage)m_packageItem).DestinationOnClient);
					}
					else
					{
						string strTemp = ((TextBox)(this.Parent.Controls[2].FindControl("tbAlternateDownload"))).Text.Trim();
						if(((strTemp.Trim().Substring(strTemp.Length-1)) == "\\") || ((strTemp.Trim().Substring(strTemp.Length-1)) == "/"))
						{
							sbCmd.Append(strTemp);
						}
						else
						{
							sbCmd.Append(strTemp+"\\");
						}
					}
				}
				else
				{
					// ToString("B") writes the package guid inside braces, giving a path ending in
					// \{guid}\Cache\.
					sbCmd.Append("$Brareza_Agent_Cache_Path$\\" + m_packageItem.Guid.ToString("B") + "\\Cache\\");
				}
				// Nothing is written back when the package has no file name, so the form keeps the
				// command as posted.
				if(m_packageItem.SVFileName != null && !m_packageItem.SVFileName.Equals(""))
				{
					sbCmd.Append(m_packageItem.SVFileName.Trim());
			
					// Everything after the last ".vsa" of the old command, such as a closing quote
					// plus extra arguments, is carried over; without an extension only a closing
					// quote is added.
					int index = pkgCmd.ToUpper().LastIndexOf(".VSA");
					if(index != -1)
						sbCmd.Append(pkgCmd.Substring(index + 4));
					else
						sbCmd.Append("\"");
					//set Commandline
					((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandLine = sbCmd.ToString();
				}
			}

		}

		/// <summary>
		/// UpdateUI runs here, after all event handlers, so enabled and visible states reflect
		/// their changes; the script block exposes the command line box's client id as
		/// sCommandlineClientID.
		/// </summary>
		private void Page_PreRender ( object sender, System.EventArgs e )
		{
			UpdateUI();
			// Set the ClientEventHandler -----
			((ctrlNameDescription)ctrlNameDescriptions).SetClientEventHandler();
			Page.RegisterClientScriptBlock("DefineVar", string.Format(@"<script>var sCommandlineClientID = '{0}';</script>",((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandlineClientID)); 
		}

		private void ctrlProgramExecutionProperty_CmdLineButtonClick()
		{
			string installerGuid = "Installer" + m_currentProgramGuid.ToString().ToLower();
			string installerName = "InstallerName" + m_currentProgramGuid.ToString().ToLower();

			Session["dtPkgApp"] = m_dtPackageInstaller;

			// Registers a startup script that calls btnCmdLine_onClick when the page loads in the
			// browser.
			Page.RegisterStartupScript("CmdHelp", "<Script language = 'javascript'>btnCmdLine_onClick();</script>");

		}

		#endregion

		/// <summary>
		/// Applies write permission to the controls; child controls are also made read-only and the
		/// details panel hidden when no real program is chosen (no selection or a Guid.Empty
		/// entry).
		/// </summary>
		private void UpdateUI ()
		{
			bool bHaveWritePerm = HaveWritePermission;
			ddPrograms.Enabled = bHaveWritePerm;
			((ctrlNameDescription)ctrlNameDescriptions).UpdateUI( bHaveWritePerm );
			((ctrlNameDescription)ctrlNameDescriptions).ShowPriority = false;
			
			if(ddPrograms.Items.Count == 1 && ddPrograms.Items.FindByText(m_resMgr.GetString("mnuNoPrograms")) != null)
			{
				btnDelProgram.Enabled = !bHaveWritePerm;
			}
			else
			{
				btnDelProgram.Enabled = bHaveWritePerm;
			}
			
			btnNewProgram.Enabled = bHaveWritePerm;

			// From here bHaveWritePerm means "may edit the selected program", which is false for
			// the placeholder entry.
			if(ddPrograms.SelectedItem == null || ddPrograms.SelectedItem.Value == Guid.Empty.ToString())
			{
				bHaveWritePerm = false;
			}
			
			((ctrlAfterRunOptions)ctrlAfterRunOption).UpdateUI( bHaveWritePerm );
			((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).UpdateUI( bHaveWritePerm );
			if(ddPrograms.SelectedItem == null || ddPrograms.SelectedItem.Value == Guid.Empty.ToString())
			{
				pnlControls.Visible = false;
			}
			else
			{
				pnlControls.Visible = true;
			}
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).UpdateUI(bHaveWritePerm);
		}

		//this function takes control values of the ctrlrogram & sets to the m_package object with given guid.

		public void SetPackage( ref SVPackage pkgItem ) 
		{	
			// Validates the form and stores it into the current edited program first, so edits not
			// yet moved by a selection change are included; only then are programs saved and
			// linked to pkgItem.
			CheckMandatory();
			
			SetProgram();
			
			GuidCollection Guids = new GuidCollection();
			// The program references are cleared so the package ends up linked to exactly the
			// programs in m_editedPrograms.
			pkgItem.References[PackageItem.ProgramReferenceHint].Clear();

			//Moving the programs from edited Programs to Package
			foreach ( ProgramItem program in m_editedPrograms.Values ) 
			{
				// Programs already in the store are saved; new ones are created under the product
				// guid.
				if(program.IsCreated)
					program.Save();
				else
					program.Create(Brareza.SV.Constants.Guids.Product);

				pkgItem.AddProgramGuid( program.Guid);
				Guids.Add(program.Guid );
			}

			DatabaseContext context = DatabaseContext.GetContext();
			try 
			{	//marks the programs that are no longer in the package as not latest
				// Builds one batch: a temp table with one insert per kept program, then an update
				// setting _Latest to -1 on this package's latest rows whose ProgramId isn't in it.
				// With two programs the inserts use @ProgramId0 and @ProgramId1; with none the
				// temp table stays empty and every latest row of the package is marked.
				StringBuilder cmd = new StringBuilder();
				cmd.Append("Create Table #programsOfAPackage ( ProgramId nvarchar( 50 ) )");
				int paramIndex = 0;
				foreach ( Guid guid in Guids)
				{
					cmd.Append(string.Format("insert into #programsOfAPackage values (@ProgramId{0})", paramIndex) );
					paramIndex++;
				}

				cmd.Append(@"
						update SWDProgram SET _Latest = -1
						where PackageId = @PackageId
						and ProgramId not in (select * from #programsOfAPackage)
						and _Latest = 1

						drop table #programsOfAPackage
					");
				IDbCommand deleteProgramsCommand = context.CreateCommand( cmd.ToString());

				// Parameters are added with the same running index as the inserts, so @ProgramId n
				// carries the n-th guid of Guids.
				context.AddParameter( deleteProgramsCommand, "@PackageId", DbType.Guid ).Value = pkgItem.Guid;
				paramIndex = 0;
				foreach ( Guid guid in Guids)
				{
					// ProgramId is compared as text in the lowercase braced form; matching the
					// stored rows depends on this format.
					context.AddParameter( deleteProgramsCommand, "@ProgramId" + paramIndex, DbType.String ).Value = guid.ToString("B").ToLower();
					paramIndex++;
				}
				deleteProgramsCommand.ExecuteNonQuery();
			} finally 
			{
				// The context is disposed even when the command fails; the exception still reaches
				// the caller.
				if(context != null)
					context.Dispose();
			}

			//Sorting the program in programs dropdown list
			string[] sName = new string[ddPrograms.Items.Count];
			// Sorts the dropdown entries by name; Array.Sort(keys, items) moves each value with
			// its name, so [b:g1, a:g2] becomes [a:g2, b:g1].
			string[] sValue = new string[ddPrograms.Items.Count];
			// The selected value is kept so the same program can be reselected after the entries
			// are rewritten in the new order.
			string strSelIndex = ddPrograms.SelectedValue;
			
			int i = 0;
			foreach(ListItem ddListSrt in ddPrograms.Items)
			{
				sValue[i] = ddListSrt.Value;
				sName[i] = ddListSrt.Text;
				i = i + 1;
			}
				
			Array.Sort(sName,sValue);

			for(i=0;i<ddPrograms.Items.Count;i++)
			{
				ddPrograms.Items[i].Text = sName[i];
				ddPrograms.Items[i].Value = sValue[i];
			}
			ddPrograms.SelectedIndex = ddPrograms.Items.IndexOf(ddPrograms.Items.FindByValue(strSelIndex));
		}

		/// <summary>
		/// Validation runs only for a real program; with the Guid.Empty placeholder selected the
		/// child checks are skipped.
		/// </summary>
		private void CheckMandatory()
		{
			//Preform Validation
			if(ddPrograms.SelectedItem != null && ddPrograms.SelectedItem.Value != Guid.Empty.ToString())
			{
				((ctrlNameDescription)ctrlNameDescriptions).CheckMandatory();

				((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).validate();
				
				((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).validate();
				
				((ctrlAfterRunOptions)ctrlAfterRunOption).CheckMandatory();
			}
		}

		/// <summary>
		/// Copies form values into the edited copy of the current program and records its
		/// per-program session data; if the current guid isn't in m_editedPrograms nothing is
		/// copied, but the other programs' import commands are still refreshed.
		/// </summary>
		private void SetProgram()
		{
			ProgramItem program = m_editedPrograms[m_currentProgramGuid];

			if ( program != null ) 
			{	//Get name descriptions
				program.Name = ((ctrlNameDescription)ctrlNameDescriptions).Name.Trim();
				program.Description = ((ctrlNameDescription)ctrlNameDescriptions).Description.Trim();

				//get ExecutionProperty
				program.CommandLine = ((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandLine;

				// A non-numeric disk space leaves the previous Size unchanged, while a non-numeric
				// run time resets Duration to 0.
				if(StringUtils.IsNumeric(((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).EstDiskSpace))
	 				program.Size = Int32.Parse(((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).EstDiskSpace);

				if(StringUtils.IsNumeric(((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).EstRunTime))
					program.Duration = Int32.Parse(((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).EstRunTime);
				else 
					program.Duration = 0;
		
				// A blank or non-numeric terminate-after value becomes 360.
				if(((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).TerminateAfter.Trim() != string.Empty)
				{
					if(StringUtils.IsNumeric(((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).TerminateAfter.Trim()))
					{
						program.TerminateAfter = Int32.Parse(((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).TerminateAfter);
					}
					else
					{
						program.TerminateAfter = 360;
					}
				}
				else
				{
					program.TerminateAfter = 360;
				}

				//get AfterRun
				program.ActionAfterRun = (Brareza.NS.StandardItems.SoftwareDelivery.ActionAfterRun) int.Parse( ((ctrlAfterRunOptions)ctrlAfterRunOption).AfterRunningValue );
				// With no after-run action the restart settings are cleared; otherwise a
				// non-numeric deferral keeps the previous value.
				if( ActionAfterRun.NoAction == program.ActionAfterRun ) 
				{
					program.ForceRestart = false;
					program.MaximumRestartDeferal = 0;
				}
				else
				{
					program.ForceRestart = ((ctrlAfterRunOptions)ctrlAfterRunOption).ForceQuit;

					if (StringUtils.IsNumeric(((ctrlAfterRunOptions)ctrlAfterRunOption).MaxRestartDeferral) )
						program.MaximumRestartDeferal = Int32.Parse(((ctrlAfterRunOptions)ctrlAfterRunOption).MaxRestartDeferral);
				}
				
				//get environment
				program.StartWindow = (Brareza.NS.StandardItems.SoftwareDelivery.StartWindow) int.Parse(((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).StartingWindow);
				program.ExecutionContext = (Brareza.NS.StandardItems.SoftwareDelivery.ExecutionContext) int.Parse(((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).RunWithRights);
				// Account fields are kept only for the specified-account context; any other
				// context clears all three.
				if(Brareza.NS.StandardItems.SoftwareDelivery.ExecutionContext.SpecifiedAccount !=  program.ExecutionContext)
				{
					program.UserDomain = "";
					program.UserName =  "";
					program.UserPassword = "";
				}
				else
				{
					program.UserDomain = ((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).UserDomain;
					program.UserName = ((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.User ;
			
					// The password is encrypted only when the box reports a change, so an
					// untouched form keeps the already encrypted value.
					if(((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.PasswordChanged) {
						CEUTILITYLib.IUtilities util = new CEUTILITYLib.UtilitiesClass();
						program.UserPassword = util.Encrypt(((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.Password, S_ERROR_GUID);
					}
				}

				program.ProgramCanRun = (Brareza.NS.StandardItems.SoftwareDelivery.RunRestriction) int.Parse(((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ProgramCanRun);
				
				// Written back under its own guid so the dictionary entry refers to the updated
				// object.
				m_editedPrograms[program.Guid] = program;

				//Added the selected Application Dictionary.
				string applicationDict = "PrgApplications" + program.Guid.ToString().ToLower();
				// Each per-program entry is removed and added again so it reflects the current
				// session; with no session value an empty table named dtEmpty is stored.
				if(m_programApplication.Contains(program.Guid))
					m_programApplication.Remove(program.Guid);
				if(Session[applicationDict] != null && Session[applicationDict].ToString() != string.Empty)
					m_programApplication.Add(program.Guid,(DataTable)Session[applicationDict]);
				else
					m_programApplication.Add(program.Guid,new DataTable("dtEmpty"));

				//Add the Program Installer to the Dictionary
				string installerGuid = "Installer" + program.Guid.ToString().ToLower();
				if(m_programInstaller.Contains(program.Guid))
					m_programInstaller.Remove(program.Guid);
				// Installer text comes from Session["Installer" + guid]; with none the entry is
				// stored as null.
				if(Session[installerGuid] != null && Session[installerGuid].ToString() != "")
				{
					m_programInstaller.Add(program.Guid,Session[installerGuid].ToString());
				}
				else
					m_programInstaller.Add(program.Guid,null);

				//Add the Install UnInstall Methods to the Member variable
				string installUninstallMethods;
				installUninstallMethods = "InstallUnInstall" + program.Guid.ToString().ToLower();
				if(m_InstallUninstall.Contains(program.Guid))
					m_InstallUninstall.Remove(program.Guid);
				// An entry is stored even without a session value, in that case as null.
				if(Session[installUninstallMethods] != null)
				{
					m_InstallUninstall.Add(program.Guid,Session[installUninstallMethods].ToString());
				}
				else
				{
					m_InstallUninstall.Add(program.Guid,null);
				}


				// The selection entries for this program are dropped once its data has been
				// recorded.
				if(m_programSeleApp.Contains(program.Guid))
					m_programSeleApp.Remove(program.Guid);
				if(m_programSeleInst.Contains(program.Guid))
					m_programSeleInst.Remove(program.Guid);
			}

			// Runs even when no program was copied, updating the import commands of all other
			// listed programs.
			ChangeCommandLineForImport();
		}

		#region - Syncing SVAPP with packages in other Programs -

		/// <summary>
		/// Rewrites the import path of every listed program except the selected one, so each
		/// follows the current download location and package file name. Example: SVSCMD.exe g
		/// import -path "c:\old\a.vsa" -x becomes SVSCMD.exe g IMPORT -PATH "&lt;path&gt;new.vsa"
		/// -x, keeping the original case outside the path.
		/// </summary>
		public void ChangeCommandLineForImport()
		{
			for(int i=0;i < ddPrograms.Items.Count; i++)
			{	
				if(i != ddPrograms.SelectedIndex)
				{				
					// Each list value is used as a key into m_editedPrograms, so every listed
					// program needs an edited copy.
					ProgramItem program = m_editedPrograms[new Guid(ddPrograms.Items[i].Value)];
					if(program.CommandLine.ToLower().IndexOf("import") != -1 && m_packageItem.SVFileName != null)
					{
						string pkgCmd = program.CommandLine;
						StringBuilder sbCmd = new StringBuilder();
						// Keeps the text before the first "import", trimmed, and adds the keyword
						// back in upper case.
						sbCmd.Append(pkgCmd.Substring(0,(pkgCmd.ToLower().IndexOf("import"))).Trim());
						sbCmd.Append(" IMPORT -PATH \"");
						// Same path choice as in Page_Load: the alternate path with a trailing
						// separator, DestinationOnClient when it is empty, or the agent cache
						// folder.
						if(((CheckBox)(this.Parent.Controls[2].FindControl("cbAlternateDownload"))).Checked)
						{
							string strTemp = ((TextBox)(this.Parent.Controls[2].FindControl("tbAlternateDownload"))).Text.Trim();
							if(strTemp.Trim() != "")
							{
								if(((strTemp.Trim().Substring(strTemp.Length-1)) != "\\") && ((strTemp.Trim().Substring(strTemp.Length-1)) != "/"))
								{
									strTemp = strTemp + "\\";
								}
								sbCmd.Append(strTemp);
							}
							else
							{
								sbCmd.Append(((PackageItem)m_packageItem).DestinationOnClient);
							}
						}
						else
						{
							sbCmd.Append("$Brareza_Agent_Cache_Path$\\" + m_packageItem.Guid.ToString("B") + "\\Cache\\");
						}
					
						sbCmd.Append(m_packageItem.SVFileName.Trim());
					
						// The +4 steps past the four characters of ".VSA", keeping the rest of the
						// old command.
						int index = pkgCmd.ToUpper().LastIndexOf(".VSA") + 4;
						sbCmd.Append(pkgCmd.Substring(index));
						//set Commandline
						program.CommandLine = sbCmd.ToString();
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Empties the selection dictionaries and stores them in ViewState; since ViewState is
		/// serialized at the end of the request, later changes to these objects in the same request
		/// are saved too.
		/// </summary>
		private void PrepareForApplicationInstallerInfo()
		{
			if(m_programSeleApp == null)
				m_programSeleApp = new HybridDictionary();
			if(m_programSeleInst == null)
				m_programSeleInst = new HybridDictionary();
			
			m_programSeleApp.Clear();
			m_programSeleInst.Clear();
			//Save MemberVariables on ViewState
			ViewState["ProgramsApplications"] = m_programSeleApp;
			ViewState["ProgramsInstaller"] = m_programSeleInst;
		}
		/// <summary>
		/// Creates or clears all editing state, registers the objects in ViewState, then
		/// LoadPackage(true) fills m_editedPrograms from the store; Page_Load calls it only on the
		/// first request with write permission.
		/// </summary>
		public void PrepareForEdit()
		{
			if( m_editedPrograms == null ) 
				m_editedPrograms = new ProgramItemCollection();

			if( m_deletedProgramGuids == null ) 
				m_deletedProgramGuids = new GuidCollection();
			
			if(m_programApplication == null)
				m_programApplication = new HybridDictionary();

			if(m_programInstaller == null)
				m_programInstaller = new HybridDictionary();

			if(m_InstallUninstall == null)
				m_InstallUninstall = new HybridDictionary();

			m_editedPrograms.Clear();
			m_deletedProgramGuids.Clear();
			m_programApplication.Clear();
			m_programInstaller.Clear();
			m_InstallUninstall.Clear();

			//Save MemberVariables on ViewState
			ViewState["EditedPrograms"] = m_editedPrograms;
			ViewState["DeletedProgramGuids"] = m_deletedProgramGuids;
			ViewState["ProgramApplication"] = m_programApplication;
			ViewState["ProgramInstaller"] = m_programInstaller;
			ViewState["InstallUninstall"] = m_InstallUninstall;
			LoadPackage( true  );
		}

		/// <summary>
		/// Blanks name and description and resets each child control to its defaults, used when no
		/// program is left to show.
		/// </summary>
		public void SetFieldDefaults(){
			((ctrlAfterRunOptions)ctrlAfterRunOption).ForceQuit = false;
			((ctrlNameDescription)this.ctrlNameDescriptions).Description = "";
			((ctrlNameDescription)this.ctrlNameDescriptions).Name = "";
			((ctrlAfterRunOptions)ctrlAfterRunOption).SetFieldDefaults();
			((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).SetDefaults();
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).SetDefaults();
		}
		/// <summary>
		/// With no program guids the list gets a single "&lt;&lt;NoProgramsDefined&gt;&gt;" entry
		/// whose value is Guid.Empty, which the rest of the control treats as "no program".
		/// </summary>
		public void LoadPackage( bool bPrepareForEdit ) 
		{
			ddPrograms.Items.Clear();

			if ( m_packageItem.GetProgramGuids().Count <= 0 ) 
			{
				ddPrograms.Items.Add( new ListItem( "<<" + m_resMgr.GetString("NoProgramsDefined") + ">>", Guid.Empty.ToString()) );
				btnDelProgram.Enabled = false;

				SetFieldDefaults();
			}
			else 
			{
				LoadPrograms( bPrepareForEdit );
			}
		}

		/// <summary>
		/// Fills the dropdown sorted by name and loads the first entry; with bPrepareForEdit each
		/// fetched program missing from m_editedPrograms is added, so later edits go to these
		/// copies.
		/// </summary>
		private void LoadPrograms( bool bPrepareForEdit )
		{
			ItemCollection programItems = Brareza.NS.ItemManagement.Item.GetItems( m_packageItem.GetProgramGuids() );
			string[] names = new string[programItems.Count];
			Guid[] guids = new Guid[programItems.Count];

			for ( int i = 0 ; i < programItems.Count ; ++i ) 
			{
				IItem iItem = (IItem)programItems[i];
				if ( iItem is ProgramItem ) 
				{
					if ( bPrepareForEdit && !m_editedPrograms.Contains( ((ProgramItem)iItem).Guid ) )
						m_editedPrograms.Add( iItem as ProgramItem);
				
					// A program with a blank name gets a generated name; one whose guid is
					// Guid.Empty keeps a null name slot and is dropped below.
					if ( iItem.Name.Trim().Length <= 0 ) 
					{
						//Default names for nameless programs (except for the default program) -----
						if ( iItem.Guid.Equals(System.Guid.Empty) )
							continue; //Skip over the default program.
						
						iItem.Name = String.Format("Unnamed Program (Guid: {0})", iItem.Guid.ToString());
					}

					names[i] = iItem.Name;
					guids[i] = iItem.Guid;
				}
				else
					guids[i] = Guid.Empty;
			}

			// Sorting names with guids as items keeps each pair together; slots left at
			// Guid.Empty, from non-program items or the default program, are skipped when the list
			// is rebuilt.
			Array.Sort( names, guids );

			ddPrograms.Items.Clear();
			for ( int i = 0 ; i < guids.Length ; i++ ) 
			{
				if (!guids[i].Equals(Guid.Empty))
					ddPrograms.Items.Add( new ListItem( names[i], guids[i].ToString() ) );
			}

			// Stored again so ViewState holds the filled collection.
			if(bPrepareForEdit) 
				ViewState["EditedPrograms"] = m_editedPrograms;

			if ( ddPrograms.Items.Count > 0 ) 
			{
				if(ddPrograms.Items.FindByText(m_resMgr.GetString("mnuNoPrograms")) == null)
				{
					btnDelProgram.Enabled = true;
				}
				else
				{
					btnDelProgram.Enabled = false;
				}
					
				// After a fresh fill the dropdown's SelectedItem is its first entry, so the
				// alphabetically first program is shown.
				LoadProgram( new Guid( ddPrograms.SelectedItem.Value ), "");
			}
		}

		/// <summary>
		/// Shows a program in the child controls. strSVGuid "" and "1" show its command line and
		/// any other value blanks it; for values other than "1" an import command is then rebuilt
		/// for the current download path and file name and stored into both the box and the
		/// program.
		/// </summary>
		public void LoadProgramScreen( ProgramItem program, string strSVGuid ) 
		{
			((ctrlAfterRunOptions)ctrlAfterRunOption).ForceQuit = program.ForceRestart;
			((ctrlAfterRunOptions)ctrlAfterRunOption).MaxRestartDeferral =
				program.ActionAfterRun != Brareza.NS.StandardItems.SoftwareDelivery.ActionAfterRun.NoAction ? "" + program.MaximumRestartDeferal : "0";

			((ctrlAfterRunOptions)ctrlAfterRunOption).LoadProgramScreen( program );			
			
			if(strSVGuid == "")
			{
				((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandLine = program.CommandLine;
			}
			else if(strSVGuid == "1")
			{
				((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandLine = program.CommandLine;
			}
			else
			{
				((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandLine = "";
			}
			
			string strCmdLen = ((TextBox)((System.Web.UI.Control)this.ctrlProgramExecutionProperty).FindControl("tbCommandLine")).Text;
			// The program takes back the box's value, so for a strSVGuid other than "" or "1" its
			// command line is cleared too and no rebuild follows.
			program.CommandLine = ((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandLine;
			//strSVGuid="1" , this is for select the package from a different folder ,
			//if you select another folder contains the same package the commandline will be applied to the current program.
			//To overcome this we need to check the strSVGuid parameter .
			if(strSVGuid != "1" && program.CommandLine.ToLower().IndexOf("import") != -1 && m_packageItem.SVFileName != null)
			{
				string pkgCmd = program.CommandLine;
				StringBuilder sbCmd = new StringBuilder();
				sbCmd.Append(pkgCmd.Substring(0,(pkgCmd.ToLower().IndexOf("import"))).Trim());
				sbCmd.Append(" IMPORT -PATH \"");
				if(((CheckBox)(this.Parent.Controls[2].FindControl("cbAlternateDownload"))).Checked)
				{
					string strTemp = ((TextBox)(this.Parent.Controls[2].FindControl("tbAlternateDownload"))).Text.Trim();
					if(strTemp.Trim() != "")
					{
						if(((strTemp.Trim().Substring(strTemp.Length-1)) != "\\") && ((strTemp.Trim().Substring(strTemp.Length-1)) != "/"))
						{
							strTemp = strTemp + "\\";
						}
						sbCmd.Append(strTemp);
					}
					else
					{
						sbCmd.Append(((PackageItem)m_packageItem).DestinationOnClient);
					}
				}
				else
				{
					sbCmd.Append("$Brareza_Agent_Cache_Path$\\" + m_packageItem.Guid.ToString("B") + "\\Cache\\");
				}
				
				sbCmd.Append(m_packageItem.SVFileName.Trim());
				
				int index = pkgCmd.ToUpper().LastIndexOf(".VSA") + 4;
				sbCmd.Append(pkgCmd.Substring(index));
				//set Commandline
				((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).CommandLine = sbCmd.ToString();
				program.CommandLine = sbCmd.ToString();
			}
			((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).EstDiskSpace = "" + program.Size;
			((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).EstRunTime =  program.Duration  > 0 ? "" + program.Duration  : "";

			((ctrlProgramExecutionProperty)this.ctrlProgramExecutionProperty).TerminateAfter = program.TerminateAfter > 0 ? "" + program.TerminateAfter : "";

			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).StartingWindow = "" + ((int) program.StartWindow);
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).RunWithRights = "" + ((int) program.ExecutionContext);
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ProgramCanRun = "" + ((int) program.ProgramCanRun);
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).UserDomain = program.UserDomain;
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.User = program.UserName;
			// Stored passwords are decrypted with the same key used by SetProgram; the confirm box
			// gets the same text so both boxes match.
			if(program.UserPassword.Length > 0)
			{
				CEUTILITYLib.IUtilities util = new CEUTILITYLib.UtilitiesClass();
				((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.Password = util.Decrypt(program.UserPassword, S_ERROR_GUID);
			}
			else
			{
				((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.Password = "";
			}
			((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.ConfirmPassword = ((ctrlProgramExecutionEnvironment)this.ctrlProgramExecutionEnvironment).ctlUserPassword.Password;
		}

		/// <summary>
		/// Loads a program into the form: from m_editedPrograms with write permission (a miss means
		/// the edited state was lost, reported as errLoadViewState), otherwise straight from the
		/// store. It then sets the dropdown text, fills the child controls, records the guid in the
		/// field, hidden field and ViewState, and refreshes enabled states.
		/// </summary>
		public void LoadProgram( Guid programGuid, string strSVGuid) 
		{	
			ProgramItem program = null ;
			try
			{
				
				if ( HaveWritePermission ) 
				{
					program = m_editedPrograms[ programGuid ];
					if ( program == null ) 
					{
						throw new BrireRenException( m_resMgr.GetString("errLoadViewState") );
					}
					((ctrlNameDescription)this.ctrlNameDescriptions).Name = program.Name;
					((ctrlNameDescription)this.ctrlNameDescriptions).Description = program.Description;
				}
				else 
				{ 
					program = Brareza.NS.ItemManagement.Item.GetItem( programGuid ) as ProgramItem;
					if ( program == null ) 
					{
						throw new BrireRenException( m_resMgr.GetString("errLoadItemManager") );
					}
					((ctrlNameDescription)this.ctrlNameDescriptions).Name = program.Name;
					((ctrlNameDescription)this.ctrlNameDescriptions).Description = program.Description;
				}
				// The selected entry's text is taken from the name just loaded, which also
				// replaces a stale name in the list.
				ddPrograms.SelectedItem.Text = ((ctrlNameDescription)this.ctrlNameDescriptions).Name;
	
				LoadProgramScreen(program, strSVGuid);

				m_currentProgramGuid = program.Guid;
				hidPrgGuid.Value = m_currentProgramGuid.ToString();

				ViewState["CurrentProgramGuid"] = m_currentProgramGuid;

				UpdateUI();
			}
			catch(Exception ex) 
			{
				throw ex;
			}
		}

		/// <summary>
		/// An empty list gets the mnuNoPrograms placeholder with value Guid.Empty; otherwise the
		/// selected entry shows the typed name. The after-run control then fills its own lists.
		/// </summary>
		private void SetupDDLBs() 
		{
			bool bHaveWritePerm = HaveWritePermission;
			if(ddPrograms.Items.Count == 0) 
			{
				ddPrograms.Items.Add( new ListItem(m_resMgr.GetString("mnuNoPrograms"), Guid.Empty.ToString()) );
				btnDelProgram.Enabled = !bHaveWritePerm;
			}
			else
			{
				if(((ctrlNameDescription)this.ctrlNameDescriptions).Name.Trim() != string.Empty)
				{
					ddPrograms.SelectedItem.Text = (((ctrlNameDescription)this.ctrlNameDescriptions).Name).Trim();
				}
				btnDelProgram.Enabled = bHaveWritePerm;
			}

			btnNewProgram.Enabled = bHaveWritePerm;
				
			((ctrlAfterRunOptions)ctrlAfterRunOption).SetupDDLBs();
		}

		/// <summary>
		/// The posted selection is already the new program, but m_currentProgramGuid still holds
		/// the previous one from ViewState, so the rename and SetProgram below write into the
		/// program being left before LoadProgram shows the new one.
		/// </summary>
		private void ddPrograms_SelectedIndexChanged ( object sender, System.EventArgs e )
		{
			try 
			{
				ListItem oldSelectedItem = ddPrograms.Items.FindByValue( m_currentProgramGuid.ToString() );
				if ( oldSelectedItem != null ) 
				{
					oldSelectedItem.Text = ((ctrlNameDescription)this.ctrlNameDescriptions).Name.Trim();
				}

				if(ddPrograms.SelectedIndex >= 0)
				{
					if (Guid.Empty != m_currentProgramGuid)
					{
						if(m_programSeleApp.Contains(m_currentProgramGuid))
							m_programSeleApp.Remove(m_currentProgramGuid);
						if(m_programSeleInst.Contains(m_currentProgramGuid))
							m_programSeleInst.Remove(m_currentProgramGuid);
				
					}	
					if(HaveWritePermission) 
					{
						// If validation or saving throws, the catch shows the message and the
						// newly selected program isn't loaded.
						CheckMandatory();	// Preform Input Validation
						SetProgram();
					}
					LoadProgram(new Guid(ddPrograms.SelectedItem.Value), "");
				}
			}
			catch(Exception ex)
			{
				((SVPackageUI) this.Page).SetMessage(ex.Message,false);
			}
		}

		/// <summary>
		/// A program still used by tasks isn't deleted and the errProgramTaskError message is added
		/// only if not already listed. Otherwise it leaves m_editedPrograms, so SetPackage marks it
		/// not latest since it is no longer among the saved guids.
		/// </summary>
		private void btnDelProgram_Click ( object sender, System.EventArgs e ) 
		{
			int usageCount = Brareza.SV.Utilities.Utilities.GetTaskCountForProgram(new Guid(ddPrograms.SelectedItem.Value));
			if (usageCount == 0) 
			{
				m_deletedProgramGuids.Add( new Guid( ddPrograms.SelectedItem.Value ) );
				m_editedPrograms.Remove( new Guid( ddPrograms.SelectedItem.Value ) );
				// With other entries left the next selected one is loaded; the last program is
				// turned into the placeholder entry instead.
				if ( ddPrograms.Items.Count > 1 ) 
				{
					ddPrograms.Items.RemoveAt(ddPrograms.SelectedIndex);
					LoadProgram(new Guid( ddPrograms.SelectedItem.Value ), "");
				}
				else 
				{
					ddPrograms.SelectedItem.Text = "<<" + m_resMgr.GetString("NoProgramsDefined") + ">>";
					ddPrograms.SelectedItem.Value = Guid.Empty.ToString();
					SetFieldDefaults();
				}
			}
			else 
			{
				if ( !((SVPackageUI)this.Page).ErrorControl.ErrorsMessages.Contains(m_resMgr.GetString("errProgramTaskError")) ) 
				{
					((SVPackageUI) this.Page).SetMessage(m_resMgr.GetString("errProgramTaskError"), false);
				}
			}
		}

		/// <summary>
		/// Generates the standard SVSCMD programs from the package's layer file on postbacks. It
		/// reads the layer's guid and type, derives the package file name from the path, and only
		/// while m_editedPrograms is empty creates one program per action with a ready command
		/// line. Errors are logged and shown instead of thrown.
		/// </summary>
		private void CreatePrograms () 
		{
			try
			{
				//When the layer file has changed, reset the previously added programs
				if(m_packageItem.FSLFileChanged && ((SVPackageUI) this.Page).PackageSourceType != Brareza.NS.StandardItems.SoftwareDelivery.SourceType.PDMDistributed)
				{	
					m_editedPrograms.Clear();
					m_packageItem.ProgramGuids.Clear();
					ddPrograms.Items.Clear();
				}
				
				ctrlPackageSourceLocationPurgingOption collection = (ctrlPackageSourceLocationPurgingOption)this.Parent.Controls[0].FindControl("ctrlPackageSourceLocationPurgingOption");
				DropDownList ddlTemp = (DropDownList)((System.Web.UI.Control)collection).FindControl("ddPDM");

				// ddPDM index 3 is skipped while PackageDirectory is blank; indexes 1 and 2 read
				// the layer at PackageLocation and the others read PackageDirectory. Nothing
				// happens when both paths are empty.
				if(ddlTemp.SelectedIndex != 3 || PackageDirectory.Trim() != "")
				{
					if(PackageLocation == "" && PackageDirectory == "")
					{
						return;
					}
		
					collection.Validate();
		
					string m_strGUID = string.Empty;
					string m_strType = "";
					if(ddlTemp.SelectedIndex == 1 || ddlTemp.SelectedIndex == 2)
					{
						FileInfo file = new FileInfo(PackageLocation.Trim());
					
						// Files under 2147483648 bytes (2^31, 2 GiB) are read with the managed
						// Layer class; larger ones go through the FSL utility COM object.
						if(file.Length < 2147483648L )
						{
							// Replace turns the doubled backslashes of PackageLocation back into
							// single ones.
							Brareza.SV.Utilities.Layer m_svLayer = new Brareza.SV.Utilities.Layer(PackageLocation.Replace(@"\\","\\"));
							m_strGUID = m_svLayer.GUID.ToString("D");
							m_strType = m_svLayer.TYPE.ToString();
						}
						else
						{
							FSLUTILLib.FSLUtilityClass objFSLUtil = new FSLUTILLib.FSLUtilityClass();
							objFSLUtil.GetFSLGUID(PackageLocation.Replace(@"\\","\\"), ref m_strGUID);
							objFSLUtil.GetFSLType(PackageLocation.Replace(@"\\","\\"), ref m_strType);
						}
					}
					else
					{
						FileInfo file = new FileInfo(PackageDirectory.Trim());
						if(file.Length < 2147483648L )
						{
							Brareza.SV.Utilities.Layer m_svLayer = new Brareza.SV.Utilities.Layer(PackageDirectory.Replace(@"\\","\\"));
							m_strGUID = m_svLayer.GUID.ToString("D");
							m_strType = m_svLayer.TYPE.ToString();
						}
						else
						{
							FSLUTILLib.FSLUtilityClass objFSLUtil = new FSLUTILLib.FSLUtilityClass();
							objFSLUtil.GetFSLGUID(PackageDirectory.Replace(@"\\","\\"), ref m_strGUID);
							objFSLUtil.GetFSLType(PackageDirectory.Replace(@"\\","\\"), ref m_strType);
						}
					}

					// The guid is normalized to the "D" form without braces; a missing or
					// malformed guid resets the list to a NoProgramsDefined placeholder and raises
					// ErrorGuidNotFound, which the outer catch shows.
					Guid m_guidFSL = new Guid();
					try
					{
						m_guidFSL = new Guid(m_strGUID.Trim());
						m_strGUID = m_guidFSL.ToString("D");
					}
					catch(Exception ex)
					{
						m_editedPrograms.Clear();
						m_packageItem.ProgramGuids.Clear();
						ddPrograms.Items.Clear();
						ddPrograms.Items.Add( new ListItem( m_resMgr.GetString("NoProgramsDefined"), Guid.Empty.ToString()) );
						btnDelProgram.Enabled = false;	
						SetFieldDefaults();
						throw new Brareza.NS.Exceptions.BrireRenException(m_resMgr.GetString("ErrorGuidNotFound") , ex);
					}

					// Takes the text after the last \ or / as the package file name by reversing
					// the path, collecting characters up to the first separator and reversing
					// back; C:\\pkgs\\app.vsa gives app.vsa, and a path without separators is used
					// whole.
					char[] sReverse;
					if(ddlTemp.SelectedIndex == 3) { sReverse = PackageDirectory.Trim().ToCharArray(); } else { sReverse = PackageLocation.Trim().ToCharArray(); }
					Array.Reverse(sReverse);
				
					string sReversed2 = new String(sReverse);

					string sReversed = "";
					for(int iTemp = 0; iTemp < sReversed2.Length; ++iTemp){
						if((sReversed2.Substring(iTemp, 1).ToString() == "\\") || (sReversed2.Substring(iTemp, 1).ToString() == "/")) {
							break;
						}
						else{
							sReversed = sReversed + sReversed2.Substring(iTemp, 1).ToString();
						}
					}
					sReverse = sReversed.ToCharArray();

					Array.Reverse(sReverse);
					m_packageItem.SVFileName = new String(sReverse);
				
					// The Guid.Empty placeholder is removed before real programs are added.
					ddPrograms.Items.Remove(ddPrograms.Items.FindByValue(Guid.Empty.ToString()));
					HtmlInputHidden accessKey = (HtmlInputHidden)this.Parent.Controls[0].FindControl("ctrlPackageSourceLocationPurgingOption").FindControl("hidAccessKey");

					// Create the list of programs if it is already not being done.
					if( m_editedPrograms.Count <= 0 ) 
					{
						m_editedPrograms.Clear();
						m_packageItem.ProgramGuids.Clear();
						ddPrograms.Items.Clear();
						
						string[] NewProgs;
						// Layer type "2" gets 11 programs without the refresh variants; other
						// types get 15, and each array is filled exactly.
						if(m_strType.ToLower().Trim() == "2")
						{
							NewProgs = new string[11];
						}
						else
						{
							NewProgs = new string[15];
						}
						int i=0;
						NewProgs[i] = m_resMgr.GetString("SettingsActivate"); i++;
						NewProgs[i] = m_resMgr.GetString("SettingsDeactivate"); i++;
						if(m_strType.ToLower().Trim() != "2")
						{
							NewProgs[i] = m_resMgr.GetString("SettingsRefresh"); i++;
						}
						NewProgs[i] = m_resMgr.GetString("SettingsDelete"); i++;	
						NewProgs[i] = m_resMgr.GetString("SettingsImport"); i++;						
						if(m_strType.ToLower().Trim() != "2")
						{
							NewProgs[i] = m_resMgr.GetString("SettingsRefreshActivate"); i++;
						}
						NewProgs[i] = m_resMgr.GetString("SettingsImportActivate"); i++;	
						if(m_strType.ToLower().Trim() != "2")
						{
							NewProgs[i] = m_resMgr.GetString("SettingsDeactivateRefresh"); i++;
						}
						NewProgs[i] = m_resMgr.GetString("SettingsImportActiveOnStart"); i++;
						NewProgs[i] = m_resMgr.GetString("SettingsImportOnStart"); i++;
						NewProgs[i] = m_resMgr.GetString("SettingsActiveOnStart"); i++;
						NewProgs[i] = m_resMgr.GetString("SettingsDeactivateStart"); i++;
						NewProgs[i] = m_resMgr.GetString("SettingsDeactivateForce"); i++;
						NewProgs[i] = m_resMgr.GetString("SettingsDeleteForce"); i++;
						if(m_strType.ToLower().Trim() != "2")
						{
							NewProgs[i] = m_resMgr.GetString("SettingsRefreshForce");
						}
						//Reversing the array since the following logic chooses the last entry as the 
						//default program filled into the commandline. In the User Interface, the first
						//entry has to be the default.
						Array.Reverse(NewProgs);	
		
						// Each program starts with a normal window, the logged-in account,
						// RunRestriction.UserIsNotLoggedOn and non-interactive; its command line
						// is chosen by matching the localized name.
						foreach ( string NewProg in NewProgs )
						{ 
							ProgramItemEx program = Brareza.NS.ItemManagement.Item.CreateInstance( typeof(ProgramItemEx).GUID ) as ProgramItemEx;
							program.PackageGuid = ( (Brareza.NS.ItemManagement.Item)((SVPackageUI)this.Page).Package  ).Guid;
							program.Name = NewProg;
							((ctrlNameDescription)this.ctrlNameDescriptions).Name = NewProg;
							program.Description = "";
							((ctrlNameDescription)this.ctrlNameDescriptions).Description = "";
							program.StartWindow = StartWindow.Normal;
							program.ExecutionContext = ExecutionContext.LoggedInAccount;
							program.ProgramCanRun = RunRestriction.UserIsNotLoggedOn;
							program.IsInteractive = false;
							if(NewProg == m_resMgr.GetString("SettingsActivate"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Activate\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsDeactivate"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Deactivate\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsRefresh"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Reset\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsDelete"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Delete\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsImport"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_packageItem.Guid.ToString() + "}\\Cache" + "\\" + m_packageItem.SVFileName + "\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsRefreshActivate"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Reset\" \"Activate\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsImportActivate"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_packageItem.Guid.ToString() + "}\\Cache" + "\\" + m_packageItem.SVFileName + "\" \"Activate\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsDeactivateRefresh"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Reset\" \"Deactivate\"";
							}
							else if(NewProg == m_resMgr.GetString("SettingsImportOnStart"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_packageItem.Guid.ToString() + "}\\Cache" + "\\" + m_packageItem.SVFileName + "\" AUTOACTIVATE -Y";
							}
							else if(NewProg == m_resMgr.GetString("SettingsImportActiveOnStart"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "IMPORT -PATH \"$Brareza_Agent_Cache_Path$\\{" + m_packageItem.Guid.ToString() + "}\\Cache" + "\\" + m_packageItem.SVFileName + "\" \"Activate\" AUTOACTIVATE -Y";
							}
							else if(NewProg == m_resMgr.GetString("SettingsActiveOnStart"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "AUTOACTIVATE -Y";
							}
							else if(NewProg == m_resMgr.GetString("SettingsDeactivateStart"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "AUTOACTIVATE -N";
							}
							else if(NewProg == m_resMgr.GetString("SettingsDeactivateForce"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Deactivate\"" + " " + "-Force";
							}
							else if(NewProg == m_resMgr.GetString("SettingsDeleteForce"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Delete\"" + " " + "-Force" ;
							}
							else if(NewProg == m_resMgr.GetString("SettingsRefreshForce"))
							{
								program.CommandLine = "SVSCMD.exe " + m_strGUID + " " + "\"Reset\"" + " " + "-Force";
							}
				
							m_editedPrograms.Add( program );
				
							ddPrograms.Items.Add( new ListItem( program.Name, program.Guid.ToString() ) );
							hidPrgGuid.Value = program.Guid.ToString();
							ddPrograms.SelectedIndex = ddPrograms.Items.IndexOf(ddPrograms.Items.FindByValue(program.Guid.ToString()));
							// Each new program is selected and loaded as it is added, leaving
							// m_currentProgramGuid and the form on the last one added.
							LoadProgram( program.Guid, "");
						}
					}

					// Clearing the flag stops the next postback from discarding the generated
					// programs again.
					m_packageItem.FSLFileChanged = false;
				}
			}
			catch(Exception ex)
			{
				// Errors are logged and shown on the page, so a failed generation leaves the
				// request running.
				EventLog.ReportException(ex.Message,ex);
				((SVPackageUI) this.Page).SetMessage(ex.Message,false);
			}
		}


		/// <summary>
		/// Adds a program with default settings. The package source is validated first and the
		/// current real program is saved; if the placeholder is selected, that entry becomes the
		/// new program instead of a second one being added.
		/// </summary>
		private void btnNewProgram_Click ( object sender, System.EventArgs e ) 
		{
			try 
			{
				// DDL choice 'Settings' is selected, checking for the mandatory field
				ctrlPackageSourceLocationPurgingOption collection = (ctrlPackageSourceLocationPurgingOption)this.Parent.Controls[0].FindControl("ctrlPackageSourceLocationPurgingOption");
				collection.Validate();
				
				if(!Guid.Empty.Equals(new Guid(ddPrograms.SelectedValue)))
				{
					// Preform Input Validation
					CheckMandatory();
					// Save Controls to Object
					SetProgram();
				}

				// If it is a new program, should immediately be shown in the ddlist, preselected. Add one last item for it in the list.
				ProgramItemEx program = Brareza.NS.ItemManagement.Item.CreateInstance( typeof(ProgramItemEx).GUID ) as ProgramItemEx;
				program.PackageGuid = ((SVPackageUI) this.Page).Package.Guid;
				program.Name = m_resMgr.GetString("NewProgram");
				((ctrlNameDescription)this.ctrlNameDescriptions).Name = m_resMgr.GetString("NewProgram");
				program.Description = "";
				((ctrlNameDescription)this.ctrlNameDescriptions).Description = "";
				program.StartWindow = StartWindow.Normal;
				program.ExecutionContext = ExecutionContext.LoggedInAccount;
				program.ProgramCanRun = RunRestriction.UserIsNotLoggedOn;
				program.IsInteractive = false;
				m_editedPrograms.Add( program );

				// With real programs listed, a new entry is appended, selected and loaded through
				// LoadProgram.
				if ( ddPrograms.SelectedItem.Value != Guid.Empty.ToString() ) 
				{
					ddPrograms.Items.Add( new ListItem( program.Name, program.Guid.ToString() ) );
					ddPrograms.SelectedIndex = ddPrograms.Items.IndexOf(ddPrograms.Items.FindByValue(program.Guid.ToString()));
					LoadProgram( program.Guid, "" );
				}
				else
				{
					if ( ddPrograms.SelectedItem.Value == Guid.Empty.ToString() ) 
					{
						((SVPackageUI) this.Page).ErrorControl.StatusMessages.Clear();
					}
					// The placeholder entry is reused in place; the guid is written to ViewState
					// directly because LoadProgram isn't called here.
					ddPrograms.SelectedItem.Text = program.Name;
					ddPrograms.SelectedItem.Value = program.Guid.ToString();
					ViewState["CurrentProgramGuid"] = program.Guid;
					LoadProgramScreen(program, "");
					m_currentProgramGuid = program.Guid;
				}

				hidPrgGuid.Value = program.Guid.ToString();
			}
			catch(Exception ex)
			{
				( (SVPackageUI) this.Page ).SetMessage( ex.Message, false );
			}
		}
		
		/// <summary>
		/// Hands the installer table to the session and marks ViewState so Page_Load registers the
		/// client selection call on later requests, then calls onPrgSelect in the browser on this
		/// response.
		/// </summary>
		private void lbtnPkgApplication_Click ( object sender, System.EventArgs e ) 
		{
			try
			{
				string installerGuid = "Installer" + m_currentProgramGuid.ToString().ToLower();
				string installerName = "InstallerName" + m_currentProgramGuid.ToString().ToLower();
				if(PackageInstaller == null)
				{
					PackageInstaller = m_dtPackageInstaller;
					ProgramItem program = m_editedPrograms[m_currentProgramGuid];
				}
				Session["dtPkgApp"] = m_dtPackageInstaller;
				ViewState["ProgramSelect"] = "Application";
				Page.RegisterStartupScript("CallprgApplication","<script language=javascript>onPrgSelect()</script>");
			}
			catch(Exception ex)
			{
				EventLog.ReportError(ex.Message + ex.StackTrace , "PkgProgram:lbtnPkgApplication_Click");
			}
		}

		/// <summary>
		/// Returns the Installer column of the first row whose FileName or InstallerLocation equals
		/// sFileName, falling back to Session["InstallerName" + current guid]; errors are logged
		/// and give an empty string.
		/// </summary>
		private string getInstallerName(string sFileName)
		{
			string m_installerName = "";
			string installerGuid = "InstallerName" + m_currentProgramGuid.ToString().ToLower(); 
			try
			{
				// Single quotes are doubled for the DataTable filter, so it's.msi becomes
				// 'it''s.msi'.
				string filter = string.Format("FileName = '{0}' OR InstallerLocation = '{1}'",sFileName.Replace("'","''"),sFileName.Replace("'","''"));
				DataRow[] dataRows = m_dtPackageInstaller.Select(filter);
				if(dataRows.Length > 0)
					m_installerName = dataRows[0]["Installer"].ToString();
				else if(Session[installerGuid] != null )
				{
					m_installerName = Session[installerGuid].ToString();
				}
			}
			catch(Exception ex)
			{
				EventLog.ReportError(ex.Message + ex.StackTrace, "PkgProgram:GetInstallerName");
			}
			return m_installerName;
		}

		/// <summary>
		/// Builds a display list from two columns of each row: "first" when both values match,
		/// "first(second)" otherwise, and a repeated first value gets its second value added inside
		/// the parentheses. With a comma as CommaSep, rows (A,x) and (A,y) give "A(x, y)". Rows
		/// whose Selected column is "0" are skipped when check is true.
		/// </summary>
		private string GetSelectedApplication(DataTable dtPrgApplication,bool check,int fieldPos1, int fieldPos2)
		{
			string selectedApplication = "";

			try{
				// Only the first character of the CommaSep resource is used as separator.
				char colsep = m_resMgr.GetString("CommaSep").ToCharArray(0,1)[0];
				foreach(DataRow selectedRow in dtPrgApplication.Rows)
				{
					if(!check || !(selectedRow["Selected"].ToString() == "0"))
					{
						string firstValue = selectedRow[fieldPos1].ToString();
						string secondValue = selectedRow[fieldPos2].ToString();

						if(selectedApplication.IndexOf(firstValue) == -1)
						{
							if(firstValue.Equals(secondValue))
								selectedApplication =  selectedApplication + firstValue + colsep.ToString() + " ";
							else
								selectedApplication =  selectedApplication + firstValue + "(" + secondValue + ")" + colsep.ToString() + " ";
						}
						else
						{
							string str = selectedApplication.Substring(selectedApplication.IndexOf(firstValue),firstValue.Length);
							if(!str.Equals(firstValue))
							{
								if(firstValue.Equals(secondValue))
									selectedApplication =  selectedApplication + firstValue + colsep.ToString() + " ";
								else
									selectedApplication =  selectedApplication + firstValue + "(" + secondValue + ")" + colsep.ToString() + " ";
							}
							else if((!firstValue.Equals(secondValue)))
							{
								// The new second value is inserted before the first ")" after the
								// existing entry, so "A(x), " becomes "A(x, y), ".
								int newpos = selectedApplication.IndexOf(")",selectedApplication.IndexOf(firstValue));
								selectedApplication = selectedApplication.Substring(0,newpos) + colsep.ToString() + " " + secondValue+ selectedApplication.Substring(newpos);
							}
						}
					}
				}
				// Text over 130 characters is cut at the last ',' or ')' within the first 130 and
				// followed by the ContinueChar resource; shorter text loses its trailing separator
				// and space.
				if(selectedApplication.Length > 130)
				{
					char[] charMaxChar = { ',',')' };
					selectedApplication = selectedApplication.Substring(0,selectedApplication.Substring(0,130).LastIndexOfAny(charMaxChar)) + m_resMgr.GetString("ContinueChar");
				}
				else if(selectedApplication.Trim().EndsWith(colsep.ToString()))
				{
					selectedApplication = selectedApplication.Substring(0,selectedApplication.Length - 2);
				}
			}
			catch(Exception ex)
			{
				EventLog.ReportError(ex.Message + ex.StackTrace,"PkgProgram:GetSelectedApplication");
			}
			return selectedApplication;
		}

		/// <summary>
		/// Drops edited programs not yet linked to the package, such as ones added with the New
		/// button, but only when there are more edited programs than package guids. Guids are
		/// gathered first and removed in a second loop, since removing from the collection while
		/// enumerating its Values would break the enumeration.
		/// </summary>
		public void RemoveNewlyAddedProgram()
		{
			GuidCollection guidsInPackage = ((SVPackageUI) this.Page).Package.GetProgramGuids();
			GuidCollection guidsInEditedPrograms = new GuidCollection();
			if ( guidsInPackage.Count < m_editedPrograms.Count ) 
			{
				foreach ( ProgramItem item in m_editedPrograms.Values ) 
				{
					if ( !guidsInPackage.Contains(item.Guid) ) 
					{
						guidsInEditedPrograms.Add(item.Guid);
					}
				}
				for ( int i = 0 ; i < guidsInEditedPrograms.Count ; i++ ) 
				{
					m_editedPrograms.Remove(guidsInEditedPrograms[i]);
				}
			}
		}


	}


}
