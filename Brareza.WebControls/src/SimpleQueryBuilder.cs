/*
 * Defines data holders for a query builder's rules, plus two composite web controls and a
 * designer. SectionHeadingControl renders a one-row table: an optional image, bold heading text
 * with an optional summary, and a full-width horizontal rule. Its children are built in
 * CreateChildControls, and their texts are refreshed in OnPreRender. PasswordControl builds a
 * dialog with two masked boxes and OK and Cancel buttons during OnLoad. When its begin tag
 * renders, it registers those parts and its error messages with the script manager. On a client
 * callback it hides itself and raises PasswordChanged with the two entered values, while
 * PasswordControlDesigner shows a fixed image sized to the control at design time.
 */
using System;
using System.Text;
using System.Data;
using System.Resources;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Web.Security;

using ComponentArt.Web;

namespace Brareza.WebControls
{
	/// <summary>
	/// Event payload that holds only a rule's number; RuleNumber is a public field, so any handler
	/// can read or change it.
	/// </summary>
	public class SimpleQueryBuilderEventArgs : EventArgs
	{
		public int RuleNumber;
	}

	/// <summary>
	/// Text and value pair for one selection; both fields start as null.
	/// </summary>
	public class SimpleQueryBuilderRuleItem
	{
		public string Text;
		public string Value;
	}

	/// <summary>
	/// One query rule: a condition plus three selected items, one per select control. Each item
	/// property starts as a new empty item, so reading Text or Value from a fresh rule gives null
	/// rather than throwing; assigning null to a property removes that guarantee.
	/// </summary>
	public class SimpleQueryBuilderRule
	{
		private SimpleQueryBuilderRuleCondition _Condition;
		public SimpleQueryBuilderRuleCondition Condition
		{
			get{return _Condition;}
			set{_Condition = value;}
		}

		private SimpleQueryBuilderRuleItem _SSC1SelectedItem = new SimpleQueryBuilderRuleItem();
		public SimpleQueryBuilderRuleItem SearchSelectControl1SelectedItem
		{
			get
			{
				return _SSC1SelectedItem;
			}
			set
			{
				_SSC1SelectedItem = value;
			}
		}

		private SimpleQueryBuilderRuleItem _SSC2SelectedItem = new SimpleQueryBuilderRuleItem();
		public SimpleQueryBuilderRuleItem SearchSelectControl2SelectedItem
		{
			get
			{
				return _SSC2SelectedItem;
			}
			set
			{
				_SSC2SelectedItem = value;
			}
		}

		private SimpleQueryBuilderRuleItem _SSC3SelectedItem = new SimpleQueryBuilderRuleItem();
		public SimpleQueryBuilderRuleItem SearchSelectControl3SelectedItem
		{
			get
			{
				return _SSC3SelectedItem;
			}
			set
			{
				_SSC3SelectedItem = value;
			}
		}
	}
}

namespace Brareza.WebControls
{
	/////////////////////////////////////////////SectionHeadingControl.cs

	[DefaultProperty("Text"),RenderCssAndJSFiles(true,false)]
	[ToolboxData("<{0}:SectionHeadingControl runat=server></{0}:SectionHeadingControl>")]
	[Designer(typeof(Brareza.WebControls.SectionHeadingControlDesigner))]
	[ToolboxBitmap(typeof(SectionHeadingControl), "SectionHeadingControl.SectionHeadingControl.bmp")]
	[Guid("80AD8DCF-166F-4c43-9B89-A54EDEEE7545")]
	public class SectionHeadingControl : Brareza.WebControls.BrarezaCompositeControl
	{
		/// <summary>
		/// Sets Text and SummaryText to empty strings so the SummaryText.Length check in
		/// OnPreRender has a value to read, unless a caller later assigns null.
		/// </summary>
		public SectionHeadingControl() : base()
		{
			Text = "";
			SummaryText = "";
			LineThickness = 1;
			LineColor = "black";
		}

		#region Text Property
		/// <summary>
		/// Held in a plain field rather than view state, so the text must be set again on each
		/// request to survive a postback; ImageUrl, by contrast, is kept in ViewState.
		/// </summary>
		private string _Text;
		
		/// <summary>Gets or sets the text to be displayed on the left of the separator line.</summary>
		[
		Localizable(true),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(""),
		Description("Gets or sets the text to be displayed on the left of the separator line.")
		]
		public virtual string Text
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

