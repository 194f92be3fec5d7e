/*
 * Renders an editable page header with a title, a description, an item icon and an optional
 * context menu, all read from an IPageTitleProvider. The provider must be set through DataProvider
 * or DataProviderType before load, because OnLoad and OnPreRender throw without it. OnLoad creates
 * the callback channel, the menu and the bare title and description boxes with their input boxes.
 * OnPreRender fills them from the provider, wires client events and nests everything in tables.
 * RenderBeginTag then registers those same controls as named client objects, and
 * updateCallback_Callback answers client requests ("title", "description", "reload") with a script
 * block.
 */
namespace Brareza.WebControls
{
    using System.Runtime.InteropServices;
    using System;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.ComponentModel;
    using System.Drawing;
    using System.Resources;
    using System.Reflection;
    using ComponentArt.Web.UI;
    using Brareza.WebControls.Secure;
	using Brareza.Profiling.CodeProfiling;

    [DefaultProperty("Text")]
    [ToolboxData("<{0}:PageTitleControl runat=server></{0}:PageTitleControl>")]
    [ToolboxBitmap(typeof(Brareza.WebControls.PageTitleControl), "PageTitleControl.PageTitleControl.bmp")]
    [Guid("3BC8271D-6B11-46db-9383-9E22E9CC628A")]
    [RenderCssAndJSFiles(true, true)]
    [Designer(typeof(Brareza.WebControls.PageTitleControlDesigner))]
    [InternalReadOnlyHandling]
    public class PageTitleControl : BrarezaCompositeControl, IHierarchy
    {
        /// <summary>
        /// Required source of the title, description, icon URL, edit permissions, hierarchy flag
        /// and context menu data. It is read again at each page stage instead of being cached, so
        /// the provider's current answers govern each stage.
        /// </summary>
        public IPageTitleProvider DataProvider;
        
        /// <summary>
        /// Write-only alternative to setting DataProvider: builds a provider from a type name and
        /// replaces any provider already assigned. The named type must implement IPageTitleProvider
        /// and expose a public parameterless constructor.
        /// </summary>
        public string DataProviderType
        {
			set
			{
				// Passing true makes an unknown type name throw here instead of returning null.
				Type targetType = System.Type.GetType(value, true);

				ConstructorInfo cons;
				try
				{
					// The empty Type array selects the parameterless constructor.
					cons = targetType.GetConstructor(new Type[] {} );
				}
				catch(Exception exception)
				{
					throw exception;
				}

				// No arguments are passed. The cast fails with InvalidCastException if the type
				// does not implement IPageTitleProvider.
				DataProvider = (IPageTitleProvider)cons.Invoke(null);
            }
        }

        [Category("Brareza"),
        Description("Gets or sets whether thePageTitleControl should allow editing."),
        Bindable(true),
        DefaultValue(false),
        Localizable(false),
        Obsolete("This property is now ignored by the PageTitleControl.  You need to use the provider properties: CanEditTitle and CanEditDescription. Example: If you want editing turned off set CanEditTitle and CanEditDescription to false. (Obsoleted on 08/22/2007)")]
        public bool EnableEditing;

        /// <summary>
        /// Backing field for EnableEditMode; false unless set.
        /// </summary>
        private bool _EnableEditMode;
        /// <summary>
        /// Backing field for Mode. It defaults to Item, the enum's first value.
        /// </summary>
        private Modes _Mode;

        /// <summary>
        /// When true, each field the provider lets the user edit starts with its input box showing
        /// instead of its label. RenderBeginTag also marks the client object as editing and makes
        /// that field's edit state sticky.
        /// </summary>
        [Category("Brareza"),
        Description("Gets or sets whether the control should start in edit mode."),
        Bindable(true),
        DefaultValue(false),
        Localizable(false)]
        public bool EnableEditMode
        {
            get
            {
                return _EnableEditMode;
            }
            set
            {
                _EnableEditMode = value;
            }
        }

        /// <summary>
        /// Item versus ConfigItem picks the CSS class names in OnLoad, 22px or 30px icon sizes in
        /// OnPreRender, and whether a separator line is drawn between title and description.
        /// </summary>
        [Category("Brareza"),
        Description("Gets or sets what mode the PageTitleControl should be."),
        Bindable(true),
        DefaultValue(Modes.Item),
        Localizable(false)]
        public Modes Mode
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
        /// Kept in ViewState so it survives postbacks. The getter turns a missing entry into an
        /// empty string, never null. The constructor assigns a resource link for
        /// background_blue.gif on every instance.
        /// </summary>
        [Category("Brareza"),
        Description("Gets or sets the url of the background image to use for the PageTitleControl."),
        Bindable(true),
        DefaultValue("/brareza/console/images/ResourceBackgroundHeader.gif"),
        Localizable(true)]
        public string BackgroundImageUrl
        {
            get
            {
                string s = (string) ViewState["BackgroundImageUrl"];
                return (s == null) ? String.Empty : s;
            }

            set
            {
                ViewState["BackgroundImageUrl"] = value;
            }
        }

