using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.ComponentModel.Design.Serialization;
using Brareza.WebControls;
using ComponentArt.Web.UI;
using Brareza;

namespace Brareza.WebControls
{
    /// <summary>
    /// Composite wrapper whose public surface mostly forwards to one inner ComponentArt menu item;
    /// that inner item is added to Controls in CreateChildControls and is what actually renders and
    /// owns the client ID.
    /// </summary>
    [
    ToolboxItem(false),
    ToolboxData("<{0}:MenuItemControl runat=server></{0}:MenuItemControl>"),
	DefaultProperty("Text"),
	RenderCssAndJSFiles(false, false),
    ]
    public class MenuItemControl : BrarezaCompositeControl, IMenuItem
    {
        public MenuItemControl()
        {
            // Script manager registration is turned off for each item, so a menu built from many
            // items does not have every item try to register one.
            EnableScriptManager = false;
        }

        #region Properties

        #region Actually delegate to the internal Menu Item

        /// <summary>
        /// This flag indicates whether or not the control should cause post backs.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets or sets a value indicating whether the menu item should cause a postback."),
        DefaultValue(true),
        ]
        public bool EnablePostBackOnClick
        {
            // EnsureChildControls runs before the inner item is touched so CreateChildControls has
            // already assigned the look IDs before this value is read or stored.
            get {
                EnsureChildControls();
                return caMenuItem.AutoPostBackOnSelect;
            }
            set {
                EnsureChildControls();
                caMenuItem.AutoPostBackOnSelect = value;
            }
        }

