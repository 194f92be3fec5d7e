using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using ComponentArt.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using Menu = ComponentArt.Web.UI.Menu;
using MenuItem = ComponentArt.Web.UI.MenuItem;

/*! \addtogroup ToolbarControl
 *  \{
 */

namespace Brareza.WebControls
{
    /// <summary>
    /// Toolbar button that wraps one ComponentArt MenuItem; almost every property reads from or
    /// writes to that item or its looks.
    /// </summary>
    [DefaultEvent("Click"),
    Designer(typeof(ToolbarButtonControlDesigner)),
    ToolboxData("<{0}:ToolbarButtonControl runat=server></{0}:ToolbarButtonControl>"),
    Guid("DC6DD5FD-976F-43ec-A115-E4BF6A239BF4"),
     ToolboxBitmap(typeof(ToolbarButtonControl), "ToolbarControl.ToolbarButtonControl.bmp")]
    [ToolboxItem(true)]
    [RenderCssAndJSFiles(false, false)]
    public class ToolbarButtonControl : Brareza.WebControls.BrarezaCompositeControl
    {
        #region Constructor



        /// <summary>
        /// Constructor
        /// </summary>
        public ToolbarButtonControl()
        {

        }
        #endregion

        #region Variables

        /// <summary>
        /// CA Menu Item
        /// </summary>
        internal MenuItem CAMenuItem = new MenuItem();


        /// <summary>
        /// Name of the client function without its argument list, kept by the ClientSideOnClick
        /// setter.
        /// </summary>
        private string _ClientSideOnClick;
        #endregion

        #region Public Properties

        /// <summary>
        /// Get/set the text of this button
        /// </summary>
        [DefaultValue(""), Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the text to be displayed for this ToolbarButtonControl"),
        Bindable(true)]
        public string Text
        {
            get
            {
                // Each accessor calls EnsureChildControls first so that CreateChildControls has
                // applied the default looks before a property is read or changed.
                EnsureChildControls();
                return CAMenuItem.Text;
            }
            set
            {
                EnsureChildControls();
                CAMenuItem.Text = value;
            }
        }

        /// <summary>
        /// Determines if this button has a postback event (default true)
        /// </summary>
        [DefaultValue(true),
        Category("Behavior"),
        Description("Gets or sets a value which indicates whether the button should cause a postback when clicked")]
        public bool EnablePostBack
        {
            get
            {
                EnsureChildControls();
                return CAMenuItem.AutoPostBackOnSelect;
            }
            set
            {
                EnsureChildControls();
                CAMenuItem.AutoPostBackOnSelect = value;
            }
        }




        /// <summary>
        /// Get/Set the javascript on the client to execute when the button is clicked.
        /// </summary>
        [Bindable(true),
        DefaultValue(""),
        Localizable(true),
        Category("Behavior"),
        Description("Gets or sets the name of a client-side javascript method to execute when the ToolbarButtonControl is clicked.")]
        public string ClientSideOnClick
        {
            get
            {
                EnsureChildControls();
                return CAMenuItem.ClientSideCommand;
            }
            set
            {
                EnsureChildControls();

                //
                // If no arguments are given, the button's Value is passed
                // to the method as its argument.
                //
                string strArgs = string.Empty;

                // The text is split at the first "(". Example: "doIt(5)" becomes name "doIt" with
                // args "(5)"; a plain "doIt" gets ("Value") added.
                int stopAt = value.IndexOf("(");
                if (stopAt != -1)
                {
                    _ClientSideOnClick = value.Substring(0, stopAt);
                    strArgs = value.Substring(stopAt, value.Length - stopAt);
                }
                else
                {
                    _ClientSideOnClick = value;
                }

                if (strArgs != string.Empty)
                {
                    CAMenuItem.ClientSideCommand = _ClientSideOnClick + strArgs;
                }
                else
                {
                    // Value is read when this setter runs, and the Value setter rebuilds the
                    // command later; Value is also not escaped inside the quotes.
                    CAMenuItem.ClientSideCommand = _ClientSideOnClick + "(\"" + Value + "\")";
                }
            }
        }


