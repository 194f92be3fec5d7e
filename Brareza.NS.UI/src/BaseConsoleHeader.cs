using System;
using System.Resources;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Collections.Specialized;
using System.Data;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;
using Brareza.NS.Presentation;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;
using Brareza.Common.UI;

namespace Brareza.NS.UI
{
	/// <summary>
	/// Base page for the console header. It builds the tabs and the toolbar of a console,
	/// selects the default tab and registers the client scripts of the header.
	/// </summary>
    [Guid("ab455eef-4829-482f-9e6f-3cf9eb3e88bb")]
    [Obsolete("This class will be made internal to the platform.")]
    public class BaseConsoleHeader : BrarezaPage
	{
		private string helpUrl = string.Empty;

		[NonSerialized]
		private BrarezaResourceManager m_localizedResMgr;
		[NonSerialized]
		private BrarezaResourceManager m_nonlocalizedResMgr;

		//====================================================
		// IMPLEMENTED FOR CONSOLE HEADER
		//====================================================
		// Add tab to given tab strip with guid of new tab, initial url and normal url
		protected void AddTab(TabStripCtrl tabs, Guid guid, string tabName, string initialUrl, string normalUrl)
		{
			Tab tab = new Tab();

			// Tab IDs are the guid without dashes; SetDefaultTabSelection compares against the
			// same form.
			tab.ID = guid.ToString().Replace("-", "");
			tab["Text"] = tabName;
			tab["InitialUrl"] = initialUrl;
			tab["NormalUrl"] = normalUrl;

			tabs.Tabs.Add(tab);
		}	

		//====================================================
		// IMPLEMENTED FOR CONSOLE HEADER
		//====================================================
		protected void AddToolbarButton(Panel toolbar, Guid guid, string url, string imgUrl, string toolTip, bool bShowModal, string strWindowSize)
		{
			LiteralControl button;
			string url1;

			if(url == null || url.Length == 0)
				url1 = "";
			else
			{
				// The button with this guid is taken as the help button; its url is later put into
				// the header script.
				if(guid == new Guid("3FE1C975-387D-4B0E-B098-CA0FE9D17B3E"))
					helpUrl = url;

				url1 = url;
			}

			string tooltip;
			// A missing tooltip or the literal "tooltip" means the localized string for the guid
			// is used instead.
			if(toolTip == null || toolTip.ToLower() == "tooltip")
			{
				tooltip = StringManager.GetString(guid, "Tooltip");
			}
			else  
			{
				tooltip = toolTip;
			}

			// Values are inserted into the markup and script without escaping, so urls and
			// tooltips must not hold quotes.
			button = new LiteralControl(string.Format(
				"<a href=\"javascript:Toolbar_OnClick('{0}',{4}, '{5}' )\"><img id=\"{1}\" src=\"{2}\" title=\"{3}\" onmouseover=\"javascript:BaseConsoleHeader_Toolbar_OnMouseOver(this)\" onmouseout=\"javascript:BaseConsoleHeader_Toolbar_OnMouseOut(this);\" style=\"margin: 1px; border-style: none\"></a>",
				url1, guid.ToString(), imgUrl, tooltip, bShowModal == true? "true" : "false", strWindowSize));

			toolbar.Controls.Add(button);
		}

		//===================================================================
		//Implement for console header
		//===================================================================

