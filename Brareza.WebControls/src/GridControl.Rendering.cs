/*
 * Adjusts the grid control's child controls and settings just before rendering, then writes the
 * client-side JavaScript it depends on ahead of the control's opening tag. OnPreRender runs first
 * in the page lifecycle. It reads the control's properties to set CSS classes, remove unused
 * toolbar, search, refresh and details controls, pick the context menu provider and fill the
 * grouping dropdown. RenderBeginTag then binds the ComponentArt grid's client events by name to
 * functions ending in ClientID, and emits those same functions in two script blocks, so the event
 * names and the generated function names must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Data;
using Brareza.WebControls.Secure;
using System.Resources;
using System.Reflection;
using System.Text;

using Brareza.Profiling.CodeProfiling;


using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;


using Brareza.WebControls;

namespace Brareza.WebControls
{
	public partial class GridControl : BrarezaCompositeControl, IPersonalization
	{
		
		#region Sub Controls
		#endregion
		
		#region Page Events

		protected override void OnPreRender(EventArgs e)
		{
			// The profiling scope wraps the whole method, including base.OnPreRender, and is
			// tagged with the runtime type name.
			using (CodeProfiler.StartProfiling(GetType().FullName, "OnPreRender"))
			{	
				// In manual paging mode, FilterBy is overwritten on every render with the result
				// of GetSessionCachedFilter and then pushed into the grid.
				if (EnableManualPagingMode)
				{
						FilterBy = GetSessionCachedFilter();
						this.Grid.Filter = FilterBy;
				}
				
				
				if (EnableManualPagingMode)
				{
					
					this.SetGridRecordCount();
				
				}
				
                // With no format string, the count cell shows the count label, a non-breaking
                // space and the localized "CriteriaCount" text.
                if (String.IsNullOrEmpty(CriteriaCountFormatString))
                {
                    critCountCell.Controls.Add(criteriaCountLabel);
                    critCountCell.Controls.Add(new LiteralControl("&nbsp;"));
                    CriteriaCountText = rm.GetString("CriteriaCount");
                    critCountCell.Controls.Add(criteriaCountTextLabel);
                }
                else
                {
                    LabelControl lblBeforeCount = new LabelControl();
                    // The format string must contain "{NumberValue}". Otherwise IndexOf returns -1
                    // and Substring(0, -1) throws ArgumentOutOfRangeException.
                    lblBeforeCount.Text = CriteriaCountFormatString.Substring(0, CriteriaCountFormatString.IndexOf("{NumberValue}"));
                    critCountCell.Controls.Add(lblBeforeCount);
                    critCountCell.Controls.Add(criteriaCountLabel);
                    LabelControl lblAfterCount = new LabelControl();
                    // 13 is the length of "{NumberValue}". For "Showing {NumberValue} rows", the
                    // labels get "Showing " and " rows", with the count label between them. Only
                    // the first occurrence is used.
                    lblAfterCount.Text = CriteriaCountFormatString.Substring(CriteriaCountFormatString.IndexOf("{NumberValue}") + 13);
                    critCountCell.Controls.Add(lblAfterCount);
                
                }

                // This is the prefix for the default row classes: it stays empty for formatted
                // cells and is "UnFormatted" otherwise, e.g. "UnFormattedAlternatingRow".
                string formattedIndicator = "";
                if (!UseFormattedDataCells)
                {
                    formattedIndicator = "UnFormatted";
                }

                // Each default applies only when no custom class was set for that row state, so a
                // custom class is kept whatever UseFormattedDataCells says.
                if (!_UsingCustomizedCssForSelectedRow)
                    CssClassSelectedRow = formattedIndicator + "SelectedRow";
				
				if (!_UsingCustomizedCssForRow)
                    CssClassRow = formattedIndicator + "Row";
				
				if (!_UsingCustomizedCssForAlternatingRow)
                    CssClassAlternatingRow = formattedIndicator + "AlternatingRow";
				
				if (!_UsingCustomizedCssForGridItemHover)
					CssClassGridItemHover = formattedIndicator + "GridItemHover";
				

				Grid.Levels[0].ShowHeadingCells = ShowColumnHeaders;
				Grid.Levels[0].AllowSorting = AllowSorting;

				// A negative record offset is clamped to zero before rendering.
				if (Grid.RecordOffset < 0) Grid.RecordOffset = 0;
				
				// With no advanced search controls, the button is forced off. That leads to the
				// removal of its cell below.
				if(AdvancedSearchControls.Count == 0)
				{
					ShowAdvancedSearchButton = false;
				}
				
				if(ShowAdvancedSearchButton && EnableAdvancedSearch)
				{
					advancedSearchButton.ClientSideOnClick = ClientID+".toggleAdvancedSearch();";
				}
				
				// The button cell is removed from the first row of the inner search table, and the
				// search box gets a right margin in its place.
				if(!ShowAdvancedSearchButton || !EnableAdvancedSearch)
				{
					innerSearchTable.Rows[0].Cells.Remove(advancedSearchCell);				
					advancedSearchCell.Controls.Remove(advancedSearchButton);
					searchTextBox.Attributes.Add("style","margin-right:10px;");
				}
				
				// When advanced search controls exist but the button is hidden, the panel is shown
				// expanded and its close button is turned off. This must run before the close
				// button removal further down.
				if(!ShowAdvancedSearchButton && AdvancedSearchControls.Count > 0)
				{
					ShowAdvancedSearchClose = false;
					ShowAdvancedSearchContent = true;
				}

				// Hiding the toolbar also turns refresh off, which makes RenderBeginTag remove the
				// refresh controls.
				if (!ShowToolbar)
				{
					_ToolbarRow.Visible = false;
					
					ShowRefresh = false;
				}

				searchTextBox.Attributes.Add("class",_cssClassSearch);
				groupByColumns.Attributes.Add("class",_cssClassGroupBy);
				
				if(!ShowAddRemoveColumns)
				{
					addRemoveColumnsCell.Controls.Remove(columnMenu);			
				}
				
				// Scroll template
				if (( _ScrollPopupClientTemplateId == null ) || ( _ScrollPopupClientTemplateId.Length < 1 ))
				{
					// A null or empty template id selects the built-in "scrollTemplate". That
					// template is created further down under the same test.
					Grid.ScrollPopupClientTemplateId = "scrollTemplate";
				}
				else
				{
					Grid.ScrollPopupClientTemplateId = _ScrollPopupClientTemplateId;
				}

				// The menu provider comes from ContextMenuDataProvider first, then from
				// DataProvider.ContextMenuDataProvider. With neither, pre-render throws.
				if (EnableContextMenu || ShowActions)
				{
					if(ContextMenuDataProvider != null)
					{
						menu.DataProvider = ContextMenuDataProvider;
					}
					else if(DataProvider != null)
					{
						using(CodeProfiler.StartProfiling(GetType().FullName, "ContextMenuDataProvider"))
						{
							menu.DataProvider = DataProvider.ContextMenuDataProvider;
						}
					}
					else throw new Exception("GridControl: EnableContextMenu or ShowActions is set to true and no data provider has been supplied for the context menu.  This can be done in the grid's data provider or with the ContextMenuDataProvider property.");
				}
				
				// The clear and close buttons are removed from the cell rather than hidden, so no
				// markup is rendered for them.
				if(!ShowAdvancedSearchClear)
				{
					ClearCloseCell.Controls.Remove(_ExpandedSearchClearButton);					
				}
				if(!ShowAdvancedSearchClose)
				{
					ClearCloseCell.Controls.Remove(_ExpandedSearchCloseButton);					
				}
				
				// The menu joins the control tree only when it is needed, after its provider was
				// set above.
				if(EnableContextMenu || ShowActions)
				{
					Controls.Add(menu);
				}
								
				if (( _ScrollPopupClientTemplateId == null ) || ( _ScrollPopupClientTemplateId.Length < 1 ))
				{
					// The localized format becomes a client template expression: {NumberValue}
					// turns into the 1-based item index and {TotalValue} into the grid's client
					// record count. For example, "{NumberValue} of {TotalValue}" reads "5 of 120"
					// on the fifth of 120 rows.
					string scrollText = rm.GetString("RecordCountFormatString").Replace("{NumberValue}", " ## DataItem.Index + 1 ## ");
					scrollText = scrollText.Replace("{TotalValue}", "## " + Grid.ClientID + ".get_recordCount() ## ");

					
					// This is the default template
					ClientTemplate clientTemplate = new ClientTemplate();
					clientTemplate.ID = "scrollTemplate";
					clientTemplate.Text = String.Format("<table class=\"ScrollPopup\"> <tr> " + 
						"<td style=\"font-size: 11px; font-family: sans-serif; padding: 2px;\">{0} </td> </tr> </table> ", scrollText);
					Grid.ClientTemplates.Add(clientTemplate);
				}
				
				
				// The grouping dropdown is rebuilt only in manual paging mode. It gets the
				// localized "GroupingText" entry first, then one entry per visible column whose
				// AllowGrouping is explicitly True.
				if(AllowGrouping && EnableManualPagingMode)
				{
					Grid.TreeLineImagesFolderUrl = "awc.axd?Version=" + ResourceDealer.AssemblyVersion + "&d=GridControl&r=";
					
					groupByColumns.Items.Clear();
					groupByColumns.Items.Insert(0,new ListItem(rm.GetString("GroupingText"),rm.GetString("GroupingText")));

					bool groupByFound = false;
    				foreach(GridColumn column in caGridLevel.Columns)
    				{
    					if(column.Visible && column.AllowGrouping == InheritBool.True)
    					{
    						// The entry text falls back to DataField when HeadingText is empty.
    						// The value is always DataField.
    						groupByColumns.Items.Add(
    							new ListItem(
    									(column.HeadingText!=string.Empty) ? column.HeadingText : column.DataField,
    									column.DataField
    								)
    							);
    						// Only the first column matching GroupBy is selected; a later column
    						// with the same DataField stays unselected.
    						if(GroupBy == column.DataField && !groupByFound)
    						{
    							groupByColumns.Items[groupByColumns.Items.Count-1].Selected=true;
    							groupByFound=true;
    						}
    					}
    				}
				}
				
				if(EnableDetailsPanel)
				{
					// The width is in pixels, e.g. 600 becomes "600px".
					_GridCell.Style.Add(HtmlTextWriterStyle.Width, GridWidthWhenDetailsVisible+"px");
					showDetailsPanelCheckbox.Checked=ShowDetailsPanel;
				}
				else
				{
					_GridCell.Style.Add(HtmlTextWriterStyle.Width, "100%");
					// Without the details panel, its cell and the toolbar checkbox that toggles it
					// are removed, and the grid takes full width.
					_NestedGridLayoutRow.Cells.Remove(_DetailsPanelCell);
					
					Toolbar.MiddleControls.Remove(showDetailsPanelCheckbox);
				}
				
				if(AllowEdit)
				{
                    // The update and delete client events are bound to the page functions onUpdate
                    // and onDelete only when editing and that specific action are both allowed.
                    if (AllowUpdate)
                    {
                        Grid.ClientEvents.ItemUpdate = new ComponentArt.Web.UI.ClientEvent("onUpdate");
                    }

                    if (AllowDelete)
                    {
                        Grid.ClientEvents.ItemDelete = new ComponentArt.Web.UI.ClientEvent("onDelete");
                    }
				}
				
				if(EnableAdvancedSearch)
				{
                    if (ShowAdvancedSearchContent)
					{
						expAdvancedSearch.Style.Add(HtmlTextWriterStyle.Display, "block");
                        // An empty display value restores the row's default display.
                        _AdvancedSearchRow.Style.Add(HtmlTextWriterStyle.Display, "");
					}
					else
					{
						expAdvancedSearch.Style.Add(HtmlTextWriterStyle.Display, "none");
                        _AdvancedSearchRow.Style.Add(HtmlTextWriterStyle.Display, "none");
					}
					expAdvancedSearch.HeaderText = AdvancedSearchHeaderText;
					
					// An empty height leaves the panel's own content height unchanged.
					if(!AdvancedSearchHeight.IsEmpty)
					{
						expAdvancedSearch.ContentHeight = AdvancedSearchHeight;
					}
				}
				else
				{
					_AdvancedSearchRow.Style.Add(HtmlTextWriterStyle.Display, "none");
				}
				
				if(ShowRefresh && ShowAutoRefresh)
				{
					// Refresh settings are loaded only when the session entry exists and is
					// non-empty. After that, AutoRefresh and RefreshInterval are copied into the
					// checkbox, the hidden fields and the text box.
					if(HttpContext.Current.Session[_RefData] != null && !String.IsNullOrEmpty(HttpContext.Current.Session[_RefData].ToString()) )
					{
						LoadRefreshSettings();
					}
					refreshCheck.Checked = AutoRefresh;
					if(AutoRefresh)
					{
						autoRefreshHiddenField.Value = (AutoRefresh) ? "true" : "false";
					}
					refreshIntervalHiddenField.Value = RefreshInterval.ToString();
					autoRefreshTextBox.Text = RefreshInterval.ToString();
				}

				// The base pre-render runs last, after all the child controls above were added or
				// removed.
				base.OnPreRender (e);
			}
		}
		
		#endregion

		#region Rendering Methods

		public override void RenderBeginTag(System.Web.UI.HtmlTextWriter writer)
		{
			using (CodeProfiler.StartProfiling(GetType().FullName, "RenderBeginTag"))
			{
				// Each name must match a function emitted in the script block below, e.g.
				// onSelect_ plus ClientID. Group collapse and expand share one re-render handler.
				Grid.ClientEvents.ItemSelect = new ComponentArt.Web.UI.ClientEvent("onSelect_" + ClientID);
				Grid.ClientEvents.ItemDoubleClick = new ComponentArt.Web.UI.ClientEvent("gridOnDoubleClick_" + ClientID);
                Grid.ClientEvents.GroupCollapse = new ComponentArt.Web.UI.ClientEvent(ClientID + "_ReRender");
                Grid.ClientEvents.GroupExpand = new ComponentArt.Web.UI.ClientEvent(ClientID + "_ReRender");
				Grid.ClientEvents.BeforeCallback = new ComponentArt.Web.UI.ClientEvent(ClientID + "_BeforeCallback");
				Grid.ClientEvents.ItemClick = new ComponentArt.Web.UI.ClientEvent(this.ClientID + "_ItemClickHandler");
                Grid.ClientEvents.CallbackComplete = new ComponentArt.Web.UI.ClientEvent("onCallbackComplete_" + ClientID);

                // Resize and reorder both defer fixCols. Reorder also clears the stored shown
                // column order first.
                Grid.ClientEvents.ColumnResize = new ComponentArt.Web.UI.ClientEvent(this.ClientID + "_fixCols");
                Grid.ClientEvents.ColumnReorder = new ComponentArt.Web.UI.ClientEvent(this.ClientID + "_fixColsClearOrder");


				if(ShowDetailsCheckbox)
				{
					showDetailsPanelCheckbox.Attributes.Add("onclick",ClientID+".setDetailsPanelVisibilityByCheckbox();");
				}

				// The close button reacts to a click and to the space key (key code 32). Any error
				// in the key handler is swallowed by the try/catch.
				_ExpandedSearchCloseButton.Attributes.Add("onclick",ClientID+".closeAdvancedSearch();");
				_ExpandedSearchCloseButton.Attributes.Add("onkeypress",
					"try { if (getKeyCode(event) == 32) "+
					ClientID +
					".closeAdvancedSearch(); } catch(e){}");
				_ExpandedSearchCloseButton.Attributes.Add("style","cursor: pointer;");
				
				// In read-only mode, the clear button gets no handlers and is styled gray with no
				// text decoration.
				if(!ReadOnly)
				{
					_ExpandedSearchClearButton.Attributes.Add("onclick",ClientID+".clearAdvancedSearch();");
					_ExpandedSearchClearButton.Attributes.Add("onkeypress",
						"try { if (getKeyCode(event) == 32) "+
						ClientID +
						".clearAdvancedSearch(); } catch(e){}");
					_ExpandedSearchClearButton.Attributes.Add("style","cursor: pointer;");
				}
				else
				{
					_ExpandedSearchClearButton.Style.Add(HtmlTextWriterStyle.Color, "gray");
					_ExpandedSearchClearButton.Style.Add(HtmlTextWriterStyle.TextDecoration, "none");
				}
				
				// The dropdown passes the value of the selected option, which is a column
				// DataField or the GroupingText entry, to the client group method.
				groupByColumns.Attributes.Add("onchange",ClientID+".group(this.options[this.selectedIndex].value);");
				
				if(ShowRefresh && ShowAutoRefresh)
				{
					refreshCheck.Attributes.Add("onclick",ClientID+".enableAutoRefreshFromCheckbox(this.checked);");
					autoRefreshTextBox.Attributes.Add("onkeypress","return "+ClientID+".refreshTextBoxKeyPress(event);");
					autoRefreshTextBox.Attributes.Add("onchange","return "+ClientID+".refreshTextBoxChanged(event);");
				}
				else
				{
					// Without auto refresh, only the dropdown part is removed. Without refresh at
					// all, the whole refresh table and both buttons go.
					refreshDropdownCell.Controls.Remove(caRefreshMenuDropdown);
				}
				
				if(ShowRefresh)
				{
					caRefreshMenu.ClientSideOnClick = ClientID+".refresh();";
				}
				else
				{
					Toolbar.RightControls.Remove(tableRefresh);
					refreshButtonCell.Controls.Remove(caRefreshMenu);
					refreshDropdownCell.Controls.Remove(caRefreshMenuDropdown);
				}
				

				
				actionsButton.ClientSideOnClick = "onGridActionsClick_" + this.ClientID;
				// Each of the edit and delete buttons gets either postback or the generated client
				// handler here, not both.
				if(EnablePostBackOnEditButtonClick)
				{
					editButton.EnablePostBack = true;
				}
				else
				{
					editButton.ClientSideOnClick = "onGridEditClick_" + this.ClientID;
				}
				if(EnablePostBackOnDeleteButtonClick)
				{
					deleteButton.EnablePostBack = true;
				}
				else
				{
					deleteButton.ClientSideOnClick = "onGridDeleteClick_" + this.ClientID;
				}
				
				//*******************START: ADD JS TO PAGE *******************************
				StringBuilder inLine = new StringBuilder();
				
				// One builder serves both script blocks and is emptied before each.
				inLine.Length = 0;
				inLine.AppendLine("<script type='text/javascript'>");
				// fixCols runs 300 ms after a resize and 200 ms after a reorder. The reorder
				// version passes true.
				inLine.AppendLine("function "+ClientID+"_fixCols(){"+
                                "window.setTimeout(\"" +ClientID+".fixCols();\", 300);}");
                inLine.AppendLine("function "+ClientID+"_fixColsClearOrder(){" +
                                ClientID + ".shownColumnOrder = null; " +
                                "window.setTimeout(\"" +ClientID+".fixCols(true);\", 200);}");
				
                inLine.AppendLine("function showMenu_" + this.ClientID + "(item, column, evt){");
                inLine.AppendLine(this.ClientID + ".showMenu(item, column, evt)");
                inLine.AppendLine("return true;");
                inLine.AppendLine("}");
                
                inLine.AppendLine("function "+this.ClientID+"_ItemClickHandler(sender, eventArgs){");
                inLine.AppendLine(this.ClientID+".itemClickHandler(sender, eventArgs);");
                inLine.AppendLine("}");
                
                inLine.AppendLine("function onCallbackErrorSub(){onCallbackError();}");
				inLine.AppendLine("function onCallbackComplete_"+this.ClientID+"()");
				inLine.AppendLine("{");
				// After every callback, the callback parameter is reset to an empty string and the
				// toolbar buttons are re-evaluated.
				inLine.AppendLine(this.ClientID+".grid.set_callbackParameter('');");
				if(ShowToolbar)
				{
					inLine.AppendLine(this.ClientID + ".enableToolbarButtonsForItemSelected();");
				}
				// This is for the search.  A search could be queued so we
				// need to reset the searching flags and see if we need to 
				// restart a search.
				inLine.AppendLine("if(" + this.ClientID + ".isSearching){");
				inLine.AppendLine("" + this.ClientID + ".isSearching=false;");
				inLine.AppendLine("if(" + this.ClientID + ".queuedSearch.length > 0){");
				inLine.AppendLine("" + this.ClientID + ".startQueuedSearch();");
				inLine.AppendLine("}");
				inLine.AppendLine("}");
				
				// A page-supplied callback-complete function name is called with no arguments
				// after the queued search check.
				if(ClientSideOnCallbackComplete != null && ClientSideOnCallbackComplete.Length > 0)
				{
					inLine.AppendLine(ClientSideOnCallbackComplete + "();");
				}
				
				// Fix the cols (for the dragable columns)
                inLine.AppendLine(ClientID + ".fixCols();");
				inLine.AppendLine("}");

				#region onSelect

				inLine.AppendLine("function gridOnDoubleClick_"+ClientID+"(item)");
				inLine.AppendLine("{");
				inLine.AppendLine("if(item != null)");
				inLine.AppendLine("{");
				// A double-click opens the editor only when AllowEdit is set, then calls any
				// custom double-click function. Both receive the item.
				if(AllowEdit)
				{
					inLine.AppendLine(ClientID + "_editItem(item);");
				}
				if(_clientSideOnRowDoubleClick != null && _clientSideOnRowDoubleClick.Length > 0)
				{
					inLine.AppendLine(_clientSideOnRowDoubleClick + "(item);");
				}
				inLine.AppendLine("}");
				inLine.AppendLine("}");
		
				// This variant only forwards to the custom handler. No grid event in this method
				// is bound to it.
				inLine.AppendLine("function gridOnDoubleClickReadOnly_"+ClientID+"(item)");
				inLine.AppendLine("{");
				inLine.AppendLine("if(item != null)");
				inLine.AppendLine("{");
				if(_clientSideOnRowDoubleClick != null && _clientSideOnRowDoubleClick.Length > 0)
				{
					inLine.AppendLine(_clientSideOnRowDoubleClick + "(item);");
				}
				inLine.AppendLine("}");
				inLine.AppendLine("}");
				inLine.AppendLine("function onGridActionsClick_" + this.ClientID + "()");
				inLine.AppendLine("{");
				inLine.AppendLine(ClientID + ".showActionsMenu(" + this.actionsButton.ClientID + ");");
				inLine.AppendLine("return true;");
				inLine.AppendLine("}");
				inLine.AppendLine("function onGridEditClick_" + this.ClientID + "()");
				inLine.AppendLine("{");
				// Edit reuses the double-click path with the first selected item.
				// ClientSideOnEditButtonClick is then appended as raw script, so it must be a
				// complete statement rather than a bare function name.
				inLine.AppendLine("if("+ClientID+".getSelectedItems() != null ||"+ClientID+".getSelectedItems() != \"undefined\")");
				inLine.AppendLine("{");
				inLine.AppendLine("gridOnDoubleClick_"+ClientID+"("+ClientID+".getSelectedItems()[0])");
				inLine.AppendLine("}");
				if(null != ClientSideOnEditButtonClick && ClientSideOnEditButtonClick.Length > 0)
				{
					inLine.AppendLine(ClientSideOnEditButtonClick);
				}
				inLine.AppendLine("return true;");
				inLine.AppendLine("}\r\n");
				inLine.AppendLine("function onGridDeleteClick_" + this.ClientID + "()");
				inLine.AppendLine("{");
				// Delete runs the custom script first, then deleteSelected when AllowDelete is
				// set. The same raw-statement rule applies.
				if(null != ClientSideOnDeleteButtonClick && ClientSideOnDeleteButtonClick.Length > 0)
				{
					inLine.AppendLine(ClientSideOnDeleteButtonClick);
				}
				if(AllowDelete)
				{
						inLine.AppendLine(ClientID + ".deleteSelected();");
				}
				inLine.AppendLine("return true;");
				inLine.AppendLine("}\r\n");
				
				#region grid re-render
				inLine.AppendLine("function " + ClientID + "_ReRender()");
				inLine.AppendLine("{" + ClientID + ".grid.render();}\r\n");

				// Before a callback on a grouped grid, the grid's server templates container is
				// emptied.
				inLine.AppendLine("function " + ClientID + "_BeforeCallback()");
				inLine.AppendLine("{");
				inLine.AppendLine("var theGrid = " + ClientID  + ";"); 
				inLine.AppendLine("if(theGrid.grid.Groupings && theGrid.grid.Groupings != null){");
				inLine.AppendLine("var serverTemplatesDiv = $awc_get(theGrid.grid.Id + '_ServerTemplates');");
				inLine.AppendLine("if(serverTemplatesDiv && serverTemplatesDiv != null){");
				inLine.AppendLine("serverTemplatesDiv.innerHTML = '';");
				inLine.AppendLine("}");
				inLine.AppendLine("}");
				inLine.AppendLine("}");
				#endregion
				
				inLine.AppendLine("function onSelect_"+ClientID+"(Sender, args)");
				inLine.AppendLine("{");
                // Get item
                inLine.AppendLine("var item = args.get_item();");

                // Get editing id because if they are currently drop
                // down editing we need to clear it.
                inLine.AppendLine("var editingItemId = Sender.EditingId;");
                // clearPageSelection runs only when EditingId is missing, equal to the string
                // 'undefined', or empty.
                inLine.AppendLine("if(!editingItemId || editingItemId == 'undefined' ||"+
                                  " editingItemId.length == 0){");
                inLine.AppendLine("clearPageSelection();");
                inLine.AppendLine("}");

				if(ShowToolbar)
				{
					inLine.AppendLine("delayedEnableToolbarButtons_" + this.ClientID + "(item);");
				}
				if(ClientSideOnCellClick != null && ClientSideOnCellClick.Length > 0)
				{
					inLine.AppendLine(ClientSideOnCellClick + "(item);");
				}
				inLine.AppendLine("return true;");
				inLine.AppendLine("}\r\n");
				
				// A disabled control is forced read-only from here on. The clear button above was
				// already set up from the earlier ReadOnly value.
				if(!this.Enabled)
				{
					ReadOnly=true;
				}
				// Toolbar updates are debounced: each selection cancels the pending timer and
				// schedules a new one 300 ms out, so a burst of selections causes one update.
				inLine.AppendLine("function delayedEnableToolbarButtons_" + this.ClientID + "(item) {");
				if(ShowToolbar)
				{
					inLine.AppendLine("clearTimeout(this.searchTimer);");
					inLine.AppendLine("this.searchTimer = setTimeout(");
					inLine.AppendLine("function() {");
					inLine.AppendLine("enableToolbarButtons_" + this.ClientID + "()");
					inLine.AppendLine("},");
					inLine.AppendLine("300");
					inLine.AppendLine(");");
				}
				inLine.AppendLine("}");

				// The actions button is enabled whenever the grid isn't read-only. Delete needs at
				// least one selected item and edit exactly one, and each can be vetoed by an
				// optional checkForDeleteEnable or checkForEditEnable function. For example, two
				// selected rows enable delete but disable edit.
				inLine.AppendLine("function enableToolbarButtons_" + this.ClientID + "(item)");
				inLine.AppendLine("{");
				if(ShowToolbar)
				{
					inLine.AppendLine("var tb = " + Toolbar.ClientID + ";");
					inLine.AppendLine("var count = " + this.ClientID + ".getSelectedItems().length;");
					inLine.AppendLine("if(tb.actionsButton && " + "!" + this.ClientID + ".readOnly) tb.actionsButton.setEnabled(true);");
					
					inLine.AppendLine("var deleteOk = count > 0;");
					inLine.AppendLine("if(deleteOk && " + this.ClientID + ".checkForDeleteEnable){");
					inLine.AppendLine("deleteOk = " + this.ClientID + ".checkForDeleteEnable();");
					inLine.AppendLine("}");
					inLine.AppendLine("if(tb.deleteButton && deleteOk){");
					inLine.AppendLine("" + this.ClientID + ".setDeleteButtonEnabled();");
					inLine.AppendLine("}else if(tb.deleteButton){");
					inLine.AppendLine("" + this.ClientID + ".setDeleteButtonDisabled();");
					inLine.AppendLine("}");

					inLine.AppendLine("var editOk = count == 1;");
					inLine.AppendLine("if(editOk && " + this.ClientID + ".checkForEditEnable){");
					inLine.AppendLine("editOk = " + this.ClientID + ".checkForEditEnable();");
					inLine.AppendLine("}");
					inLine.AppendLine("if(tb.editButton && editOk){ ");
					inLine.AppendLine("" + this.ClientID + ".setEditButtonEnabled(); ");
					inLine.AppendLine("}else if(tb.editButton){ ");
					inLine.AppendLine(""+this.ClientID+".setEditButtonDisabled();");
					inLine.AppendLine("}");
				}
				inLine.AppendLine("}");
				inLine.Append("</script>\r\n");
				
				#endregion
				
				writer.Write(inLine.ToString());
				
				inLine.Length = 0;
				// The second block defines the edit entry point used by double-click. It cancels
				// auto refresh before opening the editor on the grid's client object.
				inLine.AppendLine("<script>");
				
				#region event handler
				inLine.AppendLine("function "+ClientID+"_editItem(item)");
				inLine.AppendLine("{");
				inLine.AppendLine(ClientID+".cancelAutoRefresh();");
				inLine.AppendLine(ClientID+".editGridItem("+Grid.ClientID+",item);");
				inLine.AppendLine("}");
				
				inLine.AppendLine("</script>");
				#endregion
				
				writer.Write(inLine.ToString());
				
				if(EnableContextMenu)
				{
					// This name matches the showMenu_ function emitted in the first script block.
					Grid.OnContextMenu = "showMenu_" + this.ClientID;
				}
				
				// Search runs on every key release except Tab (9). Enter (13) is suppressed on
				// keypress by returning false.
				searchTextBox.Attributes.Add("onkeyup", "if(getKeyCode(event) != 9){" + this.ClientID + ".isUsingSearch=true; " +
					this.ClientID + ".search(this.value);}");
				searchTextBox.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13) return false;");
				
				//Turn off ClientID prefix for grid render so everything is referenced with grid.ClientID
				ID = ID + "_dom";
        
				// The suffixed ID applies only to this call and is put back straight afterwards,
				// so later code sees the usual ID.
				base.RenderBeginTag(writer);
				
				ID = ID.Replace("_dom", "");
			}
		}
		
	   
    #endregion
	} // End class
}
