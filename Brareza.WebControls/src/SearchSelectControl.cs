/*
 * Builds a server-side search-and-select box as a composite control: a text box, a hidden value
 * field, an arrow image, a browse image, a drop-down window and three hidden callback controls.
 * CreateChildControls builds the control tree, OnPreRender applies styles that depend on the
 * properties, and RenderBeginTag hands the settings, element references and the first list of
 * items to the client object through ScriptManager. Items come from the CallbackControl's provider
 * if one is set, then from DataProvider, and otherwise from the list filled through Add.
 * GetItemXmlString turns them into an XML string of items. The typeSearchCallback,
 * findItemCallback and selectCallback handlers then answer typing, lookup by value and selection.
 * Every page stage first checks whether the request is a callback caused by typeSearchCallback;
 * during such a callback only the callback controls are created, and the visible layout is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ComponentArt.Web.UI;
using System.Web.UI;
using System.Resources;
using System.Reflection;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.Common;
using Brareza.WebControls;
using System.Drawing;
using System.Web.UI.HtmlControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Class SearchSelectControl.
	/// </summary>
	[ToolboxBitmap(typeof(SearchSelectControl), "SearchSelectControl.SearchSelectControl.bmp")]
    [RenderCssAndJSFiles(true, true)]
	[Designer(typeof(SearchSelectControlDesigner))]
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:SearchSelectControl runat=server></{0}:SearchSelectControl>")]
    [Guid("E340C665-A03E-4acb-99BD-6B2FD3DB35B3")]
	public class SearchSelectControl : BrarezaCompositeControl
	{
		/// <summary>
        /// Gets/Sets whether the control is enabled.
		/// </summary>
        [Localizable(false)]
        [Description("Gets/Sets whether the control is enabled.")]
        [Category("Brareza")]
        [Bindable(true)]
        [DefaultValue(true)]
        public bool Enabled
		{
            // The value is kept in the _Enabled hidden field, so it travels with the posted form.
            // Any exception while reading or parsing it, for a null value or text other than true
            // or false, makes the getter report true.
            get { try { return bool.Parse(_Enabled.Value.ToLower()); } catch (Exception) { return true; } }
            // Writes "True" or "False". The getter lower-cases the text before it parses it.
            set { _Enabled.Value = value.ToString(); }
		}

		/// <summary>
        /// Gets/Sets whether the control should use absolute positioning.
		/// </summary>
        [Localizable(false)]
        [Description("Gets/Sets whether the control should use absolute positioning.")]
        [Category("Brareza")]
        [Bindable(true)]
        [DefaultValue(true)]
        public bool EnableAbsolutePositioning
		{
            // Copied to the drop-down window and the tooltip window only inside
            // CreateChildControls, so a change made after the child controls exist does not reach
            // them.
            get { return _EnableAbsolutePositioning; }
            set { _EnableAbsolutePositioning = value; }
		}

        /// <summary>
        /// RenderBeginTag writes each pair into the client imageUrls array, keyed by Key. Key and
        /// Value are placed between double quotes exactly as they stand.
        /// </summary>
        private IList<KeyValuePair<String, String>> _ImageUrls = new List<KeyValuePair<String, String>>();
        /// <summary>
        /// Gets/Sets the image URLs.
        /// </summary>
        public IList<KeyValuePair<String, String>> ImageUrls
        {
            get { return _ImageUrls; }
            set { _ImageUrls = value; }
        }

        /// <summary>
        /// When true, RenderBeginTag sends an empty items element marked moreItems="true" and does
        /// not query any provider. The client delayLoad flag is also set to true.
        /// </summary>
        private bool _EnableDelayedListPopulation = false;

        public bool EnableDelayedListPopulation
		{
            get { return _EnableDelayedListPopulation; }
            set { _EnableDelayedListPopulation = value; }
		}

		/// <summary>
		/// A write-only way to set DataProvider from a type name. Type.GetType is called with
		/// throwOnError true, so a name that cannot be resolved throws instead of returning null.
		/// </summary>
		public string DataProviderType
		{
			set
			{
				Type objType = Type.GetType(value, true);
                System.Reflection.ConstructorInfo constructor;
				try
				{
					// An empty Type array asks for the public parameterless constructor. If there
					// is none, the result is null and the Invoke below throws.
					constructor = objType.GetConstructor(new Type[0]);
				}
				catch(Exception ex)
				{
					throw ex;
				}
				// The new instance replaces DataProvider. A type that does not implement
				// ISearchSelectProvider fails this cast with an InvalidCastException.
				DataProvider = (ISearchSelectProvider)constructor.Invoke(new object[0]);
			}
		}

		/// <summary>
        /// The data provider class that provides the data for the search select control.
		/// </summary>
        [Localizable(false)]
        [Description("The data provider class that provides the data for the search select control.")]
        [Category("Brareza")]
        [Bindable(true)]
        [DefaultValue("")]
        public ISearchSelectProvider DataProvider
		{
            // GetItemXmlString and RenderBeginTag use this provider only when CallbackControl is
            // null. findItemCallback_Callback always uses this provider and never looks at
            // CallbackControl.
            get { return _DataProvider; }
            set { _DataProvider = value; }
		}

        private ISearchSelectProvider _DataProvider;

        /// <summary>
        /// Event that triggers when a selection is made.
        /// </summary>
		public event SearchSelectionEventHandler SelectionChanged;

		/// <summary>
        /// Event that triggers when text is changed.
		/// </summary>
		public event SearchSelectTypeEventHandler TextChanged;

        /// <summary>
        /// Gets/Sets whether the control should show a browse button.
        /// </summary>
        [Localizable(false)]
        [Description("Gets/Sets whether the control should show a browse button.")]
        [Category("Brareza")]
        [Bindable(true)]
        [DefaultValue(false)]
        public bool ShowBrowseButton
		{
            // Affects the pixel width math in CreateChildControls, where 30px is taken off the
            // border div and 50px off the text box. The browse image is always created;
            // OnPreRender only hides it when this is false.
            get { return _ShowBrowseButton; }
            set { _ShowBrowseButton = value; }
		}

        /// <summary>
        /// Gets and sets the maximum height in pixels of the dropdown.
        /// </summary>
        [Category("Brareza")]
        [Description("Gets and sets the maximum height in pixels of the dropdown.")]
        [Bindable(true)]
        [DefaultValue(300)]
        [Localizable(false)]
        public int MaxHeight = 300;

        /// <summary>
        /// Gets/Sets what mode the control is in for selecting items.
        /// </summary>
        [Localizable(false)]
        [Description("Gets/Sets what mode the control is in for selecting items.")]
        [Category("Brareza")]
        [Bindable(true)]
        [DefaultValue("")]
        public SelectModes SelectMode
		{
            // Multiple mode tints the drop-down background and shows its title bar. It sets the
            // client selectMode to 'multiple' and browseShowing to true. It also makes
            // GetItemXmlString search with an empty string, which lets every item through the
            // filter.
            get { return _SelectMode; }
            set { _SelectMode = value; }
		}

		/// <summary>
		/// Gets and sets whether the list of items should be filtered when typing.
		/// </summary>
        [Category("Brareza")]
        [Description("Gets and sets whether the list of items should be filtered when typing.")]
		[Bindable(true)]
        [DefaultValue(true)]
        [Localizable(false)]
        public bool EnableDynamicListFiltering
		{
            // When false, every item from the source passes GetItemXmlString and RenderBeginTag
            // seeds the list with an empty search. The value is also sent to the client as
            // filterList.
            get { return _EnableDynamicListFiltering; }
            set { _EnableDynamicListFiltering = value; }
		}

        /// <summary>
        /// Gets and sets whether the list of items should be filtered to match
        /// anywhere in the string or only the beginning
        /// </summary>
        [DefaultValue(false)]
        [Category("Brareza")]
        [Bindable(true)]
        [Localizable(false)]
        [Description("Gets and sets whether the list of items should be filtered to match anywhere in the string or only the beginning")]
        public bool EnableMidStringMatching
        {
            // True keeps an item whose text contains the search anywhere (IndexOf > -1); false
            // keeps only a prefix match (IndexOf == 0). For example, "an" against "Banana" gives
            // index 1, so the item passes with this on and fails with it off.
            get { return _EnableMidStringMatching; }
            set { _EnableMidStringMatching = value; }
        }

        /// <summary>
        /// Gets/Sets whether the items should have a tooltip.  The tool tip will appear only when the item is an ISearchSelectItemPlus with the correct type found in the ToolTipItemTypesList.  The tooltip will be defined by the Tooltip property of the item.
        /// </summary>
        [Description("Gets/Sets whether the items should have a tooltip.  The tool tip will appear only when the item is an ISearchSelectItemPlus with the correct type found in the ToolTipItemTypesList.  The tooltip will be defined by the Tooltip property of the item.")]
		public bool EnableItemToolTips
		{
            // The tooltip window is created and registered only when this is true, so it must be
            // set before CreateChildControls runs.
            get { return _EnableItemToolTips; }
            set { _EnableItemToolTips = value; }
		}

        /// <summary>
        /// RenderBeginTag pushes each string, unescaped, onto the client tooltipTypes array after
        /// resetting that array.
        /// </summary>
        public IList<string> ToolTipItemTypes
        {
            get { return _ToolTipItemTypes; }
            set { _ToolTipItemTypes = value; }
        }

        /// <summary>
        /// Sent to the client between quotes. The default is null, and concatenating null gives an
        /// empty string, so the client receives "".
        /// </summary>
        public string ToolTipPrefix
        {
            get { return _ToolTipPrefix; }
            set { _ToolTipPrefix = value; }
        }

		/// <summary>
		/// Gets and sets whether the item filtering should be case sensitive
		/// </summary>
        [Category("Brareza")]
        [Description("Gets and sets whether the item filtering should be case sensitive")]
		[Bindable(true)]
        [DefaultValue(false)]
        [Localizable(false)]
		public bool EnableCaseSensitivity
		{
			// True uses IndexOf with the default comparison, which is culture-sensitive and
			// case-sensitive. False uses CurrentCultureIgnoreCase.
			get{return this._EnableCaseSensitivity;}
			set{this._EnableCaseSensitivity=value;}
		}

		/// <summary>
		/// Gets and sets the number of items to show in the dropdown.
		/// Setting this to -1 means unlimited.
		/// </summary>
        [Category("Brareza")]
        [Description("Gets and sets the number of items to show in the dropdown. Setting this to -1 means unlimited.")]
		[Bindable(true)]
		[DefaultValue(25)]
        [Localizable(false)]
        public int MaxItemCount
		{
            // The value -1 removes the limit. Any other value caps the emitted items at that
            // count. With 0, no item is emitted and any match sets moreItems to true. The raw
            // value is also sent to the client as maxItems.
            get { return _MaxItemCount; }
            set { _MaxItemCount = value; }
		}

		/// <summary>
		/// Gets and sets the max length of display text.
		/// </summary>
		[Category("Brareza")]
		[Description("Gets and sets the max length of display text.")]
		[Bindable(true)]
		[DefaultValue("")]
        [Localizable(false)]
		public int MaxLength
		{
			// Copied to the text box in OnPreRender only when it is greater than zero, so the
			// default of 0 leaves the text box without a limit.
			get{return _MaxLength;}
			set{_MaxLength = value;}
		}

		/// <summary>
		/// Gets and sets the default text of the control
		/// Example: 'Choose or type'.
		/// </summary>
        [Category("Brareza")]
        [Description("Gets and sets the default text of the control Example: 'Choose or type'.")]
		[Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        public string DefaultText
		{
            // Shown in an empty text box when the control is created. OnPreRender styles the box
            // as a placeholder when its text equals this value. RenderBeginTag never searches for
            // this text, and it sends the value to the client between quotes without escaping.
            get { return _DefaultText; }
            set { _DefaultText = value; }
		}

        /// <summary>
        /// When true, handlers are written as inline HTML attributes. When false, they are
        /// registered through ScriptManager.ClientEvents with the Enabled flag.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public bool EnableInlineEvents = false;

        /// <summary>
        /// When set, its DataProvider takes the place of DataProvider for the first item list and
        /// for turning SelectedValue into text. The client then receives it as callbackControl
        /// instead of typeSearchCallback, and hiddenDiv is added as well. Its DataProvider must not
        /// be null, or those paths throw.
        /// </summary>
        public CallbackControl CallbackControl;

        [Bindable(true), Category("Brareza"), DefaultValue(""), Description(@"ItemType."), Localizable(false)]
        public string ItemType
        {
            // Backed by a hidden input, so the value comes back on postback. It is passed to the
            // provider's GetMatches. A non-empty value stops RenderBeginTag from using the typed
            // text as the first search. typeSearchCallback_Callback can overwrite it from the
            // callback's second parameter.
            get { return _ItemType.Value; }
            set { _ItemType.Value = value; }
        }

		/// <summary>
        /// Gets and sets the currently selected value.
		/// </summary>
        [Category("Brareza")]
        [Description("Gets and sets the currently selected value.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        public string SelectedValue
		{
            // Stored in the valueBox hidden field, which is registered with the client as
            // valueBox, so the value posts back with the form.
            get { return valueBox.Value; }
            set { valueBox.Value = value; }
		}

		/// <summary>
		/// Gets and sets the currently selected text.
		/// </summary>
        [Category("Brareza")]
        [Description("Gets and sets the currently selected text.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        public string SelectedText
		{
            // Reads the text box directly, so the value is whatever was posted or set last.
            // RenderBeginTag overwrites the text with the provider's text whenever SelectedValue
            // is non-empty.
            get { return textBox.Text; }
            set
            {
                // Free text can only be written while MustMatch is false. With MustMatch true, any
                // write throws and the text has to come from SelectedValue.
                if (MustMatch == false)
                {
                    textBox.Text = value;
                }
                else
                {
                    throw new Exception("You should set SelectedValue instead of SelectedText if MustMatch (Free form input) is true.");
                }
            }
		}

		/// <summary>
		/// Gets and sets whether the down arrow will show next to the textbox that
		/// shows the items downdown list.
		/// </summary>
        [Category("Brareza")]
        [Description("Gets and sets the default ShowDropDownArrow.")]
        [Bindable(true)]
        [DefaultValue(true)]
        [Localizable(false)]
        public bool ShowDropDownArrow
		{
            // When false, OnPreRender hides the arrow with display:none. The arrow is still
            // rendered and registered with the client.
            get { return _ShowDropDownArrow; }
            set { _ShowDropDownArrow = value; }
		}

        /// <summary>
        /// Gets and sets BrowseButton client script function name to run on onClick.
        /// </summary>
        [Category("Brareza")]
        [Description("Gets and sets BrowseButton client script function name to run on onClick.")]
        [Bindable(true)]
        [DefaultValue("")]
        [Localizable(false)]
        public string ClientSideOnBrowseButtonClick
        {
            // Becomes the browse image's onclick script. A value that contains '(' is used as it
            // stands; any other value gets "();" appended, so "openBrowser" becomes
            // "openBrowser();". Null or empty leaves the click script empty.
            get { return _ClientSideOnBrowseButtonClick; }
            set { _ClientSideOnBrowseButtonClick = value; }
        }

        /// <summary>
        /// Gets and sets the default MustMatch.  If it is false it will be
        /// a free form input and accept anything that is typed.
        /// </summary>
        [Category("Brareza")]
        [Description("Gets and sets the default MustMatch.  If it is false it will be a free form input and accept anything that is typed.")]
        [Bindable(true)]
        [DefaultValue(true)]
        [Localizable(false)]
        public bool MustMatch
        {
            // Gates the SelectedText setter and is sent to the client as the lower-case literal
            // mustMatch.
            get { return _MustMatch; }
            set { _MustMatch = value; }
        }

        [Category("Brareza")]
        [Bindable(true)]
        [Localizable(false)]
        [DefaultValue("")]
        [Description("")]
        public string ClientSideOnSelectionChange
        {
            // The handler name is sent to the client between quotes, without escaping, and only
            // when it is non-empty.
            get { return _ClientSideOnSelectionChange; }
            set { _ClientSideOnSelectionChange = value; }
        }

        [Category("Brareza")]
        [Bindable(true)]
        [Localizable(false)]
        [DefaultValue("")]
        [Description("")]
        public string ClientSideOnAutoComplete
        {
            // Same handling as ClientSideOnSelectionChange: the name is quoted, not escaped, and
            // sent only when non-empty.
            get { return _ClientSideOnAutoComplete; }
            set { _ClientSideOnAutoComplete = value; }
        }

        [Category("Brareza")]
        [Bindable(true)]
        [Localizable(false)]
        [DefaultValue("")]
        [Description("")]
        public string ClientSideOnHighlightChange
        {
            // Same handling as ClientSideOnSelectionChange: the name is quoted, not escaped, and
            // sent only when non-empty.
            get { return _ClientSideOnHighlightChange; }
            set { _ClientSideOnHighlightChange = value; }
        }

        [Category("Brareza")]
        [Bindable(true)]
        [Localizable(false)]
        [DefaultValue("")]
        [Description("")]
        public int SearchTimeout
        {
            // Sent to the client as searchTimeout without any change. The default is 500.
            get { return _SearchTimeout; }
            set { _SearchTimeout = value; }
        }

        public SearchSelectControl()
		{
			// RenderBeginTag goes through ScriptManager for every client object and event, so the
			// script manager is switched on when the control is constructed.
			EnableScriptManager = true;
		}

        protected override void OnLoad(EventArgs e)
        {
            
            // The ID is assigned here and in CreateChildControls, whichever runs first, so the
            // callback checks that follow read a control that already has its ID. The null check
            // keeps the second call from replacing an ID set earlier.
            if (typeSearchCallback.ID == null)
            {
                typeSearchCallback.ID = "typeSearchCallback";
            }

            // The same test appears in every page stage of this control. The full work is skipped
            // only when the request is a callback that typeSearchCallback itself caused.
            if (!typeSearchCallback.IsCallback || !typeSearchCallback.CausedCallback)
            {
                // An unset width becomes 300px. A pixel width is what the width math in
                // CreateChildControls expects. For example, 300px with the browse button gives a
                // 270px border div and a 250px text box.
                this.Width = this.Width == Unit.Empty ? Unit.Pixel(300) : this.Width;
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Create child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            string clientID = this.ClientID;
          
            // The three callback controls are added and wired whatever kind of request this is, so
            // an incoming callback of any of the three finds its handler. Each one is hidden with
            // display:none.
            findItemCallback.ID = "findItemCallback";
            findItemCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
            findItemCallback.Callback += new CallBack.CallbackEventHandler(findItemCallback_Callback);
            Controls.Add(findItemCallback);

            // Same guard as in OnLoad, so an ID given earlier is kept.
            if (typeSearchCallback.ID == null)  
            {
                typeSearchCallback.ID = "typeSearchCallback";
            }
            typeSearchCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
            typeSearchCallback.Callback += new CallBack.CallbackEventHandler(typeSearchCallback_Callback);
            Controls.Add(typeSearchCallback);

            selectCallback.ID = "selectCallback";
            selectCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
            selectCallback.Callback += new CallBack.CallbackEventHandler(selectCallback_Callback);
            Controls.Add(selectCallback);

            // During a type-search callback the text box, the drop-down, the tables and the hidden
            // fields are not created at all; only the callbacks above exist.
            if (!typeSearchCallback.IsCallback || !typeSearchCallback.CausedCallback)
            {
                // View state is switched on for the item-type input, so ItemType also survives
                // through view state.
                _ItemType.ID = "itemTypeHidden";
                _ItemType.EnableViewState = true;
                Controls.Add(_ItemType);

                // Browser autocomplete is turned off twice, once through the server property and
                // once through the raw attribute.
                textBox.AutoCompleteType = AutoCompleteType.Disabled;
                textBox.Attributes.Add("autocomplete", "off");

                // Settings for the drop-down window. MaxHeight and EnableAbsolutePositioning are
                // copied from this control at this point, and the header text comes from the
                // "selectedItems" resource followed by a colon.
                dropDown.ID = "dropDown";

                dropDown.AllowDragging = false;
                dropDown.AllowResizing = false;
                dropDown.DisableBackground = false;
                dropDown.EnableAbsolutePositioning = EnableAbsolutePositioning;
                dropDown.EnableCloseOnEscape = true;
                dropDown.EnableFixedSizingAfterLoad = false;
                dropDown.MaxHeight = MaxHeight;
                dropDown.EnableTitlebar = true;
                dropDown.HeaderText = rm.GetString("selectedItems") + ":";
                dropDown.ShowCloseButton = false;
                dropDown.ShowTitleImage = false;
                // The title bar starts hidden. OnPreRender shows it again in Multiple mode.
                dropDown.TitlebarHidden = true;
                dropDown.Width = Unit.Pixel(30);

                Controls.Add(dropDown);

                // Only when tooltips are on; RenderBeginTag registers tooltipWindow under the same
                // condition.
                if (EnableItemToolTips)
                {
                    tooltipWindow.ID = "tooltipWindow";

                    tooltipWindow.AllowDragging = false;
                    tooltipWindow.AllowResizing = false;
                    tooltipWindow.DisableBackground = false;
                    tooltipWindow.EnableAbsolutePositioning = EnableAbsolutePositioning;
                    tooltipWindow.EnableFixedSizingAfterLoad = false;
                    tooltipWindow.EnableTitlebar = false;
                    tooltipWindow.ShowCloseButton = false;
                    tooltipWindow.ShowTitleImage = false;
                    tooltipWindow.TitlebarHidden = true;

                    tooltipWindow.MinWidth = 300;

                    Controls.Add(tooltipWindow);
                }

                // The layout is an outer table with one row and two cells. The first cell holds
                // the border div, which wraps mainTable with the text-box cell and the arrow cell.
                // The second cell holds the browse image.
                HtmlTable fullTable = new HtmlTable();
                fullTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");

                HtmlTableRow fulltableRow = new HtmlTableRow();
                HtmlTableCell fulltableCell = new HtmlTableCell();

                fullTable.Style.Add(HtmlTextWriterStyle.Width, "100%");

                fixIEBorderDiv.ID = "borderDiv";
                fixIEBorderDiv.Style.Add("border", "1px solid #c0c0c0");

                // The width depends on the unit. A pixel width with the browse button gives the
                // border div the width minus 30. A percentage width makes it 100%. A pixel width
                // without the browse button sets no width on the div.
                if (this.Width.Type == UnitType.Pixel && ShowBrowseButton)
                {
                    fixIEBorderDiv.Style.Add(HtmlTextWriterStyle.Width, (this.Width.Value - 30) + "px");
                }
                else if (this.Width.Type == UnitType.Percentage)
                {
                    fixIEBorderDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");
                }

                mainTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                mainTable.ID = "mainTable";

                HtmlTableRow tblRow = new HtmlTableRow();

                HtmlTableCell textBoxcell = new HtmlTableCell();
                textBoxcell.Style.Add(HtmlTextWriterStyle.Padding, "0px 0px 0px 0px");
                textBoxcell.Style.Add(HtmlTextWriterStyle.Width, "100%");
                textBoxcell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "white");
                textBox.ID = "textBox";

                // A pixel width of 300 gives the text box 250px with the browse button and 280px
                // without it. Any other unit makes it 100%.
                if (this.Width.Type == UnitType.Pixel)
                {
                    if (ShowBrowseButton)
                    {
                        textBox.Style.Add(HtmlTextWriterStyle.Width, (this.Width.Value - 50) + "px");
                    }
                    else
                    {
                        textBox.Style.Add(HtmlTextWriterStyle.Width, (this.Width.Value - 20) + "px");
                    }
                }
                else
                {
                    textBox.Style.Add(HtmlTextWriterStyle.Width, "100%");
                }

                textBox.Style.Add("border", "0px solid black");
                textBox.Style.Add(HtmlTextWriterStyle.PaddingTop, "2px");
                textBox.Style.Add(HtmlTextWriterStyle.PaddingRight, "0px");
                textBox.Style.Add(HtmlTextWriterStyle.PaddingLeft, "3px");
                textBox.Style.Add(HtmlTextWriterStyle.PaddingBottom, "3px");
                textBox.Style.Add(HtmlTextWriterStyle.Height, "100%");
                textBox.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
                textBox.Style.Add(HtmlTextWriterStyle.FontSize, "11px");

                // Forwards this control's access key to the inner text box, which is the element
                // that takes focus.
                textBox.AccessKey = this.AccessKey;

                // SelectedText reads textBox.Text, so text that was posted back stays. Only an
                // empty box receives DefaultText.
                if (SelectedText == "")
                {
                    textBox.Text = DefaultText;
                }

                // valueBox shares the cell with the text box. It backs SelectedValue.
                valueBox.ID = "valueBox";

                textBoxcell.Controls.Add(textBox);
                textBoxcell.Controls.Add(valueBox);

                tblRow.Cells.Add(textBoxcell);

                HtmlTableCell arrowCell = new HtmlTableCell();
                arrowCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");

                arrowCell.Style.Add(HtmlTextWriterStyle.BackgroundColor, "darkgray");

                arrowImage.ID = "arrowImage";
                // The arrow starts with the normal image. The hover image is swapped in by the
                // mouseover scripts added in RenderBeginTag.
                arrowImage.Src = ResourceDealer.GetResourceLink("ArrowNormal.gif", "SearchSelectControl");
                arrowCell.Controls.Add(arrowImage);

                tblRow.Cells.Add(arrowCell);

                mainTable.Rows.Add(tblRow);

                fixIEBorderDiv.Controls.Add(mainTable);

                fulltableCell.Controls.Add(fixIEBorderDiv);
                fulltableRow.Cells.Add(fulltableCell);

                HtmlTableCell browsecell = new HtmlTableCell();
                browsecell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
                browseImage.ID = "browseImage";
                // The browse image is always created and given its click script later. OnPreRender
                // only hides it when ShowBrowseButton is false.
                browseImage.Src = ResourceDealer.GetResourceLink("browse.gif", "SearchSelectControl");
                browseImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                browsecell.Controls.Add(browseImage);
                fulltableRow.Cells.Add(browsecell);
                
                fullTable.Rows.Add(fulltableRow);

                Controls.Add(fullTable);

                // The hidden field that backs Enabled joins the tree only on full requests.
                // RenderBeginTag still registers it with the client on every request.
                _Enabled.ID = "enabledHidden";
                Controls.Add(_Enabled);
            }

            base.CreateChildControls();
        }

        /// <summary>
        /// Answers the client's request to find an item: e.Parameter is taken as an item value.
        /// RenderBeginTag points this callback's completion at the client object's
        /// findItemComplete.
        /// </summary>
        private void findItemCallback_Callback(object sender, CallBackEventArgs e)
        {
            // A missing provider or match writes empty text. The text is escaped so that angle
            // brackets reach the client as literal characters.
            ISearchSelectItem item = this.DataProvider == null ? null : this.DataProvider.GetMatchByValue(e.Parameter);
            e.Output.Write(item == null ? string.Empty : item.Text.Replace("<", "&lt;").Replace(">", "&gt;"));
        }

        /// <summary>
        /// When it holds any controls, OnPreRender calls SetType with the current SelectedValue.
        /// RenderBeginTag sends its IDs to the client as the clientControls array.
        /// </summary>
        public ClientSearchSelectControls ClientControls = new ClientSearchSelectControls();

        protected override void OnPreRender(EventArgs e)
        {
            // The styling below runs only on full requests, because during a type-search callback
            // these child controls were never built.
            if (!typeSearchCallback.IsCallback || !typeSearchCallback.CausedCallback)
            {
                if (MaxLength > 0)
                {
                    textBox.MaxLength = MaxLength;
                }

                if (!ShowDropDownArrow)
                {
                    arrowImage.Style.Add(HtmlTextWriterStyle.Display, "none");
                }

                // Multiple mode gives the list content a tinted background and shows the title bar
                // that CreateChildControls hid.
                if (SelectMode == SelectModes.Multiple)
                {
                    dropDown.ContentDivStyle.Add(HtmlTextWriterStyle.BackgroundColor, "#FFEEC2");
                    dropDown.TitlebarHidden = false;
                }

                if (!ShowBrowseButton)
                {
                    browseImage.Style.Add(HtmlTextWriterStyle.Display, "none");
                }

                // hiddenDiv joins the tree only when a CallbackControl is set. RenderBeginTag
                // registers it with the client under the same condition.
                if (CallbackControl != null)
                {
                    hiddenDiv.ID = "hiddenDiv";
                    hiddenDiv.Style.Add(HtmlTextWriterStyle.Display, "none");
                    Controls.Add(hiddenDiv);
                }

                // Placeholder styling applies only when the text equals DefaultText and there is
                // no value. With DefaultText "Choose or type", that text in the box and an empty
                // SelectedValue, the box is shown in italic blue. In every other case both styles
                // are written with empty values.
                if (SelectedText == DefaultText && string.IsNullOrEmpty(SelectedValue))
                {
                    textBox.Style.Add(HtmlTextWriterStyle.FontStyle, "italic");
                    textBox.Style.Add(HtmlTextWriterStyle.Color, "#040dad");
                }
                else
                {
                    textBox.Style.Add(HtmlTextWriterStyle.FontStyle, "");
                    textBox.Style.Add(HtmlTextWriterStyle.Color, "");
                }

                // A disabled control disables the text box and greys its text. The same Enabled
                // flag is also passed to each client event registration in RenderBeginTag.
                if (Enabled)
                {
                    textBox.Enabled = true;
                }
                else
                {
                    textBox.Enabled = false;
                    textBox.Style.Add(HtmlTextWriterStyle.Color, "gray");
                }

                if (ClientControls.Count > 0)
                {
                    ClientControls.SetType(SelectedValue);
                }
            }

            base.OnPreRender(e);
        }

        /// <summary>
        /// Render the begin tag.
        /// </summary>
        /// <param name="writer">The HtmlTextWriter.</param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // Runs on every request, type-search callbacks included, so the client can always find
            // the enabled hidden field.
            ScriptManager.ClientObjects.AddControl("enabledHidden", _Enabled, ScriptManager.ClientObject.ServerControlType.HtmlElement);
           

            // These margin and padding tweaks apply only when the user agent names Internet
            // Explorer. A missing Request.UserAgent counts as not Internet Explorer.
            if ((this.Page.Request.UserAgent ?? string.Empty).IndexOf("msie", StringComparison.CurrentCultureIgnoreCase) != -1)
            {
                textBox.Style.Add(HtmlTextWriterStyle.Margin, "-1px");
            }

            // A second check for version 8.0 only. It compares against a lower-cased copy of the
            // user agent instead of using an ignore-case comparison.
            if ((this.Page.Request.UserAgent ?? string.Empty).ToLower().IndexOf("msie 8.0") != -1)
            {
                fixIEBorderDiv.Style.Add("padding-left", "1px");
            }
            
            // The completion hooks call methods on a client object named after ClientID. They are
            // set on every request, including callbacks.
            typeSearchCallback.ClientEvents.CallbackComplete = new ClientEvent("function(){" + ClientID + ".searchComplete();}");
            findItemCallback.ClientEvents.CallbackComplete = new ClientEvent("function(){" + ClientID + ".findItemComplete();}");

            if (!typeSearchCallback.IsCallback || !typeSearchCallback.CausedCallback)
            {
                // Inline mode writes the handlers as HTML attributes. The else branch registers
                // the same handlers through ScriptManager.ClientEvents.
                if (EnableInlineEvents)
                {
                    fixIEBorderDiv.Attributes.Add("onmouseover", "this.style.border = '1px solid black'; " + ClientID + ".arrowImage.src='" + ResourceDealer.GetResourceLink("ArrowHover.gif", "SearchSelectControl") + "'");
                    fixIEBorderDiv.Attributes.Add("onmouseout", "this.style.border = '1px solid #c0c0c0'; " + ClientID + ".arrowImage.src='" + ResourceDealer.GetResourceLink("ArrowNormal.gif", "SearchSelectControl") + "'");
                    textBox.Attributes.Add("onblur", ClientID + ".textBoxBlur();");
                    textBox.Attributes.Add("onkeydown", ClientID + ".textBoxKeyboardUpDownArrows(event);");
                    textBox.Attributes.Add("onkeyup", ClientID + ".textBoxKeyboard(event);");
                    textBox.Attributes.Add("onmouseover", ClientID + ".textBoxMouseover(event);");
                    textBox.Attributes.Add("onmouseout", ClientID + ".textBoxMouseout(event);");
                    textBox.Attributes.Add("onclick", ClientID + ".textBoxClick();");
                    arrowImage.Attributes.Add("onmousedown", ClientID + ".arrowClick();");

                    string scriptCode = string.Empty;
                    if(ClientSideOnBrowseButtonClick != null && ClientSideOnBrowseButtonClick != string.Empty)
                    {
                        if(ClientSideOnBrowseButtonClick.IndexOf('(') != -1)
                        {
                            // Event already has the parenthesis
                            scriptCode = ClientSideOnBrowseButtonClick;
                        }
                        else
                        {
                            // Event not has the parenthesis
                            scriptCode = ClientSideOnBrowseButtonClick + "();";
                        }
                    }
                  
                    // An empty or unset ClientSideOnBrowseButtonClick leaves an empty onclick
                    // attribute here.
                    browseImage.Attributes.Add("onclick", scriptCode);
                }
                else
                {
                    // Each registration takes the element, the event, the script, a handler name
                    // and the Enabled flag. The mouseover and mouseout scripts swap the arrow
                    // image between its hover and normal versions.
                    ScriptManager.ClientEvents.Add(fixIEBorderDiv, "mouseover", "#element.style.border = '1px solid black'; #thisObj.arrowImage.src='" + ResourceDealer.GetResourceLink("ArrowHover.gif", "SearchSelectControl") + "'", "#thisObj.mainTableMouseoverHandler", Enabled);
                    ScriptManager.ClientEvents.Add(fixIEBorderDiv, "mouseout", "#element.style.border = '1px solid #c0c0c0'; #thisObj.arrowImage.src='" + ResourceDealer.GetResourceLink("ArrowNormal.gif", "SearchSelectControl") + "'", "#thisObj.mainTableMouseoutHandler", Enabled);
                    ScriptManager.ClientEvents.Add(textBox, "blur", "#thisObj.textBoxBlur();", "#thisObj.textBoxBlurHandler", Enabled);
                    ScriptManager.ClientEvents.Add(textBox, "keydown", "#thisObj.textBoxKeyboardUpDownArrows(e);", "#thisObj.textBoxKeydownHandler", Enabled);
                    ScriptManager.ClientEvents.Add(textBox, "keyup", "#thisObj.textBoxKeyboard(e);", "#thisObj.textBoxKeyupHandler", Enabled);
                    ScriptManager.ClientEvents.Add(textBox, "mouseover", "#thisObj.textBoxMouseover(e);", "#thisObj.textBoxMouseoverHandler", Enabled);
                    ScriptManager.ClientEvents.Add(textBox, "mouseout", "#thisObj.textBoxMouseout(e);", "#thisObj.textBoxMouseoutHandler", Enabled);
                    ScriptManager.ClientEvents.Add(textBox, "click", "#thisObj.textBoxClick();", "#thisObj.textBoxClickHandler", Enabled);
                    ScriptManager.ClientEvents.Add(arrowImage, "mousedown", "#thisObj.arrowClick();", "#thisObj.arrowImageClickHandler", Enabled);

                    string scriptCode = string.Empty;
                    if (ClientSideOnBrowseButtonClick != null && ClientSideOnBrowseButtonClick != string.Empty)
                    {
                        if (ClientSideOnBrowseButtonClick.IndexOf('(') != -1)
                        {
                            // Event already has the parenthesis
                            scriptCode = ClientSideOnBrowseButtonClick;
                        }
                        else
                        {
                            // Event not has the parenthesis
                            scriptCode = ClientSideOnBrowseButtonClick + "();";
                        }
                    }
                  
                    // The script is registered even when it is empty, under the name
                    // browseImageClickHandler.
                    ScriptManager.ClientEvents.Add(browseImage, "click", scriptCode, "#thisObj.browseImageClickHandler", Enabled);
                }

                // The client doSelectCallback flag is set only when a server handler has
                // subscribed to SelectionChanged.
                if (SelectionChanged != null)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("doSelectCallback", "true");
                }
                
                // Booleans are lower-cased so they become JavaScript literals. Element IDs are
                // wrapped in quotes so they become JavaScript strings.
                ScriptManager.ClientObjects.ModifyClientObject("enabled", Enabled.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("mustMatch", MustMatch.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("maxItems", MaxItemCount.ToString());
                ScriptManager.ClientObjects.ModifyClientObject("mainTableId", "\"" + fixIEBorderDiv.ClientID + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("textBoxId", "\"" + textBox.ClientID + "\"");

                // The client talks to either the built-in type-search callback or the external
                // CallbackControl, never both.
                if (CallbackControl == null)
                {
                    ScriptManager.ClientObjects.AddControl("typeSearchCallback", typeSearchCallback, ScriptManager.ClientObject.ServerControlType.ClientObject);
                }
                else
                {
                    ScriptManager.ClientObjects.AddControl("callbackControl", CallbackControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                    ScriptManager.ClientObjects.AddControl("hiddenDiv", hiddenDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                }

                ScriptManager.ClientObjects.AddControl("selectCallback", selectCallback, ScriptManager.ClientObject.ServerControlType.ClientObject);

                ScriptManager.ClientObjects.AddControl("findItemCallback", findItemCallback, ScriptManager.ClientObject.ServerControlType.ClientObject);
                ScriptManager.ClientObjects.AddControl("arrowImage", arrowImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("textBox", textBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("itemTypeHidden", _ItemType, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("valueBox", valueBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("browseImage", browseImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                // filterList and midStringMatch carry the same filter settings that
                // GetItemXmlString applies on the server.
                ScriptManager.ClientObjects.ModifyClientObject("filterList", EnableDynamicListFiltering.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("midStringMatch", EnableMidStringMatching.ToString().ToLower());
                // Resource strings are wrapped in quotes and are not escaped.
                ScriptManager.ClientObjects.ModifyClientObject("loadingText", "\"" + rm.GetString("loading") + "...\"");
                ScriptManager.ClientObjects.ModifyClientObject("moreText", "\"" + rm.GetString("more") + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("loadingItemsText", "\"" + rm.GetString("loadingItems") + "\"");
                // Multiple mode starts the client with browseShowing true; single mode starts it
                // with false.
                if (SelectMode == SelectModes.Multiple)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("selectMode", "'multiple'");
                    ScriptManager.ClientObjects.ModifyClientObject("browseShowing", "true");
                }
                else
                {
                    ScriptManager.ClientObjects.ModifyClientObject("selectMode", "'single'");
                    ScriptManager.ClientObjects.ModifyClientObject("browseShowing", "false");
                }
                ScriptManager.ClientObjects.ModifyClientObject("searchTimeout", SearchTimeout.ToString());
                ScriptManager.ClientObjects.AddControl("dropDownWindow", dropDown, ScriptManager.ClientObject.ServerControlType.ClientObject);

                if (EnableItemToolTips)
                {
                    ScriptManager.ClientObjects.AddControl("tooltipWindow", tooltipWindow, ScriptManager.ClientObject.ServerControlType.ClientObject);
                }

                ScriptManager.ClientObjects.ModifyClientObject("itemsSelectedString", "\"" + rm.GetString("itemsSelected") + "\"");
                // The IDs from ClientControls become the arguments of a JavaScript Array
                // constructor.
                ScriptManager.ClientObjects.ModifyClientObject("clientControls", "new Array(" + ClientControls.GetIDString() + ");");
                // The array is reset first. Each ImageUrls pair is then added as a keyed entry by
                // its own ExecuteScript call.
                ScriptManager.ClientObjects.ModifyClientObject("imageUrls", "new Array();");
                foreach(KeyValuePair<String, String> item in ImageUrls)
                {
                    ScriptManager.ClientObjects.ExecuteScript("#thisObj.imageUrls[\"" + item.Key + "\"] = \"" + item.Value + "\"");
                }

                // A preset value is turned into its display text. CallbackControl's provider wins,
                // then DataProvider, then the items added through Add. Each of these overwrites
                // any text that was posted.
                if (SelectedValue != string.Empty)
                {
                    if (CallbackControl != null)
                    {
                        if (CallbackControl.DataProvider == null)
                        {
                            throw new Exception("SearchSelectControl: You must assign a data provider to the SearchSelectControl's CallbackControl.");
                        }

                        // A missing match leaves the text empty.
                        ISearchSelectItem callbackMatch = ((ISearchSelectProvider)CallbackControl.DataProvider).GetMatchByValue(SelectedValue);
                        string callbackText = callbackMatch == null ? null : callbackMatch.Text;
                        textBox.Text = callbackText == null ? string.Empty : callbackText;
                    }
                    else if (DataProvider != null)
                    {
                        string selectedText;
                        using (CodeProfiler cp = CodeProfiler.StartProfiling(GetType().FullName, "GetMatchByValue"))
                        {
                            // On a match, GetMatchByValue is called a second time to read the
                            // text, so the provider is queried twice with the same value.
                            if (DataProvider.GetMatchByValue(SelectedValue) != null)
                            {
                                selectedText = DataProvider.GetMatchByValue(SelectedValue).Text;
                            }
                            else
                            {
                                selectedText = string.Empty;
                            }
                        }
                        textBox.Text = selectedText == null ? string.Empty : selectedText;
                    }
                    else
                    {
                        // With no provider, the first added item whose value matches sets the
                        // text. If nothing matches, the text box keeps its current text.
                        foreach (ISearchSelectItem item in menuItems)
                        {
                            if (item.Value == SelectedValue)
                            {
                                textBox.Text = item.Text;
                                break;
                            }
                        }
                    }
                }

                // The first search is the current text. It becomes empty when ItemType is set,
                // when filtering is off, or when the text is still DefaultText. So "Choose or
                // type" in the box, with that as DefaultText, searches for "".
                string searchString = SelectedText;

                if (ItemType != string.Empty)
                {
                    searchString = string.Empty;
                }

                if (EnableDynamicListFiltering == false)
                {
                    searchString = string.Empty;
                }

                if (searchString == DefaultText)
                {
                    searchString = string.Empty;
                }

                if (EnableDelayedListPopulation)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("itemXml", "stringToXml(\"<items moreItems=\\\"true\\\"></items>\");");
                }
                else
                {
                    // The XML is embedded in a JavaScript string literal. Backslashes are doubled
                    // before quotes are escaped, so the backslashes added for the quotes are not
                    // doubled again. An attribute written as text="x" arrives in the script as
                    // text=\"x\".
                    ScriptManager.ClientObjects.ModifyClientObject("itemXml", "stringToXml(\"" + GetItemXmlString(searchString).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\");");
                }

                ScriptManager.ClientObjects.ModifyClientObject("delayLoad", EnableDelayedListPopulation.ToString().ToLower());
                // DefaultText is placed between quotes as it stands. selectedText and
                // selectedValue below go through Escaping.Escape for string literals.
                ScriptManager.ClientObjects.ModifyClientObject("defaultText", "\"" + DefaultText + "\"");

                ScriptManager.ClientObjects.ModifyClientObject("selectedText", "\"" + Escaping.Escape(SelectedText, EscapeFor.EcmaScriptStringLiteral) + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("selectedValue", "\"" + Escaping.Escape(SelectedValue, EscapeFor.EcmaScriptStringLiteral) + "\"");
                if (!string.IsNullOrEmpty(ClientSideOnSelectionChange))
                {
                    ScriptManager.ClientObjects.ModifyClientObject("clientSideOnSelectionChange", "\"" + ClientSideOnSelectionChange + "\"");
                }

                if (!string.IsNullOrEmpty(ClientSideOnHighlightChange))
                {
                    ScriptManager.ClientObjects.ModifyClientObject("clientSideOnHighlightChange", "\"" + ClientSideOnHighlightChange + "\"");
                }

                if (!string.IsNullOrEmpty(ClientSideOnAutoComplete))
                {
                    ScriptManager.ClientObjects.ModifyClientObject("clientSideOnAutoComplete", "\"" + ClientSideOnAutoComplete + "\"");
                }

                // The tooltip type list is reset and then filled one push at a time.
                ScriptManager.ClientObjects.ModifyClientObject("tooltipTypes", "new Array()");
                foreach (string s in ToolTipItemTypes)
                {
                    ScriptManager.ClientObjects.ExecuteScript("#thisObj.tooltipTypes.push(\"" + s + "\")");
                }

                ScriptManager.ClientObjects.ModifyClientObject("tooltipPrefix", "\"" + ToolTipPrefix + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("enableTooltips", EnableItemToolTips.ToString().ToLower());

                // renderItems is queued after all of the settings and itemXml above have been
                // assigned.
                ScriptManager.ClientObjects.ExecuteScript("#thisObj.renderItems();");
                // These document-level handlers are registered with true instead of the Enabled
                // flag, and on every full request.
                ScriptManager.ClientEvents.Add("document", "click", "#thisObj.searchSelectLostFocus();", "#thisObj.documentClickHandler", true);
                ScriptManager.ClientEvents.Add("document", "resize", "#thisObj.searchSelectLostFocus();", "#thisObj.documentResizeHandler", true);
                ScriptManager.ClientEvents.Add("document", "keypress", "#thisObj.tabKeyPress(e);", "#thisObj.documentTabPressHandler", true);
            }

            // The outer tag is rendered while ID carries a "_dom" suffix, so only the wrapper
            // element's id attribute has it. Replace then removes every "_dom" in ID.
            ID = ID + "_dom";
            base.RenderBeginTag(writer);
            ID = ID.Replace("_dom", "");
        }

        /// <summary>
        /// Adds one item to the fallback list. That list is used only when neither CallbackControl
        /// nor DataProvider supplies items.
        /// </summary>
        public void Add(string text, string value)
        {
            ISearchSelectItem item = new SearchSelectItem(text, value);
            menuItems.Add(item);
        }

        /// <summary>
        /// Pairs the two arrays by index and stops at the end of valueArray. A shorter textArray
        /// raises an IndexOutOfRangeException, and extra text entries are ignored.
        /// </summary>
        public void Add(string[] textArray, string[] valueArray)
        {
            for (int i = 0; i < valueArray.Length; i++)
            {
                SearchSelectItem item = new SearchSelectItem(textArray[i], valueArray[i]);
                menuItems.Add(item);
            }
        }

        /// <summary>
        /// Filled by Add, and replaced by whatever list the provider returns each time
        /// GetItemXmlString uses a provider.
        /// </summary>
        internal IList<ISearchSelectItem> menuItems = new List<ISearchSelectItem>();

        /// <summary>
        /// Produces the items XML that the client reads. Items are fetched, filtered by the typed
        /// text, capped at MaxItemCount, and wrapped in an items element whose moreItems attribute
        /// tells whether the cap cut the list short.
        /// </summary>
        public string GetItemXmlString(string searchString)
        {
            // With -1, the cap becomes int.MaxValue - 1, so the maxCount + 1 sent to the provider
            // below cannot overflow.
            int maxCount = MaxItemCount == -1 ? int.MaxValue - 1 : MaxItemCount;
            StringBuilder sb = new StringBuilder();

            // Multiple mode always searches with an empty string. IndexOf("") returns 0, so every
            // item passes both the prefix and the mid-string test.
            if (SelectMode == SelectModes.Multiple)
            {
                searchString = string.Empty;
            }

            if (CallbackControl != null)
            {
                if (CallbackControl.DataProvider == null)
                {
                    throw new Exception("SearchSelectControl: You must assign a data provider to the SearchSelectControl's CallbackControl.");
                }

                // One item more than the cap is requested as a string. For example, a cap of 20
                // asks for "21", and a 21st item tells the loop that more items exist.
                menuItems = ((ISearchSelectProvider)CallbackControl.DataProvider).GetMatches(searchString, (maxCount + 1).ToString(), ItemType);
            }
            else if(DataProvider != null)
            {
                using (CodeProfiler cp = CodeProfiler.StartProfiling(GetType().FullName, "GetMatches"))
                {
                    menuItems = DataProvider.GetMatches(searchString, (maxCount+1).ToString(), ItemType);
                }
            }

            // Counts the items written to the XML; this is not the number of items read.
            int x = 0;

            bool moreToCome = false;
            bool continueOn;

            foreach (ISearchSelectItem item in menuItems)
            {
                continueOn = false;

                // Matching runs on the text with &quot; turned back into a quote, while the XML
                // below is built from the raw item.Text.
                string textForXml = item.Text.Replace("&quot;", "\"");

                // The case setting and the mid-string setting together choose one of four IndexOf
                // tests. With filtering off, every item passes.
                if (EnableDynamicListFiltering)
                {
                    if (EnableCaseSensitivity)
                    {
                        if (EnableMidStringMatching)
                        {
                            if (textForXml.IndexOf(searchString) > -1)
                            {
                                continueOn = true;
                            }
                        }
                        else 
                        {
                            if (textForXml.IndexOf(searchString) == 0)
                            {
                                continueOn = true;
                            }
                        }
                    }
                    else
                    {
                        if (EnableMidStringMatching)
                        {
                            if (textForXml.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) > -1)
                            {
                                continueOn = true;
                            }
                        }
                        else
                        {
                            if (textForXml.IndexOf(searchString, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                continueOn = true;
                            }
                        }
                    }
                }
                else
                {
                    continueOn = true;
                }

                if (continueOn)
                {
                    // The cap is checked only after an item matches. With MaxItemCount 20, twenty
                    // items are written, and the 21st match sets moreToCome and ends the loop.
                    if (x >= MaxItemCount && MaxItemCount != -1)
                    {
                        moreToCome = true;
                        break;
                    }

                    // Text and value both pass through CleanseTheStringForXml, so the markup
                    // characters and the quotes inside the attributes are replaced.
                    sb.AppendFormat("<item text=\"{0}\" value=\"{1}\" ", CleanseTheStringForXml(item.Text), CleanseTheStringForXml(item.Value));

                    if (item is ISearchSelectItemPlus)
                    {
                        // Only items of the richer interface carry type and tooltip attributes.
                        // The type is lower-cased after it is cleansed.
                        sb.AppendFormat("type=\"{0}\" tooltip=\"{1}\" ", CleanseTheStringForXml(((ISearchSelectItemPlus)item).Type).ToString().ToLower(), CleanseTheStringForXml(((ISearchSelectItemPlus)item).Tooltip));
                    }

                    sb.Append("/>");

                    x = x + 1;

                    continueOn = false;
                }
            }

            // The opening tag is inserted at the front after the loop, because moreToCome is known
            // only then.
            if (moreToCome)
            {
                sb.Insert(0, "<items moreItems=\"true\">");
            }
            else
            {
                sb.Insert(0, "<items moreItems=\"false\">");
            }
            sb.Append("</items>");

            return sb.ToString();
        }

        /// <summary>
        /// A null or empty value comes back unchanged. The ampersand is replaced first, so the
        /// &amp;lt; and &amp;gt; created next are not escaped a second time. For example, a&lt;b
        /// becomes a&amp;lt;b.
        /// </summary>
        private string CleanseTheStringForXml(string value)
        {
            string returnString = value;

            if (!string.IsNullOrEmpty(value))
            {
                returnString = returnString.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                // Quotes become a placeholder token rather than an entity; the client script is
                // expected to turn the token back into a quote. Both literal quotes and existing
                // &quot; entities map to the same token.
                returnString = returnString.Replace("\"", "awc_DBLQUOTE_sp");
                // Input that already held &quot; became &amp;quot; in the first step, so Tom
                // &quot;T&quot; ends as Tom awc_DBLQUOTE_spTawc_DBLQUOTE_sp.
                returnString = returnString.Replace("&amp;quot;", "awc_DBLQUOTE_sp");
            }

            return returnString;
        }

        /// <summary>
        /// Handles typing. The first parameter is the typed text, and the literal "undefined"
        /// counts as no text. The item-type parameter replaces ItemType only when DataProvider is
        /// set. TextChanged receives the raw parameter, "undefined" included, before the list is
        /// built.
        /// </summary>
        private void typeSearchCallback_Callback(object sender, CallBackEventArgs e)
        {
            string searchString = (e.Parameter == "undefined" ? string.Empty : e.Parameter);
            if (e.Parameters[1] != null && e.Parameters[1] != "undefined" && DataProvider != null)
            {
                ItemType = e.Parameters[1];
            }

            if (TextChanged != null)
            {
                SearchSelectTypeEventArgs searchSelectTypeEventArgs = new SearchSelectTypeEventArgs();
                searchSelectTypeEventArgs.Text = (e.Parameter);
                TextChanged(this, searchSelectTypeEventArgs);
            }

            // Angle brackets in the returned XML become the awc_LT_sp and awc_GT_sp tokens. The
            // &lt; and &gt; entities made by CleanseTheStringForXml contain no angle brackets, so
            // they pass through unchanged.
            e.Output.Write(GetItemXmlString(searchString).Replace("<", "awc_LT_sp").Replace(">", "awc_GT_sp"));
        }

        private void selectCallback_Callback(object sender, CallBackEventArgs e)
        {
            // The first parameter is the chosen value and the second its text. Both are stored
            // before the event, whether or not anyone has subscribed.
            valueBox.Value = e.Parameters[0];
            textBox.Text = e.Parameters[1]
;
            // The event arguments carry the same value and text that were just stored in the
            // hidden field and the text box.
            if (SelectionChanged != null)
            {
                SearchSelectEventArgs searchSelectEventArgs = new SearchSelectEventArgs();
                searchSelectEventArgs.selectedValue = e.Parameters[0];
                searchSelectEventArgs.selectedText = e.Parameters[1];
                valueBox.Value = searchSelectEventArgs.selectedValue;
                textBox.Text = searchSelectEventArgs.selectedText;
                SelectionChanged(this, searchSelectEventArgs);
            }
        }

		/// <summary>
		/// The hidden field that backs Enabled. It is registered with the client as enabledHidden.
		/// </summary>
		private HiddenField _Enabled = new HiddenField();
        private bool _EnableAbsolutePositioning = true;
        private bool _EnableDynamicListFiltering = true;
        /// <summary>
        /// The default limit is 20 items. RenderBeginTag sends it to the client as maxItems.
        /// </summary>
        private int _MaxItemCount = 20;
		#region html elements
        /// <summary>
        /// The div that holds the one-pixel border. Its client ID is sent to the client as
        /// mainTableId, and the mouseover and mouseout scripts change its border.
        /// </summary>
        private HtmlGenericControl fixIEBorderDiv = new HtmlGenericControl("div");
		private HtmlTable mainTable = new HtmlTable();
        private HtmlImage arrowImage = new HtmlImage();
        private TextBox textBox = new TextBox();
        private HiddenField valueBox = new HiddenField();
        private HtmlInputHidden _ItemType = new HtmlInputHidden();
        /// <summary>
        /// These controls are created once for each instance. CreateChildControls configures only
        /// the ones that the current request needs.
        /// </summary>
        private VirtualWindowControl dropDown = new VirtualWindowControl();
        private VirtualWindowControl tooltipWindow = new VirtualWindowControl();
        private CallBack findItemCallback = new CallBack();
        private CallBack typeSearchCallback = new CallBack();
        private CallBack selectCallback = new CallBack();
        private HtmlImage browseImage = new HtmlImage();
        private HtmlGenericControl hiddenDiv = new HtmlGenericControl("div");
        private IList<string> _ToolTipItemTypes = new List<string>();
        #endregion //html elements

        #region properties
        private SelectModes _SelectMode;
		#endregion //properties
        /// <summary>
        /// GetCurrentMethod inside a field initializer runs in the constructor, so ReflectedType is
        /// this control's type. The resource names "selectedItems", "loading", "more",
        /// "loadingItems" and "itemsSelected" are looked up under that type's resources.
        /// </summary>
        private ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        private bool _ShowBrowseButton;
        private bool _EnableMidStringMatching;
        private bool _EnableItemToolTips;
        private string _ToolTipPrefix;
        private bool _ShowDropDownArrow = true;
        private string _ClientSideOnBrowseButtonClick = "";
        private bool _MustMatch = true;
		private bool _EnableCaseSensitivity;
		private string _DefaultText;
		private int _MaxLength;
        /// <summary>
        /// The client-side handler names default to null. RenderBeginTag sends each one only when
        /// it is non-empty.
        /// </summary>
        private string _ClientSideOnSelectionChange = null;
        private string _ClientSideOnAutoComplete = null;
        private string _ClientSideOnHighlightChange = null;
        /// <summary>
        /// The default sent to the client as searchTimeout.
        /// </summary>
        private int _SearchTimeout = 500;
    }
}