        /// <summary>
        /// This flag indicates whether or not to cause page validation.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets or sets a value indicating whether the control causes page validation."),
        DefaultValue(false),
        ]
        public bool CausesValidation
        {
            // Maps the three-state InheritBool to a bool: only an explicit True reads as true, so
            // both False and an inherited value read as false. Setting the property always stores
            // an explicit value, never the inherited one.
            get { return caMenuItem.CausesValidation == ComponentArt.Web.UI.InheritBool.True; }
            set { caMenuItem.CausesValidation = value ? ComponentArt.Web.UI.InheritBool.True : ComponentArt.Web.UI.InheritBool.False; }
        }

        /// <summary>
        /// Javascript to be executed when the button is clicked.
        /// <remarks>Note that without javascript being set, you need to handle the Click event server-side.</remarks>
        /// </summary>
        [
        Description("Gets or sets the name of a client-side javascript function to execute when the menu item is clicked."),
        Bindable(true),
        Category("Behavior"),
        DefaultValue(""),
        Localizable(true)
        ]
        public string ClientSideOnClick
        {
            // Kept locally rather than on the inner item because it is turned into
            // ClientSideCommand only at pre-render, once Value is final.
            get { return _ClientSideOnClick; }
            set { _ClientSideOnClick = value; }
        }
        private string _ClientSideOnClick;

        /// <summary>
        /// This string specifies the Cascading Style Sheet (CSS) class that should be used on the client when rendering the menu item.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Cascading Style Sheet (CSS) class that should be used on the client when rendering the menu item."),
        DefaultValue("")
        ]
        public string CssClass
        {
            // Unlike the hover class, this reads and writes the inner item directly without
            // EnsureChildControls.
            get { return caMenuItem.CssClass; }
            set { caMenuItem.CssClass = value; }
        }

        /// <summary>
        /// This string specifies the Cascading Style Sheet (CSS) class that should be used on the client when rendering the menu item when the item is in a hovered state.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Cascading Style Sheet (CSS) class that should be used on the client when rendering the menu item when the item is in a hovered state."),
        DefaultValue(""),
        Localizable(true),
        Bindable(true)
        ]
        public string CssClassHover
        {
            get {
                EnsureChildControls();
                return caMenuItem.Look.HoverCssClass; 
            }
            set {
                EnsureChildControls();
                caMenuItem.Look.HoverCssClass = value;
            }
        }

        /// <summary>
        /// Indicates the hierarchical depth (from 1) of this menu item within its parent menu items.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets a value indicating the menu item depth within the menu structure."),
        DefaultValue("")
        ]
        public int Depth
        {
            // Read-only and taken from the inner item, so it reflects where that item sits in the
            // ComponentArt menu tree, not this control's position in the page.
            get { return caMenuItem.Depth; }
        }

        [
        Category("Behavior"),
        Description("Gets or sets a value indicating whether the control is enabled."),
        DefaultValue("true")
        ]
        public bool Enabled
        {
            get { return caMenuItem.Enabled; }
            set { caMenuItem.Enabled = value; }
        }

        [
        Category("Appearance"),
        Description("Gets or sets a value indicating whether themes apply to this control. "),
        DefaultValue("")
        ]
        public bool EnableTheming
        {
            get { return caMenuItem.EnableTheming; }
            set { caMenuItem.EnableTheming = value; }
        }

        [
        Category("Behavior"),
        DefaultValue(""),
        Description("Gets or sets a value indicating whether the server control persists its view state, and the view state of any child controls it contains, to the requesting client.")
        ]
        public bool EnableViewState
        {
            get { return caMenuItem.EnableViewState; }
            set { caMenuItem.EnableViewState = value; }
        }

        /// <summary>
        /// Indicates whether or not the selected menu item is one of this node's descendants.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets a value indicating whether the selected menu item is one of this node's descendants."),
        DefaultValue("false")
        ]
        public bool ChildSelected
        {
            get { return caMenuItem.IsChildSelected; }
        }

        /// <summary>
        /// Indicates whether or not this menu item is the currently selected menu item.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets a value indicating whether this menu item is the currently selected menu item."),
        DefaultValue("false")
        ]
        public bool Selected
        {
            get { return caMenuItem.IsSelected; }
        }

        /// <summary>
        /// Gets or sets the keyboard shortcut.
        /// </summary>
        /// <value>The keyboard shortcut.</value>
        [
        Category("Behavior"),
        Description("Gets or sets a string representing the keyboard shortcut for selecting this menu item."),
        DefaultValue("")
        ]
        public string KeyboardShortcut
        {
            get { return caMenuItem.KeyboardShortcut; }
            set { caMenuItem.KeyboardShortcut = value; }
        }

        /// <summary>
        /// Gets or sets the Url to navigate to when this menu item is click.
        /// </summary>
        /// <value>The navigate URL.</value>
        [
        Category("Behavior"),
        Description("Gets or sets a string indicating a Url to navigate to when this menu item is selected."),
        DefaultValue("")
        ]
        public string NavigateUrl
        {
            // Stored in the inner item's Value, so NavigateUrl and Value are one and the same
            // field; setting either one overwrites the other.
            get { return caMenuItem.Value; }
            set { caMenuItem.Value = value; }
        }

        /// <summary>
        /// Returns a MenuItem object that is the parent item of this item
        /// </summary>
        /// <value>The parent item.</value>
        [
        Category("Behavior"),
        Description("Gets a MenuItem representing this item's parent item. "),
        DefaultValue("")
        ]
        public ComponentArt.Web.UI.MenuItem ParentItem
        {
            get { return caMenuItem.ParentItem; }
        }

        [
        Category("Appearance"),
        Description("Gets or sets the skin to apply to the control."),
        DefaultValue("")
        ]
        public string SkinID
        {
            get { return caMenuItem.SkinID; }
            set { caMenuItem.SkinID = value; }
        }

        [
        Category("Appearance"),
        Description("Gets a collection of text attributes that will be rendered as a style attribute on the outer tag of the Web server control."),
        DefaultValue("")
        ]
        public CssStyleCollection Style
        {
            get { return caMenuItem.Style; }
        }

        /// <summary>
        /// This string specifies the text to display for the menu item.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the text that should be displayed for this MenuItemControl"),
        DefaultValue(""),
        Localizable(true),
        Bindable(true)
        ]
        public string Text
        {
            get {
                EnsureChildControls();
                return caMenuItem.Text;
            }
            set {
                EnsureChildControls();
                // The first Text assigned also becomes Value, and so NavigateUrl, while Value is
                // still empty. An explicit Value set before Text is kept; a Value set after Text
                // replaces this copy.
                if (String.IsNullOrEmpty(caMenuItem.Value))
                    caMenuItem.Value = value;
                caMenuItem.Text = value;
            }
        }

        #region Text alignment

        /// <summary>
        /// This property specifies the alignment of the text within the bounds of the control.
        /// </summary>
        /// <value>The text align.</value>
        [
        Category("Behavior"),
        DefaultValue("Center"),
        Description("TGets or sets a TextAlignment value that indicates how the text for this MenuItemControl should be aligned.")
        ]
        public TextAlignment TextAlign
        {
            // Returns the last value assigned here, not the inner item's alignment; until the
            // setter runs it is the enum's default member.
            get { return _Align;  }
            set
            {
                _Align = value;
                switch (_Align)
                {
                    case TextAlignment.Left:
                        caMenuItem.TextAlign = ComponentArt.Web.UI.TextAlign.Left;
                        break;
                    case TextAlignment.Center:
                        caMenuItem.TextAlign = ComponentArt.Web.UI.TextAlign.Center;
                        break;
                    case TextAlignment.Right:
                        caMenuItem.TextAlign = ComponentArt.Web.UI.TextAlign.Right;
                        break;
                    // Any value outside Left, Center and Right is rendered centred, while the
                    // getter still returns the value that was assigned.
                    default:
                        caMenuItem.TextAlign = ComponentArt.Web.UI.TextAlign.Center;
                        break;
                }
            }
        }
        private TextAlignment _Align;

        /// <summary>
        /// This flag specifies whether or not to wrap the text of a menu item.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets or sets whether to wrap this MenuItemControl's text."),
        DefaultValue("")
        ]
        public bool TextWrap
        {
            get { return caMenuItem.TextWrap; }
            set { caMenuItem.TextWrap = value; }
        }

        #endregion

        [
        Category("Behavior"),
        Description("Gets or sets the pop-up tooltip for this menu item."),
        DefaultValue("")
        ]
        public string ToolTip
        {
            get { return caMenuItem.ToolTip; }
            set { caMenuItem.ToolTip = value; }
        }

        [
        Category("Behavior"),
        Description("Gets or sets the internal string value of this menu item."),
        DefaultValue("")
        ]
        public string Value
        {
            // Also the argument passed to a bare ClientSideOnClick function name at pre-render,
            // e.g. Value "Open" with "doMenu" becomes doMenu("Open").
            get { return caMenuItem.Value; }
            set { caMenuItem.Value = value; }
        }

        [
        Category("Appearance"),
        Description("Gets or sets whether this menu item should be displayed. "),
        DefaultValue("")
        ]
        public bool Visible
        {
            get { return caMenuItem.Visible; }
            set { caMenuItem.Visible = value; }
        }

        #region Pass-thru of icon/look properties

        /// <summary>
        /// Gets or sets an image to display as an icon to the left of the menu item text, and if no image at that URL exists then this defaults to the theme's image directory.
        /// </summary>
        [
        Category("Appearance"),
        Bindable(true),
        Description("Gets or sets the Url for an image to display as an icon for this menu item."),
        Localizable(true)
        ]
        public string IconUrl
        {
            get 
            {
                EnsureChildControls();
                return caMenuItem.Look.ImageUrl; 
            }
            set 
            {
                EnsureChildControls();
                caMenuItem.Look.ImageUrl = value; 
            }
        }

        /// <summary>
        /// Gets or sets the icon hover URL.
        /// </summary>
        /// <value>The icon hover URL.</value>
        [
        Category("Appearance"),
        Bindable(true),
        Description("Gets or sets the Url for an image to display as an icon for this menu item when it is hovered."),
        Localizable(true)
        ]
        public string IconHoverUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.Look.HoverImageUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.Look.HoverImageUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets an image to display as an icon to the left of the menu item text, and if no image at that URL exists then this defaults to the theme's image directory.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Url for an image to use to display to the left of this menu item."),
        Bindable(true),
        Localizable(true)
        ]
        public string LeftIconUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.Look.LeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.Look.LeftIconUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the left icon hover URL.
        /// </summary>
        /// <value>The left icon hover URL.</value>
        [
        Category("Appearance"),
        Description("Gets or sets the Url for an image to use to display to the left of this menu item when the item is hovered."),
        Bindable(true),
        Localizable(true)
        ]
        public string LeftIconHoverUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.Look.HoverLeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.Look.HoverLeftIconUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets an image to display as an icon to the right of the menu item text, and if no image at that URL exists then this defaults to the theme's image directory.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Url for an image to use to display to the right of this menu item."),
        Bindable(true),
        Localizable(true)
        ]
        public string RightIconUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.Look.RightIconUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.Look.RightIconUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the right icon hover URL.
        /// </summary>
        /// <value>The right icon hover URL.</value>
        [
        Category("Appearance"),
        Description("Gets or sets the Url for an image to use to display to the left of this menu item when the item is hovered."),
        Bindable(true),
        Localizable(true)
        ]
        public string RightIconHoverUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.Look.HoverRightIconUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.Look.HoverRightIconUrl = value;
            }
        }

        #region Disabled rendering looks

        /// <summary>
        /// Gets or sets the CSS class for disabled looks.
        /// </summary>
        /// <value>The CSS class disabled.</value>
        [
        Category("Appearance"),
        Description("Gets or sets the Cascading Style Sheet (CSS) class to use when the button is disabled."),
        Bindable(true),
        Localizable(true),
        DefaultValue("")
        ]
        public string CssClassDisabled
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.DisabledLook.CssClass;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.DisabledLook.CssClass = value;
            }
        }

        /// <summary>
        /// Gets or sets the Url for an image to use to display as an icon for this menu item when it is disabled.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Url for an image to use to display as an icon for this menu item when it is disabled."),
        Bindable(true),
        Localizable(true)
        ]
        public string IconDisabledUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.DisabledLook.ImageUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.DisabledLook.ImageUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the Url for an image to use to display as an icon for this menu item when it is disabled.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Url for an image to use to display as an icon to the left of this menu item when it is disabled."),
        Bindable(true),
        Localizable(true)
        ]
        public string LeftIconDisabledUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.DisabledLook.LeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.DisabledLook.LeftIconUrl = value;
            }
        }

        /// <summary>
        /// Gets or sets the Url for an image to use to display as an icon for this menu item when it is disabled.
        /// </summary>
        [
        Category("Appearance"),
        Description("Gets or sets the Url for an image to use to display as an icon to the right of this menu item when it is disabled."),
        Bindable(true),
        Localizable(true)
        ]
        public string RightIconDisabledUrl
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.DisabledLook.RightIconUrl;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.DisabledLook.RightIconUrl = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the padding on the left.
        /// </summary>
        /// <value>The left padding.</value>
        [
        Category("Appearance"),
        Description("Gets or sets the amount of padding on the left of the menu item text."),
        Bindable(true),
        Localizable(true)
        ]
        public Unit LeftPadding
        {
            get
            {
                EnsureChildControls();
                return caMenuItem.Look.LabelPaddingLeft;
            }
            set
            {
                EnsureChildControls();
                caMenuItem.Look.LabelPaddingLeft = value;
            }
        }

        /// <summary>
        /// Gets or sets the look id.
        /// </summary>
        /// <value>The look ID.</value>
        [
        Category("Appearance"),
        Bindable(true),
        Description("Gets or sets the id of the pre-defined look to use for this item. Use 'DefaultItemLook' for most menu items, or 'BreakItemLook' for a separator in the menu.")
        ]
        public string LookID
        {
            get { return caMenuItem.LookId; }
            set { caMenuItem.LookId = value; }
        }

        #endregion

        /// <summary>
        /// This is the inner menu item.
        /// </summary>
        internal ComponentArt.Web.UI.MenuItem caMenuItem = new ComponentArt.Web.UI.MenuItem();

        /// <summary>
        /// Gets the ClientID of the inner menu item.
        /// </summary>
        /// <value></value>
        /// <returns>The ClientID of the inner menu item.</returns>
        		[
        Category("Appearance"),
        Bindable(true),
        Description("Gets the ClientID of the MenuItemControl's item")
        ]
        public override string ClientID
        {
            // Reports the inner item's client ID, not the wrapper's, so client script that looks
            // up this control by ClientID gets the menu item.
            get
            {
                return caMenuItem.ClientID;
            }
        }

        /// <summary>
        /// Gets the collection of secondary menu items.
        /// </summary>
        private MenuItemControlCollection _MenuItems = new MenuItemControlCollection();

        /// <summary>
        /// Gets the collection of secondary menu items.
        /// </summary>
        [
        Category("Behavior"),
        Description("Gets access to a collection of sub-menu items for this MenuItemControl."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        PersistenceMode(PersistenceMode.InnerDefaultProperty),
        Bindable(true),
        NotifyParentProperty(true)
        ]
        public MenuItemControlCollection MenuItems
        {
            get
            {
                // EnsureChildControls runs before the collection is handed out so the inner item
                // is in place whenever sub-items are added.
                EnsureChildControls();
                return _MenuItems;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// We really can't do much in the way of OnInit for MenuItemControls as the MenuItems property
        /// can be populated after the OnInit statement.  We do call EnsureChildControls.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Child controls are built before base initialisation so the inner item exists and
            // carries its look IDs before any later lifecycle step reads it.
            EnsureChildControls();
            base.OnInit(e);
        }

        #region Handle child control creation
        protected override void CreateChildControls()
        {
            // Generics for all controls
            if (caMenuItem.LookId != "BreakItemLook")
            {
                // Any look ID other than the break look is replaced here, so a custom LookID
                // survives only if it is assigned after child controls are created. A separator
                // keeps its look and gets no disabled look ID.
                caMenuItem.LookId = "DefaultItemLook";
                caMenuItem.DisabledLookId = "DisabledItemLook";
            }

            // Add the inner menu control and call the inherited method
            Controls.Add(caMenuItem);
            // The inner item must be in Controls before the base call so it takes part in the
            // lifecycle and renders inside this wrapper.
            base.CreateChildControls();
        }

        /// <summary>
        /// Handle the pre-render for inner tables, etc
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Runs at pre-render so the command uses the final Value. When ClientSideOnClick is
            // empty or null, no command is set and clicks rely on server-side handling.
            if (!String.IsNullOrEmpty(_ClientSideOnClick))
            {
                // A name with no "(" is treated as a function name and called with Value in double
                // quotes; anything containing "(" is passed through unchanged as a full script
                // expression.
                int n = _ClientSideOnClick.IndexOf("(");
                if (n == -1)
                {
                    caMenuItem.ClientSideCommand = _ClientSideOnClick + "(\"" + HttpUtility.JavaScriptStringEncode(Value) + "\")";
                }
                else
                {
                    caMenuItem.ClientSideCommand = _ClientSideOnClick;
                }
            }

            // Now call the inherited method
            base.OnPreRender(e);
        }
        #endregion

        #region Overridden methods
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // The wrapper's own outer tag is hidden so only the inner menu item is visible.
            base.Style.Add(HtmlTextWriterStyle.Display, "none");
            // The ID is suffixed only while the begin tag is written, so the wrapper tag's id
            // differs from the inner item's. Every "_dom" is then removed from the ID, including
            // any the ID already held, which would change it.
            ID = ID + "_dom";
            base.RenderBeginTag(writer);
            ID = ID.Replace("_dom", "");
        }
        #endregion
    }
}
