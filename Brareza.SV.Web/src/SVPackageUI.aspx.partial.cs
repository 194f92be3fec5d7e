/*
 * Serves the page that creates or edits a software package item, hosting Package, Programs and
 * Advanced tabs, plus an SWR permissions tab when the user holds that privilege. The package
 * object is loaded on first request, kept in Session under its lowercase guid, and found again on
 * each postback through the key stored in ViewState. Page_Init builds the tabs and toolbars,
 * Page_Load resolves the package and the write permission, and Page_PreRender enables buttons from
 * that permission. Apply has each tab copy its fields into the shared package, trims URL paths,
 * saves or creates the item, and refreshes distribution points when the source path changed;
 * Cancel reloads every tab from the package.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using Microsoft.Win32;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.SV;
using Brareza.SV.Constants;
using Brareza.SV.Resources;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.Common.UI.Controls;
using Brareza.SV.Utilities;
using System.Xml;
using System.Text;
using System.Net;

namespace Brareza.SV.Web
{
	public class SVPackageUI : Page
	{
		#region Control declaration
		/// <summary>
		/// Built in Page_Init from the page's base type and used for every caption, tab name and
		/// message on the page, so nothing that reads it may run before Page_Init.
		/// </summary>
		public Brareza.SV.Resources.ResourceManagerEx m_resMgr;
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so that Page_Init is already attached to the Init
			// event when the base class raises it; in the other order the tabs and toolbars would
			// never be built.
			base.OnInit(e);
		}
		#endregion
		/// <summary>
		/// Tab user controls are loaded in Page_Init, not declared in markup, and their order there
		/// fixes the tab indexes: Package is 0, Programs is 1, Advanced is 2.
		/// </summary>
		protected Brareza.SV.Web.Controls.pkgPackage oCPackage;
		protected Brareza.SV.Web.Controls.pkgPrograms oCPrograms;
		protected Brareza.SV.Web.Controls.pkgAdvanced oCAdvanced;
		protected Brareza.NS.UI.Controls.PageDirtyCtrl pageDirtyCtrl;
		protected Brareza.NS.UI.Controls.ToolBar contextToolBar;
		protected Brareza.NS.UI.Controls.ToolBar topToolBar;
		protected Brareza.NS.UI.Controls.ErrorCtrl errorControl;
		protected System.Web.UI.WebControls.TextBox tbHiddenChecked;
		protected System.Web.UI.WebControls.Button btnApplyContinue;
		protected Brareza.NS.UI.Controls.NavigationCtrl NavigationCtrl1;
		protected HtmlInputHidden hdnMyPageDirtyFlag;
		protected Brareza.NS.UI.Controls.AutoResizeButton btnApply;
		protected Brareza.NS.UI.Controls.AutoResizeButton btnCancel;
		protected Brareza.NS.UI.Controls.AutoResizeButton btnUpdateDistribution;
		protected Brareza.Common.UI.Controls.TabHostCtrl TabHostCtrl1;

		/// <summary>
		/// These buttons are looked up by position, so they only work after Page_Init has added the
		/// buttons in order, and reordering those Add calls would swap their meaning.
		/// </summary>
		private ToolBarButton tbtnExport { get { return this.topToolBar[0]; } }
		private ToolBarButton tbtnViewAsXML { get { return this.topToolBar[1]; } }
		private ToolBarButton tbtnProperties { get { return this.topToolBar[2]; } }
		private ToolBarButton tbContextRightClick { get { return this.contextToolBar[0]; } }
		
		#region Variables declaration
		/// <summary>
		/// Set in Page_Load from the item's effective permissions and read in Page_PreRender to
		/// enable Apply, Cancel and Update Distribution; it stays false until Page_Load has run.
		/// </summary>
		private bool m_bHaveWritePermission;
		/// <summary>
		/// The one package object that all three tabs read from and write into through SetPackage;
		/// on postback it is the same instance held in Session, not a fresh load.
		/// </summary>
		private SVPackage m_pkgItem=null;
		private PrivilegeCollection privileges = null;
		private Brareza.SV.Web.Portal.pkgSWRPermissions oCSWRPermissions;
		#endregion
		#region Properties
		/// <summary>
		/// Forwards to the package, so it throws if read before Page_Load has set m_pkgItem.
		/// </summary>
		public bool FSLFileChanged
		{
			get
			{
				return this.m_pkgItem.FSLFileChanged;
			}
			set
			{
				this.m_pkgItem.FSLFileChanged = value;
			}
		}		
		public Brareza.SV.Resources.SVPackage Package
		{
			get
			{
				return m_pkgItem;
			}
		}
		public string PackageLocation
		{
			get
			{
				return this.oCPackage.PackageLocation;
			}
		}
		public bool HaveWritePermission
		{
			get
			{
				return m_bHaveWritePermission;
			}
		}
		public SourceType PackageSourceType
		{
			get
			{
				return oCPackage.PackageSourceType;
			}
		}
		/// <summary>
		/// When nothing is stored, a new empty table is returned but not saved, so changes to it
		/// are lost unless the table is assigned back through the setter.
		/// </summary>
		public DataTable PackageInstaller
		{
			get
			{
				if (ViewState["vPackageInstaller"] != null)
				{
					return (DataTable)ViewState["vPackageInstaller"];
				}
				else
				{
					return new DataTable();
				}
			}
			set
			{
				ViewState["vPackageInstaller"] = value;
			}
		}
		public ErrorCtrl ErrorControl
		{
			get 
			{
				return this.errorControl;
			}
		}
		public string PackageDirectory
		{
			get
			{
				return oCPackage.PackageDirectory;
			}
		}
		/// <summary>
		/// Lowercased source location recorded when the package was loaded; btnApplyContinue_Click
		/// compares it with the saved location to decide whether distribution points need updating.
		/// It defaults to an empty string.
		/// </summary>
		public string PackageOriginalLocation
		{
			get
			{
				if(ViewState["PackageOriginalLocation"]!=null)
				{
					return (string) ViewState["PackageOriginalLocation"];
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ViewState["PackageOriginalLocation"] = value;
			}
		}
		/// <summary>
		/// Same role as PackageOriginalLocation, but used for URL sources, where the package
		/// directory rather than the location is compared.
		/// </summary>
		public string PackageOriginalPackageDirectory
		{
			get
			{
				if(ViewState["PackageOriginalPackageDirectory"]!=null)
				{
					return (string) ViewState["PackageOriginalPackageDirectory"];
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ViewState["PackageOriginalPackageDirectory"] = value;
			}
		}
		#endregion Properties
		#region Control Events
		private void Page_Init(object sender, System.EventArgs e)
		{
			try
			{
				// Every later step reads text through m_resMgr, so it must be created first.
				m_resMgr = new Brareza.SV.Resources.ResourceManagerEx(this.GetType().BaseType);
			
				TabHostCtrl1.TabHeight = Unit.Pixel(450);
					
					
				this.btnApply.Text = m_resMgr.GetString("Apply");
				this.btnCancel.Text = m_resMgr.GetString("Cancel");
				this.btnUpdateDistribution.Text = m_resMgr.GetString("btnUpdateDistribution");
			
					
				// Controls are loaded and added to the tab host in a fixed order, because
				// SetActive and the apx index in btnApplyContinue_Click address tabs by position.
				oCPackage = (Brareza.SV.Web.Controls.pkgPackage) Page.LoadControl("Controls\\pkgPackage.ascx");
				TabHostCtrl1.AddControl( m_resMgr.GetString("PackageTabName"), oCPackage);
					
				oCPrograms = (Brareza.SV.Web.Controls.pkgPrograms) Page.LoadControl("Controls\\pkgPrograms.ascx");
				TabHostCtrl1.AddControl( m_resMgr.GetString("Programs"), oCPrograms);
					
				oCAdvanced = (Brareza.SV.Web.Controls.pkgAdvanced) Page.LoadControl("Controls\\pkgAdvanced.ascx");
				TabHostCtrl1.AddControl( m_resMgr.GetString("AdvancedTabName"), oCAdvanced);

				// SWR Permission
				privileges = PrivilegePermission.GetEffectivePrivileges();
				// Without the SWR definition privilege the tab is left out and a status message
				// says so; the other tabs still load.
				if (privileges.Contains(Guids.guidSWRDefinition))
				{
					oCSWRPermissions = (Brareza.SV.Web.Portal.pkgSWRPermissions) Page.LoadControl("Portal\\pkgSWRPermissions.ascx");
					TabHostCtrl1.AddControl( m_resMgr.GetString("SWR"), oCSWRPermissions);
				}
				else
				{
					string sMsg = string.Format(this.m_resMgr.GetString("msgPrivileges"), this.m_resMgr.GetString("msgTab"));
					((SVPackageUI) this.Page).SetMessage(sMsg, true);

				}


				// DataBind is called only after every tab has been added, so the optional SWR tab
				// is included.
				TabHostCtrl1.DataBind();

				// Each Add is followed at once by setting the ID, because the tbtn properties read
				// fixed indexes 0, 1 and 2 and only exist after the matching Add.
				topToolBar.Add(ToolBarButton.NewInfoButton(this));
				this.tbtnExport.ID = "tbtnExport";              
				this.topToolBar.Add(ToolBarButton.NewInfoButton(this));
				this.tbtnViewAsXML.ID = "tbtnViewAsXML";
				this.topToolBar.Add(ToolBarButton.NewInfoButton(this));
				this.tbtnProperties.ID = "tbtnProperties";


				// Setting toop toolbar tool tips and image urls
				this.tbtnExport.ToolTip = this.m_resMgr.GetString("Export");
				this.tbtnViewAsXML.ToolTip = this.m_resMgr.GetString("ViewAsXML");
				this.tbtnProperties.ToolTip = this.m_resMgr.GetString("Properties");
				
				// Normal and greyed images come from the same SV images directory; the grey one
				// shows when Page_Load disables the button in create mode.
				this.tbtnExport.ImageUrl = string.Format("{0}/icn20Export.gif", PathService.GetSVImagesDir());
				this.tbtnExport.DisabledImageUrl = string.Format("{0}/icn20ExportGray.gif", PathService.GetSVImagesDir());
				this.tbtnViewAsXML.ImageUrl = string.Format("{0}/icn20View.gif", PathService.GetSVImagesDir());
				this.tbtnViewAsXML.DisabledImageUrl = string.Format("{0}/icn20ViewGray.gif", PathService.GetSVImagesDir());
				this.tbtnProperties.ImageUrl = string.Format("{0}/icn20Properties.gif", PathService.GetSVImagesDir());
				this.tbtnProperties.DisabledImageUrl = string.Format("{0}/icn20PropertiesGray.gif", PathService.GetSVImagesDir());


				// apply a context toolbar that appears on right click
				this.contextToolBar.Add(ToolBarButton.NewTreeRightClickButton(this.Page));
				// The right-click button is index 0 of the context toolbar, matching
				// tbContextRightClick.
				this.tbContextRightClick.ID = "tbContextRightClick";
			}
			catch(Exception ex)
			{	
				// Any failure in building the page is both logged and shown as an error, so the
				// page still renders with whatever was built before the failure.
				EventLog.ReportError(string.Format("{0}{1}",ex.Message ,ex.StackTrace),"SVPackageUI");
				this.SetMessage(string.Format("{0}: {1}",this.m_resMgr.GetString("errInitPage"), ex.Message),false);
			}
		}
		
		///		
		/// <summary>
		/// Necessary event forwarding for controls
		/// </summary>

		private void InitializeComponent()
		{    		
			try
			{
				this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
				this.btnApplyContinue.Click += new System.EventHandler(this.btnApplyContinue_Click);
				this.Init += new System.EventHandler(this.Page_Init);
				this.Load += new System.EventHandler(this.Page_Load);
				this.PreRender += new System.EventHandler(this.Page_PreRender);
				this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
				this.btnUpdateDistribution.Click += new System.EventHandler(this.btnUpdateDistribution_Click);
			}
			catch(Exception ex)
			{
				EventLog.ReportError( ex.Message);
			}
		}
		/// <summary>
		/// Runs after Page_Init and must leave m_pkgItem set, because the toolbar scripts, the
		/// permission check and later handlers all read it.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{	
				string sMessage;
				string sessionId;
				// First request loads the package from the query string; msg=1 is added to the
				// redirect URL after a new item is created so the saved message appears on the
				// reloaded page.
				if (!Page.IsPostBack)  // show packages.aspx page first time
				{
					GetPackageItem();
					sMessage = Request.Params["msg"];
					if(sMessage!=null && sMessage.Trim().Equals("1"))
					{
						SetMessage(this.m_resMgr.GetString("msgSaveOK"), true);
					}
				}
				else  // show packages.aspx page after postback
				{  
					// The ViewState key is the lowercase guid under which GetPackageItem stored
					// the package in Session.
					sessionId=ViewState["PackageGuid"] as string;
					SVPackage pac=null;
					if(sessionId!=null)
					{
						pac=Session[sessionId] as SVPackage;
					}
					if(pac!=null)
					{					
						m_pkgItem = (Session[sessionId] as SVPackage);
					}
					else
					{
						// If the session copy has expired, the package is reloaded from the store
						// and a timeout warning is shown, so unsaved edits from earlier postbacks
						// are lost.
						GetPackageItem();
						this.errorControl.WarningMessages.Clear();
						this.errorControl.WarningMessages.Add(this.m_resMgr.GetString("errSessionTimeOut"));
					}
				}
				
				// Each toolbar button calls a client function with the package guid, so these
				// lines need a non-null m_pkgItem.
				tbtnExport.ClientScript = string.Format("javascript:return ExportItem('{0}');",this.m_pkgItem.Guid);
				tbtnViewAsXML.ClientScript = string.Format("javascript:return ViewItemAsXML('{0}');",this.m_pkgItem.Guid);
				tbtnProperties.ClientScript = string.Format("javascript:return ItemProperties('{0}');",this.m_pkgItem.Guid);

				// check for write permissions
				this.m_bHaveWritePermission = true;
				// Write access starts true and is cleared when the effective permissions for this
				// item do not contain an entry for the write permission guid.
				ItemPermissionAccessCollection privs = ItemPermission.GetEffectivePermissions(this.m_pkgItem.Guid);
				ItemPermissionAccess tmpAccess = new ItemPermissionAccess(new System.Guid(SecurityPermissionConstant.WriteGuid),string.Empty);
				if(!privs.Contains(tmpAccess))
				{
					this.m_bHaveWritePermission = false;
				} 

				// The tab query value picks the opening tab only on first load; "package" selects
				// index 0, "programs" index 1, and any other value leaves the default.
				if (!this.Page.IsPostBack && Request.Params["tab"] != null)
				{
					if (string.Compare(Request.Params["tab"], "package", true) == 0)
					{
						TabHostCtrl1.SetActive(0);
					}
					else if (string.Compare(Request.Params["tab"], "programs", true) == 0)
					{
						TabHostCtrl1.SetActive(1);
					}
				}
				// disable controls if create mode
				if(Request.QueryString["viewType"] == "create")
				{
					this.tbContextRightClick.Enabled = false;
					this.tbtnExport.Enabled = false;
					this.tbtnProperties.Enabled = false;
					this.tbtnViewAsXML.Enabled = false;

				}
				else
				{
					this.tbContextRightClick.Enabled = true;
					this.tbtnExport.Enabled = true;
					this.tbtnProperties.Enabled = true;
					this.tbtnViewAsXML.Enabled = true;						
				}

				// Fix the distribution points does not refreshment issue
				btnApply.Attributes["onclick"] = "DisablePageDirtyControl();";
			}
			catch (Exception ex)
			{
				// Fix the distribution points does not refreshment issue
				this.btnUpdateDistribution.Enabled = false;
				// A failed load disables Update Distribution here, and Page_PreRender also keeps
				// it disabled while m_pkgItem is null.
				SetMessage(string.Format("{0}: {1}",m_resMgr.GetString("errLoadItem"), ex.Message), false);
			}
		}
		
		///<summary>
		///View Render/State handling
		///</summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{                        
			try
			{
				bool bSecurity = this.HaveWritePermission;
				// Update Distribution needs both a loaded package and write permission.
				if((this.m_pkgItem != null) && (bSecurity != false))
				{
					this.btnUpdateDistribution.Enabled = true;
				}
				else
				{
					this.btnUpdateDistribution.Enabled = false;
				}
	
				this.btnApply.Enabled = bSecurity;
				this.btnCancel.Enabled = bSecurity;				    
			}
			catch(Exception exp)
			{
				// The log source is built by reflection from this class and method name.
				EventLog.ReportError(exp.Message, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().ReflectedType.Name, MethodBase.GetCurrentMethod().Name));
				SetMessage(this.m_resMgr.GetString("errInitPage"), false);
			}
		}	
		#endregion
		#region Button Events
		/// <summary>
		/// Clears old messages and the dirty flag, then hands the save to btnApplyContinue_Click;
		/// every branch of the source type and path tests forwards to it.
		/// </summary>
		protected void btnApply_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.errorControl.ErrorsMessages.Clear();
				this.errorControl.StatusMessages.Clear();
				this.pageDirtyCtrl.Dirty = false;

				if (oCPackage.PackageSourceType == SourceType.Unc || oCPackage.PackageSourceType == SourceType.Local || oCPackage.PackageSourceType == SourceType.Url)
				{
					if (oCPackage.PackageLocation.Length > 0 || oCPackage.PackageDirectory.Length > 0 )
					{		
						if (oCPackage.PackageSourceType != SourceType.Url)
						{		
							btnApplyContinue_Click(sender, e);
						}
						else if (oCPackage.PackageSourceType == SourceType.Url)
						{
							btnApplyContinue_Click(sender, e);
						}
					}
					else
					{
						btnApplyContinue_Click(sender, e);
					}
				}
				else
				{
					btnApplyContinue_Click(sender, e);
				}
			}
			catch(Exception ex)
			{
				this.SetMessage(ex.Message, false);
			}
		}
		/// <summary>
		/// Saves the page: each tab writes into the shared package, hidden file and URL path
		/// settings are applied, then the item is saved or created and distribution points are
		/// refreshed when needed.
		/// </summary>
		private void btnApplyContinue_Click(object sender, System.EventArgs e)
		{
			// apx records which tab's SetPackage is running, so the catch block can switch to that
			// tab; after the Advanced tab it stays 2, so later failures also open the Advanced
			// tab.
			int apx = -1;
			try
			{							
				apx = 0;
				// Each tab writes its fields into the same package through ref, so the order here
				// decides which tab's values land first.
				this.oCPackage.SetPackage(ref m_pkgItem);
				
				apx = 1;
				this.oCPrograms.SetPackage(ref m_pkgItem);

				apx = 2;
				this.oCAdvanced.SetPackage(ref m_pkgItem);

				// Handle staging visible/hidden files
				if (m_pkgItem.SourceType == SourceType.Unc || 
					m_pkgItem.SourceType == SourceType.Local || 
					m_pkgItem.SourceType == SourceType.Url)
				{
					// tbHiddenChecked holds comma separated flags: the first says whether package
					// files should be visible, the second whether to store that choice in the
					// registry. For "true,false", files are unhidden but the registry is not
					// touched.
					if ( this.tbHiddenChecked.Text.Length > 0 )
					{
						string[] arrTest = tbHiddenChecked.Text.Split( ',' );
						bool bVisibleFiles = StringUtils.IsTrueText( arrTest[0] );
						if ( arrTest.Length > 1 && StringUtils.IsTrueText( arrTest[1] ) )
						{
							using (RegistryKey rk = Registry.LocalMachine.OpenSubKey( @"Software\Brareza\eXpress\Notification Server", true ))
							{
								// Writes to HKLM with write access, so this needs the web process
								// to have rights on that key, and it throws if the key does not
								// exist.
								rk.SetValue( "VisiblePkgFiles", bVisibleFiles ? "true" : "false" );
							}
						}
						// URL sources unhide the package directory, the others unhide the
						// location, and the stored hidden file list is cleared afterwards.
						if (bVisibleFiles)
						{
							if (m_pkgItem.SourceType == SourceType.Url)
							{
								// unHidde files for source is url
								NativeWrapper.UnHiddenFolderFile(m_pkgItem.PackageDirectory);
							}
							else
							{
								NativeWrapper.UnHiddenFolderFile(m_pkgItem.Location);
							}
							//Fix the problem of after upgrade, can not set Method Use Cached Installer Flag as Always and Once
							oCPackage.HiddenFilesXmlData = "";
						}
					}
				}

				// Added for Package URL (package on Web)
				if (m_pkgItem.SourceType == SourceType.Url)
				{
					char[] pkgDirectory = m_pkgItem.PackageDirectory.Trim().ToCharArray();
					System.Array.Reverse(pkgDirectory);
					string str = new string(pkgDirectory);
					string wordTemp = "";
					for (int i=0; i<str.Length; i++)
					{
						if ((str.Substring(i,1).ToString()=="\\") || (str.Substring(i,1).ToString()=="/"))
						{
							break;
						}
						wordTemp = wordTemp + str.Substring(i,1).ToString();					  
					}
					pkgDirectory = wordTemp.ToCharArray();
					System.Array.Reverse(pkgDirectory);
					string strFileName = new string(pkgDirectory);

					string strName = strFileName.Trim();
					string strDir = m_pkgItem.PackageDirectory.Trim();
					string strLoc = m_pkgItem.Location.Trim();
					if (strName.Length > 0 && strDir.EndsWith(strName))
					{
						strDir = strDir.Substring(0, strDir.Length - strName.Length);
					}
					if (strName.Length > 0 && strLoc.EndsWith(strName))
					{
						strLoc = strLoc.Substring(0, strLoc.Length - strName.Length);
					}
					m_pkgItem.PackageDirectory = strDir;
					m_pkgItem.Location = strLoc;
				}
				else
				{
					// fixed cannot blank out Package Directory in URL scenario, package on web
					m_pkgItem.PackageDirectory = string.Empty.Trim();
				}									

				bool bIsCreated = false;
				
				// either create or save
				if (this.m_pkgItem.IsCreated) 
				{
					this.m_pkgItem.Save();					
				}
				else
				{
					this.m_pkgItem.Create(Guids.Product);
					IItem folder = Item.GetItem(new Guid(Request["folderGuid"]));
					Folder.MoveToFolder(this.m_pkgItem.Guid, folder.Guid);
					bIsCreated = true;
				}			
			
				// give feedback to user saved ok
				this.SetMessage(this.m_resMgr.GetString("msgSaveOK"), true);

				// For Verifly Now, write verifly expression into files - can not copy files to distribution point
				if (m_pkgItem.SourceType == SourceType.Url)
				{
					// For URL sources the saved message is followed by a status warning about
					// hidden files.
					this.SetMessage(this.m_resMgr.GetString("wrnUrlHiddenFiles"), true);

					string strDomain = string.Empty;
					string strAccount = string.Empty;
					string strPwd = string.Empty;
					bool bIsAppId = true;
					// Credentials come from the package access settings; when they mark the
					// application identity, the account, password and domain are replaced by it
					// before the request.
					SWDSupport.GetPackageAccessCredentials(out strDomain, out strAccount, out strPwd, out bIsAppId);
					
					// test url path
					try
					{  
						HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(m_pkgItem.Location));
						if (bIsAppId)
						{
							// Get Appid
							AppIdentity.GetApplicationId(ref strAccount, ref strPwd, ref strDomain);									
						}					

						// Sets the user name, password and domain for the HTTP request
						req.Credentials = new NetworkCredential(strAccount, strPwd, strDomain);
						// Only checks that the location answers; a failed request becomes a status
						// message, because the item is already saved by this point.
						req.GetResponse();
					} 
					catch (Exception ex)
					{	
						((SVPackageUI) this.Page).SetMessage(string.Format(m_resMgr.GetString("errBadUrlTest"), ex.Message), true);
					}	
				
				}
			

				// update distribution point if the source folder is changed
				if (m_pkgItem.SourceType == SourceType.Url)
				{
					// Comparison is on lowercase text, so a change only in letter case does not
					// trigger a distribution update; the stored original is updated afterwards so
					// a second Apply does not repeat it.
					if (!PackageOriginalPackageDirectory.Equals(m_pkgItem.PackageDirectory.ToLower()))
					{
						btnUpdateDistribution_Click(sender, e);
						PackageOriginalPackageDirectory = m_pkgItem.PackageDirectory.ToLower();
					}
				}
				else
				{
					if (!PackageOriginalLocation.Equals(m_pkgItem.Location.ToLower()))
					{
						btnUpdateDistribution_Click(sender, e);
						PackageOriginalLocation = m_pkgItem.Location.ToLower();
					}
				}
			

				// A newly created item reloads the page through its own URL, built from the
				// current query parameters minus the view type so the default view opens, with
				// msg, folderGuid and TreeGuid added.
				if (bIsCreated)
				{
					// if im a new item then I need to reload my self
					Hashtable urlparamtable = UIUtilities.ConstructUrlParamHashtable(
						Request.Url.ToString());

					urlparamtable.Remove(ResourceViews.ViewType);

					// remove the irl paramter so we get the default view
					string url = this.m_pkgItem.GetUrl(urlparamtable); 

					url = string.Format("{0}&msg=1&folderGuid={1}&TreeGuid={2}", url, Request["folderGuid"], Request["TreeGuid"]); 
					// relaod the page
					Response.Redirect(url);					
				}
							

			}
			catch (Exception ex)
			{
				// Shows the tab whose SetPackage was running, or the last one reached, before
				// reporting the error.
				if (apx >= 0)
				{
					TabHostCtrl1.SetActive(apx);
				}
				SetMessage(string.Format("{0}",ex.Message), false);
			}
		}
		
		/// <summary>
		/// Called from Cancel to drop per-program installer data held in Session and this page's
		/// ViewState, so the reloaded tabs do not pick up the discarded values.
		/// </summary>
		private void RemoveSessionforInstallerApp()
		{
			// Remove Session when cancel and after save package - start
			Session.Remove("AppOfInstaller");
			Session["dtPkgApp"]="";
			RemoveSessionVariableForProgram("Installer");
			RemoveSessionVariableForProgram("InstallerName");
			RemoveSessionVariableForProgram("PrgApplications");
			RemoveSessionVariableForProgram("InstallUnInstall");
			this.ViewState["ProgramsApplications"] = null;
			this.ViewState["ProgramsInstaller"] = null;
			this.ViewState["InstallUninstall"] = null;
	
			// Remove Session when cancel and after save package - end
		}
		
		
		/// <summary>
		/// Keys are the given name followed by each program's lowercase guid text, for example
		/// "Installer" plus the guid; keys that are not present are skipped.
		/// </summary>
		private void RemoveSessionVariableForProgram(string strSessionName)
		{
			string strInstaller="";			
			foreach (Guid guid in m_pkgItem.GetProgramGuids())
			{
				strInstaller = strSessionName  + guid.ToString().ToLower();
				if(Session[strInstaller]!=null)
				{
					Session.Remove(strInstaller);
				}
			}
		}

		/// <summary>
		/// True adds the text to the status list, false to the error list; nothing is cleared here,
		/// so messages add up until a handler clears them.
		/// </summary>
		internal void SetMessage(string sMsg, bool bIsStatus)
		{
			if(bIsStatus == true)
				this.errorControl.StatusMessages.Add(sMsg);
			else
				this.errorControl.ErrorsMessages.Add(sMsg);
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.errorControl.ErrorsMessages.Clear();
				this.errorControl.StatusMessages.Clear();

				// Session data is dropped before the tabs reload, so they read from the package
				// rather than from cached edits.
				RemoveSessionforInstallerApp();

				// Each tab is reloaded from the session copy of the package and the dirty flag is
				// reset.
				this.oCPackage.LoadPackage();
				this.oCPrograms.LoadPackage(true);
				this.oCAdvanced.LoadPackage();

				this.pageDirtyCtrl.Dirty = false;
			}
			catch (Exception ex)
			{
				SetMessage(string.Format("{0}: {1}",m_resMgr.GetString("errInitPage"), ex.Message), false);
			}
		}
		
		/// <summary>
		/// Also called from btnApplyContinue_Click when the source path changed, so its messages
		/// add to the ones from the save.
		/// </summary>
		private void btnUpdateDistribution_Click(object sender, System.EventArgs e)
		{
			try
			{
				SWDSupport.ManageDistributionPoints(this.m_pkgItem);
				this.errorControl.StatusMessages.Add(m_resMgr.GetString("msgManageDistOk"));
				// For UNC sources the folder is checked from the web server, and a missing folder
				// only adds a warning, since the distribution work runs later.
				if(SourceType.Unc == m_pkgItem.SourceType)
				{					
					// since processing occurs later, if source is missing this informs the user that errors might occur
					if(!System.IO.Directory.Exists(m_pkgItem.Location))
					{
						this.errorControl.StatusMessages.Add(this.m_resMgr.GetString("wrnPkgLocnNotFound"));
					}
				}
			}
			catch (Exception ex)
			{
				SetMessage(string.Format(this.m_resMgr.GetString("errUpdateDistPoints"), ex.Message), false);
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// main function for get existing item
		/// </summary>
		private void GetPackageItem()
		{		
			// With viewType set to create, a new package instance is made and set to use all
			// package servers; otherwise the guid comes from the guid parameter, falling back to
			// ResourceGuid.
			if( this.Request.Params[ ResourceViews.ViewType ] != null && 
				this.Request.Params[ ResourceViews.ViewType ].ToString() == 
				ResourceViews.ViewType_Create )
			{
				// Create a new item
				m_pkgItem = Item.CreateInstance(typeof(SVPackage).GUID) as SVPackage;
				// default to enable source on all site servers
				m_pkgItem.AllPackageServers = true;
			}
			else
			{
                System.Guid itemGuid = System.Guid.Empty;
				string strGuid = this.Request.Params["guid"];
				if(strGuid == null)
				{
					strGuid = this.Request.Params["ResourceGuid"];
				}
				if(strGuid != null) 
				{                    
					try 
					{
						itemGuid = new Guid(strGuid);
					} 
					catch (FormatException) 
					{                    
						// A missing or badly formed guid and an unknown item all end in a
						// BrireRenException, which Page_Load catches and shows as a load error.
						throw new BrireRenException(m_resMgr.GetString("errNoGuidParam"));
					}
				}
				else
				{
					throw new BrireRenException(this.m_resMgr.GetString("errNoGuidParam"));
				}
				
				this.m_pkgItem = Item.GetItem(itemGuid) as SVPackage;
				if(this.m_pkgItem == null)
				{
					throw new BrireRenException(this.m_resMgr.GetString("errItemManager"));
				}
			}

			// Lowercased originals and the session key are recorded at load time; they are the
			// baseline Apply compares against and the key Page_Load uses on postback.
			PackageOriginalLocation = m_pkgItem.Location.ToLower();
			PackageOriginalPackageDirectory = m_pkgItem.PackageDirectory.ToLower();
			ViewState["PackageGuid"] = m_pkgItem.Guid.ToString().ToLower();

			Session[ m_pkgItem.Guid.ToString().ToLower() ]=(object) m_pkgItem;

		}

		/* used to display a javascript for option to stage visible or hidden files */
		/* not included in current FS2 release */
		bool ShowHiddenWarning(string pkgLocation)
		{
			bool bState = true;
			bool bInherited = false;

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			XmlNodeList nodes = null;

			try
			{
				using (RegistryKey rk = Registry.LocalMachine.OpenSubKey( @"Software\Brareza\eXpress\Notification Server", false ) ){
					object oVal = rk.GetValue("VisiblePkgFiles");
					if (oVal != null && oVal is string)
					{
						bState = false;
						bInherited = StringUtils.IsTrueText( (string) oVal );
					}
				}

				if (bState)
				{
					// logic to look for central settings

					StringBuilder output = new StringBuilder();
					StringBuilder sbQuery = new StringBuilder();
				
					doc.LoadXml(this.oCPackage.HiddenFilesXmlData);
					nodes = doc.SelectNodes("//File");
					foreach(XmlNode file in nodes)
					{
						sbQuery.AppendFormat("<li>{0}</li>", file.Attributes.GetNamedItem("name").Value);
					}
					sbQuery.Append("</ul>");

					output.Append("<script language=\"javascript\">");
		
					output.Append("onload=ShowHiddenDlg;");
					output.Append("function ShowHiddenDlg()");
					output.Append("{");
					output.Append("var sTask;");			
						output.Append("sTask = showModalDialog(\"");
						output.Append(PathService.GetNSVirtualDir());
						output.Append("/Admin/Configuration/dlgSCMAdd.aspx\",\"");
						output.Append(sbQuery.ToString());
					output.Append( "\", \"dialogHeight:555px;dialogWidth:500px;resizable:no;scroll:yes;help:no;\");");
					output.Append("document.packages2.tbHiddenChecked.value = sTask;");
			
					output.Append("if( sTask != \"\" ) ");
					output.AppendFormat("document.getElementById( '{0}' ).click()\r\n", this.btnApplyContinue.ClientID);
			
					output.Append("}\r\n");
					output.Append("</script>\r\n");
				
					RegisterClientScriptBlock("ShowHiddenDlg", output.ToString());
				}
				else
				{
					this.tbHiddenChecked.Text = string.Format( "{0},false",
						(oCPackage.IsAnyFileHidden && bInherited)?"true":"false");
					bState = false;

				}
			}
			catch (Exception ex)
			{
				SetMessage(ex.Message,false);
			}
			return bState;
		}
		#endregion
	}
}
