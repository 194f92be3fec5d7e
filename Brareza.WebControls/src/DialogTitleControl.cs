/*
 * Renders a dialog header: a white strip with a repeating bottom background image, a left-floated
 * div that callers can fill through LeftControls, a bold title label, and an absolutely positioned
 * empty div at the right. The div tree is built inside RenderBeginTag and added to this control's
 * Controls, so the base rendering writes it. The title element is registered with the script
 * manager under a fixed name. The control's ID carries a "_dom" suffix only while the outer tag is
 * written.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Resources;


namespace Brareza.WebControls
{
	/// <summary>
	/// This control displays a visual header for a dialog
	/// </summary>
	[Guid("33ced412-51cf-42d2-af83-f7da674896b1"),
	 DefaultProperty("Text"), 
    ToolboxData("<{0}:DialogTitleControl runat=\"server\" width=\"100%\"></{0}:DialogTitleControl>"),
    RenderCssAndJSFiles( false, true),
	Designer(typeof(DialogTitleControlDesigner)),
    System.Drawing.ToolboxBitmap(typeof(DialogTitleControl), "DialogTitleControl.DialogTitleControl.bmp" )]
	public class DialogTitleControl : BrarezaCompositeControl
	{
		/// <summary>
		/// Title text. It stays null until it is set, and it is copied into the label at render
		/// time.
		/// </summary>
		string _Text;
		/// <summary>
		/// A single instance exists for the control's lifetime. Children added to it through
		/// LeftControls before rendering appear on the left side of the title.
		/// </summary>
		private HtmlGenericControl	_LeftControls		= new HtmlGenericControl("div");	// Div for controls on the left

		public DialogTitleControl() : base()
		{
			// RenderBeginTag registers the title element through ScriptManager.
			EnableScriptManager = true;
		}

		#region Properties

		#region Text
		/// <summary>
		/// Gets or sets the text associated with this control.
		/// </summary>
		[Bindable(true),
		Category("Brareza"),
		Localizable(false),
		DefaultValue(""),
		Description("Gets or sets the text to be displayed as the title of the control.")] 
		public string Text
		{
			get
			{
				return _Text;
			}
			set
			{
				_Text = value;
			}
		}
		#endregion
	
		#region LeftControls

		/// <summary>
		/// Gets access to the <see cref="HtmlGenericControl"/> that is rendered on the left side of
		/// this control.  This control exposes a <see cref="HtmlGenericControl.Controls"/> collection
		/// allowing for controls to be added to the control.
		/// </summary>
		[Bindable(true),
		Category("Brareza"),
		Localizable(false),
		DefaultValue(""),
		Description("Gets access to an HTML div element that shows to the left of the title.")]
		public HtmlGenericControl LeftControls
		{
			// Read-only, so callers add content to this same div rather than replacing it.
			get
			{
				return _LeftControls;
			}
		}

		#endregion LeftControls

		#endregion


		#region RenderBeginTag
		/// <summary>
		/// The base class writes the outer element as a div.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div;}
		}

		/// <summary>
		/// Builds the title tree. Because it is appended to Controls on each call, a second render
		/// of the same instance adds a second copy.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			HtmlGenericControl containerControl = new HtmlGenericControl("div");
			containerControl.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
			containerControl.Style.Add("border-top", "1px solid #d6cfc9"); 
            // The background image URL comes from ResourceDealer for this control's resource.
            containerControl.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("yellowBottom.gif", "DialogTitleControl") + ")"); 
            containerControl.Style.Add("background-repeat", "repeat-x");
			containerControl.Style.Add("background-position", "bottom left");
			containerControl.Style.Add(HtmlTextWriterStyle.Position, "relative");
						
			HtmlGenericControl containerLeftControl = new HtmlGenericControl("div");

			HtmlGenericControl titleDiv = new HtmlGenericControl("div");
			titleDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
			// The ID and float are set each time the control renders, overriding any values set by
			// callers.
			_LeftControls.ID = "titleDivLeft";
			_LeftControls.Style.Add("float", "left"); // We are only designed (at this point) for positioning the controls on the left side

			titleDiv.ID = "titleDiv";			
			titleDiv.Style.Add(HtmlTextWriterStyle.FontSize, "14px");
			titleDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, Sans-serif");
			// Exposes the title div to client script as an HTML element named "titleDiv".
			this.ScriptManager.ClientObjects.AddControl("titleDiv", titleDiv, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);

			Secure.LabelControl labelControl = new Secure.LabelControl();
			labelControl.Text = _Text;
			labelControl.Style.Add(HtmlTextWriterStyle.FontSize, "14px");
			labelControl.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
			labelControl.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			titleDiv.Controls.Add(labelControl);
			titleDiv.Style.Add(HtmlTextWriterStyle.Color, "#436d9f");
			titleDiv.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
			titleDiv.Style.Add(HtmlTextWriterStyle.Padding, "4px");
			// The right padding keeps the title text clear of the absolutely positioned div at
			// right: 5px.
			titleDiv.Style.Add(HtmlTextWriterStyle.PaddingRight, "100px");
			titleDiv.Style.Add("min-height", "20px");
			titleDiv.Style.Add(HtmlTextWriterStyle.Position, "relative");
			HtmlGenericControl rightControl = new HtmlGenericControl("div");
			rightControl.Style.Add(HtmlTextWriterStyle.Position, "absolute");
			rightControl.Style.Add(HtmlTextWriterStyle.Top, "2px");
			rightControl.Style.Add("right", "5px");
			HtmlGenericControl containerClearControl = new HtmlGenericControl("div");
			containerClearControl.Style.Add("clear", "both");
			
			// Child order fixes the layout: the floated left div comes first, then the title, then
			// the right overlay.
			containerControl.Controls.Add(_LeftControls);
			containerControl.Controls.Add(titleDiv);
			containerControl.Controls.Add(rightControl);

			containerLeftControl.Controls.Add(containerControl);
			// This clearing div comes after the container that holds the floated left div.
			containerLeftControl.Controls.Add( containerClearControl );

			this.Controls.Add(containerLeftControl);

			// For example, "dlgTitle" is written as "dlgTitle_dom" on the outer div. A null ID
			// becomes "_dom" here.
			ID = ID + "_dom";

			base.RenderBeginTag(writer);

			// Restores "dlgTitle" after the tag is written; the "_dom" example above comes back as
			// an empty string, not null.
			ID = ID.Replace("_dom","");

		}
		#endregion
	}


}
