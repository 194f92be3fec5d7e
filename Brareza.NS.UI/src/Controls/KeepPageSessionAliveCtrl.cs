/*
 * Keeps the session alive by registering callback scripts once per page. OnPreRender calls
 * ManualRender, which fills resource templates with values such as the callback minutes and the
 * base path. It registers two client script blocks, a shared pair of script includes, and two
 * startup scripts. A missing template throws. Render writes only Text.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Web;
using System.Web.SessionState;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.NS.Configuration;
using Brareza.NS.Utilities;
using Brareza.Common.UI;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This control is used to keep the asp.net user session on the server alive until the client browser
	/// closes.
	/// 
	/// 1. It registers script that calls back into the asp.net server periodically. The call back time is
	///    the session timeout (or the ns web server cache timeout setting, if present) minus 5 minutes,
	///    or minus 1 minute for short timeouts, with a minimum of 1.
	/// 2. Normal usage is to just include this control in the page, no need to set up anything.
	/// </summary>
	[
	DefaultProperty("Text"),
	ToolboxData("<{0}:KeepPageSessionAliveCtrl runat=server></{0}:KeepPageSessionAliveCtrl>"),
	Guid("817efebd-4d15-403f-8b4a-8947f1830d0c")
	]
	[Obsolete("This class will be removed or made internal to the platform.")]
	public class KeepPageSessionAliveCtrl : WebControl
	{
		private String text;


		[Category("Appearance"),Bindable(true),DefaultValue("")]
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
		/// The page argument is ignored and the same root path is always returned.
		/// RenderWebServiceBlock appends the Includes folder to it.
		/// </summary>
		public static string BasePath( System.Web.UI.Page page )
		{
			return "/Brareza/NS/";
		}

		public static int ReActivatePageStateSessionCallTime( System.Web.UI.Page page )
		{
			int timeOut = page.Session.Timeout;
            // A non-empty cache timeout setting replaces the session timeout. Convert.ToInt32
            // throws FormatException if the setting is not numeric.
            String nsWebServerCacheTimeOut = Core.Settings["NSWebServerCacheTimeOut"] as String;
            if (nsWebServerCacheTimeOut != null && nsWebServerCacheTimeOut.Length > 0)
            {
                timeOut = Convert.ToInt32(Core.Settings["NSWebServerCacheTimeOut"]);
            }

            // Worked values: 20 gives 15, 3 gives 2, and 0 or a negative value gives 1, so the
            // result is never below 1.
            return  timeOut > 5 ? timeOut-5 : (timeOut <= 1 ? 1 : timeOut - 1);
		}

		public static void ManualRender( System.Web.UI.Page page )
		{
			// get me my name
			Type type = MethodBase.GetCurrentMethod().ReflectedType;

			// get my resources
			BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager();

			// render out my stuff
			RenderScriptBlock( rm, type.FullName, page );
			// Each block is keyed by the type's full name plus a suffix, so repeated calls on one
			// page register nothing new.
			RenderScriptVarsBlock( rm, type.FullName, page );
			RenderStartupScriptBlock( rm, type.FullName, page );
			RenderWebServiceBlock( rm, type.FullName, page );
		}

		protected override void OnPreRender(EventArgs e)
		{
			// ManualRender is public and static, so a page can also call it without hosting this
			// control.
			ManualRender( Page );
			base.OnPreRender (e);
		}

		protected static void RenderScriptBlock( ResourceManager rm, string typeName, System.Web.UI.Page page )
		{
            string scriptBlockName = typeName + "_Script";

			string scriptLiteral = rm.GetString( "ScriptBlock_nonlocalized" );

			// An absent or empty template throws here, which aborts the page's PreRender.
			if( scriptLiteral == null || scriptLiteral.Length == 0 )
			{
				throw new InvalidOperationException("Script resource not found");
			}

			// With local web services, ApplicationPath "/" yields "/" and "/App/" yields "/App/".
			// Otherwise the fixed root path is used.
			string webServiceURL = (Brareza.Common.UIUtilities.UseLocalWebServices() ? page.Request.ApplicationPath.TrimEnd('/') + "/" : "/Brareza/NS/");

			// The arguments fill {0} through {4} in order. The page guid function text loses its
			// trailing parentheses, so "f()" becomes "f".
			scriptLiteral = String.Format(scriptLiteral,
				ReActivatePageStateSessionCallTime(page),
				BasePath(page),
				PageGuidCtrl.BrarezaPageGuid,
				PageGuidCtrl.BrarezaPageGuidFunction(page).TrimEnd(new char[]{'(',')'}),
				webServiceURL);

			if( !page.ClientScript.IsClientScriptBlockRegistered( typeof(KeepPageSessionAliveCtrl), scriptBlockName ) )
			{
				page.ClientScript.RegisterClientScriptBlock(typeof(KeepPageSessionAliveCtrl), scriptBlockName, scriptLiteral);
			}
		}		

		protected static void RenderScriptVarsBlock( ResourceManager rm, string typeName, System.Web.UI.Page page )
		{

			string scriptBlockName = typeName + "_ScriptVars";

			string scriptLiteral = rm.GetString("ScriptVarsBlock_nonlocalized" );

			if( scriptLiteral == null || scriptLiteral.Length == 0 )
			{
				throw new InvalidOperationException("ScriptVarsBlock resource not found");
			}

			// The localized error text fills {0}. A null lookup formats as empty text.
			scriptLiteral = String.Format(scriptLiteral, rm.GetString("ReActivatePageSessionStateError"));

			if( !page.ClientScript.IsClientScriptBlockRegistered( typeof(KeepPageSessionAliveCtrl), scriptBlockName ) )
			{
				page.ClientScript.RegisterClientScriptBlock(typeof(KeepPageSessionAliveCtrl), scriptBlockName, scriptLiteral);
			}

			// include the web service call scripts
			//

 			string js = "\r\n"+
					"<script language=\"javascript\" src=\"/Brareza/NS/includes/XMLHttpRequest.js\" type=\"text/javascript\"></script>\r\n"+
					"<script language=\"javascript\" src=\"/Brareza/NS/includes/webservicecall.js\" type=\"text/javascript\"></script>";
			// This key has no type-name prefix, so the two includes are emitted at most once per
			// page under this type.
			if (!page.ClientScript.IsClientScriptBlockRegistered(typeof(KeepPageSessionAliveCtrl), "_JSWebServiceBlock"))
			{
				page.ClientScript.RegisterClientScriptBlock(typeof(KeepPageSessionAliveCtrl), "_JSWebServiceBlock", js);
			}
		}	
		
		protected static void RenderStartupScriptBlock( ResourceManager rm, string typeName, System.Web.UI.Page page )
		{
			string scriptBlockName = typeName + "_StartupScriptBlock";

			string scriptLiteral = rm.GetString( "StartupScriptBlock_nonlocalized" );

			if( scriptLiteral == null || scriptLiteral.Length == 0 )
			{
				throw new InvalidOperationException("StartupScript resource not found");
			}

			// The startup script recomputes and receives the same callback minutes as the main
			// script block.
			scriptLiteral = String.Format(scriptLiteral, ReActivatePageStateSessionCallTime(page));

			if( !page.ClientScript.IsStartupScriptRegistered( typeof(KeepPageSessionAliveCtrl), scriptBlockName ))
			{
				page.ClientScript.RegisterStartupScript(typeof(KeepPageSessionAliveCtrl), scriptBlockName, scriptLiteral);
			}
		}

		protected static void RenderWebServiceBlock( ResourceManager rm, string typeName, System.Web.UI.Page page )
		{
			string scriptBlockName = typeName + "_WebService";

			string arStartupResource = rm.GetString( "WebServiceBlock_nonlocalized" );

			if( arStartupResource == null || arStartupResource.Length == 0 )
			{
				throw new InvalidOperationException("WebServiceBlock resource not found");
			}

			// Gives the Includes folder under BasePath, so the resource receives
			// "/Brareza/NS/Includes/".
			string startupScript = string.Format( arStartupResource, BasePath(page)+ "Includes/");

			if( !page.ClientScript.IsStartupScriptRegistered(typeof(KeepPageSessionAliveCtrl), scriptBlockName ) )
			{
				page.ClientScript.RegisterStartupScript(typeof(KeepPageSessionAliveCtrl), scriptBlockName, startupScript);
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			// base.Render is not called, so no surrounding tag is written, and a null Text writes
			// nothing.
			output.Write(Text);
		}
	}
}
