using Brareza.NS.Utilities;
using Brareza.Common.UI;

using Brareza.NS;

using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The NavigationCtrl allows the application to navigate the console tree controls.
	/// 
	/// You need to pass in the console to navigate to. The known consoles and their urls
	/// are read from the database.
	/// 
	/// This control uses the following guids to represent console, reporting and tasks:
	///  	NSConsole = 524C9C33-EE22-4a48-8B20-050120021DB6
	///  	NSTasksTab = 95FB00CE-06D1-4830-9BED-98458CFCDF77
	///  	NSTasksTree = E7D59624-359C-44C5-BE2A-995EE4903800
	///  	ReportingTab = F2F5CD2C-DEAE-43E3-8A34-6E0B86AD9A9A
	///  	ReportingTree = 8913A0C3-6408-41fd-9367-E179B8EAF8E3
	///  	CollectionsNavigationTab = A715D055-53F8-4481-8AF8-E8505DD64B5E
	///  	CollectionsNavigationTree = 0136C3E7-1502-4c08-8D80-3F5C1787EB75
	///  	CollectionsByName = 66455832-DE32-4944-94E2-2C228670DE14
	/// They are defined as read-only fields in this control for convenience.
	/// 
	/// This control registers its own javascript code necessary to support the Navigate function.
	/// 
	/// A quick navigate is used when the target lies on the current console, tab and tree. It relies on
	/// the existing left nav tree on the target page.
	/// </summary>
	/// <seealso cref="BrireRenConsole"/>
	[ToolboxData("<{0}:NavigationCtrl runat=\"server\"></{0}:NavigationCtrl>")]
	[Guid("fdf1e33d-f2cc-4593-9bb6-2abd0b52a7f3")]
	public class NavigationCtrl : WebControl, INamingContainer
	{
		/// <summary>
		/// Navigate to the given console, without specifying a tab, tree, or node under which to search.
		/// </summary>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		public void Navigate(Guid consoleGuid)
		{
			Navigate(null, consoleGuid, Guid.Empty, Guid.Empty, Guid.Empty, null, null, false);
		}

		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified.
		/// </summary>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		/// <param name="tabGuid">The guid of the tab on which to search for the node.</param>
		/// <param name="treeGuid">The guid of the tree on which to search for the node.</param>
		/// <param name="itemGuid">The guid of the item to navigate to.</param>
		public void Navigate(Guid consoleGuid, Guid tabGuid, Guid treeGuid, Guid itemGuid)
		{
			Navigate(null, consoleGuid, tabGuid, treeGuid, itemGuid, null, null, false);
		}
    
		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified, 
		/// as well as arguments too be passed onto the new page.
		/// </summary>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		/// <param name="tabGuid">The guid of the tab on which to search for the node.</param>
		/// <param name="treeGuid">The guid of the tree on which to search for the node.</param>
		/// <param name="itemGuid">The guid of the item to navigate to.</param>
		/// <param name="args">Arguments to be sent to the new page. Note that you must url encode any arguments.</param>
		public void Navigate(Guid consoleGuid, Guid tabGuid, Guid treeGuid, Guid itemGuid, string args)
		{
			Navigate(null, consoleGuid, tabGuid, treeGuid, itemGuid, args, null, false);
		}

		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified, 
		/// just as if the browser were navigated with parameters on the query string. 'once only' parms
		/// are stored and should be accessed only once (such as calls to launch msgboxctrl, etc).
		/// </summary>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		/// <param name="tabGuid">The guid of the tab on which to search for the node.</param>
		/// <param name="treeGuid">The guid of the tree on which to search for the node.</param>
		/// <param name="itemGuid">The guid of the item to navigate to.</param>
		/// <param name="args">QueryString arguments to be sent to the new page. Note that you must url encode any arguments.</param>
		/// <param name="onceOnlyArgs">QueryString arguments to be sent to the new page. These arguments are only available at page load
		/// and are cleared on the next page request.</param>
		public void Navigate(Guid consoleGuid, Guid tabGuid, Guid treeGuid, Guid itemGuid, string args, string onceOnlyArgs)
		{
			Navigate(null, consoleGuid, tabGuid, treeGuid, itemGuid, args, onceOnlyArgs, false);
		}
		

		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified and
		/// setting the page content value (nonnavigable).
		/// </summary>
		/// <param name="destWindow">The destination window in the page (useful for modal windows, pass null to use _self value).</param>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		public void Navigate(string destWindow, Guid consoleGuid)
		{
			Navigate(destWindow, consoleGuid, Guid.Empty, Guid.Empty, Guid.Empty, null, null, false);
		}

		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified and
		/// setting the page content value (nonnavigable).
		/// </summary>
		/// <param name="destWindow">The destination window in the page (useful for modal windows, pass null to use _self value).</param>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		/// <param name="tabGuid">The guid of the tab on which to search for the node.</param>
		/// <param name="treeGuid">The guid of the tree on which to search for the node.</param>
		/// <param name="itemGuid">The guid of the item to navigate to.</param>
		public void Navigate(string destWindow, Guid consoleGuid, Guid tabGuid, Guid treeGuid, Guid itemGuid)
		{
			Navigate(destWindow, consoleGuid, tabGuid, treeGuid, itemGuid, null, null, false);
		}
    
		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified and
		/// setting the page content value (nonnavigable).
		/// </summary>
		/// <param name="destWindow">The destination window in the page (useful for modal windows, pass null to use _self value).</param>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		/// <param name="tabGuid">The guid of the tab on which to search for the node.</param>
		/// <param name="treeGuid">The guid of the tree on which to search for the node.</param>
		/// <param name="itemGuid">The guid of the item to navigate to.</param>
		/// <param name="args">Arguments to be sent to the new page. Note that you must url encode any arguments.</param>
		public void Navigate(string destWindow, Guid consoleGuid, Guid tabGuid, Guid treeGuid, Guid itemGuid, string args)
		{
			Navigate(destWindow, consoleGuid, tabGuid, treeGuid, itemGuid, args, null, false);
		}
    
		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified.'Once only' 
		/// args are stored and should be accessed only once (such as calls to launch msgboxctrl, etc).
		/// </summary>
		/// <param name="destWindow">The destination window in the page (useful for modal windows, pass null to use _self value).</param>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		/// <param name="tabGuid">The guid of the tab on which to search for the node.</param>
		/// <param name="treeGuid">The guid of the tree on which to search for the node.</param>
		/// <param name="itemGuid">The guid of the item to navigate to.</param>
		/// <param name="args">QueryString arguments to be sent to the new page. Note that you must url encode any arguments.</param>
		/// <param name="onceOnlyArgs">QueryString arguments to be sent to the new page. These arguments are only available at page load
		/// and are cleared on the next page request.</param>
		public void Navigate(string destWindow, Guid consoleGuid, Guid tabGuid, Guid treeGuid, Guid itemGuid, string args, string onceOnlyArgs)
		{
			Navigate(destWindow, consoleGuid, tabGuid, treeGuid, itemGuid, args, onceOnlyArgs, false);
		}

		/// <summary>
		/// Navigate to the given console, specifying the tab on which to search for the node specified.
		/// </summary>
		/// <param name="destWindow">The destination window within the console client frame, such as ASPnav or reportframe</param>
		/// <param name="consoleGuid">The guid of the console to navigate to.</param>
		/// <param name="tabGuid">The guid of the tab on which to search for the node.</param>
		/// <param name="treeGuid">The guid of the tree on which to search for the node.</param>
		/// <param name="itemGuid">The guid of the item to navigate to.</param>
		/// <param name="args">Arguments to be sent to the new page. Note that you must url encode any arguments.</param>
		/// <param name="onceOnlyArgs">QueryString arguments to be sent to the new page. These arguments are only available at page load
		/// and are cleared on the next page request.</param>
		/// <param name="forceRefresh">Whether or not to refresh the tree item in quicknavigate.</param>
		public void Navigate(string destWindow, Guid consoleGuid, Guid tabGuid, Guid treeGuid, Guid itemGuid, string args, string onceOnlyArgs, bool forceRefresh)
		{
 			// Navigate can be called before OnLoad, so the console map is built lazily here as
 			// well; if OnLoad failed to build it, this call rebuilds it and lets the exception
 			// surface.
 			if(m_consoleToUrl == null)
			{
 				ConstructConsoleToUrlHashtable();
 			}

			// see if we know about this Console
			bool found = false;
			// Only membership is checked; the URL for each console reaches the client through the
			// array built in ConstructConsoleArray, not through this method.
			foreach( Guid key in m_consoleToUrl.Keys )
			{
				if( consoleGuid == key )
				{
					found = true;
					break;
				}
			}

			if( !found )
			{
				throw new ArgumentException("Navigate called with unknown console GUID");
			}
			
			// build the startup javascript
			string scriptLiteral;
			string currConsoleGuid;
			string currTabGuid;
			string currTreeGuid;
			string currParentGuid;
			// The current page's query string guids are lower case or null, which is why the
			// target guids below are lower-cased before comparing.
			GetUrlGuids(out currConsoleGuid, out currTabGuid, out currTreeGuid, out currParentGuid);
			if (destWindow==null || destWindow=="_self")
			{
				// A quick navigate applies only when the target window is this one and console,
				// tab and tree all match the current page; an empty tab or tree guid only matches
				// if the page carries the all-zero guid.
				if (consoleGuid.ToString().ToLower()==currConsoleGuid && tabGuid.ToString().ToLower()==currTabGuid && treeGuid.ToString().ToLower()==currTreeGuid)
				{
					// Any args or once-only args force a full navigate, because the quick script
					// takes only the item guid and the refresh flag.
					if ((args==null || args=="") && (onceOnlyArgs==null || onceOnlyArgs==""))
					{
						scriptLiteral = ResMgr.GetString("QuickStartupScriptBlock_nonlocalized");
						if( scriptLiteral == null || scriptLiteral.Length == 0 )
						{
							throw new InvalidOperationException("Resource QuickStartupScriptBlock missing");
						}
						// Both arguments are emitted as JavaScript literals, for example
						// "\"1a2b...\"" and "true" or "false".
						m_startupScriptBlock = String.Format(scriptLiteral, "\"" + itemGuid.ToString().ToLower() + "\"", Convert.ToString(forceRefresh).ToLower());
						SetOnceOnlyArgs(onceOnlyArgs);
						return;
					}
				}
			}
			// Full navigate: empty guids become the JavaScript literal null, and args are quoted
			// unescaped, so they must not contain a double quote.
			scriptLiteral = ResMgr.GetString("StartupScriptBlock_nonlocalized" );

			if( scriptLiteral == null || scriptLiteral.Length == 0 )
			{
				throw new InvalidOperationException("Resource StartupScriptBlock missing");
			}

			// Only the last call per request takes effect, since each call overwrites
			// m_startupScriptBlock and only one startup block is registered.
			m_startupScriptBlock = 
				String.Format(
					scriptLiteral, 
					destWindow != null ? "\"" + destWindow + "\"" : "\"_self\"",
					"\"" + consoleGuid.ToString().ToLower() + "\"",
					tabGuid != Guid.Empty ? "\"" + tabGuid.ToString().ToLower() + "\"" : "null",
					treeGuid != Guid.Empty ? "\"" + treeGuid.ToString().ToLower() + "\"" : "null",
					itemGuid != Guid.Empty ? "\"" + itemGuid.ToString().ToLower() + "\"" : "null",
					args != null ? "\"" + args + "\"" : "null");

			// save off 'once only' args
			//
			SetOnceOnlyArgs(onceOnlyArgs);
		}

		/// <summary>
		/// Navigate to the parent of the current item, as given by the query string of the current page.
		/// </summary>
		public void NavigateToParent(bool forceRefresh)
		{
			string consoleGuid;
			string tabGuid;
			string treeGuid;
			string parentGuid;

			GetUrlGuids(out consoleGuid, out tabGuid, out treeGuid, out parentGuid);

			// All four guids must be present in the query string; a malformed guid counts as
			// missing because GetUrlGuids returns null for it.
			if (consoleGuid != null && tabGuid != null && treeGuid != null && parentGuid != null)
			{
				Navigate(null, new Guid(consoleGuid), new Guid(tabGuid), new Guid(treeGuid), new Guid(parentGuid), null, null, forceRefresh);
			}
			else
			{
				throw new BrireRenException("Unable to navigate to the parent node, query string is missing information.");
			}            
		}

		/// <summary>
		/// Replaces the current item in an asp:Navtree with a new sibling guid.
		/// </summary>
		public void NavigateToSibling(Guid siblingGuid, string args, string onceOnlyArgs, bool forceRefresh)
		{
 			// With no args only the item in the current tree is swapped, so the current console,
 			// tab and tree are not needed.
 			if ((args == null || args == "") && (onceOnlyArgs == null || onceOnlyArgs == ""))
			{
	 			// just do the sibling replacement
				string scriptLiteral;
				scriptLiteral = ResMgr.GetString("QuickStartupScriptBlock_nonlocalized" );
 
				if( scriptLiteral == null || scriptLiteral.Length == 0 )
				{
					throw new InvalidOperationException("Resource StartupScriptBlock missing");
				}

				m_startupScriptBlock = 
					String.Format(
						scriptLiteral, 
						"\"" + siblingGuid.ToString().ToLower() + "\"",
						Convert.ToString(forceRefresh).ToLower());
			}
 			else
			{
 				// use call to navigate with specified args
 				//
 				string consoleGuid;
				string tabGuid;
				string treeGuid;
				string parentGuid;
 
 				GetUrlGuids(out consoleGuid, out tabGuid, out treeGuid, out parentGuid);
 
 				// ParentGuid is not needed here; the sibling shares the current console, tab and
 				// tree.
 				if (consoleGuid != null && tabGuid != null && treeGuid != null)
 				{
					Navigate(null, new Guid(consoleGuid), new Guid(tabGuid), new Guid(treeGuid), siblingGuid, args, onceOnlyArgs, forceRefresh);
				
					// save off 'once only' args
					//
					SetOnceOnlyArgs(onceOnlyArgs);
				}
				else
				{
					throw new BrireRenException("Unable to navigate to the sibling node, query string is missing information.");
				}
			}
 		}
		
		/// <summary>
		/// Create a query string that contains navigation information corresponding to the currently selected node.
		/// Query string guids are in lower case.
		/// </summary>
		/// <returns>
		/// A string that can be assigned to an href or used as part of another query string. If there is no node
		/// selected, all attributes will be empty. This should only be used in pages that Navigate can navigate to.
		/// </returns>
		public string CreateNavigationQueryString()
		{
            string consoleGuid;
            string tabGuid;
            string treeGuid;
            string parentGuid;
            GetUrlGuids(out consoleGuid, out tabGuid, out treeGuid, out parentGuid);
            // Missing guids format as empty strings, for example
            // "ConsoleGuid=&TabGuid=&TreeGuid=&ParentGuid=".
            return String.Format("ConsoleGuid={0}&TabGuid={1}&TreeGuid={2}&ParentGuid={3}", consoleGuid, tabGuid, treeGuid, parentGuid);
		}

		protected string ClientArrayName
		{
			get
			{
				return "_NavigationCtrl_ConsoleToUrl";
			}
		}

		/// <summary>
		/// Registers a flat array of alternating entries, guid then url, for example ["524c...",
		/// "/url", ...]; the client script must read it in pairs.
		/// </summary>
		protected void ConstructConsoleArray()
		{
			// add the console array (map guid->url)
			string arrayName = ClientArrayName;
			foreach( Guid key in m_consoleToUrl.Keys )
			{
				Page.ClientScript.RegisterArrayDeclaration(arrayName, "\"" + key.ToString().ToLower() + "\"");
				Page.ClientScript.RegisterArrayDeclaration(arrayName, "\"" + m_consoleToUrl[key].ToString() + "\"");
			}
		}

		protected void ConstructConsoleToUrlHashtable()
		{
			// Throws when the console table is empty, so a database with no consoles makes every
			// Navigate fail.
			m_consoleToUrl = new Hashtable();
 			BrireRenConsole brireRenConsole = new BrireRenConsole();
			Guid guid;
			string url;
 			DataTable dt = brireRenConsole.GetConsoles();
			if (dt.Rows.Count == 0)
			{
				throw new ApplicationException("No consoles specified in the database.");
			}
			
			// clear the contents of the map
			m_consoleToUrl.Clear();
			foreach( DataRow row in dt.Rows)
			{
				// The Guid column must hold a Guid value; any other type makes this cast throw.
				guid = (Guid) row["Guid"];
				url = row["Url"].ToString();

				// set up the map
				m_consoleToUrl[guid] = url;
			}
		}

		/// <summary>
		/// Parses "a=1&amp;b=2" into {a:1, b:2}, URL-decoding keys and values. A pair with an empty
		/// value, such as "a=&amp;b=2", does not match as a pair; the last duplicate key wins. A
		/// null args throws.
		/// </summary>
		protected Hashtable ConstructHashtable(string args)
		{
			Hashtable ht = new Hashtable();

			if( args.Length > 0 )
			{
				Regex regex = new Regex("([^?&=]+)=([^?&=]+)[&]?");
				MatchCollection matches = regex.Matches(args);

				foreach(Match match in matches)
				{
					// set up the map
					ht[HttpUtility.UrlDecode(match.Groups[1].Value)] = HttpUtility.UrlDecode(match.Groups[2].Value);
				}
			}

			return ht;
		}		
	 
		/// <summary>
		/// Set up the console-url map and add the messagingctrl.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			// set up the console-url map
			try
			{
				// Failures are only logged here so the page still loads; Navigate will try to
				// build the map again and then throw.
				if(m_consoleToUrl == null)
				{
					ConstructConsoleToUrlHashtable();
				}
			}
			catch (Exception ex)
			{
				EventLog.ReportError("Error constructing console table: "+ex.ToString(), this.GetType().FullName);
			}

			// add the messagingctrl
			try
			{
				MessagingCtrl messagingCtrl = new MessagingCtrl();
				Controls.Add(messagingCtrl);
			}
			catch (Exception ex)
			{
				EventLog.ReportError("Error constructing messaging control: "+ex.ToString(), this.GetType().FullName);
			}

			base.OnLoad (e);
		}

		/// <summary>
		/// Render the script content. We do this in PreRender so that other controls have a chance
		/// to alter the clientScript collection.
		/// </summary>
		protected override void OnPreRender( EventArgs e )
		{
			Type type = MethodBase.GetCurrentMethod().ReflectedType;
			
			// This needs m_consoleToUrl; if OnLoad could not build it, this throws.
			ConstructConsoleArray();

			RenderScriptBlock( ResMgr, type.FullName );
			RenderScriptVarsBlock( ResMgr, type.FullName );
            // Only pages that called Navigate, NavigateToParent or NavigateToSibling emit a
            // startup script.
            if (m_startupScriptBlock != null)
            {
                RenderStartupScriptBlock(ResMgr, type.FullName);
            }

			base.OnPreRender (e);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
		}

		protected void RenderScriptBlock( ResourceManager rm, string typeName )
		{
            string scriptBlockName = typeName + "_Script";

			string scriptLiteral = rm.GetString( "ScriptBlock_nonlocalized" );

			if( scriptLiteral == null || scriptLiteral.Length == 0 )
			{
				throw new InvalidOperationException("Script resource not found");
			}

			// Registration is keyed by type and name, so several NavigationCtrl instances on one
			// page add each block only once.
			if( !Page.ClientScript.IsClientScriptBlockRegistered( typeof(NavigationCtrl), scriptBlockName ) )
			{
				Page.ClientScript.RegisterClientScriptBlock(typeof(NavigationCtrl), scriptBlockName, scriptLiteral);
			}
		}

		protected void RenderScriptVarsBlock( ResourceManager rm, string typeName )
		{

			string scriptBlockName = typeName + "_ScriptVars";

			string scriptLiteral = rm.GetString("ScriptVarsBlock_nonlocalized" );

			if( scriptLiteral == null || scriptLiteral.Length == 0 )
			{
				throw new InvalidOperationException("Script vars resource not found");
			}

			// calc initial var contents
			string consoleGuid;
			string tabGuid;
			string treeGuid;
			string parentGuid;
			GetUrlGuids(out consoleGuid, out tabGuid, out treeGuid, out parentGuid);
			// The error string is inserted without quotes, so the resource text must supply its
			// own quoting.
			scriptLiteral = 
				String.Format(
					scriptLiteral, 
					rm.GetString("NavigateError"), // error string
					consoleGuid != null ? "\"" + consoleGuid + "\"" : "null",
					tabGuid != null ? "\"" + tabGuid + "\"" : "null",
					treeGuid != null ? "\"" + treeGuid + "\"" : "null"
				);

			if( !Page.ClientScript.IsClientScriptBlockRegistered( typeof(NavigationCtrl), scriptBlockName ) )
			{
				Page.ClientScript.RegisterClientScriptBlock(typeof(NavigationCtrl), scriptBlockName, scriptLiteral);
			}

		}
		
		protected void RenderStartupScriptBlock( ResourceManager rm, string typeName )
		{
			string scriptBlockName = typeName + "_StartupScript";
			if( !Page.ClientScript.IsStartupScriptRegistered( typeof(NavigationCtrl), scriptBlockName ))
			{
				Page.ClientScript.RegisterStartupScript(typeof(NavigationCtrl), scriptBlockName, m_startupScriptBlock);
			}
		}

		#region public once only query string arg methods
		
		private string OnceOnlyArgsSessionKey
		{
			get
			{
				// The key depends on the runtime type, so a subclass writes and reads its own
				// session entry, separate from the base class.
				return GetType().FullName + "_OnceOnlyArgs";
			}
		}

		public void SetOnceOnlyArgs(string args)
		{
			Page.Session.Add( OnceOnlyArgsSessionKey, args);
		}
  
		/// <summary>
		/// Takes the session explicitly so a page can read the args without this control being on a
		/// page. With clear set, the next call returns an empty table.
		/// </summary>
		public Hashtable GetOnceOnlyArgs(bool clear, HttpSessionState session)
		{
			Hashtable args = new Hashtable();

			// stored 'once only' args
			//
			string argLine = Convert.ToString(session[OnceOnlyArgsSessionKey]);
			if( argLine != null && argLine.Trim().Length > 0 )
			{
				args = ConstructHashtable(argLine);
			}
			
			// clear them
			//
			if( clear )
			{
				session.Remove( OnceOnlyArgsSessionKey );
			}
			
			return args;
		}
		#endregion

		#region private methods
		private string AppendArgToUrl(string url, string arg)
		{
			string returnUrl = url;

			// append question mark
			if (url.IndexOf('?') == -1)
			{
				returnUrl += "?";
			}
			else
			{
				returnUrl += "&";
			}

			// append arg
			returnUrl += arg;

			return returnUrl;
		}
		
		/// <summary>
		/// Retrieve the guids used by the page query to navigate to the current page.
		/// If not present or not parsable, the value is null.
		/// </summary>
		/// <param name="consoleGuid">out of ConsoleGuid query string, if parsable as Guid</param>
		/// <param name="tabGuid">out of TabGuid query string, if parsable as Guid</param>
		/// <param name="treeGuid">out of TreeGuid query string, if parsable as Guid</param>
		/// <param name="parentGuid">out of ParentGuid query string, if parsable as Guid</param>
		private void GetUrlGuids(out string consoleGuid, out string tabGuid, out string treeGuid, out string parentGuid)
		{
			// Order matters: the out parameters below are taken by index 0 to 3.
			string[] urlGuids = new string[] {"ConsoleGuid", "TabGuid", "TreeGuid", "ParentGuid"};
			string[] guidValues = new String[urlGuids.Length];
			NameValueCollection queryString = Page.Request.QueryString;

			Array.Clear(guidValues, 0, guidValues.Length);
			for (int i=0; i < urlGuids.Length; i++)
			{
				try
				{
					string guidName = urlGuids[i];
					if (guidName != null)
					{
						string guidValue = queryString[guidName];
						if (guidValue != null)
						{
							// Normalizes any accepted guid format, such as braces or upper case,
							// to lower case without braces, so string comparisons with
							// Guid.ToString().ToLower() hold.
							guidValues[i] = new Guid(guidValue).ToString().ToLower();
						}
					}
				}
				catch (System.FormatException)
				{
				}
				catch (System.ArgumentNullException)
				{
				}
			}
			consoleGuid = guidValues[0];
			tabGuid = guidValues[1];
			treeGuid = guidValues[2];
			parentGuid = guidValues[3];
		}
		#endregion
		private BrarezaResourceManager ResMgr
		{
            get
            {
                // Locks on the control instance, which only guards callers that share this
                // instance.
                lock (this)
                {
					if (m_resMgr == null)
                    {
						m_resMgr = BrarezaResourceManager.GetResourceManager();
                    }
                    return m_resMgr;
                }
            }
		}
        
		private Hashtable m_consoleToUrl = null;
		private string m_startupScriptBlock = null;
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		#region guid constants

		/// <summary>
		/// These are instance fields, not static, so a NavigationCtrl instance is needed to read
		/// them.
		/// </summary>
		public readonly Guid NSConsoleGuid = new Guid("{524C9C33-EE22-4a48-8B20-050120021DB6}");
		
		public readonly Guid NSTasksTabGuid = new Guid("95FB00CE-06D1-4830-9BED-98458CFCDF77");
		public readonly Guid NSTasksTreeGuid = new Guid("E7D59624-359C-44C5-BE2A-995EE4903800");
		public readonly Guid ReportTabGuid = new Guid("{F2F5CD2C-DEAE-43E3-8A34-6E0B86AD9A9A}");
		public readonly Guid ReportTreeGuid = new Guid("{8913A0C3-6408-41fd-9367-E179B8EAF8E3}");
		public readonly Guid CollectionTabGuid = new Guid("{A715D055-53F8-4481-8AF8-E8505DD64B5E}");
		public readonly Guid CollectionTreeGuid = new Guid("{0136C3E7-1502-4c08-8D80-3F5C1787EB75}");
 		public readonly Guid CollectionTreeByNameGuid = new Guid("{66455832-DE32-4944-94E2-2C228670DE14}");
		#endregion
	}
}
