using System;
using System.Web;
using System.Web.UI;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.Web.Security;
using System.Resources;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Profiling.CodeProfiling;


namespace Brareza.WebControls
{
    /// <summary>
    /// This class is an easy way to put a collapsable/expandable container with a title into a Web Form.  By placing other
    /// controls inside of the <b>ExpandableSectionControl</b>, the advanced collapsing/expanding features can be utilized.
    /// </summary>
    [ParseChildren(false),
    Guid("10157DD2-5F37-4530-8BF1-3C2530D92150"),
    RenderCssAndJSFiles(true, true),
    ToolboxData("<{0}:ExpandableSectionControl runat=server HeaderText=\"Header Text\" Width=\"100%\"></{0}:ExpandableSectionControl>"),
    ToolboxBitmap(typeof(ExpandableSectionControl), "ExpandableSectionControl.ExpandableSectionControl.bmp"),
    Designer(typeof(ExpandableSectionControlDesigner))]
    public class ExpandableSectionControl : BrarezaCompositeControl, IPersonalization
    {
        /// <summary>
        /// Holds the open state as the text "True" or "False" so it posts back with the form;
        /// Expanded parses it.
        /// </summary>
        HiddenField ExpandedHidden = new HiddenField();
        HtmlGenericControl headerControlDiv = new HtmlGenericControl("div");
        HtmlGenericControl contentDiv = new HtmlGenericControl("div");
        Brareza.WebControls.Secure.LabelControl headerText = new Brareza.WebControls.Secure.LabelControl();
        private string _clientSideOnPersonalizationCallBack = string.Empty;
        HtmlTable topTable = new HtmlTable();
        private HtmlImage arrowImg = new HtmlImage();
        private HtmlTableRow exTableRow = new HtmlTableRow();
        internal HtmlTableCell buttonCell = new HtmlTableCell();
        private HtmlGenericControl headerDiv = new HtmlGenericControl("div");
        private HtmlTableCell arrowCell;

        /// <summary>
        /// Default constructor, required to register assembly in VS.NET toolbox.
        /// </summary>
        public ExpandableSectionControl()
        {
            // Force creation of lower controls.
            this.EnsureChildControls();

            // Tell ASP the control can handle events.
            EnableScriptManager = true;

            // Runs after EnsureChildControls so the hidden field exists, and gives it a valid
            // value before any Expanded read, which would fail to parse an empty value.
            Expanded = false;
            this.Style.Add(HtmlTextWriterStyle.Position, "relative");
            this.Style.Add("min-height", "0px");
        }

        /// <summary>
        /// Hides the base property to return a value from the contentDiv control, which is our container for user-defined controls.
        /// </summary>
        public new ControlCollection Controls
        {
            get
            {
                return contentDiv.Controls;
            }
        }

        /// <summary>
        /// Gets or sets javascript that will be executed upon significant user interactions with a control (i.e. selecting / deselecting rows).
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Set this on On_Init - this will be called by the PagePersonalizationCtrl object.")]
        public string ClientSideOnPersonalizationCallBack
        {
            get
            {
                return _clientSideOnPersonalizationCallBack;
            }
            set
            {
                _clientSideOnPersonalizationCallBack = value;
            }
        }

        private bool _EnableAnimation = false;

        /// <summary>
        /// Gets or sets whether expanding/collapsing is animated.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets whether expanding/collapsing is animated.")]
        public bool EnableAnimation
        {
            get { return this._EnableAnimation; }
            set { this._EnableAnimation = value; }
        }

        /// <summary>
        /// The default is 15 although the DefaultValue attribute says 50, so the designer treats 15
        /// as a changed value.
        /// </summary>
        private int _AnimateStep = 15;

        /// <summary>
        /// Gets or sets the number of pixels per animation step.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(50),
        Localizable(false),
        Description("Gets or sets the number of pixels per animation step.")]
        public int AnimateStep
        {
            get { return this._AnimateStep; }
            set { this._AnimateStep = value; }
        }

        /// <summary>
        /// The default is 2 although the DefaultValue attribute says 1.
        /// </summary>
        private int _AnimateStepWait = 2;

