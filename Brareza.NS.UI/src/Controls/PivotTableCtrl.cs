using System;
using System.Collections;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.XPath;

using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Renders a MS Pivot Table object.  It expects the connection string and query
	/// to be set externally.
	/// <p><b>Note</b>:<i>Customers are expected to have the OWC10.exe installed for this functionality to work.
	/// The OWC10.exe can be downloaded from <ref location="http://download.microsoft.com/download/officexpstandard/owc10/2/w98nt42kme/en-us/owc10.exe">here</ref></i></p>
	/// </summary>
	[Guid( "ceef9024-f730-4b6c-8fa8-e4c29d533e77" )]
	[Obsolete( "This class will be removed or made internal to the platform." )]
	public class PivotTableCtrl : WebControl
	{
		private	BrarezaResourceManager rm;
		private Hashtable		dblClickScript = new Hashtable();

		private string myResultsPage = "/Brareza/NS/Admin/Reports/PivotResults.aspx";
		/// <summary>
		/// Doubled braces become literal braces in string.Format. For example, Server "db1" and
		/// DataBase "NS" give "DRIVER={SQL Server};SERVER=db1;DATABASE=NS;".
		/// </summary>
		private string connectionStringTemplate = "DRIVER={{SQL Server}};SERVER={0};DATABASE={1};";

		public PivotTableCtrl() : base()
		{			
			rm = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
		}

		#region Properties

		/// <summary>
		/// This string when set allows developers to change the location of the results page.
		/// </summary>
		public string ResultsPage
		{
			get {return myResultsPage;}
			set {myResultsPage = value;}
		}

		/// <summary>
		/// Allows the setting of the data query for the pivot table.
		/// </summary>
		public string QueryString
		{
			get { return (string) ViewState["QueryString"]; }
			set { ViewState["QueryString"] = value; }
		}

		/// <summary>
		/// Allows the setting of the configure xml for the pivot table.
		/// </summary>
		public string ConfigureXml
		{
			get { return (string) ViewState["ConfigureXml"]; }
			set { ViewState["ConfigureXml"] = value; }
		}

		/// <summary>
		/// Allows the setting of the data base name for the pivot table.
		/// </summary>
		public string DataBase
		{
			get { return (string) ViewState["DataBase"]; }
			set { ViewState["DataBase"] = value; }
		}

		/// <summary>
		/// Allows the setting of the server name for the pivot table.
		/// </summary>
		public string Server
		{
			get { return (string) ViewState["Server"]; }
			set
			{
				// The stored name is this server's machine name, so the connection string rendered
				// to the browser does not point at the client's own host.
				if (value == "localhost")
					value = Page.Server.MachineName;
				ViewState["Server"] = value;
			}
		}

		/// <summary>
		/// Builds the connection string from the Server and DataBase values.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				// Render reads ConnectionString unconditionally, so both values must be set before
				// rendering even when ConfigureXml is null.
				if (Server == null || DataBase == null)
					throw new BrireRenException( "Pivot table has not had the Server or DataBase values set." );
				return string.Format(connectionStringTemplate, Server, DataBase);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// 	This is the only method that should be used to attach JavaScript code for usage by users.  Not only does
		///		this method handle all the details of attaching the JavaScript, but it also generates
		///		the names that users use to reference the proper events.  This method takes the first
		///		parameter as the logical, case-sensitive name that will reference this line of JavaScript
		///		later on, and the JavaScript to use for this event, if called.
		///
		///		The following variables will be set for you by the time you reach your JavaScript code.
		///		<b>Warning</b> Accessing these variables is not a safe operation, make sure to do validation before using.
		///
		///		<p/>
		///			* names, the text of the pivot table cell that was double clicked.
		///			<p/>
		///			* columnName, the name of the field of the pivot table cell that was double clicked.
		///		</p>
		///
		///		The following string literals will be replaced before your script runs.
		///
		///		<p/>
		///			* "{0}", the ID for the Pivot Table being navigated.
		///			<p/>
		///			* "{1}" the names string, it will contain the text of the cell that the
		///			user double clicked.
		///		</p>
		/// </summary>
		public void RegisterOnDblClickScript(string scriptName, string script)
		{
			// A script registered under an existing name replaces the earlier one. Order among
			// scripts follows Hashtable.Values, which is not registration order.
			dblClickScript[scriptName] = script;
		}

		/// <summary>
		/// 	This method is used when the control is being reloaded and rendered to the client.  This method gets
		///		and combines any and all client side JavaScript code that has been registered
		///		via the RegisterOnDblClickScript() Method.
		///	</summary>
		///
		///
		protected string GetDblClickScript()
		{
			if (dblClickScript.Count > 0)
			{
				// Note: Changing accessor function names?  Make sure to look it up in the references of this class.

				string eventHandlers =
					@"
					<SCRIPT LANGUAGE='javascript' FOR='{0}' EVENT='DblClick'>

						var names = '';
						var columnName = '';
						
						if ({0}.object != null) {{
							if ({0}.object.selection != null) {{
								if ({0}.object.selection.TopLeft != null) {{
									names = {0}.object.selection.TopLeft.Text;
									columnName = {0}.object.selection.TopLeft.Field.Name;
								}}
							}}
						}}
						if (names == '' || names == null)
							return;

						// registered script blocks
					";

				foreach (string scp in dblClickScript.Values)
				{
					// Only "{1}" is replaced here. Any other braces in a registered script pass
					// through Render's string.Format, so literal braces must be doubled and "{0}"
					// becomes the ClientID.
					eventHandlers += '\n' + scp.Replace("{1}", "names");
				}

				eventHandlers += '\n' + "</SCRIPT>" + '\n';
				return eventHandlers;
			}
			else
				return string.Empty;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}

		protected string GetConfigureXmlString()
		{
			if (ConfigureXml != null)
			{
				#region localize configure xml
				XmlDocument doc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities named in the
				// XML.
				doc.XmlResolver = null;
				doc.LoadXml(ConfigureXml);

				XPathNavigator navigator = doc.CreateNavigator();
				XmlNamespaceManager manager = new XmlNamespaceManager(navigator.NameTable);
				manager.AddNamespace("x", "urn:schemas-microsoft-com:office:excel");
	
				XmlNode pivotNode = doc.SelectSingleNode("//x:PivotTable", manager);
				// A missing node is logged and left out, and the rest of the XML is returned
				// unchanged. This means the pivot table then uses whatever text the XML already
				// held.
				XmlNode connectionNode = pivotNode.SelectSingleNode("//x:PivotTable/x:ConnectionString", manager);
				XmlNode commandNode = pivotNode.SelectSingleNode("//x:PivotTable/x:CommandText", manager);

				if (connectionNode == null)
				{
					EventLog.ReportError("Pivot table xml missing connectionString node.");
				}
				else
				{
					connectionNode.InnerText = this.ConnectionString;
				}

				if (commandNode == null)
				{
					EventLog.ReportError("Pivot table xml missing commandText node.");
				}
				else
				{
					commandNode.InnerText = this.QueryString;
				}

				return doc.OuterXml;
				#endregion
			}
			else
				return string.Empty;
		}

		protected override void Render( HtmlTextWriter writer )
		{
			string renderScript = string.Empty;
			// The script tests whether the OWC11 ActiveX object can be created and picks the
			// OBJECT classid from that. Doubled braces survive the later string.Format.
			renderScript = @"
		
			<script language='javascript'>
			<!--

				var office2003 = false;
				try
				{{
					var o = new ActiveXObject('OWC11.PivotTable.11');
					office2003 = true;
					o = null;
				}}
				catch(o)
				{{
					office2003 = false;
				}}

				try
				{{
					if (navigator.appName != 'Microsoft Internet Explorer')
					{{
						DisplayErrorControlError('{5}');
					}}
				}}
				catch(err) {{ }}

				if (office2003 == true)
				{{
					document.write('<OBJECT id=\'{0}\' classid=\'clsid:0002E55A-0000-0000-C000-000000000046\' codeBase = \'http://download.microsoft.com/download/officexpstandard/owc10/2/w98nt42kme/en-us/owc10.exe\' style=\'HEIGHT:200; WIDTH:200\' VIEWASTEXT></OBJECT>');
				}}
				else
				{{
					document.write('<OBJECT id=\'{0}\' classid=\'clsid:0002E520-0000-0000-C000-000000000046\' codeBase = \'msowc.cab#version=9,0,0,2710\' style=\'HEIGHT:200; WIDTH:200\' VIEWASTEXT></OBJECT>');
				}}

			// -->	
			</script>

			";
			// The configuration XML is emitted inside a script element that the deferred script
			// reads. If applying it fails, the error is shown, the control is hidden and the
			// parent's hide function is evaluated.
			renderScript +=
			@"

			<script id='{0}_xml' language='xml' type='text/xml'>
				{1}
			</script>

				
			<script language='javascript' type='text/javascript' defer>
			<!--
					
				var PivotTable = document.all.{0};

				try
				{{
					PivotTable.XmlData = document.all.{0}_xml.text;
					PivotTable.DisplayFieldList = 1;

					PivotTable.Refresh();
				}}
				catch(ex)
				{{
					DisplayErrorControlError('{4}');

					// Hide pivot table and update link (etc) if office components table not installed.
					document.all.{0}.style.visibility = 'hidden';
					try
					{{
						// Hide update link (etc) in parent control.
						eval('{6}');
					}}
					catch(ex2)
					{{
						// Need to catch error in case parent control doesn't have disable control function.
					}}
				}} 

			// -->
			</script>

			";

			// Double-click registration block
			renderScript += this.GetDblClickScript();

			// This is evaluated with eval in the client catch block. The script catches the
			// failure when the page has no such function.
			string noOffice2003 = "HideControlsForChildren()";

			// The placeholders map as follows: {0} ClientID, {1} configuration XML, {2} connection
			// string, {3} query, {4} missing-component message, {5} browser message, {6} hide
			// script.
			writer.Write(renderScript,
				this.ClientID,
				this.GetConfigureXmlString(),
				this.ConnectionString,
				this.QueryString,
				rm.GetString("noComponentError"),
				rm.GetString("noValidBrowser"),
				noOffice2003);
		}
		#endregion
	}
}