		/// <summary>
		/// A small helpful function to add a {variable}={value} to the end of 
		/// a URL string - the unique part being that it doesn't choke on pre-existing
		/// variables, and also supports an array of variables to exclude if necessary 
		/// </summary>
		/// <param name="url">The URL to add variables to (passed in)</param>
		/// <param name="args">The name-value collection of args to add</param>
		/// <param name="exceptions">A list of arguments to exclude from the URL</param>
		/// <returns>The original URL with the new {variable}={value} strings appended</returns>
		protected string AppendArgsToUrl(string url, NameValueCollection args, string[] exceptions)
		{
			StringBuilder urlBuilder = new StringBuilder(url);
			for(int i=0; i<args.Count; i++)
			{
				// Keys listed in exceptions are skipped; e.g. "a.aspx" with args x=1,y=2 and no
				// exceptions gives "a.aspx?x=1&y=2".
				if(Array.IndexOf(exceptions, args.Keys[i]) == -1 )
				{
					// Chooses "?" for the first argument and "&" after, so urls that already have
					// a query string are extended correctly.
					if(urlBuilder.ToString().IndexOf('?') == -1)
						urlBuilder.Append("?");
					else
						urlBuilder.Append("&");

					urlBuilder.AppendFormat("{0}={1}",
                        UIUtilities.EscapeForUrl(args.Keys[i]), UIUtilities.EscapeForUrl(args[i]));

				}
			}
			return urlBuilder.ToString();
		}

		//===================================================================
		//Implement for console header
		//===================================================================
		/// <summary>
		/// A handy property that returns the base path to the .aspx page scripts
		/// </summary>
		protected string BasePath
		{
			get { return UIUtilities.BasePath(Request.Url.GetLeftPart(UriPartial.Path)); }
		}

		/// <summary>
		/// Creates the tabs of the given console
		/// </summary>
		/// <param name="tabs">the TabStripCtrl that contains the tabs</param>
		/// <param name="consoleGuid">the Guid of the current console</param>
		protected void CreateStandardTabs(TabStripCtrl tabs, Guid consoleGuid)
		{
			DataTable tabTable;
			Guid guid;
			string text, url1, url2;
			
			string[] temp = new string[] {"TabGuid", "TreeGuid", "ConsoleGuid"};
			string[] exceptions = new string[] {"TabGuid", "ConsoleGuid"};

			BrireRenConsole aec = new BrireRenConsole();
			tabTable = aec.GetTabs(consoleGuid, this.Page.Request.Browser);
			
			foreach(DataRow row in tabTable.Rows)
			{
				guid = new Guid(row["Guid"].ToString());

				text = NS.Utilities.StringManager.GetString(guid, row["NameRef"].ToString());
				
				url1 = row["Url"].ToString();
				url2 = row["Url"].ToString();

				//leave the excluded arguments out of the URL before appending them.  We don't want to 
				// get duplications...ViewHistory.aspx doesn't handle it well.
				url2 = AppendArgsToUrl(url2, this.Request.QueryString, exceptions);
				if(url2.IndexOf('?') == -1)
					url2 += "?";
				else
					url2 += "&";
				// TabGuid and ConsoleGuid are always added last in braced form, so each appears
				// once after the copied arguments.
				url2 += "TabGuid=" + UIUtilities.EscapeForUrl(guid.ToString("B")) +
					"&ConsoleGuid=" + UIUtilities.EscapeForUrl(consoleGuid.ToString("B"));

				//leave the excluded arguments out of the URL before appending them.  We don't want to 
				// get duplications...ViewHistory.aspx doesn't handle it well.
				url1 = AppendArgsToUrl(url1, this.Request.QueryString, temp);
				if(url1.IndexOf('?') == -1)
					url1 += "?";
				else
					url1 += "&";
				url1 += "TabGuid=" + UIUtilities.EscapeForUrl(guid.ToString("B")) +
					"&ConsoleGuid=" + UIUtilities.EscapeForUrl(consoleGuid.ToString("B"));

				AddTab(tabs, guid, text, url2, url1);
			}
		}
		
		/// <summary>
		/// Creates the toolbar buttons of the given console
		/// </summary>
		/// <param name="toolbar">A Panel that contains the toolbar buttons</param>
		/// <param name="consoleGuid">the Guid of the current console</param>
		protected void CreateStandardToolbar(Panel toolbar, Guid consoleGuid, HttpBrowserCapabilities browser)
		{
			DataTable toolbarTable;
			BrireRenConsole aec = new BrireRenConsole();
			BrowserSupportLevel level = BrowserSupport.GetLevel(browser);

			toolbarTable = aec.GetConsoleToolbar(consoleGuid);
			foreach(DataRow row in toolbarTable.Rows)
			{
				//don't add help if the browser doesn't support it
				if(level != BrowserSupportLevel.Full && row["url"].ToString() == "help")
					continue;

				AddToolbarButton(toolbar, new Guid(Convert.ToString(row["guid"])), Convert.ToString(row["url"]), Convert.ToString(row["ImgUrl"]), Convert.ToString(row["tooltip"]), false, "none");
			}
		}

