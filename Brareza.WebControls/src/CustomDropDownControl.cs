/*
 * Renders a div that looks like a select box and holds a dropdown window whose contents come from
 * the page. A one-row table shows the text cell with DefaultText and an arrow image cell, plus an
 * optional left shadow cell. Next to it sits a VirtualWindowControl that holds every child
 * declared in markup or added through Controls. CreateChildControls builds the fixed structure.
 * RenderBeginTag then applies the styles that depend on Enabled and EnableBackgroundShadow, and
 * registers the elements and click handlers with ScriptManager so client script can open and close
 * the window.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// ParseChildren(false) together with AddParsedSubObject routes markup children into the
	/// dropdown window, and the builder drops whitespace literals so stray text between tags is not
	/// added there.
	/// </summary>
	[
	ParseChildren(false),
	RenderCssAndJSFiles(false, true),
	ControlBuilder(typeof(BrarezaCompositeControlBuilder)), 
	Designer(typeof(CustomDropDownControlDesigner)),
	ToolboxData("<{0}:CustomDropDownControl runat=server></{0}:CustomDropDownControl>"),
	System.Drawing.ToolboxBitmap(typeof(CustomDropDownControl), "CustomDropDownControl.CustomDropDownControl.bmp"),
	System.Runtime.InteropServices.Guid("9F24770E-0B77-4838-AA2C-11B3A9EA522D")
	]
	/// <summary>
	/// A custom dropdown control that allows HTML, checkbox's, textboxes, etc. to act as selectable options.
	/// </summary>
	public class CustomDropDownControl : BrarezaCompositeControl
	{
		private String _DefaultText;
		private HtmlTable _Select = new HtmlTable();
		/// <summary>
		/// Text cell of the select box; RenderBeginTag adds the DefaultText label to it.
		/// </summary>
		private HtmlTableCell cell1 = new HtmlTableCell();
		private System.Web.UI.HtmlControls.HtmlTableRow row = new System.Web.UI.HtmlControls.HtmlTableRow();
		/// <summary>
		/// Left shadow cell; it only joins the row at render time, and only when
		/// EnableBackgroundShadow is true.
		/// </summary>
		private HtmlTableCell cell0 = new HtmlTableCell();
		private HtmlImage arrowImage = new HtmlImage();
		private VirtualWindowControl _DropDownWindow = new VirtualWindowControl();
		private bool _EnableBackgroundShadow = true;
		/// <summary>
		/// Drives only the colours, images and client handler enabling in RenderBeginTag, plus the
		/// client "enabled" value.
		/// </summary>
		private bool _Enabled = true;
		
		public CustomDropDownControl()
		{
			// Turned on at construction, before any ScriptManager registration in
			// CreateChildControls or RenderBeginTag runs.
			this.EnableScriptManager = true;
		}
		

		/// <summary>
		/// Appends child controls to the dropdown window.
		/// </summary>
		public System.Web.UI.ControlCollection Controls
		{
			// Returns the window's collection, so anything added through Controls lands inside the
			// dropdown; the div's own children are added through base.Controls.
			get {return _DropDownWindow.Controls;}
		}
		
		/// <summary>
		/// The text that will show in the select box by default.
		/// </summary>
		[
		Category("Brareza"),
		Description("The text that will show in the select box by default."),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public String DefaultText
		{
			get {return _DefaultText;}
			set {_DefaultText = value;}
		}
		
		/// <summary>
		/// The maximum height a dropdown can have.
		/// </summary>
		[
		Category("Brareza"),
		Description("The maximum height a dropdown can have."),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public int DropDownMaxHeight
		{
			get 
			{
				// Each size property calls EnsureChildControls first, so the defaults set in
				// CreateChildControls are applied before a value is read or assigned and cannot
				// overwrite it afterwards.
				EnsureChildControls();
				return _DropDownWindow.MaxHeight;
			}
			set 
			{
				EnsureChildControls();
				_DropDownWindow.MaxHeight = value;
			}
		}
		
		/// <summary>
		/// The maximum width a dropdown can have.
		/// </summary>
		[
		Category("Brareza"),
		Description("The maximum width a dropdown can have."),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public int DropDownMaxWidth
		{
			get 
			{
				EnsureChildControls();
				return _DropDownWindow.MaxWidth;
			}
			set 
			{
				EnsureChildControls();
				_DropDownWindow.MaxWidth = value;
			}
		}
		
		/// <summary>
		/// The minimum height a dropdown can have.
		/// </summary>
		[
		Category("Brareza"),
		Description("The minimum height a dropdown can have."),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public int DropDownMinHeight
		{
			get 
			{
				EnsureChildControls();
				return _DropDownWindow.MinHeight;
			}
			set 
			{
				EnsureChildControls();
				_DropDownWindow.MinHeight = value;
			}
		}
		
		/// <summary>
		/// The minimum width a dropdown can have.
		/// </summary>
		[
		Category("Brareza"),
		Description("The minimum width a dropdown can have."),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public int DropDownMinWidth
		{
			get 
			{
				EnsureChildControls();
				return _DropDownWindow.MinWidth;
			}
			set 
			{
				EnsureChildControls();
				_DropDownWindow.MinWidth = value;
			}
		}
		
		/// <summary>
		/// The height of the dropdown
		/// </summary>
		[
		Category("Brareza"),
		Description("The height of the dropdown"),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public Unit DropDownHeight
		{
			get 
			{
				EnsureChildControls();
				return _DropDownWindow.Height;
			}
			set 
			{
				EnsureChildControls();
				_DropDownWindow.Height = value;
			}
		}
		
		/// <summary>
		/// The width of the dropdown
		/// </summary>
		[
		Category("Brareza"),
		Description("The width of the dropdown"),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public Unit DropDownWidth
		{
			get
			{
				EnsureChildControls();
				return _DropDownWindow.Width;
			}
			set
			{
				// Because CreateChildControls has already run, an assigned width replaces the
				// Width-based default rather than being replaced by it.
				EnsureChildControls();
				_DropDownWindow.Width = value;
			}
		}

		/// <summary>
		/// The text that will show in the select box by default.
		/// </summary>
		[
		Category("Brareza"),
		Description("The text that will show in the select box by default."),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public bool EnableBackgroundShadow
		{
			// When true, RenderBeginTag adds gradient background images and the left cell, and the
			// text cell is padded on the right only.
			get {return _EnableBackgroundShadow;}
			set {_EnableBackgroundShadow = value;}
		}

		/// <summary>
		/// Gets/Sets whether the control is enabled.
		/// </summary>
		[
		Category("Brareza"),
		Description("Gets/Sets whether the control is enabled."),
		Localizable(false),
		Bindable(true),
		DefaultValue("")
		]
		public bool Enabled
		{
			get {return _Enabled;}
			set {_Enabled = value;}
		}
		
		protected override void CreateChildControls()
		{
			// Width is copied from the control's Width when the children are created, so later
			// changes to Width do not resize the table.
			_Select.ID = "selectBox";
			_Select.Style.Add(HtmlTextWriterStyle.Width, Width.ToString());
			_Select.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
			_Select.Style.Add(HtmlTextWriterStyle.Height, "17px");
			_Select.Style.Add("border", "1px solid gray");
			_Select.Style.Add("background-repeat", "repeat-x");
			_Select.Style.Add("background-position", "top");
			_Select.Style.Add("empty-cells", "show");
			// tabindex 0 makes the table focusable, so the keypress handler registered next can
			// receive keys.
			_Select.Attributes.Add("tabindex", "0");
			
			ScriptManager.ClientEvents.Add(_Select, "keypress", "#thisObj.handleKeyboard(e);");
			
			cell1.ID = "selectCell";
			cell1.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			// The text cell goes in first; RenderBeginTag later inserts the shadow cell at index
			// 0, giving the order left, text, arrow.
			row.Cells.Add(cell1);
			
			HtmlTableCell cell2 = new HtmlTableCell();
			cell2.Style.Add(HtmlTextWriterStyle.Padding, "1px");
			cell2.Style.Add(HtmlTextWriterStyle.Width, "17px");
			arrowImage.ID = "arrowImage";
			cell2.Controls.Add(arrowImage);
			
			row.Cells.Add(cell2);
			
			_Select.Rows.Add(row);
			
			base.Controls.Add(_Select);
			
			_DropDownWindow.ID = "dropDownWindow";
			_DropDownWindow.EnableTitlebar = false;
			_DropDownWindow.AllowResizing = false;
			_DropDownWindow.AllowDragging = false;
			_DropDownWindow.DisableBackground = false;
			_DropDownWindow.EnableAbsolutePositioning = true;
			// If no dropdown width was set, the window takes the control's width; for example,
			// Width 200px gives a 200px window.
			if (DropDownWidth == Unit.Empty)
				DropDownWidth = Width;
			
			base.Controls.Add(_DropDownWindow);
			
			// The base call runs after both children have been added to base.Controls.
			base.CreateChildControls();
		}


		protected override HtmlTextWriterTag TagKey
		{
			get{return HtmlTextWriterTag.Div;}
		}
				
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
            // Styling is done at render time, so changes to Enabled or EnableBackgroundShadow made
            // after the children were built still take effect.
            Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, arial, Sans-serif");
			
			if (Enabled)
				_Select.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
			else
				_Select.Style.Add(HtmlTextWriterStyle.BackgroundColor, "lightgrey");
			
			if (EnableBackgroundShadow)
			{
				if (Enabled)
					_Select.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("input_white.gif", "CustomDropDownControl") + ")");
				else
					_Select.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("input_gray.gif", "CustomDropDownControl") + ")");
				
				cell0.ID = "leftCell";
				cell0.Style.Add(HtmlTextWriterStyle.Padding, "0px");
				cell0.Style.Add(HtmlTextWriterStyle.Width, "9px");
				cell0.Style.Add("background-repeat", "repeat-y");
				
				if (Enabled)
				{
					cell0.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("left_input_white.gif", "CustomDropDownControl") + ")");
					cell0.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
				}
				else
				{
					cell0.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("left_input_gray.gif", "CustomDropDownControl") + ")");
					cell0.Style.Add(HtmlTextWriterStyle.BackgroundColor, "lightgrey");
				}
				
				cell0.Controls.Add(new LiteralControl("&nbsp;"));
				// Inserted at position 0 so the shadow cell renders to the left of the text cell.
				row.Cells.Insert(0, cell0);
			}
			
			/* Set padding */
			if (EnableBackgroundShadow)
				cell1.Style.Add(HtmlTextWriterStyle.Padding, "0px 5px 0px 0px");
			else
				cell1.Style.Add(HtmlTextWriterStyle.Padding, "0px 5px");
				
			/* Set image */
			if (Enabled)
				arrowImage.Src = ResourceDealer.GetResourceLink("downArrow.gif", "CustomDropDownControl");
			else
				arrowImage.Src = ResourceDealer.GetResourceLink("downArrow_gray.gif", "CustomDropDownControl");
			
			// A new label is created on each render, so DefaultText is read at render time.
			Secure.LabelControl label = new Secure.LabelControl();
			label.Text = DefaultText;
			cell1.Controls.Add(label);
			
			/* Build client side object */
			
			/* background shadow image */
			if (EnableBackgroundShadow)
				ScriptManager.ClientObjects.AddControl("leftCell", cell0, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);

			
			/* table */
			ScriptManager.ClientObjects.AddControl("selectTable", _Select, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			
			/* select box (cell) */
			ScriptManager.ClientObjects.AddControl("selectBox", cell1, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			
			/* arrow image */
			ScriptManager.ClientObjects.AddControl("arrowImage", arrowImage, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			
			/* dropdown */
			ScriptManager.ClientObjects.AddControl("dropDown", _DropDownWindow, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			// Boolean.ToString yields "True" or "False", and lowering it gives the literal true or
			// false for client script.
			ScriptManager.ClientObjects.ModifyClientObject("enabled", Enabled.ToString().ToLower());
			
			
			/* event, code, handler, enable */
			ScriptManager.ClientEvents.Add(_Select, "click", "#thisObj.showDropDown(e); #thisObj.dropDownClick=true;", "#thisObj.selectClickHandler", Enabled);
			ScriptManager.ClientEvents.Add(_DropDownWindow.ClientID + ".domElement", "click", "#thisObj.dropDownClick = true;", "#thisObj.dropDownClickHandler", Enabled);
			ScriptManager.ClientEvents.Add("document", "click", "if(!#thisObj.dropDownClick) #thisObj.mouseHandler(e); else #thisObj.dropDownClick = false;", "#thisObj.documentClickHandler", Enabled);
			
			// The div is opened last, after all styles and client registrations have been added.
			base.RenderBeginTag(writer);
		}
		
		/// <summary>
		/// Every parsed child of the tag goes into the dropdown window rather than the outer div.
		/// </summary>
		protected override void AddParsedSubObject(object obj)
		{
			_DropDownWindow.Controls.Add((Control) obj);
		}
	}
}