		/// <summary>
		/// Kept as a field so OnPreRender can remove the " - " separator when there is no summary
		/// text.
		/// </summary>
		private LiteralControl _TextSeparatorLiteral = null;

		/// <summary>
		/// Assigned in CreateChildControls and read in OnPreRender, so it stays null until the
		/// child controls have been built.
		/// </summary>
		private TableCell textCell;

		#endregion

		#region SummaryText Property
		/// <summary>
		/// Like Text, stored only in a field; an empty value makes OnPreRender drop both the
		/// separator and the summary label.
		/// </summary>
		private string _SummaryText;
		
		/// <summary>Gets or sets any extra (summary) text that is displayed next to the main text of the separator line.</summary>
		[
		DefaultValue(""),
		Localizable(true),
		Category	("Brareza"),
		Bindable(true),
		Description("Gets or sets any extra (summary) text that is displayed next to the main text of the separator line.")
		]
		public virtual string SummaryText
		{
			get
			{
				return _SummaryText;
			}
			set
			{
				_SummaryText = value;
			}
		}

		#endregion
		#region LineThickness Property

		/// <summary>
		/// Defaults to one pixel; CreateChildControls writes it into the rule's height style
		/// through Unit.ToString, giving "1px".
		/// </summary>
		private Unit _LineThickness = Unit.Pixel(1);

		///<summary>The thickness of the separator line in pixels.</summary>		
		[
		Bindable(true),
		Category("Brareza"),
		DefaultValue(1),
		Description("The thickness of the separator line in pixels.")
		]
		public virtual Unit LineThickness
		{
			get{return _LineThickness;}
			set{}
		}

		#endregion

		#region LineColor Property

		/// <summary>
		/// Applied as both the background-color and the color of the rule, with its border width
		/// set to zero, so the line's visible color comes from this value.
		/// </summary>
		private string _LineColor = "black";

		///<summary>The color of the separator line.</summary>
		[
		Bindable(true),
		Category("Brareza"),
		DefaultValue("black"),
		Description("The color of the separator line.")
		]
		public virtual string LineColor
		{
			get{return _LineColor;}
			set{}
		}

		#endregion

		#region ImageUrl Property

		/// <summary>Gets or sets the Url of an optional image to display at the far left of the <c>SectionHeadingControl</c>.</summary>
		[
		Localizable(true),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(""),
		Description("Gets or sets the Url of an optional image to display at the far left of the <c>SectionHeadingControl</c>.")
		]
		public string ImageUrl
		{
			get
			{
				// A missing view state entry reads as an empty string, so neither callers nor
				// CreateChildControls ever see null.
				string s=(string)ViewState["ImageUrl"];
				return (s!=null)?s:"";
			}
			set
			{
				ViewState["ImageUrl"] = value;
			}
		}
		#endregion

		#region TextLabel & SummaryLabelControl Properties

		/// <summary>
		/// Both labels are created once per control instance and reused whenever
		/// CreateChildControls rebuilds the table, so any style and text set on them carry over.
		/// </summary>
		private Brareza.WebControls.Secure.LabelControl _TextLabel = new Brareza.WebControls.Secure.LabelControl();
		private Brareza.WebControls.Secure.LabelControl _SummaryLabelControl = new Brareza.WebControls.Secure.LabelControl();

        #endregion


		#region CreateChildControls()

		/// <summary>
		/// Builds a single full-width table row: an optional 30-pixel image cell, a non-wrapping
		/// text cell, then a cell holding the horizontal rule that takes the remaining width.
		/// Controls.Clear runs first to discard any earlier tree, so repeated calls do not
		/// duplicate the table.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Clear();

			Table table = new Table();
			table.Width = Unit.Percentage(100);
			TableRow row = new TableRow();

			//image stuff
			if (ImageUrl != String.Empty)
			{
				HtmlGenericControl imageDiv = new HtmlGenericControl("div");
				imageDiv.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
				imageDiv.Style.Add(HtmlTextWriterStyle.Position, "relative");
				imageDiv.Style.Add(HtmlTextWriterStyle.Width, "30px");
				imageDiv.ID="SectionHeadingImage";
				HtmlImage img = new HtmlImage();
				img.Src=ImageUrl;
				img.Height=30;
				img.Width=30;
				imageDiv.Controls.Add(img);


				TableCell imageCell = new TableCell();
				imageCell.ID="SectionImageCell";
				imageCell.Style.Add(HtmlTextWriterStyle.Height, "30px");
				imageCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "center");
				imageCell.Controls.Add(imageDiv);
				row.Cells.Add(imageCell);
			}

