/*
 * A web control that lets the user pick items in a pop-up window and shows the chosen item names
 * as a link. The selection travels through a hidden field as comma-separated GUID text.
 * OnPreRender writes it and emits the client script, the browser script rewrites it, and OnLoad on
 * postback parses it back into SelectedItems. SelectedItems and the layout settings are kept in
 * control state between requests. Change is raised when the parsed selection differs from the one
 * that was restored.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.ComponentModel;

using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.NS;
using Brareza.AssetContractCommon.Interfaces;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
	[ToolboxData("<{0}:ItemUrlPickerCtrl runat=server></{0}:ItemUrlPickerCtrl>")]
	[DefaultProperty("Text")]
	public class ItemUrlPickerCtrl : WebControl, INamingContainer, IPicker
	{
		System.Type m_dataProviderType;
        
        // layout property  
		private bool m_singleSelect = true;

		//bind attributes
		private GuidCollection m_selectedItems;
		
		/// <summary>
		/// Numbers written into the client script as the picker window's height and width; the
		/// constructor sets them to 520 and 420.
		/// </summary>
		private int m_width;
		private int m_height;
		private string m_pickerPageUrl;
		/// <summary>
		/// Text shown when nothing is selected. If it is still empty at prerender it is filled from
		/// the "noItem" resource, and that same text is put into the client remove function.
		/// </summary>
		private string m_emptyDisplay = string.Empty;
		private bool m_editButtonVisible = true;

		private Table m_containingTable = null;
		private LinkButton m_linkText = null;
		private LinkButton m_linkSelect = null;
		private LinkButton m_linkRemove = null;
		/// <summary>
		/// The selection as comma-separated GUID text, shared by both sides: the server writes it
		/// in OnPreRender, the client script overwrites or clears it, and OnLoad parses it on
		/// postback.
		/// </summary>
		private HiddenField m_hiddenValue = null;
		private BrarezaResourceManager m_resMgr = null;
		/// <summary>
		/// Delegate behind the Change event; it stays null until a handler is added.
		/// </summary>
		private EventHandler m_change;

		public ItemUrlPickerCtrl()
		{
			m_selectedItems = new GuidCollection();
			m_linkText = new LinkButton();
			m_linkSelect = new LinkButton();
			m_linkRemove = new LinkButton();
			m_hiddenValue = new HiddenField();;	
		
			m_width = 420;
			m_height = 520;
		}

		[Browsable(true)]
		public bool SingleSelect
		{
			get
			{ return m_singleSelect; }
			
			set
			{ m_singleSelect = value;}
		}

		public string PickerPageUrl
		{
			get { return m_pickerPageUrl; }
			set { m_pickerPageUrl = value; }
		}

		/// <summary>
		/// Used to set and/or get the selected Items.
		/// </summary>
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]		
		[Browsable(false)]
		public Brareza.Common.GuidCollection SelectedItems
		{
			get { return m_selectedItems; } 
			set { m_selectedItems = value; }
		}

		/// <summary>
		/// To set/get string to be displayed when no selected items are there
		/// </summary>
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]		
		[Browsable(true)]
		public string NoSelectedItemString
		{
			get { return m_emptyDisplay; }
			set { m_emptyDisplay = value; }
		}

		/// <summary>
		/// Method used to get/set the pickerwidth
		/// </summary>
		/// 
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]		
		public int PickerWidth
		{
			get { return m_width; }
			set { m_width = value; }
		}
		
		/// <summary>
		/// Method used to get/set the pickerheight
		/// </summary>
		/// 
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]		
		public int PickerHeight
		{
			get { return m_height; }
			set { m_height = value; }
		}


		/// <summary>
		/// Method to get/set the visibility of edit button 
		/// </summary>
		/// 
		[Browsable(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]		
		public bool EditButtonVisible
		{
			get { return m_editButtonVisible; }
			set { m_editButtonVisible = value; }
		}

		/// <summary>
		/// Fetches the resource manager on first use, under a lock on this instance, and then
		/// reuses it for the control's lifetime.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock(this)
				{
					if( m_resMgr == null )
					{
						m_resMgr = BrarezaResourceManager.GetResourceManager();
					}
				}
				return m_resMgr;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Without this registration ASP.NET never calls SaveControlState or LoadControlState,
			// and the selection and layout settings would be lost on postback.
			Page.RegisterRequiresControlState(this);
		}

		protected override void OnLoad(EventArgs e)
		{			
			// Puts the hidden field into the control tree before its value is read below.
			EnsureChildControls();
			base.OnLoad (e);
				
			if (Page.IsPostBack)
			{	
				// Control state is loaded before Load, so this holds the selection from the
				// previous request; it is used for the change comparison below.
				GuidCollection oldItems = m_selectedItems;
				m_selectedItems = new GuidCollection();
				
				// assign new SelectedItems data 
				string itemGuids = m_hiddenValue.Value.Trim();
				// An empty or blank field means nothing is selected. The result is an empty
				// collection, which can still differ from a non-empty old one and so raise Change.
				if(!String.IsNullOrEmpty(itemGuids)) 
				{
					// The value written in OnPreRender begins with a comma. For example, ",g1,g2"
					// splits into "", "g1" and "g2". The empty first part fails to parse and is
					// dropped by the catch below, as is any other text that is not a GUID.
					string[] stringValues = itemGuids.Split(new Char[] {','});
				
					Guid resourceGuid;
					foreach(string stringValue in stringValues)
					{
						try
						{
							resourceGuid = new Guid(stringValue);
							m_selectedItems.Add(resourceGuid);
						}
						catch
						{
						}
					}
				}
				// if SelectedItems has changed the controls should raise the OnChange event
			
				if(!m_selectedItems.Equals(oldItems))
				{
					// Raised only when the newly parsed collection does not equal the restored
					// one. It is passed null EventArgs, so handlers must not use e.
					OnChange(this, null);
				}
			}		

		}

		protected override void CreateChildControls()
		{
			// Clearing first keeps repeated calls from adding the table and hidden field twice.
			Controls.Clear();
			base.CreateChildControls();

			//Create the containing table for this control
			m_containingTable = new Table();
			
			//Create the row for controls
			TableRow tableRow;
			//Add the cells
			TableCell tableCell;
			
	
			m_containingTable.CellPadding = 0;
			m_containingTable.CellSpacing = 3;

			tableRow = new TableRow();		
				tableRow.VerticalAlign = VerticalAlign.Middle;

				// the "Link button" displays the name of the selected computer(s)
				m_linkText.ID = "linkText";
				// Placeholder only; OnPreRender replaces it with the result of SelectedItemString.
				m_linkText.Text = "select...";
				m_linkText.Enabled = this.Enabled;
				m_linkSelect.ToolTip  = ResMgr.GetString("editTooltip", default(EscapeFor));
				tableCell = new TableCell();
					tableCell.Controls.Add(m_linkText);
				tableRow.Cells.Add(tableCell);

				m_linkSelect.ID = "SelectLink";
				m_linkSelect.Enabled = this.Enabled;
				m_linkSelect.ToolTip  = ResMgr.GetString("editTooltip", default(EscapeFor));
				
                System.Web.UI.WebControls.Image theImage = new Image();
				theImage.ID = "SelectImage";
				theImage.BorderWidth = 0;
				theImage.AlternateText = "";
				theImage.ImageUrl = "/Brareza/Images/icnEdit.gif";
				m_linkSelect.Controls.Add(theImage);

				// open the selected items picker
				string openWindowScript =   string.Format("{0}_Open(); return false;", this.ClientID);
				
				tableCell = new TableCell();
					tableCell.Controls.Add(m_linkSelect);
				tableRow.Cells.Add(tableCell);

				m_linkRemove.ID = "removeButton";
				m_linkRemove.Enabled = this.Enabled;
				m_linkRemove.ToolTip  = ResMgr.GetString("removeTooltip", default(EscapeFor));

				 theImage = new Image();
				theImage.ID = "removeImage";
				theImage.BorderWidth = 0;
				theImage.AlternateText = "";
				theImage.ImageUrl = "/Brareza/Images/icnDelete.gif";
				m_linkRemove.Controls.Add(theImage);

				// clear computer list
				string clearListScript =  string.Format("{0}_Remove(); return false;", this.ClientID);


				tableCell = new TableCell();
					tableCell.Controls.Add(m_linkRemove);
				tableRow.Cells.Add(tableCell);
	
				// Click handlers are attached only while enabled. They call the {ClientID}_Open
				// and {ClientID}_Remove functions emitted by RenderScripts, and "return false"
				// stops the link buttons from posting back.
				if(Enabled)
				{				                    
                    m_linkSelect.Attributes.Add("onclick",openWindowScript);
                    m_linkText.Attributes.Add("onclick",openWindowScript);
                    
					m_linkRemove.Attributes.Add("onclick",clearListScript);					
				}

			m_containingTable.Rows.Add(tableRow);

			
			Controls.Add(m_containingTable);
			// The hidden field sits outside the table, so it still renders and carries the
			// selection when OnPreRender hides the table.
			Controls.Add(m_hiddenValue);
    			
			this.ChildControlsCreated = true;
		}
		protected override void OnPreRender(EventArgs e)
		{
			// With EditButtonVisible false the whole table is hidden, including the name link, not
			// just the edit icon.
			m_containingTable.Visible = this.EditButtonVisible;
			if(string.IsNullOrEmpty(m_emptyDisplay))
			{
				m_emptyDisplay = this.ResMgr.GetString("noItem", default(EscapeFor));
			}

			// set the SelectedItemString
			m_linkText.Text = SelectedItemString();
			
			// set the hidden value
			StringBuilder resourceGuids = new StringBuilder();
			// Each GUID is prefixed with a comma, so two items give ",g1,g2"; OnLoad skips the
			// empty first part.
			foreach(Guid resourceGuid in m_selectedItems)
			{
				resourceGuids.AppendFormat(",{0}", resourceGuid.ToString());
			}
			m_hiddenValue.Value = resourceGuids.ToString();

			// Runs after m_emptyDisplay is filled, so the client remove function shows the same
			// empty text as the server.
			RenderScripts();
			base.OnPreRender (e);
		}
		protected override object SaveControlState()
		{
			// Slot order is a contract with LoadControlState, which reads these eight slots back
			// by the same indexes; both methods must change together.
			object[] returnState = new object[8];
			returnState[0] = base.SaveControlState();
			returnState[1] = m_emptyDisplay;
			returnState[2] = m_singleSelect;
			returnState[3] = m_selectedItems;
			returnState[4] = this.m_width;
			returnState[5] = this.m_height;
			returnState[6] = this.m_pickerPageUrl;
			returnState[7] = this.m_editButtonVisible;

			return returnState;   		
		}
		protected override void LoadControlState(object savedState)
		{
			object[] State;
			State = (object[])savedState;
			base.LoadControlState(State[0]);
			m_emptyDisplay = State[1].ToString();
			m_singleSelect = (bool) State[2];
			m_selectedItems = (GuidCollection)State[3];
			m_width = (int)State[4];
			m_height = (int)State[5];
			m_pickerPageUrl = (string)State[6];
			this.m_editButtonVisible = (bool)State[7];
		}
		/// <summary>
		/// Builds the link text. With no selection it is the empty text. Otherwise up to three
		/// HTML-encoded item names are joined with ", ", followed by " ...&amp;nbsp;" if more
		/// remain or "&amp;nbsp;" if not.
		/// </summary>
		private string SelectedItemString()
		{
			System.Text.StringBuilder itemnames = new StringBuilder();

			if(m_selectedItems == null || m_selectedItems.Count == 0)
			{
				itemnames.Append(m_emptyDisplay);
			}
			else
			{
				// Caps the names at three. With 5 items the count is 3, giving "n1, n2, n3
				// ...&nbsp;"; with 2 items it is 2, giving "n1, n2&nbsp;".
				int count = (m_selectedItems.Count >= 3)? 3: m_selectedItems.Count;
				
				string delimiter = string.Empty;

				for (int i=0; i<count; i++)
				{
					itemnames.Append(delimiter);
					
					// workarool to fix item display issue in hard reset scenario
					// so itemnames will show only the display name

					itemnames.AppendFormat("{0}",System.Web.HttpUtility.HtmlEncode(Brareza.NS.ItemManagement.Item.GetName(m_selectedItems[i]))); 
					delimiter = ", ";
				}

				// for 3 and more items append ...
				if(m_selectedItems.Count  > count)
					itemnames.Append(" ...&nbsp;");
				else
					itemnames.Append("&nbsp;");
			}

			return itemnames.ToString();
		}
		/// <summary>
		/// With PickerPageUrl "Picker.aspx", SingleSelect true and the default filter, this yields
		/// "Picker.aspx?SingleSelect=True&amp;".
		/// </summary>
		protected virtual string GetPickerUrlString()
		{
			return string.Format("{0}?SingleSelect={1}&{2}",this.PickerPageUrl, SingleSelect.ToString(), GetFilterGuidsString());
		}

		/// <summary>
		/// Override point for subclasses to append extra query text after the "&amp;". The base
		/// returns nothing.
		/// </summary>
		protected virtual string GetFilterGuidsString()
		{
			return "";
		}

		/// <summary>
		/// Emits Open, OnOK and Remove functions whose names are prefixed with this control's
		/// ClientID. OnOK splits the returned value at the first '|': GUID text goes into the
		/// hidden field and name text into the link. A value of "cancel", empty or undefined
		/// changes nothing.
		/// </summary>
		public void RenderScripts()
		{	
			string pickerUrl = GetPickerUrlString();

			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.AppendFormat(@"
        <script language=""javascript"">

        var vw_ItemUrlPicker_{0};

	    // This is very simple, Shows the virtual window containing the picker control.
        function {0}_Open()
        {{
            if(window.top.windowManager == null)
            {{
                alert(""Window Manager not present"");
                return;
            }}

            var windowObj = {{
                                contentUrl: ""{1}"",
                                height: {5}, width: {6},
                                returnFunction: {0}_OnOK
                            }};

            vw_ItemUrlPicker_{0} = window.top.windowManager.openWindow(windowObj);
        }}

     
        function {0}_OnOK(returnValue)
        {{
            window.top.windowManager.destroyWindow(vw_ItemUrlPicker_{0});
  
            if ((returnValue != ""cancel"") && (returnValue != """") && ( returnValue != undefined )  )
            {{            
		        var lnkTextobj = document.getElementById(""{2}"");
                var hiddenCtrl = document.getElementById(""{3}"");

                var index = returnValue.indexOf('|');

                var selectedGuids = returnValue.substr(0, index);
                var selectedNames = returnValue.substr(index+1);
                
		        lnkTextobj.innerText = selectedNames;
                hiddenCtrl.value = selectedGuids;

            }}
        }}

         // delete selected items
         function {0}_Remove()
        {{
            var lnkTextobj = document.getElementById(""{2}"");
            var hiddenCtrl = document.getElementById(""{3}"");

            lnkTextobj.innerText = '{4}';
            hiddenCtrl.value = '';
            
        }}

     </script>", ClientID, pickerUrl, m_linkText.ClientID, m_hiddenValue.ClientID, 
				NoSelectedItemString, m_height.ToString(), m_width.ToString());

			// The key includes ClientID, so each instance on a page gets its own script block, and
			// a repeat call for the same instance registers nothing new.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "ItemUrlPickerCtrl_ScriptBlock_" + ClientID, s.ToString());

		}


		/// <summary>
		/// Occurs when the user has made changes to the SelectedItems property
		/// </summary>
		public event System.EventHandler Change
		{                
			// Synchronized locks on the instance while the handler list is changed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_change += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_change -= value;
			}
		}

     

		/// <summary>
		/// Raises the OnChange event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnChange(Object sender, EventArgs e)
		{
			// Without this check, raising with no subscribers would throw a
			// NullReferenceException.
			if (m_change != null)
			{
				m_change(sender,e);
			}
		}       


	}



}
