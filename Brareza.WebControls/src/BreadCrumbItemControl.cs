using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Resources;
using System.Runtime.InteropServices;
using ComponentArt.Web.UI;
using Brareza.Common;

using Brareza.WebControls.Secure;

namespace Brareza.WebControls
{
	/// <summary>
	/// This class represents a single node in the BreadCrumb control
	/// </summary>
	[Guid("3520154B-1D4E-4d3d-A223-3F4891C97AD0")]
	[ToolboxItem(false)]
	[ToolboxBitmap(typeof(BreadCrumbItemControl), "BreadCrumbControl.BreadCrumbItemControl.bmp")]
	[ToolboxData("<{0}:BreadCrumbItemControl runat=server></{0}:BreadCrumbItemControl>")]
	[DefaultProperty("Text")]
	public class BreadCrumbItemControl : BrarezaCompositeControl, IBreadCrumbNode
	{
		/// <summary>
		/// These values live in plain fields, not ViewState, so they do not survive a postback and
		/// must be set again on every request.
		/// </summary>
		private bool _HasChilren = false;
		private string _targetUrl = string.Empty;
		private string _ClientSideOnClick  = string.Empty;
		private string _LeftIconUrl = string.Empty;
		private string _RightIconUrl = string.Empty;
		private string _LeftDisabledIconUrl = string.Empty;
		private string _RightDisabledIconUrl = string.Empty;
		private string _CssClass = string.Empty;

