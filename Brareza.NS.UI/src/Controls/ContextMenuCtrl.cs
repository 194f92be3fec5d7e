/*
 * Renders a context-menu web control whose behaviour lives almost entirely in client script,
 * registered during pre-render rather than written in Render. OnPreRender builds the child
 * NavigationCtrl, loads one resource manager and passes it to four helpers. These register a
 * variables block, a formatted main script block, include tags for web-service calls, and a
 * startup script, each under a fixed type and key so that several instances on one page register
 * once. The main block embeds a postback reference with the argument "PageRefreshRequested". When
 * the client posts it back, RaisePostBackEvent sets IsPageRefreshRequested and raises
 * PageRefreshRequested.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Data;

using Brareza.NS.Configuration;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Common;
using Brareza.NS.Scoping;
using Brareza.NS.UI.Controls;
using Brareza.NS.Discovery;
using Brareza.Common.UI;

namespace Brareza.NS.UI.Controls
{
	[System.Runtime.InteropServices.GuidAttribute("4cfecdfe-132b-449f-8bba-c0d2b4bedede")]
	[DefaultProperty("Text"), ToolboxData("<{0}:ContextMenuCtrl runat=server></{0}:ContextMenuCtrl>")]
	public class ContextMenuCtrl : WebControl, IPostBackEventHandler
	{
		private string text;
		private NavigationCtrl m_navigationCtrl;
		private string m_strCodeBasePath;
		/// <summary>
		/// Set only in RaisePostBackEvent; it is not kept in view state, so it reflects the current
		/// postback alone.
		/// </summary>
		private bool m_bPageRefreshRequested;
		/// <summary>
		/// RenderScriptBlock treats "content" in any letter case as a request to take the frame
		/// name from the ContentFrame query-string value instead.
		/// </summary>
		private string target = "content";

		public static readonly string SelectNodeAndRefreshTreeGuid = "3a207f5e-d5a1-462a-8655-823b212e0b7c";
		public static readonly string SelectCurrentNodeGuid = "b0f62363-0fd4-4e6e-ba32-d0c0333a1bf5";
		public static readonly string RefreshTreeGuid = "9ba9b1cf-1bb7-4242-b159-e11c1572b303";

		/// <summary>
		/// Whether any handler is attached is written into the script as "true" or "false", so
		/// handlers must be attached before OnPreRender to reach the client.
		/// </summary>
		public event EventHandler PageRefreshRequested;

		public bool IsPageRefreshRequested
		{
			get
			{
				return m_bPageRefreshRequested;
			}
		}

		#region Properties

		[Category("Appearance"), DefaultValue(""), Bindable(true)]
		public string Text
		{
			get
			{
				return text;
			}

			set
			{
				text = value;
			}
		}

		/// <summary>
		/// The url target for custom menu items that are of type Url.
		/// </summary>
		[DefaultValue("content"), Description("The target frame to load the menu item's URL when its type=3.")]
		public string Target
		{
			get
			{
				return this.target;
			}

			set
			{
				this.target = value;
			}
		}

		/// <summary>
		/// If true, use the BrarezaMenu, if false, use the old DHTML menu
		/// </summary>
		[Browsable(false)]
		public bool UseBrarezaMenu
		{
			// A missing setting means false. Any integer other than zero means true, e.g. "1" or
			// "-1" give true and "0" gives false. A non-numeric string raises FormatException,
			// which is wrapped with the setting's name.
			get
			{
				// Read settings to determine whether we should use the Brareza menu or the DHTML menu
				object oValue = Brareza.NS.Configuration.Core.Settings["UseBrarezaMenu"];
				if( oValue == null )
					return false;

				try
				{
					return Convert.ToInt32(oValue) == 0 ? false : true;
				}
				catch( FormatException fe )
				{
					throw new BrireRenException("Setting 'UseBrarezaMenu' is not a valid integer", fe);
				}
			}
		}

		/// <summary>
		/// Only used for adding the CodeBase in an AppstallCommand script.
		/// </summary>
		[DefaultValue(""), Bindable(true), Category("Data")]
		public string CodeBasePath
		{
			get
			{
				// A null or empty stored value falls back to the fixed default path, so assigning
				// "" restores the default.
				if (m_strCodeBasePath != null && m_strCodeBasePath.Length > 0)
					return m_strCodeBasePath;
				else
					return "/Brareza/NS/NSCap/Bin/Win32/X86";
			}
			set
			{
				m_strCodeBasePath = value;
			}
		}
		#endregion

		#region Methods

		#region Render Table

		/// <summary>
		/// Create child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			// OnPreRender calls EnsureChildControls, so this child exists before any script is
			// registered.
			m_navigationCtrl = new NavigationCtrl ();
			this.Controls.Add ( m_navigationCtrl );
		}

		protected override void OnPreRender(EventArgs e)
		{
			EnsureChildControls();

			BrarezaResourceManager rm = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();

			// Each helper throws InvalidOperationException when its resource string is missing or
			// empty, which aborts pre-render of the page.
			RenderScriptVarsBlock( rm );
			RenderScriptBlock( rm );
			RenderStartupScriptBlock( rm );
			RenderWebServiceBlock ( rm );
			
			base.OnPreRender (e);
		}
		#region RenderScriptVarsBlock
		protected void RenderScriptVarsBlock( System.Resources.ResourceManager rm )
		{
			string strScriptVarsBlock = rm.GetString("ScriptVarsBlock_nonlocalized");
				
			if (strScriptVarsBlock == null || strScriptVarsBlock.Length == 0)
				throw new InvalidOperationException("ScriptVarsBlock resource not found");

			string strScriptVarsBlockKey = "ContextMenuCtrl_ScriptVarsBlock";
			// Keyed by this type, so only the first instance on a page registers the block.
			if (! this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(ContextMenuCtrl), strScriptVarsBlockKey) )	
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(ContextMenuCtrl), strScriptVarsBlockKey, strScriptVarsBlock);
			}
		}
		#endregion

		#region RenderScriptBlock
		protected void RenderScriptBlock( System.Resources.ResourceManager rm)
		{
			Guid guidMSMenu	= new Guid("275E2FE0-7486-11D0-89D6-00A0C90C9B67");
			Guid guidConsole = new Guid("34624791-BF9F-40FD-858A-1AD31F5AA9C3");
					
			string strCodeBaseBefore = "mcsimenu.cab#version=1,0,0,47";
			string strCodeBaseAfter = "BrarezaNSConsole.cab#version=6,0,2,0";
			bool bUseBrarezaMenu = this.UseBrarezaMenu;	// And therefore use Guid 'GuidConsole' to create the console object
			// For local web services the path is the application root with exactly one trailing
			// slash: "/App" and "/App/" both give "/App/", and "/" gives "/".
			string strPathToWebServices = (Brareza.Common.UIUtilities.UseLocalWebServices()) ? this.Page.Request.ApplicationPath.TrimEnd('/') + "/" : "/Brareza/NS/";
			// The resource is a composite format string; the arguments below fill its placeholders
			// in order, and a placeholder beyond the last argument makes String.Format throw
			// FormatException.
			string strScriptBlock = rm.GetString("ScriptBlock_nonLocalized");	
			if (strScriptBlock == null || strScriptBlock.Length == 0)
				throw new InvalidOperationException("Script resource not found");

			// Unused slots get empty strings, and enum targets are passed as integers. The frame
			// name is escaped by EncodeScriptString because it can come from the query string. The
			// postback reference makes the client call RaisePostBackEvent with
			// "PageRefreshRequested".
			strScriptBlock = String.Format(strScriptBlock,
				"",	//{0}
				"",	//{1}
				"", //{2}
				"",	//{3}
				"",	//{4}
				"",	//{5}
				EncodeScriptString("CONTENT".Equals(Target.ToUpper())? this.Page.Request.QueryString["ContentFrame"] : Target),	//{6}
				rm.GetString("ErrorRefreshMsg"),//{7}
				CodeBasePath, //{8}
				"",
				"",
				"",
				"",
				"",
				"",
				((int)ContextMenuItemTarget.Node),
				((int)ContextMenuItemTarget.Group),
				((int)ContextMenuItemTarget.Resource),
				((int)ContextMenuItemTarget.ResourceOrGroup),
				((int)ContextMenuItemTarget.ResourceOrGroupOrNode),
				((int)ContextMenuItemTarget.ResourcesOrGroups),
				bUseBrarezaMenu ? guidConsole : guidMSMenu,//{21}
				bUseBrarezaMenu ? strCodeBaseAfter : strCodeBaseBefore,//{22}
				this.Page.ClientScript.GetPostBackEventReference(this, "PageRefreshRequested"),//{23}
				PageRefreshRequested != null ? "true" : "false",		//{24}
				rm.GetString("ErrorUrlMaxLengthExceeded"),  //{25}
				((int)ContextMenuItemTarget.MultiResource),		//{26}
				strPathToWebServices,			//{27}
				((int)ContextMenuItemTarget.ActiveGroup),		//{28}
				((int)ContextMenuItemTarget.ActiveGroupOrNode),		//{29}
				rm.GetString("ErrorProcessingContextMenu"),			//{30}
				rm.GetString("ErrorCallingWebService"));			//{31}

				
			this.Page.ClientScript.GetPostBackEventReference(this, "whatever");
			string strScriptBlockKey = "ContextMenuCtrl_ScriptBlockt";
			if (! this.Page.ClientScript.IsClientScriptBlockRegistered( typeof(ContextMenuCtrl), strScriptBlockKey) )	
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(ContextMenuCtrl), strScriptBlockKey, strScriptBlock);
			}
		}
		#endregion

		private static string EncodeScriptString(string value)
		{
			if (value == null)
				return string.Empty;

			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' || c == ' ')
					sb.Append(c);
				else
					sb.AppendFormat("\\u{0:x4}", (int)c);
			}
			return sb.ToString();
		}

		protected  void RenderWebServiceBlock ( System.Resources.ResourceManager rm )
		{
			string strWebServiceBlock = @"
<script type=""text/javascript"" src=""/Brareza/NS/includes/XMLHttpRequest.js""></script>
<script type=""text/javascript"" src=""/Brareza/NS/includes/webservicecall.js""></script>";

			// Uses its own key, so the include tags are emitted once per page independently of the
			// other blocks.
			if ( !this.Page.ClientScript.IsClientScriptBlockRegistered( typeof ( ContextMenuCtrl ), "_JSWebServiceBlock" ) )
				this.Page.ClientScript.RegisterClientScriptBlock( typeof ( ContextMenuCtrl ), "_JSWebServiceBlock", strWebServiceBlock );
		}

		
		#region RenderStartupScriptBlock
        protected void RenderStartupScriptBlock(System.Resources.ResourceManager rm)
        {
      		string strStartupScriptBlock = rm.GetString("StartupScriptBlock_nonlocalized");	
			if (strStartupScriptBlock == null || strStartupScriptBlock.Length == 0)
				throw new InvalidOperationException("StartupScript resource not found");
			
			string strStartupScriptBlockKey = "ContextMenuCtrl_StartupScriptBlock";
			// A startup script is emitted by ASP.NET near the end of the form, after the script
			// blocks registered above.
			if (! this.Page.ClientScript.IsStartupScriptRegistered( typeof(ContextMenuCtrl), strStartupScriptBlockKey) )	
			{
				this.Page.ClientScript.RegisterStartupScript(typeof(ContextMenuCtrl), strStartupScriptBlockKey, strStartupScriptBlock);
			}
		}
		#endregion

		protected override void Render ( HtmlTextWriter output )
		{
			// The base rendering is not called, so this method outputs only Text and no child
			// control markup.
			output.Write( Text );
		}
		#endregion

		#region RaisePostBackEvent
		public void RaisePostBackEvent(string eventArgument)
		{
			// Any other argument is ignored. The flag is set before handlers run, so a handler
			// reading IsPageRefreshRequested sees true.
			if( eventArgument == "PageRefreshRequested" )
			{
				m_bPageRefreshRequested = true;

				if( PageRefreshRequested != null )
					PageRefreshRequested(this, EventArgs.Empty);
			}
		}
		#endregion

		#endregion
	}
}
