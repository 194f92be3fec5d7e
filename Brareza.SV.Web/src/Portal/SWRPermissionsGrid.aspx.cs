/*
 * Builds a grid of a package's programs that shows which trustees hold the install and
 * install-on-approval permissions, and lets the user edit those lists only with write access to
 * the package. Page_Load reads the grid id and localizes the controls on the first request, then
 * binds PackageGuid from the query string, calls FillReport, and finally disables editing unless
 * the package's effective permissions include write. FillReport reads the package from Session and
 * builds one SWRProgramList row per program reference, using GetTrusteeNames and IsSWRStateEnabled
 * for the row's text columns. A failure in most steps is logged and the later steps still run. A
 * missing PackageGuid throws to the outer catch, which skips both the grid and the permission
 * check.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.Exceptions;
using Brareza.SV.Resources;
using Brareza.SV.Utilities; 
using Brareza.SV.Constants;
using Brareza.SV.Engine;
using Brareza.NS.Security;
using Brareza.NS;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.UI.Controls;
using Brareza.NS.ItemManagement;
using Brareza.SV.Portal.DataSets;
using Brareza.NS.Logging;
                   
namespace Brareza.SV.Web.Portal
{
	/// <summary>
	/// Lists the programs of a package with their software request permissions.
	/// </summary>
	public class SWRPermissionsGrid : System.Web.UI.Page
	{
		/// <summary>
		/// Appended after every trustee name, including the last one, so two trustees give "A;B;".
		/// </summary>
		protected const string SEPERATOR = ";";

		protected System.Web.UI.WebControls.Label lblInstallSoftware;
		protected System.Web.UI.WebControls.ListBox lstInstallSoftware;
		protected System.Web.UI.WebControls.Label lblInstallOnApproval;
		protected System.Web.UI.WebControls.ListBox lstInstallOnApproval;
		protected Brareza.NS.UI.Controls.AutoResizeButton btnModify;
	
		protected ReportGrid rptPrograms;
		protected System.Web.UI.HtmlControls.HtmlTable tblNoItems;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdNoItems;
		protected System.Web.UI.WebControls.Label lblNoItem;

		[CommandLineArgument(typeof(Brareza.SV.Converters.GuidConverter), Required=true)]
		public System.Guid PackageGuid;

		/// <summary>
		/// Left empty if reading the id from rptPrograms.flexGrid throws.
		/// </summary>
		protected string m_strFlexGridID = string.Empty;

		protected ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(SWRPermissionsGrid));

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				try
				{
					m_strFlexGridID = rptPrograms.flexGrid.gridId;
				}
				catch(Exception exc)
				{
					EventLog.ReportException("Error in first line " + exc.Message,exc);
				}
				try
				{
					if (!IsPostBack)
					{
						lblInstallSoftware.Text = m_resMgr.GetString("lblInstallSoftware");
						lblInstallOnApproval.Text = m_resMgr.GetString("lblInstallOnApproval");
						btnModify.Text = m_resMgr.GetString("btnModify");
						tdNoItems.InnerText = m_resMgr.GetString("TreeEmptyMessage"); 
						// The page returns the script function's result, so a false return from
						// btnModify_OnClick cancels the button's default action.
						btnModify.Attributes["onclick"] = string.Format("return btnModify_OnClick()");
						// Hidden by default; FillReport shows it only when the package has no
						// programs.
						tblNoItems.Visible = false;
					}
				}
				catch(Exception exc)
				{
					EventLog.ReportException("Error in initialization " + exc.Message,exc);
				}
				CommandLineParser parser = new CommandLineParser(Request.QueryString);
				try
				{
					// Fills the public fields marked with CommandLineArgument, here PackageGuid. A
					// parse failure is only logged, so the required-argument check below decides
					// whether to go on.
					parser.LoadObjectFromCommandLine(this);	
				}
				catch(Exception exc)
				{
					EventLog.ReportException("Error in command line " + exc.Message,exc);
				}

				if (parser.IsAnyRequiredArgumentMissing())
					throw new BrireRenException(m_resMgr.GetString("ERR_ParamsMissing"));

				try
				{
					// A failure here is logged and the write-permission check below still runs.
					FillReport(this.PackageGuid);
				}
				catch(Exception exc)
				{
					EventLog.ReportException("Error in filling the Program's Grid. " + exc.Message,exc);
				}

				ItemPermissionAccessCollection collUserPermissions = ItemPermission.GetEffectivePermissions(this.PackageGuid);
				// Editing needs write access to the package. Without it, the button and both list
				// boxes are disabled, even when the grid filled correctly.
				ItemPermissionAccess requiredPermission = new ItemPermissionAccess(new System.Guid(SecurityPermissionConstant.WriteGuid), string.Empty);

				if(!collUserPermissions.Contains(requiredPermission))
				{
					btnModify.Enabled = false;
					lstInstallSoftware.Enabled = false;
					lstInstallOnApproval.Enabled = false;
				}
			}
			catch(Exception ex)
			{
				// Also catches the missing-parameter exception, which ends the load after logging.
				EventLog.ReportError(ex.Message); 
			}	
		}
		     
		/// <summary>
		/// Load the report for the grid.
		/// </summary>
		/// <param name="packageGuid"></param>
		protected void FillReport(Guid packageGuid)
		{
			// The package must already be in Session under its guid string in lower case. If it is
			// not there, the method returns with the grid unbound and the empty-state table still
			// hidden.
			string strKey = packageGuid.ToString().ToLower();
			SVPackage package = Session[strKey] as SVPackage;

			if (package == null)
				return;

			ItemReferenceCollection childItems = package.References[PackageItem.ProgramReferenceHint];

			// With no program references, the grid is replaced by the empty message and Modify is
			// disabled.
			if (childItems.Count == 0)
			{
				rptPrograms.Visible = false;
				tblNoItems.Visible = true;
				lblNoItem.Text = m_resMgr.GetString("TreeEmptyMessage");
				btnModify.Enabled = false;
				return;
			}


			SWRProgramList dataset = new SWRProgramList();
			// The columns are renamed to their localized header text, so the sort expression must
			// use the same localized "Programs" string to name an existing column.
			dataset.SWRPrograms.Columns["ProgramName"].ColumnName = m_resMgr.GetString("Programs");
			dataset.SWRPrograms.Columns["SWRState"].ColumnName = m_resMgr.GetString("SWRState");
            dataset.SWRPrograms.DefaultView.Sort = m_resMgr.GetString("Programs");

			foreach(ItemReference itemReference in childItems)
			{
				SWRProgramList.SWRProgramsRow row = dataset.SWRPrograms.NewSWRProgramsRow();
				ProgramItem program = Item.GetItem(itemReference.ChildItemGuid) as ProgramItem;

				// The "B" format with ToUpper gives the guid in braces with upper-case hex digits,
				// in 8-4-4-4-12 groups.
				row.ProgramGuid = program.Guid.ToString("B").ToUpper();
				row.ProgramName = program.Name;

				Trustee ownerTrustee;
				TrusteeCollection install = SecurityService.GetEntityTrustees(program.Guid,Brareza.SV.Constants.Guids.ExecutePermission,out ownerTrustee);
				// Both calls write to ownerTrustee, so the owner used below is the one from this
				// second call.
				TrusteeCollection installOnApproval = SecurityService.GetEntityTrustees(program.Guid,Brareza.SV.Constants.Guids.ExecuteOnApprovalPermission,out ownerTrustee);
					
				// A trustee that holds both permissions is listed only under install. For example,
				// install {A,B} and on-approval {B,C} leave on-approval as {C}.
				foreach(Trustee trustee in install)
				{
					if(installOnApproval.Contains(trustee))
						installOnApproval.Remove(trustee);
				}
                    
				// The state is Enabled when either list still has a trustee after the pruning
				// above, and Disabled only when both are empty.
				if (IsSWRStateEnabled(install,ownerTrustee))
					row.SWRState = m_resMgr.GetString("Enabled"); 
				else if (IsSWRStateEnabled(installOnApproval,ownerTrustee))
					row.SWRState = m_resMgr.GetString("Enabled");
				else
					row.SWRState = m_resMgr.GetString("Disabled");

				row.InstallSoftware = GetTrusteeNames(install,ownerTrustee);
				row.InstallOnApproval = GetTrusteeNames(installOnApproval,ownerTrustee);
               
				dataset.SWRPrograms.AddSWRProgramsRow(row);
			}

			this.rptPrograms.DataSource = dataset;
			this.rptPrograms.DataBind();
		}

		/// <summary>
		/// Joins the display names of the trustees, each followed by SEPERATOR. A trustee equal to
		/// ownerTrustee also gets the localized "Owner" text after its name. For example, owner A
		/// and trustee B give "A" + Owner text + ";B;". An empty collection gives "".
		/// </summary>
		protected string GetTrusteeNames(TrusteeCollection collTrustees,Brareza.NS.Security.Trustee ownerTrustee)
		{
			StringBuilder builder = new StringBuilder();
			foreach(Trustee trustee in collTrustees)
			{
				string strTrusteeName = SecurityTrusteeManager.GetName(trustee);
				builder.Append(strTrusteeName);
				if (trustee.Equals(ownerTrustee))
					builder.Append(m_resMgr.GetString("Owner"));
				builder.Append(SEPERATOR);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Returns true exactly when the collection holds at least one trustee.
		/// </summary>
		protected static bool IsSWRStateEnabled(TrusteeCollection collTrustees,Brareza.NS.Security.Trustee ownerTrustee)
		{
			if (collTrustees.Count > 0)
				return true;
			return false;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Load is wired here before base.OnInit, so Page_Load runs when the page raises Load.
		/// </summary>
		override protected void OnInit(EventArgs e)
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
		}
		#endregion
	}
}