        /// <summary>
        /// Name of a client function. RenderBeginTag hands it to the client object only when
        /// non-empty.
        /// </summary>
        private string _ClientSideOnTitleChanged;
        [Category("Brareza"),
        Description("Gets or sets the name of a client-side javascript function to run when the title has been changed.")]
        public string ClientSideOnTitleChanged
        {
            get
            {
                return _ClientSideOnTitleChanged;
            }
            set
            {
                _ClientSideOnTitleChanged = value;
            }
        }

        /// <summary>
        /// Name of a client function, forwarded in the same way as ClientSideOnTitleChanged and
        /// only when non-empty.
        /// </summary>
        private string _ClientSideOnDescriptionChanged;
        [Category("Brareza"),
        Description("Gets or sets the name of a client-side javascript function to run when the description has been changed.")]
        public string ClientSideOnDescriptionChanged
        {
            get
            {
                return _ClientSideOnDescriptionChanged;
            }
            set
            {
                _ClientSideOnDescriptionChanged = value;
            }
        }

        /// <summary>
        /// Overridden only to attach designer metadata. The constructor sets 100%, and OnPreRender
        /// copies Width.ToString() onto the outer layout table.
        /// </summary>
        [Category("Brareza"),
        Description("Gets or sets the width of the control."),
        Bindable(true),
        DefaultValue("100%"),
        Localizable(true)]
        public override Unit Width
        {
            set
            {
                base.Width = value; 
            }
            get
            {
                return base.Width;
            }
        }

        /// <summary>
        /// Source of the image to be displayed.
        /// </summary>
        [Category("Brareza"),
        Description("Gets or sets the url of the image to display at the left of this PageTitleControl."),
        Bindable(true),
        DefaultValue(""),
        Localizable(true)]
        public string ItemImageUrl
        {
            get
            {
                // Stored in ViewState; a missing entry reads as an empty string.
                string s = (string) ViewState["ItemImageUrl"];
                return (s == null) ? "" : s;
            }
            set
            {
                ViewState["ItemImageUrl"] = value;
            }
        }

        /// <summary>
        /// OnLoad always overwrites TitleCssClass according to Mode ("PageTitle" or
        /// "PageTitleConfig"), so a value set from markup is replaced before it is used.
        /// </summary>
        private string _titleCssClass = String.Empty;
        [Category("Brareza"),
        Description("Gets or sets the CSS class name to use for the title."),
        Bindable(true),
        DefaultValue("PageTitle"),
        Localizable(true)]
        public string TitleCssClass
        {
            get
            {
                return _titleCssClass;
            }
            set
            {
                _titleCssClass = value;
            }
        }

        /// <summary>
        /// Like the title class, OnLoad always replaces DescriptionCssClass with "PageDescription"
        /// or "PageDescriptionConfig" according to Mode.
        /// </summary>
        private string _descriptionCssClass = String.Empty;
        [Category("Brareza"),
        Description("Gets or sets the CSS class name to use for the description."),
        Bindable(true),
        DefaultValue("PageDescription"),
        Localizable(true)]
        public string DescriptionCssClass
        {
            get
            {
                return _descriptionCssClass;
            }
            set
            {
                _descriptionCssClass = value;
            }
        }

        /// <summary>
        /// When true, OnPreRender does not wire click or keyboard editing even if the provider
        /// allows it. An empty description then shows the "NoDescription" resource text instead of
        /// the "AddDescription" prompt.
        /// </summary>
        private bool _readOnly;
        [Category("Brareza"),
        Description("Gets or sets a value specifying whether control is read only."),
        Bindable(true),
        DefaultValue(false),
        Localizable(true)]
        public bool ReadOnly
        {
            get
            {
                return _readOnly;
            }
            set
            {
                _readOnly = value;
            }
        }

        /// <summary>
        /// Copied to the menu's EnablePreloading in OnLoad; false unless set.
        /// </summary>
        private bool _EnableContextMenuPreloading;
        [Category("Brareza"),
        Description("Gets or sets whether the context menu items should be pre-loaded or loaded through callback"),
        DefaultValue(true)]
        public bool EnableContextMenuPreloading
        {
            get
            {
                return _EnableContextMenuPreloading;
            }
            set
            {
                _EnableContextMenuPreloading = value;
            }
        }

        /// <summary>
        /// Assigned to the menu's ClientSideOnItemSelect only when non-empty, so handlers defined
        /// by the provider's menu items stay in effect otherwise.
        /// </summary>
        private string _ClientSideOnContextMenuItemClick = string.Empty;
        [Category("Brareza"),
        Description("Gets or sets a function name that will be called when a context menu item is clicked.  This can also be setup in the provider by assigning the MenuItemControls a ClientSideOnClick"),
        DefaultValue(true)]
        public string ClientSideOnContextMenuItemClick
        {
            get
            {
                return _ClientSideOnContextMenuItemClick;
            }
            set
            {
                _ClientSideOnContextMenuItemClick = value;
            }
        }

