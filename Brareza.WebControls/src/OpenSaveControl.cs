/*
 * Builds an open/save dialog as a composite web control: a title, a scrollable list of existing
 * items, a name box with autocomplete, and OK and Cancel buttons. OnLoad creates the child
 * controls on each request. RenderBeginTag later sends settings and localized strings to the
 * client object, wires client events, and fills the list from DataProvider, so the provider has to
 * be set before rendering. The control is also the data provider for its own name box, through
 * GetMatches and GetMatchByValue. Client callbacks with the parameter "open" or "save" go to the
 * provider's OpenObject or SaveObject, and the result is written back as callback output.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using ComponentArt.Web.UI;
using System.Collections;
using System;
using System.Resources;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls 
{
	/// <summary>
	/// Summary description for OpenSaveControl.
	/// </summary>
	[Guid("7b80931a-280c-4536-8416-e6875e09da4e")]
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:OpenSaveControl runat=server></{0}:OpenSaveControl>")]
    [RenderCssAndJSFiles(false, true)]
	[Designer(typeof(OpenSaveControlDesigner))]	
	[ToolboxBitmap(typeof(OpenSaveControl), "OpenSaveControl.OpenSaveControl.bmp")]
	[InternalReadOnlyHandling()]
    public class OpenSaveControl : BrarezaCompositeControl, IHierarchy, ISearchSelectProvider, IProvider
	{

		/// <summary>
		/// The ResourceManager object that can pull the localized resources from the assembly for the control.
		/// Example: rm.GetString("id");
		///	         This will pull the localized resource associated with the string id.
		/// </summary>
		protected ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);

		/// <summary>
		/// Source of the listed items and of open and save operations; PopulateList, the callback
		/// handler and both search methods use it. It can be assigned directly or through
		/// DataProviderType.
		/// </summary>
		public IOpenSaveProvider DataProvider;
		/// <summary>
		/// Nested mode makes the control fill the page: full height, a page-wide style block, a
		/// button bar pinned to the bottom, and the list refit on window resize.
		/// </summary>
		private OpenSavePageModes _OperatingMode = OpenSavePageModes.Nested;
	
		/// <summary>
		/// These children are fields, not locals, because OnLoad adds them to the tree and
		/// RenderBeginTag later attaches client events and script objects to the same instances.
		/// </summary>
		private SearchSelectControl nameBox = new SearchSelectControl();
		private HtmlGenericControl listDiv = new HtmlGenericControl("div");
		private HtmlInputButton okButton = new HtmlInputButton();
		private HtmlInputButton cancelButton = new HtmlInputButton();
		private CallBack callback = new CallBack();
		private string _ClientSideOnCancelClick;
		private string _ClientSideOnOkClick;
		private OpenSaveDialogModes _Mode;
		private string _ClientSideOnSaveComplete;
		private string _ClientSideOnOpenComplete;
		private string _ListLabel = String.Empty;
		private bool _ReadOnly = false;
		/// <summary>
		/// Kept as a field so RenderBeginTag can attach mousedown and keypress handlers to the cell
		/// that holds the name box.
		/// </summary>
		private HtmlTableCell contentTableRow2Cell2 = new HtmlTableCell();

		/// <summary>
		/// The default constructor for the class
		/// and any initializiation code goes here.
		/// </summary>
		public OpenSaveControl()
		{
			// Client scripting is needed, because the client events and client objects below are
			// registered through ScriptManager.
			EnableScriptManager = true;
		}

		#region Properties

		public OpenSavePageModes OperatingMode
		{
			get
			{
				return _OperatingMode;
			} 
			set
			{
				_OperatingMode = value;
			}
		}
		public string DataProviderType 
		{
			set 
			{
				// Loads the type by name and creates it with its public parameterless constructor.
				// The throwOnError argument makes an unknown type name raise an exception instead
				// of returning null. The new instance replaces DataProvider.
				Type t = Type.GetType(value, true);

				ConstructorInfo ci;
				try 
				{
					ci = t.GetConstructor(new Type[]{});
				}
				catch (Exception e) 
				{
					throw e;
				}
				DataProvider = (IOpenSaveProvider) ci.Invoke(new object[]{});
			}
		}


		/// <summary>
		/// When this is non-null, OnLoad gives the cancel button a click handler, and
		/// RenderBeginTag passes the value to the client object unquoted, as a script expression
		/// rather than a string.
		/// </summary>
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Specifies the client-side function that will be run when the cancel button is clicked.")]
		public string ClientSideOnCancelClick 
		{
			get 
			{
				return _ClientSideOnCancelClick;
			}
			set 
			{
				_ClientSideOnCancelClick = value;
			}
		}
		/// <summary>
		/// Passed to the client object unquoted, as a script expression, and only when not null.
		/// </summary>
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Specifies the client-side function that will be run when the ok button is clicked.")]
		public string ClientSideOnOkClick 
		{
			get 
			{
				return _ClientSideOnOkClick;
			}
			set 
			{
				_ClientSideOnOkClick = value;
			}
		}
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Specifies the mode of the OpenSaveControl: Open or Save.")]
		public OpenSaveDialogModes Mode
		{
			get 
			{
				return _Mode;
			}
			set 
			{
				_Mode = value;
			}
		}
		/// <summary>
		/// This value and ClientSideOnOpenComplete are sent to the client wrapped in double quotes,
		/// as strings, unlike the OK and Cancel handlers.
		/// </summary>
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Specifies the client-side function that will be run when saving is complete.")]
		public string ClientSideOnSaveComplete
		{
			get 
			{
				return _ClientSideOnSaveComplete;
			}
			set 
			{
				_ClientSideOnSaveComplete = value;
			}
		}
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Specifies the client-side function that will be run when opening is complete.")]
		public string ClientSideOnOpenComplete
		{
			get 
			{
				return _ClientSideOnOpenComplete;
			}
			set 
			{
				_ClientSideOnOpenComplete = value;
			}
		}
		/// <summary>
		/// An empty label, the default, skips the label control and the top margin on the list, and
		/// sets the client flag listLabelDisplayed to "false".
		/// </summary>
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(""), Description("Gets/Sets the list label above the list box.")]
		public string ListLabel 
		{
			get 
			{
				return _ListLabel;
			}
			set 
			{
				_ListLabel = value;
			}
		}
		/// <summary>
		/// When true, the list rows, the list div, the name cell and the OK button get no client
		/// event handlers, so rows cannot be selected with the mouse and OK has no click handler.
		/// </summary>
		[Category("Brareza"), Localizable(false), Bindable(true), DefaultValue(false), Description("Gets or Sets the ReadOnly property for the OpenSaveControl. Defaults to false.")]
		public bool ReadOnly 
		{
			get 
			{
				return _ReadOnly;
			}
			set 
			{
				_ReadOnly = value;
			}
		}
		#endregion

		/// <summary>
		/// The control renders as a div; OnLoad gives it relative positioning so that in nested
		/// mode the button bar can be placed absolutely at its bottom.
		/// </summary>
		protected override HtmlTextWriterTag TagKey 
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		/// <summary>
		/// Builds the whole child tree on every load: the hidden callback, the title, a two-row
		/// table (the list, then the name label and name box) and the button bar. The list stays
		/// empty here, because PopulateList fills listDiv during rendering.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
            using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                Style.Add(HtmlTextWriterStyle.Position, "relative");

                // callback callback
                callback.ID = "callback";
                callback.Style.Add(HtmlTextWriterStyle.Display, "none");
                // Routes client callbacks to callback_Callback, which handles open and save.
                callback.Callback += new CallBack.CallbackEventHandler(callback_Callback);
                Controls.Add(callback);

                DialogTitleControl dtitle = new DialogTitleControl();
                dtitle.ID = "dtitle";
                // The title comes from localized resources: "open" in Open mode, otherwise "save".
                dtitle.Text = (Mode == OpenSaveDialogModes.Open ? rm.GetString("open") : rm.GetString("save"));
                Controls.Add(dtitle);

                HtmlGenericControl content = new HtmlGenericControl("div");
                content.Style.Add(HtmlTextWriterStyle.Padding, "10px");
                HtmlTable contentTable = new HtmlTable();
                HtmlTableRow contentTableRow1 = new HtmlTableRow();
                HtmlTableCell contentTableRow1Cell1 = new HtmlTableCell();
                contentTableRow1Cell1.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
                contentTableRow1Cell1.ColSpan = 2;
                if (_ListLabel != String.Empty)
                {
                    Brareza.WebControls.Secure.LabelControl lListLabel = new Brareza.WebControls.Secure.LabelControl();
                    lListLabel.Text = _ListLabel;
                    lListLabel.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                    lListLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    contentTableRow1Cell1.Controls.Add(lListLabel);
                }
                listDiv.ID = "listDiv";
                if (_ListLabel != String.Empty)
                {
                    listDiv.Style.Add(HtmlTextWriterStyle.MarginTop, "5px");
                }
                listDiv.Style.Add(HtmlTextWriterStyle.PaddingLeft, "2px");
                listDiv.Style.Add("border", "1px solid lightgrey;");
                listDiv.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
                listDiv.Style.Add(HtmlTextWriterStyle.MarginBottom, "5px");
                listDiv.Style.Add(HtmlTextWriterStyle.Height, "265px");
                listDiv.Style.Add(HtmlTextWriterStyle.OverflowY, "auto");
                listDiv.Style.Add(HtmlTextWriterStyle.OverflowX, "hidden");
                listDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                listDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                contentTableRow1Cell1.Controls.Add(listDiv);
                contentTableRow1.Cells.Add(contentTableRow1Cell1);
                contentTable.Rows.Add(contentTableRow1);

                HtmlTableRow contentTableRow2 = new HtmlTableRow();
                HtmlTableCell contentTableRow2Cell1 = new HtmlTableCell();
                if (OperatingMode == OpenSavePageModes.Nested)
                {
                    contentTableRow2Cell1.Style.Add(HtmlTextWriterStyle.Height, "100%");
                }
                Brareza.WebControls.Secure.LabelControl lname = new Brareza.WebControls.Secure.LabelControl();
                lname.Text = rm.GetString("name");
                lname.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                lname.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                lname.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                contentTableRow2Cell1.Controls.Add(lname);
                contentTableRow2Cell2.Style.Add(HtmlTextWriterStyle.Width, "100%");
                contentTableRow2Cell2.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");

                nameBox.ID = "nameBox";
                nameBox.Style.Add(HtmlTextWriterStyle.FontFamily, "verdana");
                nameBox.Width = Unit.Percentage(100);
                nameBox.DataProvider = this;
                nameBox.MustMatch = false;
                // In Save mode the box starts empty; in any other mode it shows the localized
                // selectItem prompt.
                if (Mode == OpenSaveDialogModes.Save)
                {
                    nameBox.DefaultText = String.Empty;
                }
                else
                {
                    nameBox.DefaultText = rm.GetString("selectItem");
                }
                nameBox.MaxHeight = 50;
                contentTableRow2Cell2.ID = "sscCell";
                contentTableRow2Cell2.Controls.Add(nameBox);

                contentTableRow2.Cells.Add(contentTableRow2Cell1);
                contentTableRow2.Cells.Add(contentTableRow2Cell2);
                contentTable.Rows.Add(contentTableRow2);
                content.Controls.Add(contentTable);
                Controls.Add(content);

                HtmlGenericControl buttons = new HtmlGenericControl("div");
                buttons.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
                buttons.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                buttons.Style.Add("border-top", "1px solid lightgrey");
                // Nested mode pins the button bar to the bottom of the relatively positioned
                // control div; otherwise the bar follows the content in normal flow.
                if (OperatingMode == OpenSavePageModes.Nested)
                {
                    buttons.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                    buttons.Style.Add("bottom", "0px");
                    buttons.Style.Add(HtmlTextWriterStyle.Width, "100%");
                    buttons.Style.Add(HtmlTextWriterStyle.Padding, "5px 5px 5px 0px");
                }
                else
                {
                    buttons.Style.Add(HtmlTextWriterStyle.Padding, "5px");
                    buttons.Style.Add(HtmlTextWriterStyle.Position, "relative");
                }

                HtmlTable buttonTable = new HtmlTable();
                HtmlTableRow buttonTableRow = new HtmlTableRow();
                HtmlTableCell buttonTableRowCell1 = new HtmlTableCell();
                buttonTableRowCell1.Style.Add(HtmlTextWriterStyle.Width, "100%");
                buttonTableRowCell1.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
                buttonTableRow.Cells.Add(buttonTableRowCell1);

                HtmlTableCell buttonTableRowCell2 = new HtmlTableCell();
                buttonTableRowCell2.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                buttonTableRowCell2.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                if (OperatingMode == OpenSavePageModes.Nested)
                {
                    buttonTableRowCell2.Style.Add(HtmlTextWriterStyle.PaddingRight, "11px");
                }
                else
                {
                    buttonTableRowCell2.Style.Add(HtmlTextWriterStyle.PaddingRight, "6px");
                }

                okButton.ID = "okButton";
                okButton.Value = rm.GetString("ok");
                okButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
                okButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                okButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                buttonTableRowCell2.Controls.Add(okButton);

                cancelButton.ID = "cancelButton";
                cancelButton.Value = rm.GetString("cancel");
                cancelButton.Style.Add(HtmlTextWriterStyle.Width, "75px");
                cancelButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                cancelButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                cancelButton.Style.Add(HtmlTextWriterStyle.MarginLeft, "7px");
                // The cancel click handler is attached only when a client-side cancel function is
                // set, while the mousedown flag is set in every case.
                if (ClientSideOnCancelClick != null)
                {
                    ScriptManager.ClientEvents.Add(cancelButton, "click", "#thisObj.cancelClicked();");
                }
                ScriptManager.ClientEvents.Add(cancelButton, "mousedown", "#thisObj.divClicked = true;");
                buttonTableRowCell2.Controls.Add(cancelButton);

                buttonTableRow.Cells.Add(buttonTableRowCell2);
                buttonTable.Rows.Add(buttonTableRow);
                buttons.Controls.Add(buttonTable);


                Controls.Add(buttons);

                // Base OnLoad runs after the children exist and still inside the profiling scope.
                base.OnLoad(e);
            }
		}

		/// <summary>
		/// Fills listDiv with one row per provider item, in OpenSaveItemComparer order, and throws
		/// if DataProvider is null. Each row holds a label with the attributes key, canEdit and,
		/// for IOpenSaveItemPlus items, refCount, for the client script to read.
		/// </summary>
		private void PopulateList(HtmlGenericControl listDiv)
		{
			if(DataProvider == null)
			{
				throw new Exception("OpenSaveControl: There is no data provider supplied.");
			}

            IList<IOpenSaveItem> items;
            using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "GetExistingObjects"))
            {
                items = DataProvider.GetExistingObjects();
            }
			// ArrayList.Adapter wraps the list without copying, so this sorts the provider's list
			// in place. The returned list must also implement the non-generic IList, or the cast
			// throws.
			ArrayList.Adapter((IList)items).Sort(new OpenSaveItemComparer());
			foreach(IOpenSaveItem item in items)
			{
				HtmlGenericControl row = new HtmlGenericControl("div");
				row.ID = "div" + item.Value;
				row.Style.Add(HtmlTextWriterStyle.Cursor, "default");
				row.Style.Add(HtmlTextWriterStyle.Padding, "1px");
				if(!ReadOnly)
				{
					// Rows are selectable unless the dialog is in Save mode and the item is an
					// IOpenSaveItemPlus with CanEdit false. For example, such an item is clickable
					// in Open mode, but in Save mode it gets no handlers and is shown gray with
					// canEdit="false".
					if(Mode == OpenSaveDialogModes.Open || !(item is IOpenSaveItemPlus) || ((IOpenSaveItemPlus)item).CanEdit)
					{
						ScriptManager.ClientEvents.Add(row, "mousedown", "#thisObj.selectRow(#element)");
						ScriptManager.ClientEvents.Add(row, "dblclick", "clearPageSelection(); #thisObj.okClicked(true);");
					}
				}
				Brareza.WebControls.Secure.LabelControl lText = new Brareza.WebControls.Secure.LabelControl();
				lText.Text = item.Text;
				lText.Attributes.Add("key", item.Value);
				if (item is IOpenSaveItemPlus)
				{
					lText.Attributes.Add("refCount", ((IOpenSaveItemPlus)item).ReferenceCount.ToString());
				}
				if (Mode == OpenSaveDialogModes.Save && item is IOpenSaveItemPlus && !((IOpenSaveItemPlus)item).CanEdit)
				{
					lText.Style.Add(HtmlTextWriterStyle.Color, "gray");
					lText.Attributes.Add("canEdit", "false");
				}
				else
				{
					lText.Attributes.Add("canEdit", "true");
				}
				row.Controls.Add(lText);
				listDiv.Controls.Add(row);
			}
		}

		/// <summary>
		/// Runs at render time, so it sees any property changes made after OnLoad. It passes
		/// settings and localized strings to the client object and wires events unless ReadOnly. It
		/// then writes the nested-mode page style, fills the list and writes the opening tag. Both
		/// name-box handlers point at selectFromSSC on the client object named by this control's
		/// ClientID.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			nameBox.ClientSideOnSelectionChange = this.ClientID + ".selectFromSSC";
			nameBox.ClientSideOnAutoComplete = this.ClientID + ".selectFromSSC";

			ScriptManager.ClientObjects.ModifyClientObject("refWarning1", "\"" + rm.GetString("refWarning1") + "\"");
			ScriptManager.ClientObjects.ModifyClientObject("refWarning2", "\"" + rm.GetString("refWarning2") + "\"");
			ScriptManager.ClientObjects.ModifyClientObject("refWarning3", "\"" + rm.GetString("refWarning3") + "\"");

			if (this._ListLabel != String.Empty)
			{
				ScriptManager.ClientObjects.ModifyClientObject("listLabelDisplayed", "\"true\"");
			}
			else
			{
				ScriptManager.ClientObjects.ModifyClientObject("listLabelDisplayed", "\"false\"");
			}

			if(!ReadOnly)
			{
				ScriptManager.ClientEvents.Add(listDiv, "mousedown", "#thisObj.divClicked = true;");
				ScriptManager.ClientEvents.Add(listDiv, "mouseup", "if(isIE()){e.cancelBubble = 'true'; #thisObj.divClicked = false;}");
				ScriptManager.ClientEvents.Add(contentTableRow2Cell2, "mousedown", "#thisObj.divClicked = true;");
				ScriptManager.ClientEvents.Add(contentTableRow2Cell2, "keypress", "#thisObj.clearSelection(true)");
				ScriptManager.ClientEvents.Add(okButton, "click", "#thisObj.okClicked();");
				ScriptManager.ClientEvents.Add(okButton, "mousedown", "#thisObj.divClicked = true;");
				// Mousedown on the list, the name cell, OK and Cancel sets divClicked before this
				// document-level mouseup runs clearSelection.
				ScriptManager.ClientEvents.Add("document", "mouseup", "#thisObj.clearSelection()", "#thisObj.documentMouseupHandler", false);
			}



			ScriptManager.ClientObjects.AddControl("nameBox", nameBox, ScriptManager.ClientObject.ServerControlType.ClientObject);
			ScriptManager.ClientObjects.AddControl("listDiv", listDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
			// The error text for an empty selection depends on the mode: emptySelectErrOpen in
			// Open mode, emptySelectErrSave otherwise.
			if(Mode == OpenSaveDialogModes.Open)
			{
				ScriptManager.ClientObjects.ModifyClientObject("emptySelectError", "\"" + rm.GetString("emptySelectErrOpen") + "\"");
			}
			else
			{
				ScriptManager.ClientObjects.ModifyClientObject("emptySelectError", "\"" + rm.GetString("emptySelectErrSave") + "\"");
			}
			// Mode and OperatingMode go to the client as lower-case enum names in quotes; for
			// example, Open becomes "open".
			ScriptManager.ClientObjects.ModifyClientObject("mode", "\"" + Mode.ToString().ToLower() + "\"");
			if(ClientSideOnOkClick != null)
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnOkClick", ClientSideOnOkClick);
			}
			ScriptManager.ClientObjects.ModifyClientObject("replaceText", "\"" + rm.GetString("replaceText") + "\"");
			ScriptManager.ClientObjects.ModifyClientObject("opMode", "\"" + OperatingMode.ToString().ToLower() + "\"");
			ScriptManager.ClientObjects.AddControl("callback", callback, ScriptManager.ClientObject.ServerControlType.ClientObject);



			if(ClientSideOnSaveComplete != null)
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnSaveComplete", "\"" + ClientSideOnSaveComplete + "\"");
			}
			if(ClientSideOnOpenComplete != null)
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnOpenComplete", "\"" + ClientSideOnOpenComplete + "\"");
			}
			if(ClientSideOnCancelClick != null)
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnCancelClick", ClientSideOnCancelClick);
			}

			callback.ClientEvents.CallbackComplete = new ComponentArt.Web.UI.ClientEvent("function(){" + this.ClientID + ".callbackComplete();}");

			// Enter (key code 13) in the name box calls okClicked, and returning false stops the
			// key's default action, such as submitting the form.
			nameBox.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13){" + this.ClientID + ".okClicked(); return false;}");


			// Nested mode sets the control to 100% height and writes a style block that makes
			// html, body and form full height with overflow hidden. fitListDiv runs once at load
			// and again on every window resize.
			if (OperatingMode == OpenSavePageModes.Nested)
			{
				Style.Add(HtmlTextWriterStyle.Height, "100%");
				writer.WriteLine("<style type=\"text/css\">");
				writer.WriteLine("HTML{margin: 0px; padding: 0px; height: 100%; overflow: hidden;}");
				writer.WriteLine("body{margin: 0px; padding: 0px; height: 100%; overflow: hidden;}");
				writer.WriteLine("form{margin: 0px; padding: 0px; height: 100%; overflow: hidden;}");
				writer.WriteLine("</style>");
				ScriptManager.ClientEvents.Add("window", "resize", "#thisObj.fitListDiv()");
				ScriptManager.ClientObjects.ExecuteScript("#thisObj.fitListDiv()");
			}



			// The list is built here, during render, so DataProvider must be set by now; a null
			// provider makes PopulateList throw.
			PopulateList(listDiv);

			// Exposes the client object as window.openSaveControl.
			ScriptManager.ClientObjects.ExecuteScript("window.openSaveControl = #thisObj;");
			// Output Text
			base.RenderBeginTag(writer);
		}

		/// <summary>
		/// Handles client callbacks: for "open", Parameters[1] is passed to OpenObject, and for
		/// "save" it holds the XML text that is loaded and passed to SaveObject. Any other
		/// parameter writes no output.
		/// </summary>
		private void callback_Callback(object sender, CallBackEventArgs e)
		{
			switch(e.Parameter)
			{
				case "open":
					XmlDocument doc;
					using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "OpenObject"))
					{
						// The returned document is serialized with XmlTextWriter into a string
						// before it is escaped and written.
						doc = DataProvider.OpenObject(e.Parameters[1]);
					}
					StringWriter sw = new StringWriter();
					XmlTextWriter xw = new XmlTextWriter(sw);
					doc.WriteTo(xw);
					// The XML is written with ampersands and angle brackets escaped, so the callback output
					// carries it as text and not as markup.
					e.Output.Write(sw.ToString().Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
					break;
				case "save":
					doc = new XmlDocument();
					// A null XmlResolver keeps LoadXml from fetching external resources that the
					// posted XML refers to.
					doc.XmlResolver = null;
					doc.LoadXml(e.Parameters[1]);
					string returnValue;
                    using (CodeProfiler p = CodeProfiler.StartProfiling(this.GetType().FullName, "SaveObject"))
					{
						returnValue = DataProvider.SaveObject(doc);
					}
					// The string that SaveObject returns is sent back to the client unchanged.
					e.Output.Write(returnValue);
					break;
			}
		}

		#region ISearchSelectProvider Members

		/// <summary>
		/// Supplies the name box suggestions: every item from the provider, sorted with
		/// OpenSaveItemComparer and wrapped as SearchSelectItem. The items are fetched from the
		/// provider again on each call.
		/// </summary>
		public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
		{
			IList<IOpenSaveItem> existingItems = DataProvider.GetExistingObjects();
			ArrayList.Adapter((IList)existingItems).Sort(new OpenSaveItemComparer());
			IList<ISearchSelectItem> returnList = new List<ISearchSelectItem>();
			foreach(IOpenSaveItem item in existingItems)
			{
				SearchSelectItem ssItem = new SearchSelectItem(item);
				returnList.Add(ssItem);
			}
			return returnList;
		}

		/// <summary>
		/// Searches the provider's items in turn for the first whose Value equals the given value
		/// by ordinal string equality, and returns null when none matches. There is no sort here,
		/// so with duplicate values the provider's order decides which item is returned.
		/// </summary>
		public ISearchSelectItem GetMatchByValue(string value)
		{
			IList<IOpenSaveItem> existingItems = DataProvider.GetExistingObjects();
			foreach(IOpenSaveItem item in existingItems)
			{
				if(item.Value == value)
				{
					return new SearchSelectItem(item);
				}
			}
			return null;
		}

		#endregion
	}
}