        /// <summary>
        /// Gets/Sets the number of milliseconds to wait between animation steps.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(1),
        Localizable(false),
        Description("Gets/Sets the number of milliseconds to wait between animation steps.")]
        public int AnimateStepWait
        {
            get { return this._AnimateStepWait; }
            set { this._AnimateStepWait = value; }
        }

        private Unit _ContentHeight;

        /// <summary>
        /// Gets or sets the height of the fully-expanded content area of the section.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets the height of the fully-expanded content area of the section.")]
        public Unit ContentHeight
        {
            get { return this._ContentHeight; }
            set { this._ContentHeight = value; }
        }

        private string _CssClassHeader;

        private string _CssClassHeaderCollapsed;

        /// <summary>
        /// Gets or sets the CSS Class of the header DIV when the section is expanded.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets the CSS Class of the header DIV when the section is expanded.")]
        public string CssClassHeader
        {
            get
            {
                if (_CssClassHeader != null)
                    return this._CssClassHeader;

                return "ExpandableHeader";
            }
            set { this._CssClassHeader = value; }
        }

        /// <summary>
        /// Gets or sets the CSS Class of the header DIV when the section is collapsed.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets the CSS Class of the header DIV when the section is collapsed.  Currently not used by ExpandableSectionControl.")]
        public string CssClassHeaderCollapsed
        {
            get
            {
                if (_CssClassHeaderCollapsed != null)
                    return this._CssClassHeaderCollapsed;

                return "ExpandableHeaderC";
            }
            set { this._CssClassHeaderCollapsed = value; }
        }

        private string _CssClassContent;

        /// <summary>
        /// Gets or sets the CSS Class of the content area of the section.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets the CSS Class of the content area of the section.")]
        public string CssClassContent
        {
            get
            {
                if (_CssClassContent != null)
                    return this._CssClassContent;

                return "ExpandableContent";
            }
            set { this._CssClassContent = value; }
        }

        private string _HeaderBackgroundImageUrl = ResourceDealer.GetResourceLink("headerBackground.gif", "ExpandableSectionControl");

        /// <summary>
        /// Gets or sets the background image to use for the header.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets the background image to use for the header.")]
        public string HeaderBackgroundImageUrl
        {
            get { return this._HeaderBackgroundImageUrl; }
            set { this._HeaderBackgroundImageUrl = value; }
        }


        /// <summary>
        /// Gets or sets whether the ExpandableSectionControl will be rendered in an expanded state.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets whether the ExpandableSectionControl will be rendered in an expanded state.")]
        public bool Expanded
        {
            get
            {
                // This is required if getting the property before the control has been rendered (i.e. the control's OnLoad event).
                this.EnsureChildControls();
                // Boolean.Parse throws on anything but "true"/"false" in any case, so a tampered
                // posted value fails here.
                return Boolean.Parse(this.ExpandedHidden.Value);
            }
            set
            {
                // This is required if setting the property before the control has been rendered (i.e. the control's OnInit event).
                this.EnsureChildControls();

                this.ExpandedHidden.Value = value.ToString();

                // Sets display straight away so the state holds even if OnPreRender is skipped;
                // OnPreRender sets it again from the final value.
                if (value)
                    this.contentDiv.Style.Add(HtmlTextWriterStyle.Display, "block");
                else
                    this.contentDiv.Style.Add(HtmlTextWriterStyle.Display, "none");

                // With collapsing off no arrow is shown, so the image source is left alone.
                if (this.EnableCollapsing)
                {
                    if (value)
                        this.arrowImg.Src = ResourceDealer.GetResourceLink("expandButtonUp.gif", "ExpandableSectionControl");
                    else
                        this.arrowImg.Src = ResourceDealer.GetResourceLink("expandButtonDown.gif", "ExpandableSectionControl");
                }
            }
        }

        private bool _EnableHorizontalScroll = false;

        /// <summary>
        /// Gets or sets whether the content area should include a horizontal scrollbar when the content is too wide to fit in the content area.
        /// </summary>
        [Category("Appearance"),
        Description("Gets or sets whether the content area should include a horizontal scrollbar when the content is too wide to fit in the content area.")]
        public bool EnableHorizontalScroll
        {
            get { return this._EnableHorizontalScroll; }
            set { this._EnableHorizontalScroll = value; }
        }

        private bool _EnableVerticalScroll = false;

        /// <summary>
        /// Gets or sets whether the content area should include a vertical scrollbar when the content is too tall to fit in the content area.
        /// </summary>
        [Category("Appearance"),
        Description("Gets or sets whether the content area should include a vertical scrollbar when the content is too tall to fit in the content area.")]
        public bool EnableVerticalScroll
        {
            get { return this._EnableVerticalScroll; }
            set { this._EnableVerticalScroll = value; }
        }

        private bool _EnableCollapsing = true;

        /// <summary>
        /// Gets or sets whether the expandable section can be collapsed or not once it is rendered to the client.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets whether the expandable section can be collapsed or not once it is rendered to the client.")]
        public bool EnableCollapsing
        {
            get { return this._EnableCollapsing; }
            set { this._EnableCollapsing = value; }
        }

        private string _HeaderText;

        /// <summary>
        /// Gets or sets the text of the header DIV.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets or sets the text of the header DIV.")]
        public string HeaderText
        {
            get { return this._HeaderText; }
            set { this._HeaderText = value; }
        }

        /// <summary>
        /// Gets a reference to a ControlCollection collection of controls that come after the header text in the header area.
        /// </summary>
        [Category("Brareza"),
        Bindable(true),
        DefaultValue(""),
        Localizable(false),
        Description("Gets a reference to a ControlCollection collection of controls that come after the header text in the header area.")]
        public ControlCollection HeaderControls
        {
            get
            {
                // This is required if getting the property before the control has been rendered (i.e. the control's OnLoad event).
                this.EnsureChildControls();
                return this.headerControlDiv.Controls;
            }
        }

        // Override to return other types, like span.
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>
        /// Overridden to add controls that compose the rendered area of the control.
        /// </summary>
        protected override void CreateChildControls()
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "CreateChildControls"))
            {
                //set tab-index to enable the the Esc function key while arrow button in focus
                this.arrowImg.Attributes.Add("tabindex", "0");

                //Create the hidden "Expanded" field.
                this.ExpandedHidden.ID = "ExpandedHidden";
                // Added first and with a fixed ID so it keeps the same client ID and gets its
                // posted value back on postback.
                base.Controls.Add(this.ExpandedHidden);

                /********Top table, used for creating top line of header tab *********************/
                topTable.Attributes.Add("class", "TopLine");

                HtmlTableRow topTableRow = new HtmlTableRow();
                HtmlTableCell topTableLeftCell = new HtmlTableCell();
                topTableLeftCell.Attributes.Add("class", "TopLineLeft");

                topTableLeftCell.Style.Add(HtmlTextWriterStyle.Width, "2px");

                topTableRow.Cells.Add(topTableLeftCell);

                HtmlTableCell topTableMiddleCell = new HtmlTableCell();
                topTableMiddleCell.Attributes.Add("class", "TopLineMiddle");

                topTableMiddleCell.Style.Add(HtmlTextWriterStyle.Width, "100%");

                topTableRow.Cells.Add(topTableMiddleCell);

                HtmlTableCell topTableRightCell = new HtmlTableCell();
                topTableRightCell.Attributes.Add("class", "TopLineRight");

                topTableRightCell.Style.Add(HtmlTextWriterStyle.Width, "2px");
                topTableRow.Cells.Add(topTableRightCell);

                topTable.Rows.Add(topTableRow);

                // Index 0 puts the top line before the hidden field; the header goes to index 1
                // below, so the order is top table, header, hidden field, content.
                base.Controls.AddAt(0, topTable);

                /******************End Top Table *****************************************************/

                // Create the DIV that is the header of the control, and will call the client-side JavaScript that expands/collapses the control's content DIV.
                this.headerDiv.ID = "headerDiv";
                //sets default cursor style
                headerDiv.Style.Add(HtmlTextWriterStyle.Cursor, "default");
                headerDiv.Style.Add("background-repeat", "repeat-y");

                HtmlTable HeaderTable = new HtmlTable();

                HeaderTable.Attributes.Add("class", "ExTable");

                // Start of header contents
                HtmlTableCell exTableRightCell = new HtmlTableCell();

                this.exTableRow.Height = "19";
                exTableRightCell.Attributes.CssStyle.Add(HtmlTextWriterStyle.Padding, "0px 5px 0px 5px");
                exTableRightCell.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                exTableRightCell.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");

                exTableRightCell.ID = "titleCell";
                // Registers the cell under the name the client object uses; these names must match
                // the client script.
                this.ScriptManager.ClientObjects.AddControl("titleCell", exTableRightCell, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                this.headerText.ID = "headerText";
                exTableRightCell.Controls.Add(this.headerText);
                this.ScriptManager.ClientObjects.AddControl("headerTextSpan", headerText, ScriptManager.ClientObject.ServerControlType.HtmlElement);

                this.exTableRow.Cells.Add(exTableRightCell);

                //min width colomn
                if (this.HeaderControls.Count > 0)
                {
                    HtmlTableCell TitleTableMiddleCell = new HtmlTableCell();
                    TitleTableMiddleCell.InnerHtml = "-";

                    this.exTableRow.Cells.Add(TitleTableMiddleCell);
                }

                HtmlTableCell exTableMiddleCell = new HtmlTableCell();
                exTableMiddleCell.Style.Add(HtmlTextWriterStyle.FontWeight, "normal");
                exTableMiddleCell.Style.Add(HtmlTextWriterStyle.Width, "100%");
                exTableMiddleCell.ID = "controlCell";
                this.ScriptManager.ClientObjects.AddControl("controlCell", exTableMiddleCell, ScriptManager.ClientObject.ServerControlType.HtmlElement);

                this.headerControlDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");
                this.headerControlDiv.Style.Add(HtmlTextWriterStyle.WhiteSpace, "normal");
                exTableMiddleCell.Controls.Add(this.headerControlDiv);
                this.exTableRow.Cells.Add(exTableMiddleCell);

                this.buttonCell.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
                this.buttonCell.ID = "buttonCell";
                this.ScriptManager.ClientObjects.AddControl(buttonCell.ID, buttonCell, ScriptManager.ClientObject.ServerControlType.HtmlElement);

                this.exTableRow.Cells.Add(this.buttonCell);

                this.arrowCell = new HtmlTableCell();
                this.arrowCell.Attributes.CssStyle.Add(HtmlTextWriterStyle.Padding, "0px 10px 0px 10px");
                this.arrowCell.ID = "arrowCell";
                this.exTableRow.Cells.Add(this.arrowCell);

                HeaderTable.Rows.Add(exTableRow);

                this.headerDiv.Controls.Add(HeaderTable);

                //Header DIV
                base.Controls.AddAt(1, this.headerDiv);

                // Create the DIV that is the content area of the control.
                this.contentDiv.ID = "contentDiv";
                base.Controls.Add(this.contentDiv);

                // Called last so the base adds its own children after this layout is in place.
                base.CreateChildControls();
            }
        }

        /// <summary>
        /// Overridden to set the client-side personalization callback.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                // Overwrites any value set earlier, so the callback always calls saveSettings on
                // this control's client object.
                this.ClientSideOnPersonalizationCallBack = string.Format("{0}.saveSettings();", this.ClientID);
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Overridden from Control. Used to handle rendering properties the user set at design-time.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnPreRender"))
            {
                // Set the CSS class of content DIV so CSS can determine its appearance.
                this.contentDiv.Attributes.Add("class", this.CssClassContent);

                headerDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + HeaderBackgroundImageUrl + ")");
                this.headerText.Text = HeaderText;
                // The title is escaped as an HTML attribute and wrapped in double quotes so the
                // client object gets it as a string literal.
                this.ScriptManager.ClientObjects.ModifyClientObject("fullTitle", "\"" + Escaping.Escape(this.HeaderText, EscapeFor.HTMLAttribute) + "\"");

                if (EnableCollapsing)
                {
                    this.arrowImg.ID = "arrowImage";
                    //Set the arrowImage cursor 
                    this.arrowImg.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                    this.arrowImg.Style.Add(HtmlTextWriterStyle.VerticalAlign, "middle");
                    if (this.Expanded)
                    {
                        this.arrowImg.Src = ResourceDealer.GetResourceLink("expandButtonUp.gif", "ExpandableSectionControl");
                    }
                    else
                    {
                        this.arrowImg.Src = ResourceDealer.GetResourceLink("expandButtonDown.gif", "ExpandableSectionControl");
                    }
                    this.arrowCell.Controls.Add(this.arrowImg);
                    this.ScriptManager.ClientObjects.AddControl("arrowCell", arrowCell, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                }
                else
                {
                    // With collapsing off the arrow cell is removed and the section is forced
                    // open, so the content can never stay hidden.
                    this.exTableRow.Cells.Remove(arrowCell);
                    this.Expanded = true;
                }

                Unit workingContentHeight = this.ContentHeight;
                if (!workingContentHeight.IsEmpty)
                {
                    // A percentage height starts at 0% on the server; the client works out the
                    // real pixel height in RenderBeginTag.
                    if (this.ContentHeight.Type.ToString() == "Percentage")
                        this.contentDiv.Style.Add(HtmlTextWriterStyle.Height, "0%");
                    else
                        this.contentDiv.Style.Add(HtmlTextWriterStyle.Height, this.ContentHeight.ToString());
                }

                if (this.Expanded)
                    this.contentDiv.Style.Add(HtmlTextWriterStyle.Display, "block");
                else
                    this.contentDiv.Style.Add(HtmlTextWriterStyle.Display, "none");

                this.contentDiv.Style.Add(HtmlTextWriterStyle.Position, "relative");
                this.contentDiv.Style.Add(HtmlTextWriterStyle.OverflowX, (this.EnableHorizontalScroll ? "auto" : "hidden"));
                this.contentDiv.Style.Add(HtmlTextWriterStyle.OverflowY, (this.EnableVerticalScroll ? "auto" : "hidden"));

                base.OnPreRender(e);
            }
        }

        /// <summary>
		/// Overridden to render the "root" control's tag correctly.
		/// </summary>
		/// <param name="writer">HTML Output Stream.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
            {
                if (EnableCollapsing)
                {
                    this.ScriptManager.ClientObjects.ModifyClientObject("expHidButton", "$awc_get('" + arrowImg.ClientID + "')");
                    this.ScriptManager.ClientEvents.Add(arrowImg, "click", "#thisObj.contentToggle();return false;");
                    this.arrowImg.Attributes.Add("onclick", "return false");
                    this.arrowImg.Attributes.Add("onkeypress", "if(getKeyCode(event) == 13 || getKeyCode(event) == 32) " + this.ClientID + ".contentToggle();");
                }

                // Set the CSS class of the header DIV based on if the control is expanded/collapsed.
                // Assign the server instance's values to the client-side JavaScript object.
                if (this.Expanded)
                {
                    this.headerDiv.Attributes.Add("class", this.CssClassHeader);
                }
                else
                {
                    this.headerDiv.Attributes.Add("class", this.CssClassHeaderCollapsed);
                }

                // fix IE6 sizing issues
                if (this.Page.Request.UserAgent != null && this.Page.Request.UserAgent.ToLower().IndexOf("msie 6.0") != -1)
                {
                    this.contentDiv.Style.Add("width", "100%");
                    this.headerDiv.Style.Add("width", "100%");
                    this.topTable.Style.Add("width", "100.1%");
                }
                this.ScriptManager.ClientObjects.AddControl("expHid", this.ExpandedHidden, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                this.ScriptManager.ClientObjects.AddControl("headerDiv", this.headerDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                if (EnableCollapsing)
                {
                    this.ScriptManager.ClientEvents.Add(this.headerDiv, "dblclick", "#thisObj.contentToggle();");
                    this.ScriptManager.ClientEvents.Add(this.headerDiv, "click", "clearPageSelection();");
                }
                this.ScriptManager.ClientObjects.AddControl("contentDiv", this.contentDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                this.ScriptManager.ClientObjects.ModifyClientObject("enableCollapsing", (EnableCollapsing ? "true" : "false"));
                this.ScriptManager.ClientObjects.ModifyClientObject("animate", EnableAnimation.ToString().ToLower());
                this.ScriptManager.ClientObjects.ModifyClientObject("animateStep", "\"" + AnimateStep.ToString() + "\"");
                this.ScriptManager.ClientObjects.ModifyClientObject("animateStepWait", "\"" + AnimateStepWait.ToString() + "\"");
                this.ScriptManager.ClientObjects.ModifyClientObject("enableVerticalScroll", EnableVerticalScroll.ToString().ToLower());
                this.ScriptManager.ClientObjects.ModifyClientObject("enableHorizontalScroll", EnableHorizontalScroll.ToString().ToLower());

                // The contentHeight and staticHeight properties are set differently depending on the ContentHeight property
                // that was set at design-time.
                if (!this.ContentHeight.IsEmpty && this.ContentHeight.Type.ToString() == "Pixel")
                {
                    // For fixed heights, simply set these properties.
                    this.ScriptManager.ClientObjects.ModifyClientObject("contentHeight", "\"" + this.ContentHeight.ToString() + "\"");
                    this.ScriptManager.ClientObjects.ModifyClientObject("staticHeight", "true");
                }
                else if (this.ContentHeight.Type.ToString() == "Percentage")
                {
                    this.ScriptManager.ClientObjects.ModifyClientObject("staticHeight", "true");
                    // Example: a 50% height with a grandparent 500px tall gives round(500 * 0.5 -
                    // 40) = 210px; below 0 it is clamped to 0 next.
                    this.ScriptManager.ClientObjects.ModifyClientObject("tempContentHeight", "(Math.round(#thisObj.contentDiv.parentNode.parentNode.offsetHeight * " + (this.ContentHeight.Value / 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + " - 40))");
                    this.ScriptManager.ClientObjects.ExecuteScript("if(#thisObj.tempContentHeight < 0) #thisObj.tempContentHeight = 0");
                    this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentHeight = #thisObj.tempContentHeight + 'px'");
                    this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentDiv.style.height = #thisObj.contentHeight");
                }
                else
                {
                    // With no fixed height the client measures the content once and keeps that
                    // height for animation.
                    this.ScriptManager.ClientObjects.ModifyClientObject("staticHeight", "false");
                    if (this.Expanded)
                    {
                        this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentHeight = #thisObj.contentDiv.offsetHeight + 'px'");
                    }
                    else
                    {
                        // A collapsed section is briefly shown while hidden from view so
                        // offsetHeight can be measured, then set back to none; offsetHeight is 0
                        // while display is none.
                        this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentDiv.style.visibility = 'hidden'");
                        this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentDiv.style.display = 'block'");
                        this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentHeight = #thisObj.contentDiv.offsetHeight + 'px'");
                        this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentDiv.style.display = 'none'");
                        this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.contentDiv.style.visibility = 'visible'");
                    }
                }

                this.ScriptManager.ClientEvents.Add("window", "resize", "#thisObj.truncateTitleListener()");

                this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.truncateTitleListener()");

                // The suffix renders the outer tag with an ID different from the client object
                // name, then the ID is restored so later lookups and postbacks still use the real
                // ID. The Replace drops every "_dom" in the ID, including any that was part of the
                // original ID.
                ID = ID + "_dom";
                // Render the beginning tag.
                base.RenderBeginTag(writer);
                ID = ID.Replace("_dom", "");
            }
        }

        /// <summary>
        /// Called by ASP when objects have been set as properties in the tag.
        /// Overridden so we can add any controls defined in the ExpandableSectionControl
        /// tag to the content DIV, rather than adding it to the entire HTML flow.
        /// </summary>
        /// <param name="obj">Control to get added.</param>
        protected override void AddParsedSubObject(object obj)
        {
            // Declared inner markup goes into the content area, not beside the header.
            this.contentDiv.Controls.Add((Control)obj);
        }

        /// <summary>
        /// Sets the HTML containers to the expanded state if the control was previously in the expanded state.
        /// </summary>
        /// <param name="properties">Property that must be true or false (stored as a string) declaring previous expansion state.</param>
        public void LoadUserSettings(string properties)
        {
            // A saved state applies only on the first request; on postbacks the posted hidden
            // field keeps the state. A null or empty value keeps the default.
            if (!this.Page.IsPostBack && !string.IsNullOrEmpty(properties))
            {
                // Convert.ToBoolean throws on text other than "true"/"false".
                Expanded = Convert.ToBoolean(properties);
            }
        }
    }
}
