/*
 * Dialog page for picking a package from a tree control. Page_Init fills the localized labels and
 * button captions, wires OK and Cancel to client-side script, and points the tree at the NS
 * virtual paths for its web service, license file, cab and behavior files. Page_Load then sets the
 * tree to the package tree Guid and, when a package Guid has been persisted, preselects that node.
 */
using System;
using System.Resources;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.UI.Controls.Utilities.Persister;
using Brareza.NS.UI.Controls;
using Brareza.NS.Logging;
using Brareza.SV.Resources;
using Brareza.SV.Utilities;

namespace Brareza.SV.Web
{
	public partial class dlgPackagePicker : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblPackageTitle;
		protected Brareza.NS.UI.Controls.TreeViewCtrl3 SVPackageTree;
		protected Brareza.NS.UI.Controls.AutoResizeHtmlInput btnOk;
		protected Brareza.NS.UI.Controls.AutoResizeHtmlInput btnCancel;
		protected System.Web.UI.WebControls.Label lblPageTitle;
		protected System.Web.UI.WebControls.Label lblPageSpiel;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbPackageGuid;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbProgramGuid;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbNSImagesVirtualPath;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbNSVirtualPath;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHidden;
		protected System.Web.UI.HtmlControls.HtmlInputHidden tbHdnOperation;

		// Get the instance of the Brareza.SV.Resources.ResourceManagerEx
		protected Brareza.SV.Resources.ResourceManagerEx ResMgr = new ResourceManagerEx(typeof(dlgPackagePicker));

		/// <summary>
		/// Both Guids are marked for server-scope persistence by the Persister attribute;
		/// m_gSelectedPackageGuid decides which node UpdateTree preselects.
		/// </summary>
		[PersistAttribute(Scope.Server)]
		public Guid m_gSelectedPackageGuid = System.Guid.Empty;
		[PersistAttribute(Scope.Server)]
		public Guid m_gProgramGuid = System.Guid.Empty;
		
		private void Page_Init(object sender, EventArgs e)
		{
			// Setup resources
			lblPackageTitle.Text = ResMgr.GetString ( "lblPackageTitle" );
			lblPageTitle.Text = ResMgr.GetString ( "lblPageTitle" );
			lblPageSpiel.Text = ResMgr.GetString ( "lblPageSpiel" );;

			btnOk.Value = ResMgr.GetString("OK");
			btnCancel.Value = ResMgr.GetString("Cancel");
			// The buttons only run client script; the page has no server-side click handlers for
			// them.
			btnCancel.Attributes.Add("onclick", "javascript:closeDialog();");
			btnOk.Attributes.Add("onclick", "javascript:OKclick();");
			
			// Create the Virtual Paths for the treeview behavior
			tbNSImagesVirtualPath.Value = PathService.GetBrarezaImagesVirtualDir();
			tbNSVirtualPath.Value = PathService.GetNSVirtualDir();
			SVPackageTree.WebService = String.Format("{0}/Console.asmx", PathService.GetNSVirtualDir());
			SVPackageTree.TreeLicenceFilePath = String.Format("{0}/NSCap/Bin/Win32/X86/AeXNSConsoleTree.lpk", PathService.GetNSVirtualDir());
			SVPackageTree.CabPath =  String.Format("{0}/NSCap/Bin/Win32/x86/AeXNSAdminContext.cab", PathService.GetNSVirtualDir());
			SVPackageTree.BehaviorPath = String.Format("{0}/", PathService.GetNSIncludesVirtualDir());
		}


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new EventHandler(this.Page_Init);
		}
		#endregion

		private void Page_Load(object sender, EventArgs e)
		{
			// Runs on every request, postbacks included, so the tree Guid and selection are set
			// again each time.
			UpdateTree(Brareza.SV.Constants.Guids.PackageTreeGuid);
		}

		private void UpdateTree( System.Guid treeGuid )
		{
			SVPackageTree.TreeGuid = treeGuid;

			if ( m_gSelectedPackageGuid != System.Guid.Empty )
			{
				// The node is picked by the lowercase string form of the Guid.
				SVPackageTree.SelectedNode = m_gSelectedPackageGuid.ToString().ToLower();
			}
		}

	}
}
