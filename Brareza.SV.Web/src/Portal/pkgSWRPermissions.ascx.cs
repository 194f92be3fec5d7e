/*
 * A package-page user control that shows the program permission grid in a frame and offers two
 * links that open related console pages in new windows. Page_Load sets the localized texts and a
 * faded header image on the first request only. On every request it rebuilds both link targets and
 * points the frame at SWRPermissionsGrid.aspx with the hosting package's guid. Page_PreRender then
 * disables both links when the hosting page reports no write permission. The hosting Page must be
 * an SVPackageUI. Any other page makes the casts throw: Page_Load logs the error, but
 * Page_PreRender does not catch it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.SoftwareDelivery;
using Brareza.NS.UI.Controls;
using Brareza.NS.Logging;
using Brareza.SV.Portal.DataSets;
using Brareza.SV.Resources;
using Brareza.SV.Utilities;
using Brareza.SV.Web.Portal;
using Brareza.SV.Constants;

namespace Brareza.SV.Web.Portal
{
	/// <summary>
	/// Shows the software request permissions of the current package's programs.
	/// </summary>
	public class pkgSWRPermissions : UserControl
	{

		#region Declaration

		protected ResourceManagerEx m_resMgr = new ResourceManagerEx(typeof(pkgSWRPermissions));

		// HTML Control Declarations
		protected System.Web.UI.HtmlControls.HtmlGenericControl frameGrid;
		protected System.Web.UI.WebControls.Image imgPage; 
		protected Brareza.NS.UI.Controls.NavigationCtrl navCtrl;
		protected System.Web.UI.WebControls.Label lblPrograms1;
		protected System.Web.UI.WebControls.Label lblPrograms2;
		protected System.Web.UI.WebControls.Label lblPageDesc1;
		protected System.Web.UI.WebControls.Label lblPageDesc2;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkPageDesc;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkPrograms;
		
		/// <summary>
		/// Read from the hosting page through a cast on each access.
		/// </summary>
		private bool HaveWritePermission 
		{ 
			get {return ((SVPackageUI)Page).HaveWritePermission;} 
		}

		#endregion


		#region Events

		/// <summary>
		/// Handles the Page Load event.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{	
			try
			{
                
				if(!IsPostBack)
				{
					lblPageDesc1.Text = m_resMgr.GetString("lblPageDesc1");
					lblPageDesc2.Text = m_resMgr.GetString("lblPageDesc2");
					lblPrograms1.Text = m_resMgr.GetString("lblPrograms1");
					lblPrograms2.Text = m_resMgr.GetString("lblPrograms2");
					lnkPageDesc.InnerText = m_resMgr.GetString("lnkSWRSettings");
					lnkPrograms.InnerText = m_resMgr.GetString("lnkRoleMgmt"); 
                    
                    imgPage.ImageUrl = string.Format("{0}/FriendlyPage-Tasks.jpg",
                        PathService.GetNSImagesVirtualDir());

					// Adds a legacy Internet Explorer alpha-gradient filter that fades the image.
					// Browsers that do not support the filter ignore the style.
					imgPage.Style.Add("filter","progid:DXImageTransform.Microsoft.Alpha( " +                     
						"Opacity=50, FinishOpacity=0, Style=1, StartX=0,  " +
						"FinishX=100, StartY=30, FinishY=30)");
				
					
				}
				
                // Both links are set outside the IsPostBack block, so they are rebuilt on every
                // request. This one opens Console.aspx on the client settings folder, using the
                // console guid from navCtrl and fixed tab and tree guids.
                lnkPageDesc.Attributes.Add( "href", 
											string.Format("{0}/Console.aspx?ConsoleGuid={1}&TabGuid={2}&TreeGuid={3}&ItemGuid={4}",
											                PathService.GetNSVirtualDir(),
											                 navCtrl.NSConsoleGuid.ToString(),
											                new Guid("98d86867-c1a3-4874-8b06-14314b611636").ToString(),
											                new Guid("a57fb0e9-0676-4e00-929a-6bb37dc1f888").ToString(),
											                 Brareza.SV.Constants.Guids.SWRClientSettingsFolderGuid));

				lnkPageDesc.Attributes.Add("target", "_blank");

				// Placeholder {5} is a new guid without dashes, so every request gets a distinct
				// frame name, "content" followed by 32 hex digits.
				lnkPrograms.Attributes.Add( "href", 
											string.Format("{0}/Item.aspx?ContentFrame=content{5}&ConsoleGuid={1}&TabGuid={2}&TreeGuid={3}&ItemGuid={4}",
											              PathService.GetNSVirtualDir(),
											                 navCtrl.NSConsoleGuid.ToString(),
											                new Guid("98d86867-c1a3-4874-8b06-14314b611636").ToString(),
											                new Guid("a57fb0e9-0676-4e00-929a-6bb37dc1f888").ToString(),
											                 new Guid("833ce48a-dc7d-481a-b367-7c82239d0bfc").ToString(),
											                 Guid.NewGuid().ToString().Replace("-","")));
                
				lnkPrograms.Attributes.Add("target", "_blank");

                PackageItem package = ((SVPackageUI)Page).Package;
				// The package guid is written in its default dashed form and becomes the
				// PackageGuid query argument that SWRPermissionsGrid.aspx requires.
				frameGrid.Attributes["src"] = string.Format("Portal\\SWRPermissionsGrid.aspx?PackageGuid={0}", package.Guid);
			}
			catch(Exception ex)
			{
				// The error is logged with an empty message, so only the exception itself
				// identifies it.
				EventLog.ReportException(string.Empty, ex);
			}
		}

		/// <summary>
		/// Runs after Page_Load, so it acts on the hrefs already set there. Returning false from
		/// onclick cancels the navigation that the href would otherwise still allow.
		/// </summary>
		private void Page_PreRender(object sender, System.EventArgs e)
		{
			if (!HaveWritePermission)
			{
				lnkPageDesc.Disabled = true;
				lnkPrograms.Disabled = true;
				lnkPageDesc.Attributes.Add("onclick", "return false"); 
				lnkPrograms.Attributes.Add("onclick", "return false"); 
			}
                
                
		}

		#endregion


		#region Web Form Designer generated code
		/// <summary>
		/// Both handlers are attached here, before the Load and PreRender events they handle are
		/// raised.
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
			this.PreRender += new System.EventHandler(this.Page_PreRender);
		}
		#endregion
	}
}
