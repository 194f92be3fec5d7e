/*
 * Implements an item picker whose selection lives in two places: the selector wrapper's
 * SelectedItems rows (ItemGuid and Name) and the hdSelected hidden field, which holds the guids as
 * comma-separated text. On each request, OnInit registers control state, and LoadControlState
 * restores the label and guids, rebuilding the selector rows. OnLoad then configures the selector.
 * In OnPreRender, the guids posted back in hdSelected are read back into SelectedGuids, the link
 * text is built and client script is registered, and the base class then sets button visibility. A
 * client callback with the argument "remove" clears the selection without a full postback.
 */
using System;
using System.Data;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.UI.Controls;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.AssetContractCommon.Interfaces;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
	[System.Runtime.InteropServices.Guid("5F1A1396-0234-43E8-BDEA-32A3C3506799")]
	public class GenericItemPicker : GenericItemPickerBase
	{
		#region Private Members
		
		protected ResourceSelectorWrapper m_Selector;
		private BrarezaResourceManager m_ResMgr = new BrarezaResourceManager(typeof(GenericItemPicker));
		private string m_PickerLabel = string.Empty;
		private string m_ClientSideOnChangeFunction = string.Empty;
		#endregion

		public override string PickerLabel
		{
			get
			{
				// When no label has been set, the default follows SingleSelect: the plural "select
				// items" text for multi-select, the singular text otherwise.
				if(string.IsNullOrEmpty(m_PickerLabel))
				{
					if(!SingleSelect)
						return m_ResMgr.GetString("txt_selectitems");
					return m_ResMgr.GetString("txt_selectitem");
				}
				return m_PickerLabel;
			}
			set
			{
				m_PickerLabel = value;
			}
		}

		public override GuidCollection SelectedGuids
		{
			get
			{
				// m_Selector is only assigned inside CreateSelectorWrapper during child-control
				// creation, so it must be forced into existence before its rows are read.
				EnsureChildControls();
				GuidCollection selectedItemGuids = new GuidCollection();

				foreach (DataRow dr in m_Selector.SelectedItems.Rows)
				{
					// Each ItemGuid cell is cast to string, so the column must hold guid text.
					selectedItemGuids.Add(new Guid((string)dr["ItemGuid"]));
				}
				
				return selectedItemGuids;
			}
			set
			{
				EnsureChildControls();
				// Clearing first makes assignment a full replacement of the selection, not an
				// addition to it.
				m_Selector.ClearSelectedItems();
				
				// Build our comma separated guid string as we iterate through our
				// GuidCollection.
				string[] Guids = new string[value.Count];
				for (int i = 0; i < value.Count; i++)
				{
					NS.ItemManagement.IItem item = Brareza.NS.ItemManagement.Item.GetItem(value[i]);
					// A guid with no matching item is logged and skipped, and its slot in Guids
					// stays null. string.Join writes that slot as an empty entry, so {A, missing,
					// B} gives "A,,B". ProcessClientSideChanges skips empty entries when it parses
					// the field.
					if (item != null)
					{
						m_Selector.AddSelectedItem(value[i], item.Name);
						Guids[i] = value[i].ToString();
					}
					else
					{
						EventLog.ReportWarning(string.Format(
							"Unable to process the selected item with Guid '{0}'. Item is skipped from being rendered into the GenericItemPicker Control." ,
							value[i]));
					}
				}

				hdSelected.Value = string.Join(",", Guids);
			}
		}

		public override string ShowPickerDialogFunction
		{
			get
			{
				this.EnsureChildControls();
				// Calls the OpenModal function defined in pickerClientSideJScript. For example, a
				// ClientID of "p1" gives "p1_OpenModal();".
				return string.Format("{0}_OpenModal();", this.ClientID);
			}
		}

		protected override string RemovePickerSelectionFunction
		{
			// DeleteClicked is written in OnPreRender; it fires the "remove" server callback.
			get{ return string.Format("javascript:{0}_DeleteClicked();return false;", ClientID); }
		}

		protected override string ViewSelectedItemFunction
		{
			get { return string.Format("javascript:{0}_viewSelectedItem(); return false;", ClientID); }
		}

		protected override Type DataProviderType
		{
			get { return typeof( GenericItemDataProvider ); }
		}

		protected override string DataProviderStateString
		{
			// Combines ClassGuid and IncludeDerivedClasses into the state string that OnLoad hands
			// to the selector along with DataProviderType.
			get { return GenericItemDataProvider.GetStateString( ClassGuid, IncludeDerivedClasses ); }
		}

		protected override string NoItemSelectedLinkText
		{
			get 
			{
				// A read-only picker shows "no item selected" rather than inviting a selection.
				if( !ReadOnly )
				{
					if( !SingleSelect )
					{
						return m_ResMgr.GetString("txt_selectitems");
					}
					else
					{
						return m_ResMgr.GetString("txt_selectitem");
					}
				}
				else
				{
					return m_ResMgr.GetString("txt_noitemselected");
				}
			}
		}

		public override string ClientSideOnChangeFunction
		{
			get { return m_ClientSideOnChangeFunction; }
			set { m_ClientSideOnChangeFunction = value; }
		}
		
		protected override System.Web.UI.Control CreateSelectorWrapper()
		{
			// The fixed ID keeps the selector's ClientID stable across requests, and the script
			// template addresses the selector by that ClientID.
			m_Selector = new ResourceSelectorWrapper();
			m_Selector.ID = "ResSelectorWrapper";
			return m_Selector;
		}

        protected override void OnInit(EventArgs e)
        {
	        base.OnInit(e);
	        // Registering for control state makes ASP.NET call SaveControlState and
	        // LoadControlState for this control.
	        this.Page.RegisterRequiresControlState(this);
        }

		protected override void OnLoad(EventArgs e)
		{	
			base.OnLoad(e);
			EnsureChildControls();

			//hook up the data provider so that it gets called when the 
			//window comes up
			m_Selector.DataProviderType = DataProviderType;
			m_Selector.DataProviderStateString = DataProviderStateString;
			m_Selector.EnableOpenSave = false;
			// PickerLabel may fall back to the resource default, so the title follows SingleSelect
			// when no label was given.
			m_Selector.Title = PickerLabel;

			m_Selector.ResourceType = (SingleSelect) ? m_ResMgr.GetString("txt_item") : m_ResMgr.GetString("txt_items");
			// Multi-select pickers get a picklist and multiple selection; single-select pickers
			// get neither.
			m_Selector.UsePicklist = ( !SingleSelect );
			m_Selector.AllowMultipleSelect = !SingleSelect;
			m_Selector.EnableSelectedCount = true;
			m_Selector.EnableOutOfWording = true;
			m_Selector.EnableFolderDropDown = false;
		}
		
		protected override void LoadControlState(object savedState)
		{
			// The array layout must match SaveControlState: [0] base state, [1] label, [2] guids.
			object[] myState = (object[])savedState;
			base.LoadControlState(myState[0]);
			PickerLabel = (string)myState[1];
			// Assigning SelectedGuids rebuilds the selector rows and looks up each item's name
			// again. Items that no longer exist are dropped from the selection here.
			SelectedGuids = (GuidCollection)myState[2];
		}

		protected override object SaveControlState()
		{			
			// The SelectedGuids getter reads the selector rows, so the saved state holds the
			// selection as it stands after the client-side changes were applied in PreRender.
			return new object[]{ base.SaveControlState(), PickerLabel, SelectedGuids };
		}

		protected override void OnPreRender(EventArgs e)
		{
			EnsureChildControls();
			// This must run before base.OnPreRender, which uses SelectedGuids to write hdSelected
			// and to show or hide the delete and view buttons. The base must see the selection
			// already updated from the posted hidden field.
			OnPreRender_Internal();
			base.OnPreRender (e);

			// The callback sends 'remove' to RaiseCallbackEvent. Its result goes to the
			// ReceiveServerData function, which ignores the value and calls
			// UpdateSelectedText(true) to clear the display in the browser.
			string removeCallback = Page.ClientScript.GetCallbackEventReference(
				this, "'remove'",
				string.Format("{0}_ReceiveServerData", ClientID), "''", true );
				
			string removePickerJS = string.Format(
				"\r\nfunction {0}_ReceiveServerData(rValue)\r\n{{\r\n\t{0}_UpdateSelectedText(true);\r\n}}\r\n" +
				"\r\nfunction {0}_DeleteClicked()\r\n{{\r\n\t{1};\r\n}}\r\n",
				ClientID, removeCallback);

			// The key includes ClientID, so each picker instance on a page registers its own copy
			// of the script.
			Page.ClientScript.RegisterClientScriptBlock(
				this.GetType(), ClientID + "_ClientScript", removePickerJS, true);

		}

		protected virtual void OnPreRender_Internal()
		{
			// Process any changes from the client side before rendering.


			ProcessClientSideChanges();

			// *NOTE* - we don't perform the selection process (like before), because 
			// we have collections too many to even process

			if (SelectedGuids.Count == 0)
			{
				lnkPicker.Text = NoItemSelectedLinkText;	
			}
			else 
			{				
				string selectedItemNamesLinkText = string.Empty;
				// Iterate through the selected guids and build a link control with the
				// names listed 
				for (int i = 0; i < m_Selector.SelectedItems.Rows.Count; i++)
				{
					// For example, with MAX_DISPLAYED_ITEM_NUMBER of 3 and five rows, only the
					// first three HTML-encoded names are appended, each followed by ", ".
					if (i < MAX_DISPLAYED_ITEM_NUMBER) // truncate number of displayed items
					{
						selectedItemNamesLinkText += System.Web.HttpUtility.HtmlEncode(Convert.ToString(m_Selector.SelectedItems.Rows[i]["Name"]));
						selectedItemNamesLinkText += ", ";
					}
				}

				// The example continues: five rows give "A, B, C, ...". Two rows give "A, B, ",
				// which is trimmed to "A, B".
				if (m_Selector.SelectedItems.Rows.Count > MAX_DISPLAYED_ITEM_NUMBER) // adding ellipsis after the last displayed selection
					selectedItemNamesLinkText += "...";
				else
					selectedItemNamesLinkText = selectedItemNamesLinkText.TrimEnd(new char[] {' ',','});

				lnkPicker.Text = selectedItemNamesLinkText;

			}
			if( !ReadOnly )
			{
				// hook up the link's onclick to the selector's show function
				//set the link hrefs
				lnkPicker.NavigateUrl = "#";
				// Returning false keeps the browser from following the "#" link after the dialog
				// opens.
				lnkPicker.Attributes.Add("onclick", string.Format("{0}; return false;", ShowPickerDialogFunction));

				//and hook up the view/edit button
				imbEdit.OnClientClick = lnkPicker.Attributes["onclick"];

				//del button
				imbDel.OnClientClick = RemovePickerSelectionFunction;

				//view button
				if (SingleSelect)
				{
					// The view button is only wired for single-select pickers; the base class also
					// shows it only when exactly one item is selected.
					imbView.OnClientClick = ViewSelectedItemFunction;
				}

				// These name functions defined in pickerClientSideJScript, and the selector calls
				// them when its OK or Cancel button is pressed.
				m_Selector.ClientSideOnOkClick = string.Format("{0}_UpdateSelectedText", ClientID);
				m_Selector.ClientSideOnCancelClick = string.Format("{0}_CancelSelection", ClientID);

				// The arguments fill placeholders {0} to {7} in order. {5} sits inside a
				// single-quoted JavaScript string, so backslashes are escaped before quotes;
				// reversing the order would double the backslashes added for quotes.
				string clientSideJScript = string.Format(pickerClientSideJScript, 
					ClientID, 
					m_Selector.ClientID,
					lnkPicker.ClientID, 
					hdSelected.ClientID,
					hdDirty.ClientID,
					NoItemSelectedLinkText.Replace("\\", "\\\\").Replace("'", "\\'"), 
					ClientSideOnChangeFunction,
					imbDel.ClientID);
				Page.ClientScript.RegisterClientScriptBlock( GetType(), ClientID + "_PickerJS", clientSideJScript, true);
			}
			else
			{
				// A read-only picker gets no script, and its link and selector callbacks are
				// removed, so nothing on the client can change the selection.
				lnkPicker.NavigateUrl = string.Empty;
				lnkPicker.Attributes.Remove("onclick");
				m_Selector.ClientSideOnCancelClick = string.Empty;
				m_Selector.ClientSideOnOkClick = string.Empty;
			}
		}

		private void ProcessClientSideChanges() 
		{
			// We need to recalculate the selected items here, because the selector wrapper object
			// doesn't have ViewState and therefore gets reinit'd on every postback.  But actually 
			// the selection will most likely always have changed at this point.
			EnsureChildControls();
			
			// hdSelected is only parsed on a postback. A first request has nothing posted and
			// keeps the selection from control state or code.
			if (Page != null && Page.IsPostBack) // only do this if the page is posting back and NOT a callback
			{
				// The form's hidden selected field contains a comma separated list of Guids
				string[] Guids = hdSelected.Value.Split(new char[] {','});
				GuidCollection selectedItemGuidCollection = new GuidCollection();
				foreach (string guidString in Guids)
				{
					try
					{
						if (guidString != string.Empty)
							selectedItemGuidCollection.Add(new Guid(guidString));
					}
					catch (Exception ex)
					{
						EventLog.ReportException(
							string.Format("Error encountered in adding the resource collection '{0}' to this resource collection. This resource has been skipped from being selected",guidString),
							ex);
					}
				}

				// The parsed guids replace the selection, and SelectionChanged is raised without
				// comparing them to the earlier selection.
				SelectedGuids = selectedItemGuidCollection;
				// Call OnSelectionChanged if the selection was changed via the client side changes.
				OnSelectionChanged(this, EventArgs.Empty);

				// The dirty flag is reset once the posted selection has been applied.
				hdDirty.Value = "false";
			} 
			else 
			{
				hdDirty.Value = "false";
			}
		}

		#region Client/Server Callback Functionality
		/// <summary>
		/// Only the argument "remove" has an effect: it empties the hidden field, the selector rows
		/// and SelectedGuids, and marks the picker dirty. Any other argument is ignored.
		/// </summary>
		public override void RaiseCallbackEvent(string eventArgument)
		{
			// on a "remove" argument, clears out the selected guids, the selected items
			// and flags as dirty

			if (eventArgument.Equals("remove")) 
			{
				hdSelected.Value = string.Empty;
				m_Selector.ClearSelectedItems();
				SelectedGuids = new GuidCollection();
				hdDirty.Value = "true";
			}
			
		}

		public override string GetCallbackResult() 
		{
			// The client handler ignores this value, so an empty string is enough.
			return String.Empty;
		}
		#endregion

		#region Client Side Support 

		/// <summary>
		/// A String.Format template: literal braces are doubled, {0} is the picker ClientID and {1}
		/// the selector object. OpenModal swaps the selector's close-button handler for
		/// WindowClose, which puts the original back before calling it. UpdateSelectedText stores
		/// the selected guids, joined with ", ", in the hidden field, shows at most three names
		/// followed by ",...", toggles the delete button, sets the dirty flag and calls the change
		/// handler.
		/// </summary>
		private const string pickerClientSideJScript = @"
			var {0}_windowCloseFunction;
			
			// Function: {0}_OpenModal()
			//
			function {0}_OpenModal()
			{{
				try {{ EGC_hideAllGrids(); }} catch(e) {{}} // hide any active X grids on the page to prevent submarining	                
                {1}.show(); 

                // intercept the onclick for the close button
                {0}_windowCloseFunction = {1}._windowInstance.closeButton.onclick;
                {1}._windowInstance.closeButton.onclick = {0}_WindowClose;
			}}

			// Function: {0}_WindowClose()
			//
            function {0}_WindowClose()
            {{
               {1}._windowInstance.closeButton.onclick = {0}_windowCloseFunction; // reset the button onclick so we don't have recusion problems next time around
               if ({0}_windowCloseFunction != null) 
                   {0}_windowCloseFunction();	                
                try {{ EGC_showAllHiddenGrids(); }} catch(e) {{}}		                
            }}

			
            // Function:
            //   {0}_UpdateSelectedText()
            // Summary:
            //   Updates the selected text showing the number of selected items and the first 3 items.
            function {0}_UpdateSelectedText(Remove)
            {{
                var delButton = document.getElementById('{7}');

                var selectorControl = {1};

                var lnkResPicker = document.getElementById('{2}');

                var selectedNamesLength                 
                
                // save selected entries Guids into hidden field to pass back to server
                var hdSelected = document.getElementById('{3}');

                if(Remove)
                {{
                    selectedNamesLength = 0;  
                    hdSelected.value = '';                  
                }}
                else
                {{
                    selectedNamesLength = selectorControl.selectedNames.length;
                    // Write the selected entries into comma-separated strings
                    var selectedEntriesString = selectorControl.selectedNames.join(', ');
                    var SelectedEntriesGuid = selectorControl.selectedGuids.join(', ');

                    
                    hdSelected.value = SelectedEntriesGuid;
                }}
                
                // if more than 3 selected, remove the 4th entry and onwards
                if (selectedNamesLength > 3)
                {{
                    var thirdComma = 0;
                    for(i=0; i < 3; i++)
                    {{
                        thirdComma = selectedEntriesString.indexOf(',', thirdComma + 1);
                    }}
                    selectedEntriesString = selectedEntriesString.substring(0, thirdComma);

                    // add a '...' to the end of the string
                    selectedEntriesString += ',...';
                }}                
                
                if (selectedNamesLength == 0)
                {{
                    lnkResPicker.innerText = '{5}';
                    delButton.style.display = 'None';
                }}
                else
                {{
                    lnkResPicker.innerText = selectedEntriesString;
                    delButton.style.display = 'inline';
                }}

                // set dirty flag
                document.getElementById('{4}').value = 'true';

                // call client onchange event
                {6}(selectedEntriesString,SelectedEntriesGuid);
            }}

            function {0}_CancelSelection()
            {{
                var hdSelected = document.getElementById('{3}');

				{0}_WindowClose();
            }}
        ";
		#endregion

	}
}