		/// <summary>
		/// Looks to see if an existing tab is given in the query string, or given in the
		/// last tabs cache file otherwise (can be not existant too - returns an empty guid then)
		/// </summary>
		/// <param name="consoleGuid">The GUID of the console being displayed</param>
		/// <returns>A Guid that represents the default tab to go to</returns>
		protected Guid GetDefaultTabSelection(Guid consoleGuid)
		{
			Guid finalTabGuid;		
			// A TabGuid that is not a valid guid throws here; only the history lookup below is
			// guarded.
			if(Request.QueryString["TabGuid"] != null)
				finalTabGuid = new Guid(Request.QueryString["TabGuid"]);
			else
			{
				finalTabGuid = Guid.Empty;
				try
				{
					// A failed history lookup is only logged, and Guid.Empty is returned so the
					// first tab is chosen.
					finalTabGuid = NavigationHistory.GetLastTab(consoleGuid, Session.SessionID); 
				}
				catch(Exception e)
				{
					NS.Logging.EventLog.ReportWarning("Error retrieving last visited tab: "+e.ToString(), "Console Header");

				}				
			}
			return finalTabGuid;
		}

		/// <summary>
		/// Sets the default tab to be the query string or the last held default as given by
		/// GetDefaultTabSelection()
		/// </summary>
		/// <param name="tabs">The tabstrip containing the tabs</param>
		/// <param name="consoleGuid">The Guid of the current console</param>
		protected void SetDefaultTabSelection(TabStripCtrl tabs, Guid consoleGuid)
		{
			// A user without any tab is denied access to the console.
			if (tabs.Tabs.Count == 0)
			{
				// A user who can see no tab is sent to the access denied page, and the tab script
				// below is not registered.
				ClientScript.RegisterStartupScript(typeof(BaseConsoleHeader),"consoleLoadError", "<script language='javascript'>window.open('/Brareza/NS/access_denied.aspx', '_top')</script>");

				string sUserName = SecurityContextManager.GetAuthenticationNameFromContext();
				if(sUserName == null)
					sUserName = "<Unknown User>";

				string sLogError = string.Format(
					"The current user '{0}' does not have sufficient access rights to " +
					"the Notification Server Console. To use the console, a user must be granted one or more " +
					"View Tab privileges.",
					sUserName);

				Logging.EventLog.ReportWarning(sLogError);
				return;
			}
                

			Guid selectedTabGuid = GetDefaultTabSelection(consoleGuid);
			// If no tab matches, the selection stays as it was; the check below falls back to the
			// first tab when it is -1.
			for(int i=0; i<tabs.Tabs.Count; i++)
			{
				if( ((Tab)tabs.Tabs[i]).ID == selectedTabGuid.ToString().Replace("-", "") )  
				{
					tabs.SelectedTabIndex = i;
				}
			}

			if(tabs.SelectedTabIndex == -1)
				tabs.SelectedTabIndex = 0;

			ClientScript.RegisterStartupScript(typeof(BaseConsoleHeader),"consoleTabs", "<script language='javascript'>BaseConsoleHeader_Tab_OnChange(true);</script>");
		}