			// Setting nowrap keeps the heading and summary on one line, so the rule cell, at 100%
			// width, absorbs the rest of the row.
			textCell = new TableCell();
			textCell.Style.Add("white-space", "nowrap");
			textCell.VerticalAlign = VerticalAlign.Middle;

			// Text values copied here can go stale if the properties change later in the request;
			// OnPreRender copies them again before rendering.
			_TextLabel.Text = Text;
			_TextLabel.Style.Add("font-weight", "bold");
			_TextLabel.Style.Add("font-size", "11px");
			textCell.Controls.Add(_TextLabel);
			_TextSeparatorLiteral = new LiteralControl(" - ");
			textCell.Controls.Add(_TextSeparatorLiteral);
			_SummaryLabelControl.Text = SummaryText;
			_SummaryLabelControl.Style.Add("font-weight", "normal");
			_SummaryLabelControl.Style.Add("font-size", "11px");
			textCell.Controls.Add(_SummaryLabelControl);
			
			TableCell hrCell = new TableCell();
			hrCell.Width = Unit.Percentage(100);
			HtmlGenericControl hr = new HtmlGenericControl();
			hr.TagName="hr";
			// The id is derived from ClientID, so each instance's rule gets its own id; a ClientID
			// of "ctl00_Head", for example, gives "ctl00_Head_HR".
			hr.Attributes.Add("id", this.ClientID + "_HR");
			hr.Style.Add(HtmlTextWriterStyle.Height, LineThickness.ToString());
			hr.Style.Add(HtmlTextWriterStyle.BackgroundColor, LineColor);
			hr.Style.Add(HtmlTextWriterStyle.Color, LineColor);
			hr.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
			hrCell.Controls.Add(hr);

			row.Cells.Add(textCell);
			row.Cells.Add(hrCell);
			
