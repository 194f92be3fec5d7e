/*
 * Hosts a set of named child controls as tabs, with one clickable header cell each above a shared
 * panel, where only the selected control stays visible. Controls are registered with AddControl
 * into an insertion-ordered dictionary. CreateChildControls then builds the header table and moves
 * the controls into the panel in that order, so tabs must be registered before child controls are
 * created. A header click posts back to SetActive, which maps the cell ID to a panel index,
 * updates CSS classes and visibility, and notifies every ITabHostCtrlEvent tab. The selected index
 * is kept in view state, and PreRender emits a script exposing the other tabs' configuration as
 * XML.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Text;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.SV.Resources;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// Summary description for TabHostCtrl.
	/// </summary>
	/// 
	[DefaultProperty("Text"), 
		ToolboxData("<{0}:TabHostCtrl runat=server></{0}:TabHostCtrl>")]
	public class TabHostCtrl : System.Web.UI.WebControls.WebControl , INamingContainer

	{
		private System.Web.UI.WebControls.Table m_HeaderTable;
		private System.Web.UI.WebControls.Panel m_Panel;
		/// <summary>
		/// Index of the shown tab, which is also its position in m_Panel. It is restored from view
		/// state on postback and reset to 0 by DataBind on a first request.
		/// </summary>
		private int SelectedTab;
		/// <summary>
		/// Maps tab name to control. ListDictionary keeps insertion order, which fixes both the
		/// header order and the panel indices. Adding the same name twice throws.
		/// </summary>
		private System.Collections.Specialized.ListDictionary m_listOfCtls=new System.Collections.Specialized.ListDictionary();

		public Unit myTabHeight = Unit.Pixel(555);

		public TabHostCtrl()
		{}
		public TabCollection Tabs 
		{
			get 
			{
				// Copies the values, so callers cannot change the registered tabs through the
				// returned collection.
				ArrayList ar = new ArrayList(m_listOfCtls.Values);
				return  new TabCollection(ar);
			}
		}



		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			base.CreateChildControls ();
			m_HeaderTable = new System.Web.UI.WebControls.Table();
			m_HeaderTable.CellPadding = 0;
			m_HeaderTable.CellSpacing = 0;
			this.Controls.Add(m_HeaderTable);
			m_Panel = new System.Web.UI.WebControls.Panel();
			m_Panel.Width = System.Web.UI.WebControls.Unit.Percentage(100);
			// A height of Pixel(-1) leaves the panel's Height unset instead of applying it.
			if (myTabHeight != System.Web.UI.WebControls.Unit.Pixel(-1))
				m_Panel.Height = myTabHeight;
			m_Panel.CssClass = "pageActive";
			m_Panel.ID = "tabPageActive";
			this.CreateDynamicChildControls();
			// Setting ChildControlsCreated here stops EnsureChildControls from rebuilding the
			// table and re-adding the tab controls.
			this.ChildControlsCreated = true;
		}
		//Return clientID of TabPageActive
		public string GetTabPageActive()
		{
			// m_Panel exists only after child controls are created, so this must not be called
			// before then.
			return m_Panel.ClientID;
		}

		private void  SetActive(object sender, EventArgs e)
		{
			// The sender is a header LinkButton, and its parent cell's ID holds the tab index as
			// text, assigned from counter in CreateDynamicChildControls.
			int PageCount = Convert.ToInt32(((Control)sender).Parent.ID,10);
			for (int i = 0;i<m_Panel.Controls.Count;i++)
			{
				// Every tab implementing ITabHostCtrlEvent is told, including the one being
				// selected, and each receives the newly selected control.
				if (m_Panel.Controls[i] is ITabHostCtrlEvent)
					((ITabHostCtrlEvent) m_Panel.Controls[i]).OnTabChanged(m_Panel.Controls[PageCount]);
				if (i == PageCount)
				{			
					// Header cells are offset by one because cell 0 is the leading spacer, so tab
					// 2 lives in cell 3.
					m_HeaderTable.Rows[0].Cells[i+1].CssClass = "tabActive1";
					m_Panel.Controls[i].Visible = true;
				}
				else
				{
					m_HeaderTable.Rows[0].Cells[i+1].CssClass = "tabInactive1";
					m_Panel.Controls[i].Visible = false;
				}
			
			}
			SelectedTab = PageCount;
		}

		public int GetActive()
		{
			return SelectedTab;
		}

		public void SetActive(int iTabIndex)
		{
			// Only indices above the last tab throw. Unlike the click handler, this path does not
			// notify ITabHostCtrlEvent tabs.
			if (m_Panel.Controls.Count-1<iTabIndex)
			{
				
				throw new ArgumentOutOfRangeException("SetActive",
					iTabIndex,"Tab specified is invalid");
			}
			for (int i = 0;i<m_Panel.Controls.Count;i++)
			{
				if (i == iTabIndex)
				{			
					m_HeaderTable.Rows[0].Cells[i+1].CssClass = "tabActive1";
					m_Panel.Controls[i].Visible = true;
				}
				else
				{
					m_HeaderTable.Rows[0].Cells[i+1].CssClass = "tabInactive1";
					m_Panel.Controls[i].Visible = false;
				}
			
			}
			SelectedTab = iTabIndex;
		}

		public override void DataBind()
		{
			this.EnsureChildControls();
			// On a first request the selection starts at tab 0. On postback it keeps the value
			// restored by LoadViewState.
			if (!this.Page.IsPostBack)
				SelectedTab = 0;
           
			base.DataBind ();
		}

		private void CreateDynamicChildControls()
		{

			try
			{
				TableRow trSet1 = new TableRow();
				Image img1 = new Image();
				img1.ImageUrl = "/Brareza/images/s.gif"; 
				img1.Height = Unit.Pixel(1);
				img1.Width = Unit.Pixel(10);
				TableCell objCell = new TableCell();	
				objCell.CssClass = "borderBottom";
				objCell.Width = Unit.Percentage(1);
				objCell.Wrap = false;
				objCell.Controls.Add(img1);
				trSet1.Cells.Add(objCell);



				// counter becomes the cell ID that SetActive parses back, so it must equal the
				// control's position in m_Panel.
				int counter = 0;
				foreach (object o  in m_listOfCtls.Keys)
				{
					Control ct1  = (Control)m_listOfCtls[o];
					LinkButton l_tabbutton = new LinkButton();
					l_tabbutton.Click+= new EventHandler(SetActive);  
					// A LinkButton's href holds its postback script, so this runs that script
					// directly and returns false so the browser does not also follow the link.
					l_tabbutton.Attributes.Add("onclick","eval(unescape(this.href)); return false;");   
					l_tabbutton.Text = (string)o;
					objCell = new TableCell();
					objCell.Wrap = false;
					objCell.Controls.Add(l_tabbutton);
					trSet1.Cells.Add(objCell);
					objCell.ID = counter.ToString();
					// Only the first tab starts visible; every later tab is hidden until selected.
					if (counter >0)
					{
						objCell.CssClass = "tabInactive1";
						ct1.Visible = false;

					}
					else
					{
						objCell.CssClass = "tabActive1";
					}

					//add page
					m_Panel.Controls.Add(ct1);
					counter = counter + 1;

				}
	
				img1 = new Image();
				img1.ImageUrl = "/Brareza/images/s.gif"; 
				img1.Height = Unit.Pixel(1);
				img1.Width = Unit.Pixel(10);
				objCell = new TableCell();	
				objCell.Wrap = false;
				objCell.CssClass = "borderBottom";
				// The trailing spacer takes the remaining width; with 3 tabs it gets 100 - 3 - 1 =
				// 96 percent.
				objCell.Width = Unit.Percentage(100 - m_listOfCtls.Count-1);
				objCell.Controls.Add(img1);
				trSet1.Cells.Add(objCell);
				

				m_HeaderTable.Rows.Add(trSet1); 



				TableRow trSetContent = new TableRow();
        
				objCell = new TableCell();
				// Spans the leading spacer, one cell per tab and the trailing spacer, which is 5
				// columns for 3 tabs.
				objCell.ColumnSpan = m_listOfCtls.Count+2;
				objCell.Controls.Add(new LiteralControl("\r\n\t\t\t\t<a name='mrkStartTab' id='mrkStartTab'></a>"));
				objCell.Controls.Add(m_Panel);
				
				trSetContent.Cells.Add(objCell);
				m_HeaderTable.Rows.Add(trSetContent);

				trSetContent = new TableRow();
        
				objCell = new TableCell();
				objCell.ColumnSpan = m_listOfCtls.Count+2;
				objCell.Controls.Add(new LiteralControl("\r\n\t<a name='mrkEndTab' id='mrkEndTab'></a>"));
				trSetContent.Cells.Add(objCell);
				m_HeaderTable.Rows.Add(trSetContent);

			}
			catch(Exception err)
			{
				// The exception is matched by type name; this is the only type handled, and any
				// other exception is rethrown.
				if ( "BrireRenCacheTimeOutException" == err.GetType().Name )
				{
					// Clears the buffered response, writes an alert script that reloads the top
					// browser window (a dialog window is left alone), and flushes it. The method
					// then returns normally, and the table keeps whatever rows were added before
					// the failure.
					ResourceManagerEx res = new ResourceManagerEx( MethodBase.GetCurrentMethod().ReflectedType );
					Context.Response.Clear();
					Context.Response.Write( string.Format( "<script language='javascript'>\r\n" +
						"\t\t\t\t\t\t\talert( '{0}' + top.document.URL );\r\n" +
						"\t\t\t\t\t\t\tif ( null == window.dialogHeight || window.dialogHeight.length == 0 )\r\n" +
						"\t\t\t\t\t\t\t{{\r\n" +
						"\t\t\t\t\t\t\t\t// Browser window\r\n" +
						"\t\t\t\t\t\t\t\ttop.window.location.href = top.document.URL;\r\n" +
						"\t\t\t\t\t\t\t}}\r\n" +
						"\t\t\t\t\t\t\telse\r\n" +
						"\t\t\t\t\t\t\t{{\r\n" +
						"\t\t\t\t\t\t\t\t// Dialog\r\n" +
						"\t\t\t\t\t\t\t}}\r\n" +
						"\t\t\t\t\t\t</script>",
						res.GetString( "ReloadConsoleDueToCacheTimeout" ) ) );
					Context.Response.Flush();
				}
				else
					throw;
			}
		}
		public void AddControl(string sTabName, string sVirtualPath)
		{
			try
			{
				// Any load failure, and also a duplicate tab name, surfaces as an
				// ArgumentOutOfRangeException carrying the virtual path.
				Control ct1  = this.Page.LoadControl( sVirtualPath);
				m_listOfCtls.Add(sTabName, ct1 );
			}
			catch(Exception)
			{
				throw new ArgumentOutOfRangeException("AddControl",
					sVirtualPath,"Tab specified cannot be loaded");
			}
		}

		/// <summary>
		/// A duplicate name throws from ListDictionary.Add. Tabs added after CreateChildControls
		/// has run get no header cell or panel slot.
		/// </summary>
		public void AddControl(string sTabName, Control oControl)
		{
			m_listOfCtls.Add(sTabName, oControl);
		}

		void AddClientSideConfigScript()
		{
			//write the client side config script
			System.IO.StringWriter stringWriter = new System.IO.StringWriter();
			XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
			xmlTextWriter.WriteStartElement("Tabs");
      		
			// Only non-selected tabs that implement ITabHostCtrl are written; with 3 tabs and tab
			// 1 selected, the XML holds Tab0 and Tab2.
			for (int i = 0;i<m_Panel.Controls.Count;i++)
			{
				if (i != SelectedTab && m_Panel.Controls[i] is ITabHostCtrl)
				{
					xmlTextWriter.WriteStartElement(string.Format("Tab{0}", i));
					// WriteRaw inserts the configuration unescaped, so it must already be
					// well-formed XML.
					xmlTextWriter.WriteRaw(((ITabHostCtrl)m_Panel.Controls[i]).Configuration);
					xmlTextWriter.WriteEndElement();
				}			
			}
			xmlTextWriter.WriteEndElement();

			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append( "<script language=\"javascript\">\n" );
			stringBuilder.Append( "function GetTabsData(){\n" );
			// The XML is encoded for a JavaScript string literal, so it fits in one.
			stringBuilder.AppendFormat( "return \"{0}\";\n", HttpUtility.JavaScriptStringEncode( stringWriter.ToString() ) );
			stringBuilder.Append( "}\n" );
			stringBuilder.Append( "</script>\n" );

			// The key is fixed for the type, so with several TabHostCtrl instances on a page, only
			// the first one to register defines GetTabsData.
			Page.ClientScript.RegisterStartupScript( typeof(TabHostCtrl), "TabHostCtlGetTabsData", stringBuilder.ToString() );
		}


		/// <summary>
		/// Pairs the base state with SelectedTab; LoadViewState reads the same two slots in the
		/// same order.
		/// </summary>
		protected override object SaveViewState()
		{
			object[]	states	= new object[]
							{
								//base - page settings
								base.SaveViewState(),					//0
								SelectedTab						//1
							};
			return states;
		}


		protected override void  OnPreRender(EventArgs e)
		{
			// Runs after postback events such as the header click's SetActive, so the script
			// reflects the final selection.
			AddClientSideConfigScript();	
			base.OnPreRender (e);
		}
		protected override void LoadViewState(object savedState)
		{
			//maintain ability to use default viewstate (do not remove)
			object[]	states	= ( object[] )savedState;
			base.LoadViewState( states[0] );

			SelectedTab			= (int)states[1];
		
		}
		[
		Category("Appearance"),
		DefaultValue("555px"),
		Bindable(true)
		]
		public Unit TabHeight
		{
			get 
			{
				return myTabHeight;
			}

			set 
			{ 
				myTabHeight = value;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// At design time a placeholder span is written instead of the tab markup.
			if ( this.Site != null && this.Site.DesignMode )
				writer.Write("<span id=" + this.UniqueID + ">This is a Tab Control</span>");
			else
				base.Render(writer);

		}
	}
}