        /// <summary>
        /// This method will catch any unexpected exceptions and log it for debugging.
        /// </summary>
        /// <param name="ex">the exception that was thrown</param>
        protected void StandardLoadEventExceptionHandler(Exception ex)
        {
            EventLog.ReportError("Exception thrown in console header: "+ex.ToString(), "Console Header");
            Application["PageError"] = ex;

            // Uses the same key as the access denied script, so only the first registered redirect
            // is emitted.
            ClientScript.RegisterStartupScript(typeof(BaseConsoleHeader), "consoleLoadError", "<script language='javascript'>window.open('/Brareza/NS/error.aspx', '_top')</script>");
        }


		private BrarezaResourceManager LocalizedResMgr
		{
			get
			{
				lock(this)
				{
					// Both managers are created lazily under a lock on the page, and both are
					// built from this type.
					if(m_localizedResMgr == null)
						m_localizedResMgr = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
				}
				return m_localizedResMgr;
			}
		}

		private BrarezaResourceManager NonLocalizedResMgr
		{
			get
			{
				lock(this)
				{
					if(m_nonlocalizedResMgr == null)
						m_nonlocalizedResMgr = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
				}
				return m_nonlocalizedResMgr;
			}
		}

        private void RenderScriptBlock(ResourceManager nonlocalizedrm, string typeName)
        {
            string strScriptBlock;
            string strScriptBlockName = typeName + "_Script";

            // Browsers reporting Netscape or Mozilla get a separate script resource.
            if (this.Page.Request.Browser.Browser.ToUpper() == "NETSCAPE" ||
                this.Page.Request.Browser.Browser.ToUpper() == "MOZILLA")
            {
                strScriptBlock = nonlocalizedrm.GetString("BaseConsoleHeader_Script_Netscape_nonlocalized");
            }
            else
            {
                strScriptBlock = nonlocalizedrm.GetString("BaseConsoleHeader_Script_nonlocalized");
            }

            if(strScriptBlock == null || strScriptBlock.Length == 0 )
                throw new InvalidOperationException("ScriptBlock resource not found");

            // The help url is only known after toolbar buttons are added, so the toolbar must be
            // built before OnLoad renders this block.
            strScriptBlock = strScriptBlock.Replace("{0}", helpUrl);

            if(!this.Page.ClientScript.IsClientScriptBlockRegistered( typeof(BaseConsoleHeader), strScriptBlockName ))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(BaseConsoleHeader), strScriptBlockName, strScriptBlock);
            }
        }

		protected void RenderScriptVarsBlock(ResourceManager localizedrm, ResourceManager nonlocalizedrm, string typeName)
		{
			string strScriptVarsBlock;
			string strScriptVarsBlockName = typeName + "_ScriptVars";
			
			strScriptVarsBlock = nonlocalizedrm.GetString("BaseConsoleHeader_ScriptVars_nonlocalized");
			
			if(strScriptVarsBlock == null || strScriptVarsBlock.Length == 0 )
				throw new InvalidOperationException("ScriptVarsBlock resource not found");

			// The resource is a format string with slots 0 to 3 for base path and three localized
			// messages; literal braces in it must be doubled.
			strScriptVarsBlock = String.Format(strScriptVarsBlock, BasePath, 
				localizedrm.GetString("BaseConsoleHeader_NoHelpSpecified"),
				localizedrm.GetString("BaseConsoleHeader_MiscHelpErrorPrefix"),
				localizedrm.GetString("BaseConsoleHeader_NoURLSpecified"));


			if(!this.Page.ClientScript.IsClientScriptBlockRegistered( typeof(BaseConsoleHeader), strScriptVarsBlockName ))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(BaseConsoleHeader), strScriptVarsBlockName, strScriptVarsBlock);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			// Uses the declaring type, so script block names stay the same for derived pages.
			Type currentType = MethodInfo.GetCurrentMethod().ReflectedType;


			base.OnLoad (e);

			BrarezaResourceManager localizedrm = this.LocalizedResMgr;
			BrarezaResourceManager nonlocalizedrm = this.NonLocalizedResMgr;

			RenderScriptBlock(nonlocalizedrm, currentType.FullName); 
			RenderScriptVarsBlock(localizedrm, nonlocalizedrm, currentType.FullName);
		}
    }
}