        /// <summary>
        /// Get/Set the icon of this button
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of the icon to use for the button")]
        public string IconUrl
        {
            get
            {
                EnsureChildControls();
                // IconUrl and LeftIconUrl both set the same left icon, so whichever is set last
                // takes effect.
                return Look.LeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                Look.LeftIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the icon of this button on hover
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of the icon to use for the button when it is hovered.")]
        public string IconHoverUrl
        {
            get
            {
                EnsureChildControls();
                return Look.HoverImageUrl;
            }
            set
            {
                EnsureChildControls();
                Look.HoverImageUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the icon in the left side
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of an image to use at the left of the button.")]
        public string LeftIconUrl
        {
            get
            {
                EnsureChildControls();
                return Look.LeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                Look.LeftIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the icon in the right side
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of an image to use at the right of the button.")]
        public string RightIconUrl
        {
            get
            {
                EnsureChildControls();
                return Look.RightIconUrl;
            }
            set
            {
                EnsureChildControls();
                Look.RightIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the icon in the right side on hover
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of an image to use at the right of the button when it is hovered.")]
        public string RightIconHoverUrl
        {
            get
            {
                EnsureChildControls();
                return Look.HoverRightIconUrl;
            }
            set
            {
                EnsureChildControls();
                Look.HoverRightIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the CSS class of this button
        /// </summary>
        [Bindable(true),
        Localizable(true),
        DefaultValue("ToolbarButton"),
        Category("Appearance"),
        Description("Gets or sets the name of a CSS class to use for the button.")]
        public override string CssClass
        {
            get
            {
                EnsureChildControls();
                return Look.CssClass;
            }
            set
            {
                EnsureChildControls();
                Look.CssClass = value;
            }
        }

        /// <summary>
        /// Get/Set the CSS class of this button on hover
        /// </summary>
        [Bindable(true),
        Localizable(true),
        DefaultValue("ToolbarButtonHover"),
        Category("Appearance"),
        Description("Gets or sets the name of a CSS class to use for the button when it is hovered.")]
        public string CssClassHover
        {
            get
            {
                EnsureChildControls();
                return Look.HoverCssClass;
            }
            set
            {
                EnsureChildControls();
                Look.HoverCssClass = value;
            }
        }

        /// <summary>
        /// Get/Set a value indicating whether the button should be enabled
        /// </summary>
        [Bindable(true),
        Localizable(true),
        DefaultValue(true),
        Category("Behavior"),
        Description("Gets or sets a value indicating whether the button should be enabled (true) or disabled (false).")]
        public bool Enabled
        {
            get
            {
                EnsureChildControls();
                return CAMenuItem.Enabled;
            }
            set
            {
                EnsureChildControls();
                CAMenuItem.Enabled = value;
            }
        }

        /// <summary>
        /// Get/Set the value for this button - an identifier to be passed to the click event handler
        /// </summary>
        [Bindable(true),
        Localizable(true),
        DefaultValue(true),
        Category("Behavior"),
        Description("Gets or sets the value for this button.  This value will be passed to event handlers when the button is clicked.")]
        public string Value
        {
            get
            {
                EnsureChildControls();
                return CAMenuItem.Value;
            }
            set
            {
                EnsureChildControls();
                if (_ClientSideOnClick != null &&
                    CAMenuItem.ClientSideCommand == _ClientSideOnClick + "(\"" + CAMenuItem.Value + "\")")
                {
                    CAMenuItem.ClientSideCommand = _ClientSideOnClick + "(\"" + value + "\")";
                }
                CAMenuItem.Value = value;
            }
        }

        /// <summary>
        /// Get/Set the left icon on hover
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of an image to use at the left of the button when it is hovered.")]
        public string LeftIconHoverUrl
        {
            get
            {
                EnsureChildControls();
                return Look.HoverLeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                Look.HoverLeftIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the css class when the button is disabled
        /// </summary>
        [Bindable(true),
        Localizable(true),
        DefaultValue("DisabledToolbarButton"),
        Category("Appearance"),
        Description("Gets or sets the name of a CSS class to use for this button when it is disabled.")]
        public string CssClassButtonDisable
        {
            get
            {
                EnsureChildControls();
                return DefaultDisabledLook.CssClass;
            }
            set
            {
                EnsureChildControls();
                DefaultDisabledLook.CssClass = value;
            }
        }

        /// <summary>
        /// Get/Set the left icon when the button is disabled
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of an icon to use for the button when the button is disabled.")]
        public string DisabledIconUrl
        {
            get
            {
                EnsureChildControls();
                // DisabledIconUrl and DisabledLeftIconUrl share the same disabled left icon.
                return DefaultDisabledLook.LeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                DefaultDisabledLook.LeftIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the left icon when the button is disabled
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of an image to use for display at the left of the button when the button is disabled.")]
        public string DisabledLeftIconUrl
        {
            get
            {
                EnsureChildControls();
                return DefaultDisabledLook.LeftIconUrl;
            }
            set
            {
                EnsureChildControls();
                DefaultDisabledLook.LeftIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the right icon on disabled
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the Url path of an image to use for display at the right of the button when the button is disabled.")]
        public string DisabledRightIconUrl
        {
            get
            {
                EnsureChildControls();
                return DefaultDisabledLook.RightIconUrl;
            }
            set
            {
                EnsureChildControls();
                DefaultDisabledLook.RightIconUrl = value;
            }
        }

        /// <summary>
        /// Get/Set the left padding so the text would look better
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the amount of padding to include to the left of the button text.")]
        public Unit LeftPadding
        {
            get
            {
                EnsureChildControls();
                return Look.LabelPaddingLeft;
            }
            set
            {
                EnsureChildControls();
                Look.LabelPaddingLeft = value;
            }
        }

        /// <summary>
        /// Get/Set the tooltip of this button
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets the text to be used when displaying a tooltip for the button.")]
        public override string ToolTip
        {
            get
            {
                EnsureChildControls();
                return CAMenuItem.ToolTip;
            }
            set
            {
                EnsureChildControls();
                CAMenuItem.ToolTip = value;
            }
        }

        /// <summary>
        /// Gets/Sets whether this control is visible
        /// </summary>
        [Bindable(true),
        Localizable(true),
        Category("Appearance"),
        Description("Gets or sets a value that indicates whether the button should be rendered to the page.")]
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                // Hiding also hides the inner menu item; setting Visible back to true does not
                // show the item again.
                if (value == false)
                {
                    CAMenuItem.Visible = false;
                }

                base.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets submenu buttons
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), Obsolete("Use ToolbarButtons property instead")]
        public ControlCollection SubMenuButtons
        {
            get
            {
                // Same collection as ToolbarButtons.
                return ToolbarButtons;
            }
        }

        /// <summary>
        /// Get the sub menu buttons for this button control
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Bindable(BindableSupport.Yes), NotifyParentProperty(true), Category("Behavior"), PersistenceMode(PersistenceMode.InnerDefaultProperty), Description("Gets access to a collection of sub-menu buttons to include with this button.")]
        public ControlCollection ToolbarButtons
        {
            get
            {
                // Sub-buttons live in this control's own Controls collection, which also holds
                // CAMenuItem after CreateChildControls.
                return Controls;
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Get/set the itemlook for the inner-ToolbarButtonControl
        /// </summary>
        internal ItemLook Look
        {
            get
            {
                EnsureChildControls();
                return CAMenuItem.Look;
            }

            set
            {
                EnsureChildControls();
                CAMenuItem.Look = value;
            }
        }

        /// <summary>
        /// Get/set the disabled itemlook for the inner-ToolbarButtonControl
        /// </summary>
        internal ItemLook DefaultDisabledLook
        {
            get
            {
                EnsureChildControls();
                return CAMenuItem.DisabledLook;
            }

            set
            {
                EnsureChildControls();
                CAMenuItem.DisabledLook = value;
            }
        }
        #endregion

        #region Override methods

        /// <summary>
        /// Create a button with toolbar-specific style sheets 
        /// </summary>
        protected override void CreateChildControls()
        {
            // Default label padding for text buttons; OnPreRender sets it to zero when there is no
            // text.
            Look.LabelPaddingRight = Unit.Pixel(5);
            Look.LabelPaddingLeft = Unit.Pixel(3);

            DefaultDisabledLook.CssClass = "DisabledToolbarButton";
            DefaultDisabledLook.HoverCssClass = "DisabledToolbarButton";
            DefaultDisabledLook.LabelPaddingRight = Unit.Pixel(5);
            DefaultDisabledLook.LabelPaddingLeft = Unit.Pixel(3);

            // The menu item is added as a child here; RenderBeginTag moves it into a Menu when the
            // button stands alone.
            Controls.Add(CAMenuItem);
            base.CreateChildControls();
        }

        /// <summary>
        /// Default the instance to have layout out css classes.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Check if we should use the "DefaultCss"
            if (Look.CssClass == null)
            {
                // A missing UserAgent is treated as empty, so only IE 6 gets the "IE6" CSS class
                // names.
                string strUA = (this.Page.Request.UserAgent ?? string.Empty).ToLower();

                string isIE6Ext = strUA.IndexOf("msie 6.0") == -1 ? string.Empty : "IE6";

                Look.CssClass = "ToolbarButton" + isIE6Ext;

                // Separators get no hover style
                if (!(this is ToolbarSeparatorControl))
                    Look.HoverCssClass = "ToolbarButtonHover" + isIE6Ext;
            }

            // Defaults are applied before base.OnInit, and only when no CSS class has been set
            // yet.
            base.OnInit(e);
        }

        /// <summary>
        /// This cleans up the icon-only buttons (especially nifty for separators). It removes the padding
        /// when there is no text available.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // Buttons with only an icon, such as separators, lose all label padding.
            if (Text == null || Text == string.Empty)
            {
                Look.LabelPaddingLeft = Unit.Pixel(0);
                Look.LabelPaddingRight = Unit.Pixel(0);

                DefaultDisabledLook.LabelPaddingRight = Unit.Pixel(0);
                DefaultDisabledLook.LabelPaddingLeft = Unit.Pixel(0);
            }

            base.OnPreRender (e);
        }

        /// <summary>
        /// Set scriptmanager properties
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // If we are a subcontrol then we don't need to do any major
            // javascript rendering.
            if (Parent is ToolbarControl ||
                Parent is ToolbarButtonControl)
            {
                // Inside a toolbar or a parent button, the parent draws this item, so this tag
                // writes no scripts and is hidden.
                EnableScriptManager = false;

                Style.Add(HtmlTextWriterStyle.Display, "none");
            }
            else
            {
                // A standalone button builds its own one-item Menu so that it can render and
                // expand its sub-buttons.
                EnableScriptManager = true;

                //
                // We must be the only item in the toolbar
                //
                Menu TheMenu = new Menu();

                // A fixed ID; two standalone buttons share the same ID only if they are inside the
                // same naming container.
                TheMenu.ID = "selfMenu";

                TheMenu.ExpandOnClick = true;
                TheMenu.DefaultGroupItemSpacing = Unit.Pixel(0);
                TheMenu.DefaultGroupCssClass = "MenuGroup";
                TheMenu.CssClass = "TopGroup";
                TheMenu.DefaultItemLook.CssClass = "MenuItem";
                TheMenu.DefaultItemLook.HoverCssClass = "MenuItemHover";
                TheMenu.DefaultItemLook.ExpandedCssClass = "MenuItemHover";
                TheMenu.DefaultItemLook.LeftIconWidth = Unit.Pixel(20);
                TheMenu.DefaultItemLook.LeftIconHeight = Unit.Pixel(18);
                TheMenu.DefaultItemLook.LabelPaddingLeft = Unit.Pixel(10);
                TheMenu.DefaultItemLook.LabelPaddingRight = Unit.Pixel(10);
                TheMenu.DefaultItemLook.LabelPaddingTop = Unit.Pixel(3);

                //
                // Client Template for menu item with CA's enhancements for
                // a11y
                //
                ClientTemplate template = new ClientTemplate();

                // This ID must match the ClientTemplateId given to the item below.
                template.ID = "TabStopItem";

                string tabStopSpan = "<span ";

                tabStopSpan += "id='##Parent.ClientControlId##_##DataItem.StorageIndex##_anchor' ";
                tabStopSpan += "onfocus='return awc_Menu_AnchorFocus(this, event);' ";
                tabStopSpan += "onblur='return awc_Menu_AnchorBlur(this, event);' ";
                // Keyboard activation is blocked while the item shows the disabled class; the
                // chain of parentNode calls depends on the markup ComponentArt produces for the
                // item.
                tabStopSpan += "onkeypress='if(this.parentNode.parentNode.parentNode.parentNode.parentNode.className != \"DisabledToolbarButton\") return awc_Menu_AnchorKeyDown(this, event, ##Parent.ClientControlId##, ##DataItem.StorageIndex##);' ";
                tabStopSpan += "tabindex='0' ";

                tabStopSpan += ">##DataItem.get_text()##";

                tabStopSpan += "</span>";

                LiteralControl templateContent = new LiteralControl(tabStopSpan);

                template.Controls.Add(templateContent);

                TheMenu.ClientTemplates.Add(template);
                //
                // Now, copy our settings into the Menu
                //
                TheMenu.Items.Clear();

                // Done here because "this" can't be used in the field initializer of CAMenuItem.
                Controls.Remove(CAMenuItem);
                // The item has to leave this control's Controls before it joins the Menu, because
                // a control can have only one parent.
                TheMenu.Items.Add(CAMenuItem);

                CAMenuItem.ClientTemplateId = "TabStopItem";

                if (ToolbarButtons.Count > 0)
                {
                    // Sub-buttons become child menu items under the single top item.
                    ToolbarControl.AddMenuItems(ToolbarButtons, CAMenuItem);
                }

                Controls.Add(TheMenu);
                //
                // Register the CA JS
                //
                ScriptManager.ClientObjects.AddDependancy("window.Brareza_WebControls_ToolbarControl");

                // The menu is registered as a client object and is read on the client as
                // #thisObj.menu.
                ScriptManager.ClientObjects.AddControl("menu", TheMenu,
                    ScriptManager.ClientObject.ServerControlType.ClientObject);

                //
                // We need to pass the first menu item to
                // our control eventually.
                //
                ScriptManager.ClientObjects.ExecuteScript(
                    "#thisObj.toolbarMenuItem = #thisObj.menu.Items(0)");

                // The ID is sent without its "_dom" suffix because this runs before the suffix is
                // added below.
                ScriptManager.ClientObjects.ExecuteScript(
                    "#thisObj.baseID = '" + ID + "'");
            }

            //
            // Strip off the _dom from the IDs of the things
            // in the dom.
            //
            ID = ID + "_dom";

            // The tag is written with the "_dom" ID so the page element does not clash with the
            // client object's ID.
            base.RenderBeginTag(writer);

            // The ID is set back right away; an ID that already holds "_dom" anywhere would be
            // changed too.
            ID = ID.Replace("_dom", "");
        }
        #endregion
    }
}

/*! \} */