        /// <summary>
        /// The menu appears only when this is true and the provider returns a non-null
        /// ContextMenuDataProvider. OnLoad, OnPreRender and RenderBeginTag each repeat that test.
        /// They must stay in agreement, or RenderBeginTag would register a menu that OnLoad never
        /// created.
        /// </summary>
        [DefaultValue(false),
        Category("Brareza"),
        Description("Gets or sets whether the PageTitleControl should enable the context menu feature."),
        Bindable(true),
        Localizable(false)]
        public bool EnableContextMenu = true;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PageTitleControl()
        {
            // Sets the default header background from the embedded resource link.
            BackgroundImageUrl = ResourceDealer.GetResourceLink("background_blue.gif",
                "PageTitleControl");
            // Default width, later copied onto the outer table.
            Width = new Unit("100%");
            // Every client event and client object below is registered through the base class's
            // ScriptManager.
            EnableScriptManager = true;
        }

        /// <summary>
        /// OnLoad replaces this instance whenever either field is editable. Only that replacement
        /// is added to Controls and registered on the client.
        /// </summary>
        private CallBack updateCallback = new CallBack();
        
        /// <summary>
        /// The boxes and input boxes are created in OnLoad and only placed into the control tree in
        /// OnPreRender, so both later stages depend on OnLoad having run.
        /// </summary>
        private HtmlGenericControl PageTitleBox;
        private FilteredTextBoxControl PageTitleInputTextBox;
        private HtmlGenericControl PageDescriptionBox;
        private FilteredTextBoxControl PageDescriptionInputTextBox;
        /// <summary>
        /// The arrow image, menu table and its two cells exist from construction. OnPreRender fills
        /// them, and RenderBeginTag registers them with the client.
        /// </summary>
        private HtmlImage arrowImage = new HtmlImage();
        /// <summary>
        /// Set only when the context menu is enabled; otherwise it stays null.
        /// </summary>
        private MenuControl menuControl;
        private HtmlTable menuTable = new HtmlTable();
        /// <summary>
        /// Bordered wrapper around the menu table, created in OnPreRender and registered on the
        /// client as "fixDiv".
        /// </summary>
        private HtmlGenericControl fixIERenderingIssueDiv;
        private HtmlTableCell menuTableImageCell = new HtmlTableCell();
        private HtmlTableCell menuTableArrowCell = new HtmlTableCell();

        /// <summary>
        /// The initializer runs inside this class's constructor, so resources are looked up for
        /// PageTitleControl even in subclasses. It supplies the "AddTitle", "AddDescription",
        /// "NoDescription" and "updating" strings.
        /// </summary>
        private ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

        /// <summary>
        /// Loads the server side controls used from within this page title control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
			// The whole load stage runs inside a profiling scope named "OnLoad".
			using( CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad") )
			{

            // A missing provider stops the page with a plain Exception. DataProvider or
            // DataProviderType must be set before this stage.
            if (DataProvider == null)
            {
                throw new Exception("PageTitle: No data provider has been supplied.");
            }

            // The class names chosen here are applied to the boxes below, so this step must come
            // first.
            if ( Mode == Modes.Item )
            {
                TitleCssClass = "PageTitle";
                DescriptionCssClass = "PageDescription";
            }
            else
            {
                TitleCssClass = "PageTitleConfig";
                DescriptionCssClass = "PageDescriptionConfig";
            }

			// Each provider call is wrapped in its own named profiling scope. The same pattern
			// recurs throughout the file.
			bool bCanEditTitle;
			using( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditTitle") )
			{
				bCanEditTitle = DataProvider.CanEditTitle;
			}
			bool bCanEditDescription;
			using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditDescription") )
			{
				bCanEditDescription = DataProvider.CanEditDescription;
			}

            // The callback control exists only when at least one field is editable. RenderBeginTag
            // uses the same test before registering it.
            if (bCanEditTitle || bCanEditDescription)
            {
                updateCallback = new CallBack();
                updateCallback.Content = new CallBackContent();
                updateCallback.Callback += new CallBack.CallbackEventHandler(updateCallback_Callback);
                updateCallback.ID = "updateCallback";
                // Hidden, because it serves only as a server round-trip channel whose output is
                // script.
                updateCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
                Controls.Add(updateCallback);
            }

            // Example: EnableContextMenu true but ContextMenuDataProvider null gives no menu, no
            // arrow and no click handlers on the icon.
            if (this.EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                menuControl = new MenuControl();
                // View state is off; the menu is configured again from the provider on every load.
                menuControl.EnableViewState = false;
                // Opened from script, which pairs with the click handler on menuTable that calls
                // showContextMenu in OnPreRender.
                menuControl.MenuType = MenuControlType.OpenWithScript;
                menuControl.EnableIconTheme = true;
			using( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "ContextMenuDataProvider") )
			{
				menuControl.DataProvider = DataProvider.ContextMenuDataProvider;
			}

                menuControl.Orientation = MenuOrientation.Vertical;
                menuControl.EnablePreloading = this.EnableContextMenuPreloading;

                if(!String.IsNullOrEmpty(this.ClientSideOnContextMenuItemClick))
                {
                    menuControl.ClientSideOnItemSelect = this.ClientSideOnContextMenuItemClick;
                }
                Controls.Add(menuControl);
            }

            // Fresh instances on every load. They join the control tree only in OnPreRender,
            // inside the title and description cells.
            PageTitleBox = new HtmlGenericControl("div");
            PageTitleInputTextBox = new FilteredTextBoxControl();
            PageDescriptionBox = new HtmlGenericControl("div");
            PageDescriptionInputTextBox = new FilteredTextBoxControl();


            // The fixed height with hidden overflow clips long titles to one line; the tooltip set
            // in OnPreRender shows the full text.
            PageTitleBox.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
            PageTitleBox.Style.Add(HtmlTextWriterStyle.BackgroundColor, "transparent");
            PageTitleBox.Style.Add(HtmlTextWriterStyle.Height, "18px");
            PageTitleBox.Style.Add(HtmlTextWriterStyle.Overflow, "hidden");
            PageTitleBox.Style.Add(HtmlTextWriterStyle.FontSize, "14px");
            PageTitleBox.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif;");

            PageDescriptionBox.Style.Add(HtmlTextWriterStyle.FontSize, "10px");
            PageDescriptionBox.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif;");
            PageDescriptionBox.Style.Add(HtmlTextWriterStyle.Overflow, "hidden");
            PageDescriptionBox.Style.Add(HtmlTextWriterStyle.Height, "12px");
            PageDescriptionBox.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
            PageDescriptionBox.Style.Add(HtmlTextWriterStyle.BackgroundColor, "transparent");

            // Uses the class just chosen from Mode.
            PageTitleBox.Attributes.Add("class",TitleCssClass);
            PageTitleBox.Style.Add(HtmlTextWriterStyle.Width, "95%");
            PageTitleBox.ID = "pagetitle";
            PageTitleBox.Style.Add("cursor", "pointer");

            // Limits typed titles to 250 characters; descriptions below allow 1000.
            PageTitleInputTextBox.MaxLength = 250;
            PageTitleInputTextBox.Width = new Unit("95%");
            PageTitleInputTextBox.CssClass = TitleCssClass;
            PageTitleInputTextBox.ID = "pagetitleInput";
            // Selects the existing text on focus, so typing replaces a prompt such as the
            // "AddTitle" text.
            PageTitleInputTextBox.Attributes.Add("onfocus", "select();");

            PageDescriptionBox.Attributes.Add("class",DescriptionCssClass);
            PageDescriptionBox.Style.Add(HtmlTextWriterStyle.Width, "95%");
            PageDescriptionBox.ID = "pageDescription";
            PageDescriptionBox.Style.Add("cursor", "pointer");

            PageDescriptionInputTextBox.MaxLength = 1000;
            PageDescriptionInputTextBox.CssClass = DescriptionCssClass;
            PageDescriptionInputTextBox.Width = new Unit("95%");
            PageDescriptionInputTextBox.ID = "pageDescriptionInput";
            PageDescriptionInputTextBox.Attributes.Add("onfocus", "select();");
            
            // The base load runs after all child controls have been created.
            base.OnLoad(e);
			}
        }
        