		/// <summary>
		/// Script manager support is turned off, and the default classes give the normal and hover
		/// looks unless the page overrides them.
		/// </summary>
		public BreadCrumbItemControl()
		{
			EnableScriptManager = false;
			CssClass = "Breadcrumb";
			CssClassHover = "BreadcrumbItemOver";
		}
		#region ~~ICrumbItemControl Members~~
		/// <summary>
		/// Gets or sets the text to be displayed for this BreadCrumbItemControl.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the text to be displayed for this BreadCrumbItemControl.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string Text
		{
			// Text, Value, CssClassHover, CssClassDisabled and ToolTip are kept in ViewState and
			// persist across postbacks. A null stored value reads back as an empty string.
			get
			{
				string val = (string)ViewState["Text"];
				if (val != null)
				{
					return val;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ViewState["Text"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the Value property for this BreadCrumbItemControl.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the Value property for this BreadCrumbItemControl.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string Value
		{
			get
			{
				// Value is stored under the key "CrumbValue", not "Value". Code that reads
				// ViewState directly must use that key.
				if (ViewState["CrumbValue"] == null)
					return string.Empty;
				else
					return (string)ViewState["CrumbValue"];
			}
			set
			{
				ViewState["CrumbValue"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the URL of page this item navigates to when the user clicks the item in the BreadCrumbControl.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the URL of page this item navigates to when the user clicks the item in the BreadCrumbControl.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string TargetUrl
		{
			get
			{
				return _targetUrl;
			}
			set
			{
				_targetUrl = value;
			}
		}
		/// <summary>
		/// Gets or sets the name of a client side javascript method to execute when the BreadCrumbItemControl is clicked by the user.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the name of a client side javascript method to execute when the BreadCrumbItemControl is clicked by the user.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string ClientSideOnClick
		{
			get
			{
				return _ClientSideOnClick;
			}
			set
			{
				_ClientSideOnClick = value;
			}
		}

		/// <summary>
		/// Gets or sets the value representing a URL for an image to be displayed to the left of the item's text.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the value representing a URL for an image to be displayed to the left of the item's text.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string LeftIconUrl
		{
			get
			{
				return _LeftIconUrl;
			}
			set
			{
				_LeftIconUrl = value;
			}
		}

		/// <summary>
		/// Gets or sets the value representing a URL for an image to be displayed to the right of the item's text.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the value representing a URL for an image to be displayed to the right of the item's text.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string RightIconUrl
		{
			get
			{
				return _RightIconUrl;
			}
			set
			{
				_RightIconUrl = value;
			}
		}

		/// <summary>
		/// Gets or sets the CSS class to use for the button mouseover.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the CSS class to use for the button mouseover.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string CssClassHover
		{
			get
			{
				string val = (string)ViewState["CssClassHover"];
				if (val != null)
				{
					return val;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ViewState["CssClassHover"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the CSS class to use when the button is disabled.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the CSS class to use when the button is disabled.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string CssClassDisabled
		{
			get
			{
				string val = (string)ViewState["CssClassDisabled"];
				if (val != null)
				{
					return val;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ViewState["CssClassDisabled"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the value representing a URL for an image to be displayed to the left of the item's text when the BreadCrumbItemControl is disabled.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the value representing a URL for an image to be displayed to the left of the item's text when the BreadCrumbItemControl is disabled.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string LeftDisabledIconUrl
		{
			get
			{
				return _LeftDisabledIconUrl;
			}
			set
			{
				_LeftDisabledIconUrl = value;
			}
		}

		/// <summary>
		/// Gets or sets the value representing a URL for an image to be displayed to the right of the item's text when the BreadCrumbItemControl is disabled.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the value representing a URL for an image to be displayed to the right of the item's text when the BreadCrumbItemControl is disabled.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public string RightDisabledIconUrl
		{
			get
			{
				return _RightDisabledIconUrl;
			}
			set
			{
				_RightDisabledIconUrl = value;
			}
		}

		/// <summary>
		/// Gets or sets whether this BreadCrumbItemControl has children
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets whether this BreadCrumbItemControl has children")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public bool HasChildren
		{
			get
			{
				return _HasChilren;
			}
			set
			{
				_HasChilren = value;
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the CSS class to use for the BreadCrumbItemControl.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the CSS class to use for the BreadCrumbItemControl.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public override string CssClass
		{
			// CssClass is held in a field instead of the base style, so it does not persist across
			// postbacks and is only written through the explicit class attribute on the table.
			get
			{
				return _CssClass;
			}
			set
			{
				_CssClass = value;
			}
		}

		/// <summary>
		/// Gets or sets the tooltip for the BreadCrumbItemControl.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets or sets the tooleip for the BreadCrumbItemControl.")]
		[DefaultValue("")]
		[Bindable(true)]
		[Localizable(false)]
		public override string ToolTip
		{
			get
			{
				string val = (string)ViewState["ToolTip"];
				if (val != null)
				{
					return val;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ViewState["ToolTip"] = value;
			}
		}


		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		/// <summary>
		/// The whole table is built and added to Controls here, during the begin tag, so the child
		/// controls render inside the outer div.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			HtmlTable mainTable = new HtmlTable();
			mainTable.Style.Add("border", "0px solid black");
			mainTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
			mainTable.Attributes.Add("class", (!Enabled && CssClassDisabled != string.Empty) ? CssClassDisabled : CssClass);
			
			// Hover swaps the whole class attribute to CssClassHover, and mouse-out restores
			// CssClass. Any other class put on the table would be lost after the first hover.
			if (Enabled || CssClassDisabled == string.Empty)
			{
				mainTable.Attributes.Add("onmouseover", "this.className = '" + CssClassHover + "';");
				mainTable.Attributes.Add("onmouseout", "this.className = '" + CssClass + "';");
			}
			mainTable.Style.Add(HtmlTextWriterStyle.Height, "16px");

			HtmlTableRow row = new HtmlTableRow();

			//Render the left icon. Both text and icon are optional.
			if ((LeftIconUrl != string.Empty && Enabled) || (LeftDisabledIconUrl != string.Empty && !Enabled))
			{
				HtmlTableCell cell = new HtmlTableCell();
				cell.Style.Add(HtmlTextWriterStyle.Padding, "1px");
				cell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");

				HtmlImage image = new HtmlImage();
				image.Style.Add(HtmlTextWriterStyle.Padding, "0px 3px");
				image.Style.Add("border", "0px solid black");
				if (Enabled)
					image.Src = LeftIconUrl;
				else
					image.Src = LeftDisabledIconUrl;
				
				cell.Controls.Add(image);
				row.Cells.Add(cell);
			}

			//Render the text. Both text and icon are optional.
			HtmlTableCell textCell = new HtmlTableCell();
			// The fixed ID is what makes the text cell's ClientID predictable for the submenu
			// script.
			textCell.ID = "mainCell";
			textCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 3px 0px 10px");
			textCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			//Make it accesible and keyboard-operable
			textCell.Attributes.Add("tabindex", "0");

			//Set the cell's Onclick event to one of two things.
			//*A user-defined client side javascript method (ClientSideOnClick)
			//*Or, if there is no client side javascript method, then set the onclick to 'window.location =..' to the targetUrl
			if (ClientSideOnClick != null && ClientSideOnClick != string.Empty)
			{
				// A name that contains '(' is taken as a full call and used unchanged, for example
				// "go(1)". Otherwise "()" is added, so "go" becomes "go();".
				if (ClientSideOnClick.IndexOf('(') != -1)
				{
					textCell.Attributes.Add("onclick", ClientSideOnClick);
					// Only Enter (key code 13) triggers the action from the keyboard, matching a
					// mouse click.
					textCell.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13) " + ClientSideOnClick);
				}
				else
				{
					textCell.Attributes.Add("onclick", ClientSideOnClick + "();");
					textCell.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13) " + ClientSideOnClick + "()");
				}
			}
			else if (TargetUrl != null && TargetUrl != string.Empty)
			{
				// The URL is JavaScript-encoded so a double quote or backslash in it cannot end
				// the double-quoted literal below.
				string targetUrlScript = HttpUtility.JavaScriptStringEncode(TargetUrl);
				textCell.Attributes.Add("onclick", "window.location = \"" + targetUrlScript + "\";");
				textCell.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13) window.location = \"" + targetUrlScript + "\"");
			}
			LabelControl label = new LabelControl();
			// The label colour is fixed inline, so the CSS classes cannot change the text colour.
			label.Style.Add(HtmlTextWriterStyle.Color, "black");
			label.Text = Text;
			textCell.Controls.Add(label);

			row.Cells.Add(textCell);

			mainTable.Rows.Add(row);
			// The table joins the control tree before the right-icon cell reads textCell.ClientID,
			// so that ClientID carries the naming-container prefix the client script needs.
			Controls.Add(mainTable);

			//Render the right icon. Both text and icon are optional. If the icon is present, then the
			//images menu appears to the right of the breadCrumbItemControl when the user clicks it.
			if ((RightIconUrl != string.Empty && Enabled) || (RightDisabledIconUrl != string.Empty && !Enabled))
			{
				HtmlTableCell cell = new HtmlTableCell();
				cell.Style.Add(HtmlTextWriterStyle.Padding, "1px");
				cell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
				cell.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
				//Make it accesible and keyboard-operable
				cell.Attributes.Add("tabindex", "0");
				string valueScript = HttpUtility.JavaScriptStringEncode(Value);
				// The menu is anchored to the text cell, found by its client id, and gets this
				// item's Value. Value is JavaScript-encoded so quotes in it cannot end the
				// single-quoted literal.
				cell.Attributes.Add("onclick", ClientID + ".parent.showBreadCrumbMenu($awc_get('" + textCell.ClientID + "'),'" + valueScript + "');");
				//Include code for the down key.
				cell.Attributes.Add("onkeypress", "var code = getKeyCode(event); if(code == 40 || code == 32 || code == 13){ " + ClientID + ".parent.showBreadCrumbMenu($awc_get('" + textCell.ClientID + "'),'" + valueScript + "');} else if(code == 38) " + ClientID + ".parent.menu.hide()");


				HtmlGenericControl div = new HtmlGenericControl("div");
				div.Style.Add(HtmlTextWriterStyle.Padding, "2px");
				div.Style.Add(HtmlTextWriterStyle.PaddingTop, "7px");
				div.Attributes.Add("onmouseover", "this.style.border = '1px solid black'; this.style.marginTop = '4px'; this.style.padding = '2px 1px 1px 1px';");
				div.Attributes.Add("onmouseout", "this.style.border = '0px solid transparent'; this.style.marginTop = ''; this.style.padding = '7px 2px 2px 2px';");

				HtmlImage image = new HtmlImage();
				image.Style.Add("border", "0px solid transparent");
				if (Enabled)
					image.Src = RightIconUrl;
				else
					image.Src = RightDisabledIconUrl;
				div.Controls.Add(image);
				cell.Controls.Add(div);
				// This cell is appended after the text cell, so the right icon always renders to
				// the right of the label.
				row.Cells.Add(cell);
			}
			// The ID gets a temporary "_dom" suffix only while the base writes the outer div's
			// begin tag, so that div's id differs from the plain ID. It is reset right after so
			// the rest of the page sees the original ID.
			ID = ID + "_dom";
			base.RenderBeginTag(writer);
			ID = ID.Replace("_dom","");
		}
	}
}