			table.Rows.Add(row);
			Controls.Add(table);
			// Clears the view state of the newly built children, then lets the base class finish
			// creating child controls.
			ClearChildViewState();
			base.CreateChildControls();
		}
		#endregion

		#region OnPreRender()
		/// <summary>
		/// Runs after the page's event handling, so it reapplies Text and SummaryText to the labels
		/// to pick up changes made during that phase.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			this.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			this.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

			_TextLabel.Text=Text;

			_SummaryLabelControl.Text=SummaryText;

			base.OnPreRender (e);

			// The removal happens after base.OnPreRender. With an empty SummaryText the cell keeps
			// only the bold heading, so Text "Details" renders as "Details" rather than "Details -
			// ". SummaryText must not be null here, since its Length is read.
			if(SummaryText.Length <= 0)
			{
				textCell.Controls.Remove(_TextSeparatorLiteral);
				textCell.Controls.Remove(_SummaryLabelControl);
			}
		}

		#endregion

		#region RenderContents()

		protected override void RenderContents (HtmlTextWriter writer)
		{
			// Writes the control's CSS ahead of the children, and calls EnsureChildControls in
			// case the tree has not been built yet.
			ScriptWriter.WriteCSS(typeof(SectionHeadingControl), writer, Page);
			
			EnsureChildControls();

			RenderChildren(writer);
		}
		#endregion
	}

	////////////////////////////////////////////////////////////////////////
	//PasswordControl.cs

	#region public class Password Control

	[ToolboxData("<{0}:PasswordControl runat=server></{0}:PasswordControl>")]
	[DefaultProperty("Text"),RenderCssAndJSFiles(true,true)]
	[Designer(typeof(PasswordControlDesigner))]
	[ToolboxBitmap(typeof(PasswordControl), "PasswordControl.PasswordControl.bmp")]
	[Guid("04FFEA14-7558-4c57-97AD-3F205A9D5460")]
	public class PasswordControl : VirtualWindowControl
	{
		private Brareza.WebControls.Secure.LabelControl lblPassword;
		private Brareza.WebControls.Secure.LabelControl lblPasswordConfirm;
		private FilteredTextBoxControl passwordBox;
		private FilteredTextBoxControl passwordConfirmBox;

		/// <summary>
		/// Field initializers run inside the constructor, so the current method's reflected type is
		/// PasswordControl; resource strings are therefore looked up under that type even for
		/// subclasses.
		/// </summary>
		private System.Resources.ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);

		/// <summary>
		/// Public callback component; OnLoad gives it an ID, places it in the footer and routes its
		/// Callback event to OnCallback.
		/// </summary>
		public ComponentArt.Web.UI.CallBack callback = new ComponentArt.Web.UI.CallBack();

		public PasswordControl() : base()
		{
			// Set in the constructor, before OnLoad and RenderBeginTag, both of which register
			// events and objects through ScriptManager.
			EnableScriptManager = true;
		}

		#region ShowOkButton Property

		private bool _ShowOkButton = true;

		/// <summary>Indicates whether to display the OK button.</summary>
		[Obsolete("ShowOkButton has been obsoleted. Oct 30 2007. PasswordControl will now ignore this property.")]
		#pragma warning disable 612, 618
		[
		Localizable(false),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(""),
		Description("Indicates whether to display the OK button.")
		]
		public bool ShowOkButton
		{
			get{return _ShowOkButton;}
			set{_ShowOkButton = value;}
		}
		#pragma warning restore 612, 618
		#endregion


		#region ShowCancelButton Property

		private bool _ShowCancelButton = true;

		/// <summary>Indicates whether to display the cancel button.</summary>
		[Obsolete("ShowCancelButton has been obsoleted. Oct 30 2007. PasswordControl will now ignore this property.")]
		#pragma warning disable 612, 618
		[
		Localizable(false),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(""),
		Description("Indicates whether to display the cancel button.")
		]
		public bool ShowCancelButton
		{
			get{return _ShowCancelButton;}
			set{_ShowCancelButton = value;}
		}
		#pragma warning restore 612, 618
		#endregion

		#region ClientSideOnOkClick Property

		/// <summary>Gets or sets the name of a client side script
		/// to run when the user clicks the OK button.</summary>
		[
		Localizable(false),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(""),
		Description(
		"Gets or sets the name of a client side script to run when the user clicks the OK button."
		)
		]
		public virtual string ClientSideOnOkClick
		{
			// A missing entry reads as an empty string, and OnLoad treats an empty value as
			// meaning no handler.
			get
			{
				string Val=(string)ViewState["ClientSideOnOkClick"];
				if(Val==null) Val="";
				return Val;
			}
			set
			{
				ViewState["ClientSideOnOkClick"]=value;
			}
		}
		#endregion

		#region ClientSideOnCancelClick Property
		/// <summary>Gets or sets the name of a client side script
		/// to run when the user clicks the Cancel button.</summary>
		[
		Localizable(false),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(""),
		Description(
		"Gets or sets the name of a client side script to run when the user clicks the Cancel button."
		)
		]
		public string ClientSideOnCancelClick
		{
			get
			{
				string Val=(string)ViewState["ClientSideOnCancelClick"];
				if(Val==null) Val="";
				return Val;
			}
			set
			{
				ViewState["ClientSideOnCancelClick"]=value;
			}
		}
		#endregion

		#region EnableEmptyPassword Property
		/// <summary>
		/// Passed to client script as a lowercase literal in RenderBeginTag; the server callback
		/// does not read it.
		/// </summary>
		private bool _EnableEmptyPassword=false;

		/// <summary>Gets or sets a bool value that indicates whether the control should accept empty values.</summary>
		[
		Localizable(false),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(false),
		Description("Gets or sets a bool value that indicates whether the control should accept empty values.")
		]
		public bool EnableEmptyPassword
		{
			get
			{
				return _EnableEmptyPassword;
			}
			set
			{
				_EnableEmptyPassword = value;
			}
		}
		#endregion

		#region MaxLength Property
		/// <summary>
		/// Read in OnLoad when the two boxes are built, so it must be set before the control loads;
		/// later changes do not reach the boxes.
		/// </summary>
		private int _MaxLength = 300;

		/// <summary>Gets or sets the max length of the password that the control will allow.</summary>
		[
		Localizable(false),
		Bindable(true),
		Category("Brareza"),
		DefaultValue(300),
		Description("Gets or sets the max length of the password that the control will allow.")
		]
		public int MaxLength
		{
			get
			{
				return _MaxLength;
			}
			set
			{
				_MaxLength = value;
			}
		}
		#endregion

		/// <summary>
		/// Created along with the instance so RenderBeginTag can register them with the script
		/// manager; OnLoad places them in the dialog.
		/// </summary>
		private StatusPanelControl statusPanel = new StatusPanelControl();
		private HtmlInputButton okButton = new HtmlInputButton();
		private HtmlInputButton cancelButton = new HtmlInputButton();

		#region PasswordChanged Event

		/// <summary>
		/// Filled from the callback's first two parameters, password first and confirmation second;
		/// both stay null until OnCallback sets them.
		/// </summary>
		public class PasswordEventArgs : EventArgs
		{
			public string password = null;
			public string passwordConfirm = null;
		}

		public delegate void PasswordEventHandler(Object sender, PasswordEventArgs e);												

		/// <summary>
		/// Backing delegate for the explicit add and remove accessors; OnCallback invokes it
		/// directly when it is non-null.
		/// </summary>
		private PasswordEventHandler _passwordChanged;
		public event PasswordEventHandler PasswordChanged
		{
			add{_passwordChanged+=value;}
			remove{_passwordChanged-=value;}
		}



		#endregion

		/// <summary>
		/// Builds the whole dialog on every load inside a profiling scope. Its parts are a title, a
		/// table with a status panel row spanning both columns, two rows each holding a label and a
		/// masked box, and a footer holding the callback, OK and Cancel buttons. They are added to
		/// the dialog in that order: title, table, footer.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			using(Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
			callback.ID="callback";

			// These dialog settings are reapplied on every load, overriding any values assigned
			// before OnLoad; this includes Visible, which is forced to false.
			HeaderText = rm.GetString("dialogTitle");
			DisableBackground = false;
			CssClass="Password";
			AllowResizing = false;
			EnableFixedSizingAfterLoad = false;
			Visible = false;

			DialogTitleControl title = new DialogTitleControl();
			title.Text = rm.GetString("setPassword");
			Controls.Add(title);

			//Status Panel
			statusPanel.ID="statusPanel";
			
			//Table
			HtmlTable tbl = new HtmlTable();
			tbl.CellPadding = 0;
			tbl.CellSpacing = 0;

			//Table Row: Status Panel
			HtmlTableRow statusPanelRow = new HtmlTableRow();
			HtmlTableCell statusPanelCell = new HtmlTableCell();
			statusPanelCell.ColSpan = 2;
			statusPanelCell.Controls.Add(statusPanel);
			statusPanelRow.Cells.Add(statusPanelCell);
			tbl.Rows.Add(statusPanelRow);

			HtmlTableRow passwordRow = new HtmlTableRow();
			HtmlTableCell passwordTitleCell = new HtmlTableCell();
			lblPassword = new Brareza.WebControls.Secure.LabelControl();
			lblPassword.Text = rm.GetString("Password");
			lblPassword.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			lblPassword.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			lblPassword.Style.Add(HtmlTextWriterStyle.PaddingLeft, "11px");
			passwordTitleCell.Style.Add(HtmlTextWriterStyle.PaddingTop, "3px");
			passwordTitleCell.Controls.Add(lblPassword);
			passwordRow.Cells.Add(passwordTitleCell);
			HtmlTableCell passwordBoxCell = new HtmlTableCell();
			// InputFormat.Password together with TextBoxMode.Password gives a masked input;
			// MaxLength is copied from the property at this point.
			passwordBox = new FilteredTextBoxControl(InputFormat.Password);
			passwordBox.TextMode = TextBoxMode.Password;
			passwordBox.AccessKey = rm.GetString("PasswordMnemonic");
			passwordBox.Width = (Unit)165;
			passwordBox.MaxLength = MaxLength;
			passwordBox.ID = "passwordBox";
			passwordBoxCell.Style.Add(HtmlTextWriterStyle.PaddingTop, "3px");
			passwordBoxCell.Controls.Add(passwordBox);
			passwordBoxCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "11px");
			passwordRow.Cells.Add(passwordBoxCell);
			tbl.Rows.Add(passwordRow);

			HtmlTableRow passwordConfirmRow = new HtmlTableRow();
			HtmlTableCell passwordConfirmTitleCell = new HtmlTableCell();
			lblPasswordConfirm = new Brareza.WebControls.Secure.LabelControl();
			lblPasswordConfirm.Text = rm.GetString("ConfPassword");
			lblPasswordConfirm.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			lblPasswordConfirm.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			lblPasswordConfirm.Style.Add(HtmlTextWriterStyle.PaddingLeft, "11px");
			passwordConfirmTitleCell.Style.Add(HtmlTextWriterStyle.PaddingTop, "3px");
			passwordConfirmTitleCell.Style.Add(HtmlTextWriterStyle.PaddingBottom, "3px");
			passwordConfirmTitleCell.Controls.Add(lblPasswordConfirm);
			passwordConfirmRow.Cells.Add(passwordConfirmTitleCell);
			HtmlTableCell passwordConfirmBoxCell = new HtmlTableCell();
			passwordConfirmBox = new FilteredTextBoxControl(InputFormat.Password);
			passwordConfirmBox.TextMode = TextBoxMode.Password;
			passwordConfirmBox.AccessKey = rm.GetString("ConfirmMnemonic");
			passwordConfirmBox.Width = (Unit)165;
			passwordConfirmBox.MaxLength = MaxLength;
			passwordConfirmBox.ID = "passwordConfirmBox";
			passwordConfirmBoxCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "11px");
			passwordConfirmBoxCell.Style.Add(HtmlTextWriterStyle.PaddingTop, "3px");
			passwordConfirmBoxCell.Style.Add(HtmlTextWriterStyle.PaddingBottom, "3px");
			passwordConfirmBoxCell.Controls.Add(passwordConfirmBox);
			passwordConfirmRow.Cells.Add(passwordConfirmBoxCell);
			tbl.Rows.Add(passwordConfirmRow);

			HtmlGenericControl footer = new HtmlGenericControl("div");
			footer.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
			footer.Style.Add(HtmlTextWriterStyle.BackgroundColor, "whitesmoke");
			footer.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
			footer.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
			footer.Style.Add(HtmlTextWriterStyle.PaddingBottom, "5px");
			footer.Style.Add(HtmlTextWriterStyle.PaddingRight, "11px");
			footer.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
			footer.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
			footer.Style.Add("border-top", "1px solid lightgrey");
			footer.Style.Add("bottom", "0px");
						
			footer.Controls.Add(callback);
			
			okButton.ID = "okButton";
			okButton.Value = rm.GetString("OK");
			okButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			okButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			okButton.Style.Add("width", "72px");
			okButton.Style.Add("margin-right", "7px");		
						
			// A user handler is attached only when a name is given, and it is emitted as a call
			// with no arguments: the value "checkPw" becomes "checkPw();". RenderBeginTag later
			// adds the submit handler to the same click event.
			if (ClientSideOnOkClick != string.Empty)
			{
				ScriptManager.ClientEvents.Add(okButton, "click", ClientSideOnOkClick + "();");
			}

			
			footer.Controls.Add(okButton);

			cancelButton.ID = "cancelButton";
			cancelButton.Value = rm.GetString("Cancel");
			cancelButton.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			cancelButton.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
			cancelButton.Style.Add("width", "72px");
			// Follows the same pattern as the OK button; RenderBeginTag also attaches the hide
			// handler to this button's click.
			if (ClientSideOnCancelClick != string.Empty)
			{
				ScriptManager.ClientEvents.Add(cancelButton, "click", ClientSideOnCancelClick + "();");
			}

			footer.Controls.Add(cancelButton);
			
			Controls.Add(tbl);
			Controls.Add(footer);

			// Wires the server-side callback on each load, so OnCallback runs when the client
			// posts through this callback component.
			callback.Callback+=new ComponentArt.Web.UI.CallBack.CallbackEventHandler(OnCallback);

            base.OnLoad (e);
			}
		}
		/// <summary>
		/// Registers the parts and settings the client object needs before the base writes the
		/// opening tag: the status panel, both boxes, the callback, the empty-password flag and two
		/// localized error messages. It also binds OK to submit, Cancel to hide and a key handler
		/// to both boxes; the "#thisObj" token is handed to the script manager unchanged.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			ScriptManager.ClientObjects.AddControl("statusPanel", statusPanel, ScriptManager.ClientObject.ServerControlType.ClientObject);
			ScriptManager.ClientObjects.AddControl("passwordBox", passwordBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("passwordConfirmBox", passwordConfirmBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);

			// ToLower turns True or False into the JavaScript literals true or false, and the
			// error texts are wrapped in double quotes so they arrive as string literals.
			ScriptManager.ClientObjects.ModifyClientObject("EnableEmptyPassword", EnableEmptyPassword.ToString().ToLower());
			ScriptManager.ClientObjects.ModifyClientObject("emptyError", "\"" + rm.GetString("EmptyError") + "\"");
			ScriptManager.ClientObjects.ModifyClientObject("matchError", "\"" + rm.GetString("MatchError") + "\"");
			ScriptManager.ClientObjects.AddControl("callback", callback, ScriptManager.ClientObject.ServerControlType.ClientObject);

			ScriptManager.ClientEvents.Add(okButton, "click", "#thisObj.submit();");
			ScriptManager.ClientEvents.Add(cancelButton, "click", "#thisObj.hide();");

			ScriptManager.ClientEvents.Add(passwordBox, "keypress", "#thisObj.keyHandler(e);");
			ScriptManager.ClientEvents.Add(passwordConfirmBox, "keypress", "#thisObj.keyHandler(e);");
			base.RenderBeginTag(writer);
		}
		/// <summary>
		/// Writes a script that hides the dialog by its ClientID before raising PasswordChanged, so
		/// the dialog is hidden whether or not anyone subscribes. The two values are taken from the
		/// callback parameters by position and passed on as received, leaving any comparison to
		/// subscribers.
		/// </summary>
		protected void OnCallback(Object Src, ComponentArt.Web.UI.CallBackEventArgs e)
		{
			e.Output.Write("<script type='text/javascript'>" + ClientID + ".hide();</script>");

			// With no subscribers the event is skipped; with several, each runs in the order it
			// subscribed.
			if(_passwordChanged!=null) 
			{
				PasswordEventArgs args = new PasswordEventArgs();
				args.password = e.Parameters[0];
				args.passwordConfirm = e.Parameters[1];
				_passwordChanged(this,args);
			}
		}
		
	}
	#endregion

	#region public class PasswordControl Designer

	/// <summary>
	/// Design-time view that shows a fixed image in place of the live dialog.
	/// </summary>
	class PasswordControlDesigner : System.Web.UI.Design.ControlDesigner
	{

		/// <summary>
		/// Builds the design markup, then swaps the embedded resource link for the name of a
		/// temporary file made by TempFile. Any exception becomes the designer's error markup, and
		/// an empty result becomes its empty markup.
		/// </summary>
		public override string GetDesignTimeHtml()
		{ 
			string html = "";
			try 
			{
				html = GenerateControlDesignHTML();
				TempFile tempFile = new TempFile(ViewControl, "PasswordControlDesign.jpg");
				// The replacement only matches because GenerateControlDesignHTML builds the link
				// with the same GetResourceLink arguments.
				html = html.Replace(ResourceDealer.GetResourceLink("PasswordControlDesign.jpg", "PasswordControl"), tempFile.FileName);
			} 
			catch (Exception e) { html = GetErrorDesignTimeHtml(e);}
			if (html.Length == 0)
				html = GetEmptyDesignTimeHtml();
			return html;
		}

		/// <summary>
		/// Wraps the image in an inline-block span and in a div sized to the control's Height and
		/// Width with overflow hidden, so a control smaller than the 298 by 119 image shows only
		/// part of it. A Height of 100px and a Width of 200px, for example, give the style
		/// "height:100px;width:200px;overflow:hidden;".
		/// </summary>
		private string GenerateControlDesignHTML()
		{
			string html = "";
			PasswordControl control = (PasswordControl) Component;

			html += "<span style=\"display:inline-block;\">\r\n";
			html += "<div class=\"PasswordControlWithBorder\" style=\"height:";
			html += control.Height.ToString();
			html += ";width:";
			html += control.Width.ToString();
			html += ";overflow:hidden;\">\r\n";

			html += "<img src=\"" + ResourceDealer.GetResourceLink("PasswordControlDesign.jpg", "PasswordControl") + "\" width=\"298\" height=\"119\" />\r\n";

			html += "</div>\r\n</span>\r\n";
			return html;
		}
	}

	#endregion
}