        /// <summary>
        /// Setup the pre-render portion of the page render process.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
			// Profiling scope for the whole pre-render stage.
			using( CodeProfiler.StartProfiling(this.GetType().FullName, "OnPreRender") )
			{


            // Same guard as OnLoad, for a provider removed after load.
            if (DataProvider == null)
            {
                throw new Exception("PageTitle: No data provider has been supplied.");
            }
		using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "IconUrl") )
		{
			// Replaces any earlier ItemImageUrl with the provider's icon.
			ItemImageUrl = DataProvider.IconUrl;
		}

            // Title
            Secure.LabelControl title = new Secure.LabelControl();
            // The label inside the title box; its text is filled from the provider just below.
            title.ID = "title";
			string strTitle;
			using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "Title") )
			{
				strTitle = DataProvider.Title;
			}
            // A null or empty title shows the "AddTitle" resource text in both the label and the
            // input. The input therefore starts with the prompt, which the onfocus select lets the
            // user overwrite.
            if (String.IsNullOrEmpty(strTitle))
            {
                title.Text = PageTitleInputTextBox.Text = rm.GetString("AddTitle");
            }
            else
            {
                title.Text = PageTitleInputTextBox.Text = strTitle;
            }
            // The tooltip reveals text cut off by the box's fixed height.
            title.ToolTip = title.Text;
            PageTitleBox.Controls.Add(title);

			bool bCanEditTitle;
			using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditTitle") )
			{
				bCanEditTitle = DataProvider.CanEditTitle;
            }
            // Editing needs both the provider's permission and ReadOnly being false.
            if (bCanEditTitle  && !ReadOnly)
            {
                // The #thisObj token stands for this control's client object, the same object
                // addressed through ClientID in the callback output.
                ScriptManager.ClientEvents.Add(PageTitleBox,"click","#thisObj.editTitle(e);");
                // Calls the client key handler, then cancels Enter (key code 13) so it does not
                // act on the form.
                PageTitleInputTextBox.Attributes.Add("onkeypress", ClientID + ".keyUpHandler(event, 'title'); if(getKeyCode(event) == 13) return false;");
                // Stops the click from bubbling to the title box and to the document-level
                // cancelEdit handler registered in RenderBeginTag.
                ScriptManager.ClientEvents.Add(PageTitleInputTextBox,"click","if(e.stopPropagation) e.stopPropagation(); else e.cancelBubble = true;");

                // tabindex 0 makes the div focusable, so Space (key code 32) can start editing
                // from the keyboard.
                PageTitleBox.Attributes.Add("tabindex", "0");
                ScriptManager.ClientEvents.Add(PageTitleBox,"keypress","if(getKeyCode(e) == 32) #thisObj.editTitle(e)");

                // Leaving the input commits its current value through the client updateTitle.
                ScriptManager.ClientEvents.Add(PageTitleInputTextBox,"blur",
                    "#thisObj.updateTitle(#thisObj.titleInputElement.value);");
            }
            else
            {
                // Replaces the pointer cursor set in OnLoad, since clicking does nothing here.
                PageTitleBox.Style.Add("cursor", "arrow");
            }

            // Description
            Secure.LabelControl description = new Secure.LabelControl();
            // The label inside the description box, filled from the provider just below.
            description.ID = "desc";
			string strDesc;
			using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "Description") )
			{
				strDesc = DataProvider.Description;
			}
            // Example: Description null with ReadOnly true gives the "NoDescription" text in the
            // label only, and the input stays empty. With ReadOnly false, both show the
            // "AddDescription" prompt.
            if (String.IsNullOrEmpty(strDesc))
            {
                if (!ReadOnly)
                {
                    description.Text = PageDescriptionInputTextBox.Text = rm.GetString("AddDescription");
                }
                else
                {
                    description.Text = rm.GetString("NoDescription");
                }
            }
            else
            {
                description.Text = PageDescriptionInputTextBox.Text = strDesc;
            }
            description.ToolTip = description.Text;
            PageDescriptionBox.Controls.Add(description);

			bool bCanEditDescription;
			using( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditDescription") )
			{
				bCanEditDescription = DataProvider.CanEditDescription;
			}
            // Same wiring as the title, aimed at the description client functions.
            if (bCanEditDescription && !ReadOnly)
            {
                ScriptManager.ClientEvents.Add(PageDescriptionBox,"click","#thisObj.editDescription(e);");
                PageDescriptionInputTextBox.Attributes.Add("onkeypress", ClientID + ".keyUpHandler(event, 'description'); if(getKeyCode(event) == 13) return false;");
                ScriptManager.ClientEvents.Add(PageDescriptionInputTextBox,"click","if(e.stopPropagation) e.stopPropagation(); else e.cancelBubble = true;");

                PageDescriptionBox.Attributes.Add("tabindex", "0");
                ScriptManager.ClientEvents.Add(PageDescriptionBox,"keypress","if(getKeyCode(e) == 32) #thisObj.editDescription(e)");
                ScriptManager.ClientEvents.Add(PageDescriptionInputTextBox,"blur",
                    "#thisObj.updateDescription(#thisObj.descriptionInputElement.value);");
            }
            else
            {
                PageDescriptionBox.Style.Add("cursor", "arrow");
            }

            // A field starts in its input box only when EnableEditMode is on and the provider
            // allows editing it. Otherwise the input is hidden. Example: EnableEditMode true,
            // CanEditTitle true, CanEditDescription false shows the title input and the
            // description label.
            if (EnableEditMode && bCanEditTitle == true)
            {
                PageTitleBox.Style.Add("display", "none");
            }
            else
            {
                PageTitleInputTextBox.Style.Add("display", "none");
            }
            if (this.EnableEditMode && bCanEditDescription == true)
            {
                PageDescriptionBox.Style.Add("display", "none");
            }
            else
            {
                PageDescriptionInputTextBox.Style.Add("display", "none");
            }

            // Outer layout: one row with the icon and menu cell, then the title and description
            // cell.
            HtmlTable mainTable = new HtmlTable();
            mainTable.ID = "table1";
            mainTable.Style.Add("border", "0px solid black");
            mainTable.Style.Add(HtmlTextWriterStyle.Width, Width.ToString());
            mainTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");

            HtmlTableRow mainRow = new HtmlTableRow();
            HtmlTableCell imageCell = new HtmlTableCell();

            // With a menu the icon cell is padded 8px on both sides; without one, only on the
            // left.
            if (EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                imageCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 8px");
            }
            else
            {
                imageCell.Style.Add(HtmlTextWriterStyle.Padding, "0px 0px 0px 8px");
            }

            imageCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");

            // Wraps the menu table with a light grey border and a 6px top margin.
            fixIERenderingIssueDiv = new HtmlGenericControl("div");
            fixIERenderingIssueDiv.ID = "fixDiv";
            fixIERenderingIssueDiv.Style.Add("border","1px solid lightgrey");
            fixIERenderingIssueDiv.Style.Add(HtmlTextWriterStyle.MarginTop, "6px");

            menuTable.ID = "menuTable";
            // The pointer cursor and, below, click and hover handlers apply only when the menu
            // exists.
            if(EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                menuTable.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            }
            menuTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            if(EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                ScriptManager.ClientEvents.Add(menuTable, "click", "#thisObj.showContextMenu();");
                ScriptManager.ClientEvents.Add(menuTable, "mouseover", "#thisObj.menuMouseOver();");
                ScriptManager.ClientEvents.Add(menuTable, "mouseout", "#thisObj.menuMouseOut();");
            }

            HtmlTableRow menuTableRow = new HtmlTableRow();

            menuTableImageCell.ID = "imageCell";
            // The right border separates the icon from the arrow cell, only when the menu exists.
            if(EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                menuTableImageCell.Style.Add("border-right", "1px solid lightgrey");
            }
            // Item uses 22px sizes and ConfigItem 30px, matched by the icon div below.
            if(this.Mode == PageTitleControl.Modes.Item)
            {
                menuTableImageCell.Style.Add(HtmlTextWriterStyle.Height, "22px");
            }
            else
            {
                menuTableImageCell.Style.Add(HtmlTextWriterStyle.Height, "30px");
            }
            menuTableImageCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "center");

            HtmlGenericControl imageDiv = new HtmlGenericControl("div");

            if(this.Mode == PageTitleControl.Modes.Item)
            {
                imageDiv.Style.Add(HtmlTextWriterStyle.Width, "22px");
                imageDiv.Style.Add(HtmlTextWriterStyle.Height, "22px");
            }
            else
            {
                imageDiv.Style.Add(HtmlTextWriterStyle.Width, "30px");
                imageDiv.Style.Add(HtmlTextWriterStyle.Height, "30px");
            }

		// The overlay marker needs four conditions: the hierarchy-managed flag, a non-empty icon,
		// EnableContextMenu, and a context menu provider.
		bool hierarchyManaged = false;

		using( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "IsHierarchyManaged") )
		{
			hierarchyManaged = DataProvider.IsHierarchyManaged;
		}
		if (DataProvider != null)
		{
			if (hierarchyManaged && ItemImageUrl != String.Empty && EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
			{
				HtmlImage imgHierarchyManaged = new HtmlImage();
				string strHierarchyManagedResourceImgLocation = ResourceDealer.GetResourceLink(
					"hierarchy_managed.gif",
					"PageTitleControl");

				// Absolute positioning with z-index 101 lays the marker over the icon drawn as
				// this div's background.
				imgHierarchyManaged.Style.Add(HtmlTextWriterStyle.Position, "absolute");
				imgHierarchyManaged.Style.Add(HtmlTextWriterStyle.ZIndex, "101");
				imgHierarchyManaged.Style.Add(HtmlTextWriterStyle.PaddingRight, "3px");

				imgHierarchyManaged.Src = strHierarchyManagedResourceImgLocation;

				imageDiv.Controls.Add(imgHierarchyManaged);
			}
		}

            // The icon is the div's background, centered and not repeated, so the overlay image
            // can sit on top of it.
            if (ItemImageUrl != String.Empty)
            {
                imageDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, ItemImageUrl);
                imageDiv.Style.Add("background-repeat", "no-repeat");
                imageDiv.Style.Add("background-position","center");
            }

            menuTableImageCell.Controls.Add(imageDiv);
            menuTableRow.Cells.Add(menuTableImageCell);

            // The arrow cell is always added, but the arrow image only with the menu.
            // RenderBeginTag registers both under the same condition.
            menuTableArrowCell.ID = "arrowCell";
            menuTableArrowCell.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
            if(EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                arrowImage.ID = "arrowImage";
                arrowImage.Style.Add(HtmlTextWriterStyle.Padding, "0px 1px");
                arrowImage.Src = ResourceDealer.GetResourceLink("down_arrow.gif", "PageTitleControl");

                menuTableArrowCell.Controls.Add(arrowImage);
            }

            menuTableRow.Cells.Add(menuTableArrowCell);

            // Nesting order: menu table inside fixDiv inside the icon cell.
            menuTable.Rows.Add(menuTableRow);
            fixIERenderingIssueDiv.Controls.Add(menuTable);
            imageCell.Controls.Add(fixIERenderingIssueDiv);
            mainRow.Cells.Add(imageCell);

            // The 100% width makes this cell take the space left after the icon cell.
            HtmlTableCell titleDescriptionCell = new HtmlTableCell();
            titleDescriptionCell.Style.Add(HtmlTextWriterStyle.Width, "100%");
            titleDescriptionCell.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");

            HtmlTable titleTable = new HtmlTable();
            titleTable.ID = "tblTitle";
            titleTable.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
            titleTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            titleTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            // Fixed layout keeps long text from widening the table, so it is clipped by the boxes'
            // hidden overflow instead.
            titleTable.Style.Add("table-layout", "fixed");

            HtmlTableRow titleRow = new HtmlTableRow();
            HtmlTableCell titleCell = new HtmlTableCell();
            // Both the label box and its input share the cell. The display rules set above decide
            // which one shows.
            titleCell.Controls.Add(PageTitleBox);
            titleCell.Controls.Add(PageTitleInputTextBox);

            titleRow.Cells.Add(titleCell);
            titleTable.Rows.Add(titleRow);
            titleDescriptionCell.Controls.Add(titleTable);

            // This is really ugly but only way to draw it and fix the rendering issue
            if (Mode == Modes.ConfigItem)
            {
                // A 4px table whose single cell repeats line.gif horizontally, drawn between the
                // title and description tables.
                HtmlTable tableLines = new HtmlTable();
                tableLines.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
                tableLines.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
                tableLines.Style.Add(HtmlTextWriterStyle.Width, "100%");
                tableLines.Style.Add(HtmlTextWriterStyle.Height, "4px");
                tableLines.Height = "4";

                HtmlTableRow tableLinesRow1 = new HtmlTableRow();
                tableLinesRow1.Style.Add(HtmlTextWriterStyle.Height, "4px");

                HtmlTableCell tableLinesRow1Cell1 = new HtmlTableCell();
                tableLinesRow1Cell1.ID = "TableLineRow1Cell1";
                tableLinesRow1Cell1.Style.Add(HtmlTextWriterStyle.Height, "4px");
                tableLinesRow1Cell1.Style.Add(HtmlTextWriterStyle.BackgroundColor, "transparent");
                tableLinesRow1Cell1.Style.Add(HtmlTextWriterStyle.BackgroundImage, ResourceDealer.GetResourceLink("line.gif", "PageTitleControl"));
                tableLinesRow1Cell1.Style.Add("background-repeat", "repeat-x");
                tableLinesRow1Cell1.Style.Add("margin-left", "3px");

                tableLinesRow1.Cells.Add(tableLinesRow1Cell1);
                tableLines.Rows.Add(tableLinesRow1);

                titleDescriptionCell.Controls.Add(tableLines);
            }

            // Same structure as the title table, holding the description box and its input.
            HtmlTable descriptionTable = new HtmlTable();
            descriptionTable.ID = "tblDesc";
            descriptionTable.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
            descriptionTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            descriptionTable.Style.Add(HtmlTextWriterStyle.Width, "100%");
            descriptionTable.Style.Add("table-layout", "fixed");

            HtmlTableRow descriptionRow = new HtmlTableRow();
            HtmlTableCell descriptionCell = new HtmlTableCell();

            descriptionCell.Controls.Add(PageDescriptionBox);
            descriptionCell.Controls.Add(PageDescriptionInputTextBox);

            descriptionRow.Cells.Add(descriptionCell);
            descriptionTable.Rows.Add(descriptionRow);
            titleDescriptionCell.Controls.Add(descriptionTable);

            mainRow.Cells.Add(titleDescriptionCell);
            mainTable.Rows.Add(mainRow);

            // The whole layout joins the control tree before the base pre-render runs.
            Controls.Add(mainTable);

            base.OnPreRender(e);
			}
        }

        /// <summary>
        /// Begins the rendering of client-side output.
        /// </summary>
        /// <param name="writer">
        /// An HTML Text writer stream.
        /// </param>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
			// Runs at render time, after OnPreRender has built the controls registered here.
			using( CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag") )
			{

            // The messaging control is added during render and exposed to the client as
            // "messagingControl".
            MessagingControl msg1 = new MessagingControl();
            msg1.ID = "msg1";
            Controls.Add(msg1);

            ScriptManager.ClientObjects.AddControl("messagingControl", msg1, ScriptManager.ClientObject.ServerControlType.ClientObject);
            // A click anywhere in the document calls cancelEdit, which is why the input boxes stop
            // click propagation.
            ScriptManager.ClientEvents.Add("document", "click", "#thisObj.cancelEdit();", "#thisObj.documentClickHandler", !EnableEditMode);

            // These client names are what client code and the callback output address, for example
            // titleInputElement in the blur handler and titleElement in the failure script.
            // Renaming one breaks those references.
            ScriptManager.ClientObjects.AddControl("titleElement", PageTitleBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("descriptionElement", PageDescriptionBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("titleInputElement", PageTitleInputTextBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("descriptionInputElement", PageDescriptionInputTextBox, ScriptManager.ClientObject.ServerControlType.HtmlElement);

            ScriptManager.ClientObjects.AddControl("menuTable", menuTable, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("fixDiv", fixIERenderingIssueDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);

            if(EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                ScriptManager.ClientObjects.AddControl("arrowImage", arrowImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                ScriptManager.ClientObjects.AddControl("arrowCell", menuTableArrowCell, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            }
            ScriptManager.ClientObjects.AddControl("imageCell", menuTableImageCell, ScriptManager.ClientObject.ServerControlType.HtmlElement);
            
            
            // Seeds the client object's title and description fields from the registered elements.
            ScriptManager.ClientObjects.ExecuteScript("#thisObj.title = #thisObj.titleElement.value");
            ScriptManager.ClientObjects.ExecuteScript("#thisObj.description = #thisObj.descriptionElement.value");
            // Wrapped in double quotes so the client receives a string literal.
            ScriptManager.ClientObjects.ModifyClientObject("updatingString",
                "\"" + rm.GetString("updating") + "\"");

            if(EnableContextMenu && DataProvider.ContextMenuDataProvider != null)
            {
                // Registered only under the same condition that created menuControl in OnLoad.
                ScriptManager.ClientObjects.AddControl("menu", menuControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
            }

            if (!String.IsNullOrEmpty(ClientSideOnTitleChanged))
            {
                ScriptManager.ClientObjects.ModifyClientObject("clientSideOnTitleChanged", ClientSideOnTitleChanged);
            }
            if (!String.IsNullOrEmpty(ClientSideOnDescriptionChanged))
            {
                ScriptManager.ClientObjects.ModifyClientObject("clientSideOnDescriptionChanged", ClientSideOnDescriptionChanged);
            }

            // Written straight to the output before the control's begin tag: a global function
            // named ClientID + "_reload" that forwards to the client object's reload.
            writer.WriteLine("<script type='text/javascript'>function " + ClientID +
                "_reload(){" + ClientID + ".reload();}</script>");
            // If a messaging control exists on the client, "NodeChanged" messages call the reload
            // function written above.
            ScriptManager.ClientObjects.ExecuteScript("if(window.messagingControl) " +
                "window.messagingControl.registerHandler(\"NodeChanged\", #thisObj_reload)");

            // Only one global reference exists, so with several instances on a page the last one
            // registered wins.
            ScriptManager.ClientObjects.ExecuteScript("window.pageTitleControl = #thisObj");

			bool bCanEditTitle;
			using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditTitle") )
			{
				bCanEditTitle = DataProvider.CanEditTitle;
			}
			bool bCanEditDescription;
			using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditDescription") )
			{
				bCanEditDescription = DataProvider.CanEditDescription;
			}

            // Matches OnLoad's test, so the callback control is registered only when it was
            // created.
            if (bCanEditTitle || bCanEditDescription)
            {
                ScriptManager.ClientObjects.AddControl("updateCallback", updateCallback, ScriptManager.ClientObject.ServerControlType.ClientObject);
            }

            // Edit mode tells the client it is editing, with a sticky flag for each field the
            // provider lets the user edit.
            if (EnableEditMode)
            {
                ScriptManager.ClientObjects.ModifyClientObject("editing", "true");

                if (bCanEditTitle)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("titleEditSticky", "true");
                }
                if (bCanEditDescription)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("descEditSticky", "true");
                }
            }

            // The base begin tag is written after all registrations.
            base.RenderBeginTag(writer);
			}
        }

        /// <summary>
        /// Handles client callbacks. Parameters[0] picks the action, and for "title" and
        /// "description" Parameters[1] carries the new text. The reply is a script block that the
        /// client runs. An unknown action gets an empty script block.
        /// </summary>
        private void updateCallback_Callback(object sender, CallBackEventArgs e)
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine("<script type='text/javascript'>");

            switch (e.Parameters[0])
            {
                case "title":
					bool bCanEditTitle;
					using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditTitle") )
					{
						bCanEditTitle = DataProvider.CanEditTitle;
					}
					// The server checks permission again, so a request the provider forbids is not
					// applied. The client is told to restore its saved text instead.
					if (bCanEditTitle)
                    {
						using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "UpdateTitle") )
						{
							DataProvider.UpdateTitle(e.Parameters[1]);
						}
                        // On success the client finishes the change through completeTitleChange.
                        output.AppendLine(ClientID + ".completeTitleChange()");
                    }
                    else
                    {
                        output.AppendLine(ClientID + ".newTitle = null;");
                        output.AppendLine(ClientID + ".titleElement.innerHTML = \"<span>\" + " + ClientID + ".strBackup; + \"</span>\"");
                        output.AppendLine(ClientID + ".titleInputElement.value = " + ClientID + ".strBackup;");
                    }
                    break;

                case "description":
					bool bCanEditDescription;
					using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "CanEditDescription") )
					{
						bCanEditDescription = DataProvider.CanEditDescription;
					}
					// Same permission check and reply pattern as the title, using the description
					// client functions.
					if (bCanEditDescription)
                    {
						using ( CodeProfiler profile = CodeProfiler.StartProfiling(this.GetType().FullName, "UpdateDescription") )
						{
							DataProvider.UpdateDescription(e.Parameters[1]);
						}
                        output.AppendLine(ClientID + ".completeDescriptionChange()");
                    }
                    else
                    {
                        output.AppendLine(ClientID + ".newDescription = null;");
                        output.AppendLine(ClientID + ".descriptionElement.innerHTML = \"<span>\" + " + ClientID + ".strBackup; + \"</span>\"");
                        output.AppendLine(ClientID + ".descriptionInputElement.value = " + ClientID + ".strBackup;");
                    }
                    break;
                    
                case "reload":
                    // Provider values are escaped because they are placed inside double-quoted
                    // script strings in the reply.
                    output.AppendLine(ClientID + ".setDescription(\"" + EscapeJavaScriptString(DataProvider.Description) + "\");");
                    output.AppendLine(ClientID + ".setIconUrl(\"" + EscapeJavaScriptString(DataProvider.IconUrl) + "\");");
                    output.AppendLine(ClientID + ".setTitle(\"" + EscapeJavaScriptString(DataProvider.Title) + "\");");

                    break;
            }

            output.AppendLine("</script>");

            e.Output.Write(output.ToString());
        }        

        /// <summary>
        /// Turns a value into text safe inside a double-quoted script string within a script
        /// element; null becomes an empty string.
        /// </summary>
        private static string EscapeJavaScriptString(string value)
        {
            if (value == null)
            {
                return String.Empty;
            }
            // Backslashes are doubled first so those added later are not doubled again. "</"
            // becomes "<\/" so the text cannot close the script element. Example: He said "hi"</b>
            // becomes He said \"hi\"<\/b>.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("</", "<\\/");
        }

        /// <summary>
        /// Item is the default, the enum's first value. ConfigItem switches to the "Config" CSS
        /// classes, 30px icon sizes and the separator line.
        /// </summary>
        public enum Modes
        {
            Item,
            ConfigItem
        }
    }
}
