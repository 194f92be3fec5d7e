/*
 * Renders a row of tabs above an iframe and carries the tab list and selected tab across postbacks
 * in hidden form fields named "<ID>_TabsListXml" and "<ID>_SelectedTab". When code has not set
 * TabsList or SelectedTab, their getters rebuild them from those posted fields. OnPreRender
 * serializes the current state back into the fields and registers one shared script block. Render
 * then writes the table, one cell per tab, followed by an activation script from the resource
 * manager, formatted with the control ID and selected tab.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;

using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	//======================================================================
	//
	// This class is deprecated.  It was a custom tab class used to host
	// content within a frame.  There are good tab controls available from
	// Brareza.WebControls and limited support for anything that required
	// this implementation.
	//
	//======================================================================

	[Guid("cb7538e4-9735-4387-840b-d785c24d7bd6"), Obsolete ("Please use the tab containers available in Brareza.WebControls.")]
	public class TabPageHostCtrl : System.Web.UI.Control, System.Web.UI.INamingContainer
	{
		/// <summary>
		/// Null means "not yet known": the TabsList getter then parses the posted XML.
		/// </summary>
		private ArrayList m_TabItemsList;
		private string m_SelectedTab;

		[NonSerialized]
		private BrarezaResourceManager m_resMgr;


		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
		}

		/// <summary>
		/// For ID "tabs1" the posted field read is "tabs1_TabsListXml". A null result is cached, so
		/// the next read parses again.
		/// </summary>
		public ArrayList TabsList
		{
			get
			{
				if( m_TabItemsList != null )
					return m_TabItemsList;

				string xmlTabsList = Page.Request.Form[this.ID + "_TabsListXml"];
				m_TabItemsList = createTabsListFromXml(xmlTabsList);

				return m_TabItemsList;
			}

			set {m_TabItemsList = value;}
		}

		public string SelectedTab
		{
			get
			{
				if( m_SelectedTab != null )
					return m_SelectedTab;
			
				// Resolution order is the assigned value, then the posted field, then the first
				// tab's id.
				m_SelectedTab = Page.Request.Form[this.ID + "_SelectedTab"];
				if( m_SelectedTab != null )
					return m_SelectedTab;

				// This tests the field rather than TabsList, so a posted list counts only after
				// TabsList has been read.
				if( m_TabItemsList == null )
					throw new Exception("Can not get default selected tab because list of tabs has been specified.");
				else
					return (m_TabItemsList[0] as TabItem).tabId;
			}
			set {m_SelectedTab = value;}
		}

		private string SelectedTabUrl
		{
			get
			{
				if( m_TabItemsList == null )
					throw new Exception("There can be no selected tab url until a list of tabs has been specified.");

				string selectedTab = SelectedTab;
				foreach( TabItem tItem in m_TabItemsList )
					if( tItem.tabId == selectedTab )
						return tItem.url;

				// Returns an empty string when no tab's id matches the selected one.
				return "";
			}
		}


		protected override void OnPreRender(EventArgs e)
		{
			// This also reads TabsList, which may parse the posted XML, before the hidden fields
			// are written for the next postback.
			string xmlTabsList = createTabsListXml();
			Page.ClientScript.RegisterHiddenField(this.ID + "_TabsListXml", xmlTabsList);
			Page.ClientScript.RegisterHiddenField(this.ID + "_SelectedTab", this.SelectedTab);

			string tabPageHostCtrlInit = ResMgr.GetString("TabPageHostCtrl_nonlocalized");
			// The block is keyed by type and name, so several instances on one page share a single
			// copy.
			if( !Page.ClientScript.IsClientScriptBlockRegistered(typeof(TabPageHostCtrl), "TabPageHostCtrl") )
				Page.ClientScript.RegisterClientScriptBlock(typeof(TabPageHostCtrl), "TabPageHostCtrl", tabPageHostCtrlInit);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render (writer);

			string html = @"
				<span>
					<table id='{0}_Table' cellspacing='0' cellpadding='0' border='0' style='border-collapse:collapse;'>
						<tr>
							<td class='borderBottom' nowrap style='width:1%;'>
								<img src='/Brareza/Images/s.gif' border='0' style='height:1px;width:10px;' />
							</td>";
			writer.Write(html, this.ID);
			foreach( TabItem tItem in TabsList )
			{
				// An empty id falls back to the name, the same rule createTabsListXml uses, so the
				// rendered cells and the hidden XML agree.
				if(tItem.tabId == string.Empty) tItem.tabId = tItem.tabName;
				html = @"
					<td id='TabPageHostCtrl_{1}' tabName='{1}' class='{3}' nowrap url='{2}' tabId='{4}'>
						<a onclick=""javascript:_TabPageHostCtrl_TabClick('{0}', '{5}'); return false;"" href=''>{1}</a>
					</td>";
				// {5} is escaped twice because it sits in a script string inside an onclick
				// attribute. For example, "a'b" becomes a\'b and then a\&#39;b; the browser
				// decodes the attribute back to a\'b before running it.
				writer.Write(html, this.ID, EncodeAttribute(tItem.tabName), EncodeAttribute(tItem.url), "tabInactive1", EncodeAttribute(tItem.tabId), EncodeAttribute(EncodeScriptString(tItem.tabId)));
			}
			html = @"
							<td class='borderBottom' nowrap style='width:97%;'>
								<img src='/Brareza/Images/s.gif' border='0' style='height:1px;width:10px;' />
							</td>
						</tr>
					</table>
					<div id='{0}_IFrameDiv' class='pageActive' style='width:100%;height:90%;position:absolute'>
						<iframe id='{0}_IFrame' scrolling='auto' height='100%' width='100%' border='0' frameborder='0' src='/Brareza/Images/ig_tblBlank.gif'></iframe>
					</div>
				</span>";
			writer.Write(html, this.ID);


			string instanceActivation = this.ResMgr.GetString("TabPageHostCtrl_InstanceActivate_nonlocalized");
			writer.Write(instanceActivation, this.ID, EncodeScriptString(this.SelectedTab));
		}

		private static string EncodeAttribute(string value)
		{
			if( value == null ) return null;
			// The attributes in Render are single-quoted, so every apostrophe is made &#39;.
			return HttpUtility.HtmlEncode(value).Replace("'", "&#39;");
		}

		private static string EncodeScriptString(string value)
		{
			if( value == null ) return null;
			// Backslashes are doubled first, so the backslashes added by later replacements are
			// not doubled again. < and > become \x3c and \x3e, so "</script>" cannot appear
			// literally.
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
				.Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3c").Replace(">", "\\x3e");
		}

		private string createTabsListXml()
		{
			if( TabsList == null )
				throw new Exceptions.BrireRenException("Can not create tabs list xml - TabsList is null");

			StringWriter sw = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(sw);
			writer.WriteStartElement("tabs");
			foreach( TabItem tItem in TabsList )
			{
				if( tItem.tabId == string.Empty ) tItem.tabId = tItem.tabName;
				writer.WriteStartElement("tab");
					writer.WriteAttributeString("tabName", tItem.tabName);
					writer.WriteAttributeString("url", tItem.url);
					writer.WriteAttributeString("tabId", tItem.tabId);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			return sw.ToString();
		}

		private ArrayList createTabsListFromXml(string strXml)
		{
			// An empty posted value yields null instead of a list.
			if( strXml == "" ) return null;

			XmlDocument xDoc = new XmlDocument();
			// With no resolver, LoadXml resolves no external DTDs or entities.
			xDoc.XmlResolver = null;
			xDoc.LoadXml(strXml);

			ArrayList tabsList = new ArrayList();
			// Every tab element must carry url, tabName and tabId; if one is missing, Attributes
			// returns null and .Value throws NullReferenceException.
			XmlNodeList tabsNodes = xDoc.SelectNodes("//tabs/tab");
			foreach( XmlNode tabNode in tabsNodes )
			{
				string url = tabNode.Attributes["url"].Value;
				string tabName = tabNode.Attributes["tabName"].Value;
				string tabId = tabNode.Attributes["tabId"].Value;

				TabItem tItem = new TabItem();
				tItem.tabName = tabName;
				tItem.url = url;
				tItem.tabId = tabId;

				tabsList.Add(tItem);
			}

			return tabsList;
		}


		private BrarezaResourceManager ResMgr
		{
			get
			{
				// The manager is created on first use and then reused for this control.
				lock (this)
				{
					if(m_resMgr == null)
						m_resMgr = new BrarezaResourceManager(typeof(TabPageHostCtrl));
					return m_resMgr;
				}
			}
		}

	}
}
