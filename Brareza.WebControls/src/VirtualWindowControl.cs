/*
 * Renders a floating window as a server control: an outer div holding a title bar, ten resize and
 * border strips, a content div and a messaging control, with the window's behaviour driven by a
 * client script object. OnInit puts the chrome and content div into the control tree. OnLoad
 * styles them from the properties and may place a content callback or an iframe in the content
 * div, and OnPreRender drops the parts that are switched off. RenderBeginTag then hands settings,
 * element references and event handlers to the client through ScriptManager. Content reaches the
 * content div through the Controls property, AddControl, parsed markup, or LoadContents handlers
 * run during a content callback. Properties must be set before OnLoad to affect styling and before
 * rendering to reach the client.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Web.UI.HtmlControls;
using ComponentArt.Web.UI;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.WebControls
{
	/// <summary>
	/// The outer element is a div, set by TagKey. ParseChildren(false) makes markup nested in the
	/// tag parse as child controls rather than as properties, and AddParsedSubObject sends each of
	/// them into the content div.
	/// </summary>
	[Guid("43a4f373-b96f-46b2-a007-a61bad8608d0")]
	[ParseChildren(false)]
	[ToolboxBitmap(typeof(VirtualWindowControl), "VirtualWindowControl.VirtualWindowControl.bmp")]
	[DefaultProperty("Title"),
	ToolboxData("<{0}:VirtualWindowControl runat=server></{0}:VirtualWindowControl>"),
    ControlBuilderAttribute(typeof(Brareza.WebControls.BrarezaCompositeControlBuilder)),
    RenderCssAndJSFiles(true, true),
    Designer(typeof(Brareza.WebControls.VirtualWindowControlDesigner))
	]
	public class VirtualWindowControl : BrarezaCompositeControl
	{
		/// <summary>
		/// Strings are read from resources keyed by this class's own type.
		/// </summary>
		private ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

        /// <summary>
        /// The flag is set at construction, before OnLoad and RenderBeginTag, which both register
        /// client objects and events through this.ScriptManager.
        /// </summary>
        public VirtualWindowControl()
        : base()
        {
            this.EnableScriptManager = true;
        }

		#region HelpDataProvider
		
		/// <summary>
		/// The four help properties pass straight through to the embedded helpButton and keep no
		/// state of their own. They can be set at any time, because helpButton exists from the
		/// field initializer. They only matter when ShowHelpButton and EnableTitlebar are both
		/// true, since only then is the button put into the title bar.
		/// </summary>
		public IHelpProvider HelpButtonDataProvider
		{
			get { return helpButton.DataProvider; }
			set { helpButton.DataProvider = value; }
		}

		public string HelpProductID
		{
			get { return helpButton.ProductID; }
			set { helpButton.ProductID = value; }
		}

		public string HelpPageID
		{
			get { return helpButton.PageID; }
			set { helpButton.PageID = value; }
		}

		public string HelpContext
		{
			get { return helpButton.Context; }
			set { helpButton.Context = value; }
		}

		#endregion

        #region Controls property

        /// <summary>
        /// This hides the inherited Controls, so callers and parsed markup see the content div's
        /// children. The window chrome (title bar, resizers, messaging control) is added through
        /// base.Controls so that it stays out of this collection.
        /// </summary>
        public ControlCollection Controls
        {
            // No EnsureChildControls call is needed, because contentDiv is created by its field
            // initializer. Before OnInit the collection exists but is not yet attached to the
            // control tree.
            get { return contentDiv.Controls; }
        }

        #endregion

		#region "Events"
		/// <summary>
		/// Backing delegate for LoadContents. It is null while nobody is subscribed, which
		/// contentCallback_Callback checks before raising it.
		/// </summary>
		private VirtualWindowControlEventHandler _LoadContents;

        /// <summary>
        /// This event is raised only from contentCallback_Callback, so only during a content
        /// callback. That callback exists when EnableAjaxLoading is true and ContentUrl is null.
        /// Handlers must add their controls to Controls while the event runs for them to be sent
        /// back in the reply.
        /// </summary>
        [System.ComponentModel.Description("The event that gets fired when the virtual window content is loaded")]
        public event VirtualWindowControlEventHandler LoadContents
		{
			// Add and remove are synchronized so concurrent subscriptions do not lose a handler
			// while combining delegates.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				// Delegate.Combine with a null current value returns just the new handler.
				// Delegate.Remove returns null once the last handler is gone, which puts the field
				// back to the unsubscribed state.
				_LoadContents = (Brareza.WebControls.VirtualWindowControlEventHandler)System.Delegate.Combine(_LoadContents, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				_LoadContents = (Brareza.WebControls.VirtualWindowControlEventHandler)System.Delegate.Remove(_LoadContents, value);
			}
		}
		#endregion

		#region public properties
		/// <summary>
		/// Only RenderBeginTag reads this. True makes the client call setDirty, and false emits
		/// nothing, so the client keeps whatever dirty state its script starts with.
		/// </summary>
		private bool _dirty;
        [Description("Gets/Sets the dirty state of the virtual window."), Category("Brareza"), Bindable(true), DefaultValue(false), Localizable(false)]
		public bool Dirty
		{
			get { return _dirty; }
			set { _dirty = value; }
		}
		
		/// <summary>
		/// The server does no on-screen check itself. RenderBeginTag sends the value as
		/// enableOnScreenCheck, written as lowercase 'true' or 'false' for the script.
		/// </summary>
		private bool _onScreenCheck = true;
        [Description("Gets/Sets whether the window will check to see if it is completely on the window when opening"), DefaultValue(true), Localizable(false), Category("Brareza"), Bindable(true)]
		public bool EnableOnScreenCheck
		{
			get { return _onScreenCheck; }
			set { _onScreenCheck = value; }
		}
		
		/// <summary>
		/// This and EnableAnimateResize have no effect on the server. RenderBeginTag sends them as
		/// resizeOnChildClose and animateResize in lowercase 'true'/'false' form.
		/// </summary>
		private bool _EnableResizeOnChildClose;
		[Description("Gets/Sets whether to resize a virtual window control if a child virtual window control that has caused it to expand is closing.")]
        [DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableResizeOnChildClose
		{
			get { return _EnableResizeOnChildClose; }
			set { _EnableResizeOnChildClose = value; }
		}

		private bool _EnableAnimateResize;
		[Description("Gets/Sets whether to animate the resizing of the window if a child virtual window control that has caused it to expand is closing."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableAnimateResize
		{
			get { return _EnableAnimateResize; }
			set { _EnableAnimateResize = value; }
		}

		/// <summary>
		/// OnLoad reads this in three places: once in each of the two layout branches to set the
		/// button's offsets, and once in the title bar branch where the button is added. A help
		/// button therefore never appears without EnableTitlebar.
		/// </summary>
		private bool _ShowHelpButton;
        [Description("Gets/Sets whether to show the help button."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool ShowHelpButton
		{
			get { return _ShowHelpButton; }
			set { _ShowHelpButton = value; }
		}

		[Description("Gets/Sets the height of the virtual window."), Category("Brareza"), DefaultValue(""), Localizable(false), Bindable(true)]
		public override Unit Height{
			// The height lives in the content div's inline style, not on the outer element, so it
			// sizes only the area below the title bar.
			get
			{
				// EnsureChildControls runs before the style is touched in both accessors.
				EnsureChildControls();
				return Unit.Parse(contentDiv.Style[HtmlTextWriterStyle.Height]);
			}
			set
			{
				EnsureChildControls();
				// value.ToString() keeps the unit suffix, so Unit.Pixel(300) is written as
				// height:300px on the content div alone. The 24px title bar then sits above that
				// height.
				contentDiv.Style.Add(HtmlTextWriterStyle.Height, value.ToString());
			}
		}
		
		/// <summary>
		/// OnLoad maps true to overflow 'auto' and false to 'hidden' on the content div, and each
		/// axis is set on its own.
		/// </summary>
		private bool _EnableVerticalScrolling = true;
        [Description("Gets/Sets whether the window should allow vertical scrolling."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableVerticalScrolling
		{
			get { return _EnableVerticalScrolling; }
			set { _EnableVerticalScrolling = value; }
		}

		private bool _EnableHorizontalScrolling = true;
        [Description("Gets/Sets whether the window should allow horizontal scrolling."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableHorizontalScrolling
		{
			get { return _EnableHorizontalScrolling; }
			set { _EnableHorizontalScrolling = value; }
		}

		/// <summary>
		/// The four size limits are plain pixel counts. OnLoad turns positive values into CSS rules
		/// on the content div, and RenderBeginTag sends the same numbers to the client. For
		/// example, MaxHeight = 400 gives max-height:400px and maxHeight 400.
		/// </summary>
		private int _maxHeight;
        [Description("The maximum height that the window can grow to in pixels."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public int MaxHeight{
			get{ return _maxHeight;}
			set{_maxHeight = value;}
		}

		private int _maxWidth;
        [Description("The maximum width that the window can grow to in pixels."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public int MaxWidth{
			get{ return _maxWidth;}
			set{_maxWidth = value;}
		}

		/// <summary>
		/// A positive MinHeight replaces the 5px min-height that OnLoad sets first, because it is
		/// added afterwards under the same style key.
		/// </summary>
		private int _MinHeight;
        [Description("The minimum height that the window can be in pixels"), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public int MinHeight{
			get{ return _MinHeight;}
			set{_MinHeight = value;}
		}

		private int _MinWidth;
		[Description("The minimum width that the window can be in pixels"), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public int MinWidth{
			get{ return _MinWidth;}
			set{_MinWidth = value;}
		}

        /// <summary>
        /// This is declared without override, so it hides Control.Visible. Setting it through this
        /// class only decides whether the client shows the window when the page loads, and the
        /// control is still rendered either way. It defaults to false, so a window starts closed
        /// unless this is set.
        /// </summary>
        private bool _visible;
        [Description("Gets/Sets whether the virtual window starts visible."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

		/// <summary>
		/// Left and Top are used only when Visible is true. RenderBeginTag fills a missing one with
		/// 0px, so after rendering it reads back as 0px rather than Unit.Empty.
		/// </summary>
		private Unit _left = Unit.Empty;
		[Description("Gets/Sets the starting X coordinate for a visible window."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public Unit Left
		{
			get { return _left; }
			set { _left = value; }
		}

		private Unit _top = Unit.Empty;
		[Description("Gets/Sets the starting Y coordinate for a visible window."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public Unit Top
		{
			get { return _top; }
			set { _top = value; }
		}
		
        /// <summary>
        /// This public field is hidden from designers and code completion, so it can only be set in
        /// code, and it must be set before OnLoad to affect styling. OnLoad writes it to the outer
        /// div, gives the edge strips ZIndex + 1 and the corners ZIndex + 2 (901 and 902 with the
        /// default 900). RenderBeginTag sends the same value to the client as zIndex.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
         [Browsable(false)]
		public int ZIndex = 900;


		/// <summary>
		/// RenderBeginTag sends this to the client under the name modal, as lowercase 'true' or
		/// 'false'.
		/// </summary>
		private bool _disableBackground = true;
		[Description("Gets/Sets whether to turn off clicking the background page."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool DisableBackground
		{
			get { return _disableBackground; }
			set { _disableBackground = value; }
		}

		/// <summary>
		/// Sent to the client as disableOtherFrames, in lowercase 'true'/'false' form.
		/// </summary>
		private bool _disableOtherFrames;
        [Description("Gets/Sets whether to turn off clicking the background page for other frames."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool DisableOtherFrames
		{
			get { return _disableOtherFrames; }
			set { _disableOtherFrames = value; }
		}

		/// <summary>
		/// When this is false, OnLoad builds no title content and skips the resizer styling,
		/// OnPreRender stops the title div from rendering, and RenderBeginTag registers no title
		/// elements, drag handler, close handlers or resize handlers.
		/// </summary>
		private bool _enableTitlebar = true;
		[Description("Gets/Sets whether to show the titlebar."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableTitlebar
		{
			get { return _enableTitlebar; }
			set { _enableTitlebar = value; }
		}

		/// <summary>
		/// This only has an effect when EnableTitlebar is true. The title bar is still built and
		/// registered with the client, but it is rendered with display:none, and in the
		/// plain-border layout the content div then keeps its full top border.
		/// </summary>
		private bool _titlebarHidden;
        [Description("Gets/Sets whether to start the titlebar hidden."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool TitlebarHidden
		{
			get { return _titlebarHidden; }
			set { _titlebarHidden = value; }
		}

		/// <summary>
		/// False still builds the close image and registers it with the client, only with
		/// display:none. RenderBeginTag then attaches none of its click, keypress or mousedown
		/// handlers.
		/// </summary>
		private bool _showCloseButton = true;
        [Description("Gets/Sets whether to show the close button."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
        public bool ShowCloseButton
        {
            get { return _showCloseButton; }
            set { _showCloseButton = value; }
        }

		/// <summary>
		/// False keeps the icon element in the title bar and registered with the client, hidden
		/// with display:none.
		/// </summary>
		private bool _showTitleImage = true;
        [Description("Gets/Sets whether to show the title Image."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool ShowTitleImage
		{
			get { return _showTitleImage; }
			set { _showTitleImage = value; }
		}

		/// <summary>
		/// This is forwarded as lockOnLoad only when AllowResizing is true. Otherwise
		/// RenderBeginTag sends lockOnLoad as false whatever this holds.
		/// </summary>
		private bool _enableFixedSizingAfterLoad;
		[Description("Gets/Sets whether to fix the window size after loading."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableFixedSizingAfterLoad
		{
			get { return _enableFixedSizingAfterLoad; }
			set { _enableFixedSizingAfterLoad = value; }
		}
        
        /// <summary>
        /// RenderBeginTag forwards this as softenHeightOnLoad, and again only when AllowResizing is
        /// true.
        /// </summary>
        private bool _EnableSoftSizingAfterLoad;
        [Description("Gets/Sets whether to fix the window size after loading."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
        public bool EnableSoftHeightAfterLoad
        {
            get { return _EnableSoftSizingAfterLoad; }
            set { _EnableSoftSizingAfterLoad = value; }
        }

		/// <summary>
		/// OnLoad reads this to choose between fixed and absolute CSS positioning for the outer
		/// div.
		/// </summary>
		private bool _enableAbsolutePositioning;
        [Description("Gets/Sets whether to use absolute instead of fixed positioning for the virtual window."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableAbsolutePositioning
		{
			get { return _enableAbsolutePositioning; }
			set { _enableAbsolutePositioning = value; }
		}

		/// <summary>
		/// AllowResizing and AllowDragging together decide whether the strips are styled and
		/// rendered, and either one is enough. Only AllowResizing adds resize cursors and mousedown
		/// handlers to the strips, and only AllowDragging makes a mousedown on the title bar start
		/// a drag.
		/// </summary>
		private bool _allowResizing = true;
        [Description("Gets/Sets whether to allow window resizing."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool AllowResizing
		{
			get { return _allowResizing; }
			set { _allowResizing = value; }
		}

		/// <summary>
		/// Sent to the client as closeOnEscape. The document-level keydown and keyup handlers added
		/// in RenderBeginTag are what let the client act on it.
		/// </summary>
		private bool _enableCloseOnEscape;
        [Description("Gets/Sets whether to close the virtual window when the escape button is pushed."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableCloseOnEscape
		{
			get { return _enableCloseOnEscape; }
			set { _enableCloseOnEscape = value; }
		}

		/// <summary>
		/// This and LoadMessageDisplayTime go to the client as enableLoadMessage and
		/// loadMessageDisplayTime. The time is in milliseconds, so the default 3000 is written as
		/// 3000 and shows the message for three seconds.
		/// </summary>
		private bool _EnableContentLoadMessage = true;
		[Description("Gets/Sets whether to show a loading message when navigating to a contentUrl"), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableContentLoadMessage
		{
			get { return _EnableContentLoadMessage; }
			set { _EnableContentLoadMessage = value; }
		}

		private int _LoadMessageDisplayTime = 3000;
		[Description("Gets/Sets how long in milliseconds to show the loading message when navigating to a contentUrl"), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public int LoadMessageDisplayTime
		{
			get { return _LoadMessageDisplayTime; }
			set { _LoadMessageDisplayTime = value; }
		}

		private bool _allowDragging = true;
        [Description("Gets/Sets whether to allow window dragging."), DefaultValue(true), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool AllowDragging
		{
			get { return _allowDragging; }
			set { _allowDragging = value; }
		}

		
		/// <summary>
		/// The effect depends on ContentUrl. With ContentUrl null it sets up the content callback,
		/// and with ContentUrl set it makes the iframe start on about:blank. OnLoad and
		/// RenderBeginTag test the same pair of conditions, so the callback's markup and its client
		/// object always appear together.
		/// </summary>
		private bool _enableAjaxLoading;
        [Description("Gets/Sets whether to ajax load window contents."), DefaultValue(false), Category("Brareza"), Localizable(false), Bindable(true)]
		public bool EnableAjaxLoading
		{
			get { return _enableAjaxLoading; }
			set { _enableAjaxLoading = value; }
		}

		/// <summary>
		/// Three states matter. Null means no iframe. An empty string gives an iframe but sends no
		/// contentUrl to the client. Any other string also sends contentUrl, wrapped in double
		/// quotes exactly as given.
		/// </summary>
		private string _contentUrl;
        [Description("Gets/Sets whether to populate the contents of the window with an iframe pointed at the given url."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public string ContentUrl
		{
			get { return _contentUrl; }
			set { _contentUrl = value; }
		}
		
		/// <summary>
		/// The value is used as a function name: RenderBeginTag appends '()' to it, so
		/// 'confirmClose' runs as confirmClose() on click or on the space and enter keys.
		/// </summary>
		[Description("A client side script to run when the user clicks the X button. Setting this property will cause the virtual window to NOT automatically close when the button is pressed."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public virtual string ClientSideOnCloseButtonClick
		{
			get
			{
				// This value is kept in ViewState, so it survives postbacks. The plain
				// field-backed properties are reset to their defaults on every request unless set
				// again.
				string cso = ((string)(this.ViewState["ClientSideOnCloseButtonClick"]));
				// A null ViewState entry, meaning never set, comes back as an empty string, which
				// RenderBeginTag treats as 'use the default hide'.
				if ((cso != null))
				{
					return cso;
				}
				else
				{
					return "";
				}
			}
			set { ViewState["ClientSideOnCloseButtonClick"] = value; }
		}
		
		/// <summary>
		/// This is field-backed, unlike ClientSideOnCloseButtonClick, so it has to be set on every
		/// request to stay in effect.
		/// </summary>
		private string _ClientSideOnClose;
        [Description("A client side script to run when the window is closed"), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public virtual string ClientSideOnClose
		{
			get { return _ClientSideOnClose; }
			set { _ClientSideOnClose = value; }
		}

        /// <summary>
        /// When non-empty, this is sent as a quoted string under ClientSideOnResize. It is passed
        /// as text, unlike ClientSideOnClose, which is looked up on window.
        /// </summary>
        private string _ClientSideOnResize;
        [Description("A client side script to run when the window is resized"), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
        public virtual string ClientSideOnResize
        {
            get { return _ClientSideOnResize; }
            set { _ClientSideOnResize = value; }
        }

        /// <summary>
        /// This is kept in ViewState like ClientSideOnCloseButtonClick. RenderBeginTag passes it
        /// quoted to the client as clientOnShowWindow.
        /// </summary>
        [Description("A client side script to run after the window is shown."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
        public virtual string ClientSideOnShowWindowComplete
        {
            get
            {
                // An unset value reads back as an empty string, so the comparison with
                // String.Empty below skips the client value.
                string cso = ((string)(this.ViewState["ClientSideOnShowWindowComplete"]));
                if ((cso != null))
                {
                    return cso;
                }
                else
                {
                    return "";
                }
            }
            set { ViewState["ClientSideOnShowWindowComplete"] = value; }
        }



		/// <summary>
		/// HeaderText and Title both read and write this one field, so setting either changes both.
		/// OnLoad copies the value into the title label, so a change made after OnLoad does not
		/// reach the rendered title.
		/// </summary>
		private string _Title = string.Empty;
        [Description("The title for the virtual window."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
		public string HeaderText
		{
			get { return _Title; }
			set{ _Title = value; }
		}

		/// <summary>
		/// This and CssClassTitle are applied in OnLoad only when EnableTitlebar is true, to the
		/// title div and the inner title div respectively.
		/// </summary>
		private string _CssClassTitlebar = "VirtualWindowTitlebar";
        [Description("The CSS class name for the virtual window titlebar."), DefaultValue("VirtualWindowTitlebar"), Category("Brareza"), Localizable(false), Bindable(true)]
		public string CssClassTitlebar
		{
			get { return _CssClassTitlebar; }
			set{ _CssClassTitlebar = value; }
		}

		private string _CssClassTitle ="VirtualWindowTitle";
        [Description("The CSS class name for the virtual window title."), DefaultValue("VirtualWindowTitle"), Category("Brareza"), Localizable(false), Bindable(true)]
		public string CssClassTitle
		{
			get { return _CssClassTitle; }
			set{ _CssClassTitle = value; }
		}
		
		/// <summary>
		/// The field starts empty. OnLoad uses the emptyIcon.gif resource whenever this is null or
		/// empty, so the title bar always gets an icon source.
		/// </summary>
		private string _titleIconUrl = string.Empty;
        [Description("The path to a titlebar icon.")]
        [DefaultValue("awc.axd?r=defaultIcon.gif&d=VirtualWindowControl")]
        [Category("Brareza")]
        [Localizable(false), Bindable(true)]
		public string TitleIconUrl
		{
			get { return _titleIconUrl; }
			set{ _titleIconUrl = value; }
		}

		[Description("The title of the virtual window")]
		public string Title
		{
			get{ return _Title; }
			set{_Title = value; }
		}
		
		/// <summary>
		/// OnLoad applies this as the content div's class attribute whether or not a title bar
		/// exists.
		/// </summary>
		private string _CssClassContent ="VirtualWindowContent";
        [Description("The CSS class name for the virtual window content area."), DefaultValue("VirtualWindowContent"), Category("Brareza"), Localizable(false), Bindable(true)]
		public string CssClassContent
		{
			get { return _CssClassContent; }
			set{ _CssClassContent = value; }
		}

        /// <summary>
        /// This reports the content callback's own IsCallback flag after making sure child controls
        /// are built.
        /// </summary>
        [Description("Gets whether the virtual window is in a callback to load content."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
        public bool IsCallback { get { EnsureChildControls(); return contentCallback.IsCallback; } }
		
        /// <summary>
        /// This gives direct access to the content div's inline style. OnLoad adds its own entries
        /// to the same collection, so keys it sets, such as overflow-x, overflow-y or min-height,
        /// take OnLoad's value if this is changed before Load.
        /// </summary>
        [Description("Gets the Style for the content div."), DefaultValue(""), Category("Brareza"), Localizable(false), Bindable(true)]
        public CssStyleCollection ContentDivStyle { get { EnsureChildControls(); return contentDiv.Style; } }
		#endregion


		/// <summary>
		/// The window's child elements are created once per control instance by these initializers,
		/// and OnInit, OnLoad, OnPreRender and RenderBeginTag all work on these same objects.
		/// titleSubDiv starts with HtmlGenericControl's default span tag and is switched to a div
		/// in OnLoad.
		/// </summary>
		HtmlGenericControl titleDiv = new HtmlGenericControl("div");
		HtmlGenericControl titleSubDiv = new HtmlGenericControl();
		HtmlImage titleImage = new HtmlImage();
        Brareza.WebControls.Secure.LabelControl title = new Brareza.WebControls.Secure.LabelControl();
        HtmlGenericControl contentDiv = new HtmlGenericControl("div");
        /// <summary>
        /// There are ten strips: n and s along the top and bottom edges, e and w down the sides
        /// below the title bar, w2 and e2 beside the title bar itself, and four corners.
        /// </summary>
        HtmlGenericControl nResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl sResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl wResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl eResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl nwResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl neResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl w2ResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl e2ResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl swResizeDiv = new HtmlGenericControl("div");
        HtmlGenericControl seResizeDiv = new HtmlGenericControl("div");
        /// <summary>
        /// The close image is registered with the client as a plain HTML element. helpButton,
        /// messagingControl and contentCallback are registered as client objects instead.
        /// </summary>
        HtmlImage closeButton = new HtmlImage();
        HelpControl helpButton = new HelpControl();
        /// <summary>
        /// The callback is put into the content div only in callback mode (EnableAjaxLoading with a
        /// null ContentUrl), and RenderBeginTag registers it only under the same condition.
        /// </summary>
        CallBack contentCallback = new CallBack();
        /// <summary>
        /// This is added to the outer div at the end of OnLoad, so it renders after the content
        /// div.
        /// </summary>
        MessagingControl messagingControl = new MessagingControl();
		/// <summary>
		/// Stays null unless OnLoad creates it for a non-null ContentUrl, and RenderBeginTag checks
		/// for that before registering it.
		/// </summary>
		HtmlGenericControl iframe;

		/// <summary>
		/// Makes the outer element a div. OnLoad then sets its CssClass to 'shadow' and fills its
		/// inline style.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}
		
		protected override void OnInit(EventArgs e)
		{
            // The chrome is added before the content div, so it renders first. The messaging
            // control is appended later, in OnLoad, after the content.
            base.Controls.Add(titleDiv);
            base.Controls.Add(nResizeDiv);
            base.Controls.Add(sResizeDiv);
            base.Controls.Add(eResizeDiv);
            base.Controls.Add(wResizeDiv);
            base.Controls.Add(nwResizeDiv);
            base.Controls.Add(neResizeDiv);
            base.Controls.Add(w2ResizeDiv);
            base.Controls.Add(e2ResizeDiv);
            base.Controls.Add(swResizeDiv);
            base.Controls.Add(seResizeDiv);
            // Markup between the control's tags is parsed into contentDiv through
            // AddParsedSubObject before Init, so that content is already inside the content div
            // when it joins the tree here.
            base.Controls.Add(contentDiv);
			
            base.OnInit(e);
		}
		
		/// <summary>
		/// Every step here reads the properties as they stand at Load, so values changed later in
		/// the page lifecycle only change what RenderBeginTag sends, not the styles or the built
		/// elements. The profiler scope is disposed when the using block exits, including when an
		/// exception is thrown.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                base.OnLoad(e);
                closeButton.ID = "closeButton";
                helpButton.ID = "helpButton";

                this.Attributes.Add("ControlType", "VirtualWindowControl");
                titleDiv.ID = "titlebar";
                // The 24px title height is the figure the side pieces below are laid out against:
                // the e and w borders start at 23px, and w2 and e2 are 24px tall.
                titleDiv.Style.Add(HtmlTextWriterStyle.Height, "24px");
                contentDiv.ID = "content";
                // A tabindex of 0 makes the content div focusable by keyboard in normal tab order.
                contentDiv.Attributes.Add("tabindex", "0");

                // Callback loading applies only when ContentUrl is null. An empty string still
                // counts as set, so it picks the iframe branch below instead.
                if (EnableAjaxLoading && ContentUrl == null)
                {
                    contentCallback.ID = "contentCallback";
                    contentCallback.Style.Add(HtmlTextWriterStyle.Height, "100%");
                    contentCallback.Style.Add(HtmlTextWriterStyle.Position, "relative");
                    contentCallback.Content = new CallBackContent();
                    // The loading panel is an HTML table holding the spinner image and the
                    // localized 'Loading' string followed by three dots. Its markup is built here
                    // as text and given to the callback's client template.
                    string s = "<table style=\"padding: 0px; border-width: 0px;\"><tr><td><img src=\"" + ResourceDealer.GetResourceLink("spinner.gif", "TabHostControl") + "\" style=\"border-width: 0px;\" /></td><td style=\"font-size:10px; font-family: verdana, arial, sans-serif;\">" + rm.GetString("Loading") + "...</td></tr></table>";
                    contentCallback.LoadingPanelClientTemplate = new ClientTemplate();
                    contentCallback.LoadingPanelClientTemplate.Text = s;
                    contentCallback.Callback += new CallBack.CallbackEventHandler(contentCallback_Callback);
                    // In callback mode, anything already in the content div, including markup
                    // parsed from the page, is removed. The content then has to come from
                    // LoadContents handlers during the callback.
                    contentDiv.Controls.Clear();
                    contentDiv.Controls.Add(contentCallback);
                }

                // The class is assigned, not appended, so any CssClass set on the control by the
                // page is replaced by 'shadow'.
                CssClass = "shadow";
                // IE 6 does not support fixed positioning, so that browser always gets absolute.
                // Other browsers get fixed unless EnableAbsolutePositioning is set.
                if ((this.Page.Request.UserAgent ?? string.Empty).ToLower().IndexOf("msie 6.0") == -1 && !EnableAbsolutePositioning)
                {
                    this.Style.Add(HtmlTextWriterStyle.Position, "fixed");
                }
                else
                {
                    this.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                }
                // Hidden overflow clips anything that sticks out of the outer div to the window's
                // box.
                this.Style.Add(HtmlTextWriterStyle.Overflow, "hidden");
                // The window is rendered hidden and 10000px above the top of the page. Client
                // script positions and reveals it, so a window never flashes at its markup
                // position before showWindow runs.
                this.Style.Add(HtmlTextWriterStyle.Visibility, "hidden");
                this.Style.Add(HtmlTextWriterStyle.Top, "-10000px");
                // The same ZIndex value is sent to the client as zIndex in RenderBeginTag.
                this.Style.Add(HtmlTextWriterStyle.ZIndex, ZIndex.ToString());

                contentDiv.Style.Add(HtmlTextWriterStyle.OverflowY, EnableVerticalScrolling ? "auto" : "hidden");
                contentDiv.Style.Add(HtmlTextWriterStyle.OverflowX, EnableHorizontalScrolling ? "auto" : "hidden");
                // This 5px floor is always set and is replaced only by a positive MinHeight below.
                contentDiv.Style.Add("min-height", "5px");
                // Zero or negative limits mean no limit. Neither a CSS rule nor a client value is
                // emitted for them.
                if (MaxHeight > 0)
                {
                    contentDiv.Style.Add("max-height", MaxHeight.ToString() + "px");
                }
                if (MaxWidth > 0)
                {
                    contentDiv.Style.Add("max-width", MaxWidth.ToString() + "px");
                }
                if (MinHeight > 0)
                {
                    contentDiv.Style.Add("min-height", MinHeight.ToString() + "px");
                }
                // The minimum width is applied to the outer div and the title bar as well as the
                // content. Otherwise a long title or the chrome could still be narrower than the
                // content.
                if (MinWidth > 0)
                {
                    contentDiv.Style.Add("min-width", MinWidth.ToString() + "px");
                    this.Style.Add("min-width", MinWidth.ToString() + "px");
                    titleDiv.Style.Add("min-width", MinWidth.ToString() + "px");
                    titleDiv.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
                    titleDiv.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Arial, sans-serif");
                }

                // The strips are styled only when a title bar exists and either resizing or
                // dragging is on. The branch further down is the exact complement and handles
                // every other combination.
                if (AllowResizing || AllowDragging)
                {
                    if (EnableTitlebar)
                    {
                        // The north strip spans the full width at top 0, 4px high. The south strip
                        // mirrors it at bottom 0.
                        nResizeDiv.ID = "nResizer";
                        nResizeDiv.Attributes.Add("class", "vwcResizer");
                        nResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        nResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");
                        nResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "4px");
                        nResizeDiv.Style.Add(HtmlTextWriterStyle.FontSize, "4px");
                        nResizeDiv.Style.Add(HtmlTextWriterStyle.Top, "0px");
                        nResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 1).ToString());
                        // Each strip's look comes from an image resource linked through
                        // ResourceDealer. The image is tiled along the strip's length: repeat-x
                        // for top and bottom, repeat-y for the sides.
                        nResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("nResizer.gif", "VirtualWindowControl") + ")");
                        nResizeDiv.Style.Add("background-repeat", "repeat-x");
                        nResizeDiv.Style.Add("background-position", "top");
                        sResizeDiv.ID = "sResizer";
                        sResizeDiv.Attributes.Add("class", "vwcResizer");
                        sResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        sResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "100%");
                        sResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "4px");
                        sResizeDiv.Style.Add(HtmlTextWriterStyle.FontSize, "3px");
                        sResizeDiv.Style.Add("bottom", "0px");
                        sResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 1).ToString());
                        sResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("sResizer.gif", "VirtualWindowControl") + ")");
                        sResizeDiv.Style.Add("background-repeat", "repeat-x");
                        sResizeDiv.Style.Add("background-position", "bottom");
                        // The side strips use the IDs eBorder and wBorder, and RenderBeginTag
                        // registers them with the client under those same names.
                        eResizeDiv.ID = "eBorder";
                        eResizeDiv.Attributes.Add("class", "vwcResizer");
                        eResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        eResizeDiv.Style.Add("bottom", "0px");
                        eResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        // The side borders start at 23px, just under the 24px title bar. The w2
                        // and e2 pieces cover the title bar's own 24px height on each side.
                        eResizeDiv.Style.Add("top", "23px");
                        eResizeDiv.Style.Add("right", "0px");
                        eResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 1).ToString());
                        eResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("eResizer.gif", "VirtualWindowControl") + ")");
                        eResizeDiv.Style.Add("background-repeat", "repeat-y");
                        eResizeDiv.Style.Add("background-position", "right");
                        wResizeDiv.ID = "wBorder";
                        wResizeDiv.Attributes.Add("class", "vwcResizer");
                        wResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        wResizeDiv.Style.Add("bottom", "0px");
                        wResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        wResizeDiv.Style.Add(HtmlTextWriterStyle.Left, "0px");
                        wResizeDiv.Style.Add(HtmlTextWriterStyle.Top, "23px");
                        wResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 1).ToString());
                        wResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("wResizer.gif", "VirtualWindowControl") + ")");
                        wResizeDiv.Style.Add("background-repeat", "repeat-y");
                        wResizeDiv.Style.Add("background-position", "left");
                        // w2 covers the left side of the title bar, from top 0 and 24px tall.
                        // wBorder starts at 23px, so the two overlap by 1px and the left side has
                        // no gap. e2 and eBorder do the same on the right.
                        w2ResizeDiv.ID = "w2Resizer";
                        w2ResizeDiv.Attributes.Add("class", "vwcResizer");
                        w2ResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        w2ResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        w2ResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "24px");
                        w2ResizeDiv.Style.Add(HtmlTextWriterStyle.Top, "0px");
                        w2ResizeDiv.Style.Add(HtmlTextWriterStyle.Left, "0px");
                        w2ResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 1).ToString());
                        w2ResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("wResizer2.gif", "VirtualWindowControl") + ")");
                        w2ResizeDiv.Style.Add("background-repeat", "no-repeat");
                        w2ResizeDiv.Style.Add("background-position", "top left");
                        e2ResizeDiv.ID = "e2Resizer";
                        e2ResizeDiv.Attributes.Add("class", "vwcResizer");
                        e2ResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        e2ResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        e2ResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "24px");
                        e2ResizeDiv.Style.Add(HtmlTextWriterStyle.Top, "0px");
                        e2ResizeDiv.Style.Add("right", "0px");
                        e2ResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 1).ToString());
                        e2ResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("eResizer2.gif", "VirtualWindowControl") + ")");
                        e2ResizeDiv.Style.Add("background-repeat", "no-repeat");
                        e2ResizeDiv.Style.Add("background-position", "top right");
                        // The four corners are 4px squares pinned to their corner with
                        // non-repeating images.
                        nwResizeDiv.ID = "nwResizer";
                        nwResizeDiv.Attributes.Add("class", "vwcResizer");
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "4px");
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.FontSize, "3px");
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.Top, "0px");
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.Left, "0px");
                        // Corner handles sit at ZIndex + 2, above the edge strips at ZIndex + 1,
                        // so the corners win where they overlap the edges.
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 2).ToString());
                        nwResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("nwResizer.gif", "VirtualWindowControl") + ")");
                        nwResizeDiv.Style.Add("background-repeat", "no-repeat");
                        nwResizeDiv.Style.Add("background-position", "top left");
                        neResizeDiv.ID = "neResizer";
                        neResizeDiv.Attributes.Add("class", "vwcResizer");
                        neResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        neResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        neResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "4px");
                        neResizeDiv.Style.Add(HtmlTextWriterStyle.FontSize, "3px");
                        neResizeDiv.Style.Add(HtmlTextWriterStyle.Top, "0px");
                        neResizeDiv.Style.Add("right", "0px");
                        neResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 2).ToString());
                        neResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("neResizer.gif", "VirtualWindowControl") + ")");
                        neResizeDiv.Style.Add("background-repeat", "no-repeat");
                        neResizeDiv.Style.Add("background-position", "top right");
                        swResizeDiv.ID = "swResizer";
                        swResizeDiv.Attributes.Add("class", "vwcResizer");
                        swResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        swResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        swResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "4px");
                        swResizeDiv.Style.Add(HtmlTextWriterStyle.FontSize, "3px");
                        swResizeDiv.Style.Add("bottom", "0px");
                        swResizeDiv.Style.Add(HtmlTextWriterStyle.Left, "0px");
                        swResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 2).ToString());
                        swResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("swResizer.gif", "VirtualWindowControl") + ")");
                        swResizeDiv.Style.Add("background-repeat", "no-repeat");
                        swResizeDiv.Style.Add("background-position", "bottom left");
                        seResizeDiv.ID = "seResizer";
                        seResizeDiv.Attributes.Add("class", "vwcResizer");
                        seResizeDiv.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        seResizeDiv.Style.Add(HtmlTextWriterStyle.Width, "4px");
                        seResizeDiv.Style.Add(HtmlTextWriterStyle.Height, "4px");
                        seResizeDiv.Style.Add(HtmlTextWriterStyle.FontSize, "3px");
                        seResizeDiv.Style.Add("bottom", "0px");
                        seResizeDiv.Style.Add("right", "0px");
                        seResizeDiv.Style.Add(HtmlTextWriterStyle.ZIndex, (ZIndex + 2).ToString());
                        seResizeDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, "url(" + ResourceDealer.GetResourceLink("seResizer.gif", "VirtualWindowControl") + ")");
                        seResizeDiv.Style.Add("background-repeat", "no-repeat");
                        seResizeDiv.Style.Add("background-position", "bottom right");
                        // For user agents containing 'msie 6' in any letter case, every strip also
                        // gets a solid background colour in addition to its image.
                        if ((this.Page.Request.UserAgent ?? string.Empty).IndexOf("msie 6", StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                            nResizeDiv.Style.Add("background-color", "#b4b6cd");
                            sResizeDiv.Style.Add("background-color", "#b4b6cd");
                            eResizeDiv.Style.Add("background-color", "#b4b6cd");
                            e2ResizeDiv.Style.Add("background-color", "#b4b6cd");
                            w2ResizeDiv.Style.Add("background-color", "#b4b6cd");
                            wResizeDiv.Style.Add("background-color", "#b4b6cd");
                            nwResizeDiv.Style.Add("background-color", "#b4b6cd");
                            neResizeDiv.Style.Add("background-color", "#b4b6cd");
                            swResizeDiv.Style.Add("background-color", "#b4b6cd");
                            seResizeDiv.Style.Add("background-color", "#b4b6cd");
                        }
                        // Resize cursors are set only with resizing on. With dragging alone the
                        // strips still render but show the normal cursor.
                        if (AllowResizing)
                        {
                            nResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "n-resize");
                            sResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "s-resize");
                            eResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "e-resize");
                            wResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "w-resize");
                            w2ResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "w-resize");
                            e2ResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "e-resize");
                            nwResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "nw-resize");
                            neResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "ne-resize");
                            swResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "sw-resize");
                            seResizeDiv.Style.Add(HtmlTextWriterStyle.Cursor, "se-resize");
                        }
                        // The 4px padding on the left, right and bottom leaves room for the 4px
                        // resizer strips along those sides.
                        this.Style.Add(HtmlTextWriterStyle.Padding, "0px 4px 4px");
                        // In this layout the close button sits 6px from the top and 8px from the
                        // right. The help button sits at right 25px, 17px to the left of the close
                        // button.
                        titleDiv.Style.Add("background-position", "0px 2px");
                        titleSubDiv.Style.Add(HtmlTextWriterStyle.PaddingTop, "4px");
                        titleSubDiv.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
                        closeButton.Style.Add(HtmlTextWriterStyle.Top, "6px");
                        closeButton.Attributes.Add("tabindex", "0");
                        closeButton.Style.Add("right", "8px");
                        if (ShowHelpButton)
                        {
                            helpButton.Style.Add(HtmlTextWriterStyle.Top, "6px");
                            helpButton.Style.Add("right", "25px");
                        }
                    }
                }
                
                // This is the exact complement of the resizer branch above. It gives the window
                // plain 1px borders and different close and help button offsets when there is no
                // title bar or neither resizing nor dragging is allowed.
                if (!(AllowResizing || AllowDragging) || !EnableTitlebar)
                {
                    // In the plain layout the title bar gets a 1px gray border and 4px top padding
                    // instead of resizer strips.
                    titleDiv.Style.Add("border", "1px solid gray");
                    titleDiv.Style.Add(HtmlTextWriterStyle.PaddingTop, "4px");
                    // With a visible title bar, the content div drops its top border so it does
                    // not double up with the title bar's bottom border.
                    if (EnableTitlebar && !TitlebarHidden)
                    {
                        contentDiv.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px 1px 1px");
                    }
                    else
                    {
                        contentDiv.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
                    }

                    // Offsets here are 5px for the close button and 22px for the help button,
                    // keeping the same 17px gap as in the resizer layout.
                    closeButton.Style.Add(HtmlTextWriterStyle.Top, "5px");
                    closeButton.Style.Add("right", "5px");

                    if (ShowHelpButton)
                    {
                        helpButton.Style.Add(HtmlTextWriterStyle.Top, "5px");
                        helpButton.Style.Add("right", "22px");
                    }
                }
                
                // The iframe is created for any non-null ContentUrl, including an empty one. The
                // contentUrl client value further down is only sent when the URL is non-empty.
                if (ContentUrl != null)
                {
                    // The iframe fills the content div with 100% height and width and no border.
                    iframe = new HtmlGenericControl("iframe");
                    iframe.ID = "iframe";
                    iframe.Attributes.Add("frameborder", "0");
                    iframe.Style.Add("border", "0px solid black");
                    iframe.Style.Add(HtmlTextWriterStyle.Height, "100%");
                    iframe.Style.Add(HtmlTextWriterStyle.Width, "100%");
                    // An iframe has no content-driven size, so a window without a width gets 90%.
                    // Because the width is then non-empty, fixedWidth is also sent to the client
                    // as true.
                    if (this.Width.IsEmpty)
                    {
                        // This writes this.Width itself, so the outer div renders 90% wide and
                        // later code sees a non-empty Width.
                        this.Width = Unit.Percentage(90);
                    }

                    // With callback loading on, the iframe starts on about:blank. The real address
                    // is only handed to the client script as contentUrl, so the page loads when
                    // the client asks for it, not with the host page.
                    if (EnableAjaxLoading)
                    {
                        iframe.Attributes.Add("src", "about:blank");
                    }
                    else
                    {
                        iframe.Attributes.Add("src", ContentUrl);
                    }

                    // The iframe is appended after any content already in the content div, so
                    // parsed markup renders above it.
                    contentDiv.Controls.Add(iframe);
                }

                // This builds the title bar's children in render order: an inner div with the icon
                // and the title label, then the optional help button, then the close image.
                if (EnableTitlebar)
                {
                    if (TitlebarHidden)
                    {
                        // A hidden title bar is still fully built and registered with the client,
                        // so its script can show it later.
                        titleDiv.Style.Add(HtmlTextWriterStyle.Display, "none");
                    }
                    titleDiv.Attributes.Add("class", CssClassTitlebar);
                    titleDiv.Style.Add(HtmlTextWriterStyle.BackgroundImage, ResourceDealer.GetResourceLink("headerBg.jpg", "VirtualWindowControl"));
                    titleDiv.Style.Add("background-repeat", "repeat-x");

                    titleSubDiv.ID = "titleSubDiv";
                    titleSubDiv.TagName = "div";
                    titleSubDiv.Style.Add(HtmlTextWriterStyle.MarginRight, "20px");
                    titleSubDiv.Attributes.Add("class", CssClassTitle);
                    titleSubDiv.Style.Add(HtmlTextWriterStyle.MarginBottom, "2px");

                    titleImage.ID = "titleImage";
                    // A non-empty TitleIconUrl is used as the image source as given. Otherwise the
                    // emptyIcon.gif resource is used.
                    if (!string.IsNullOrEmpty(TitleIconUrl))
                    {
                        titleImage.Src = TitleIconUrl;
                    }
                    else
                    {
                        titleImage.Src = ResourceDealer.GetResourceLink("emptyIcon.gif", "VirtualWindowControl");
                    }
                    // The icon is nudged down by a different amount in Internet Explorer than in
                    // other browsers, so it lines up with the title text.
                    if ((this.Page.Request.UserAgent ?? string.Empty).IndexOf("msie", StringComparison.CurrentCultureIgnoreCase) == -1)
                    {
                        titleImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-4px");
                    }
                    else
                    {
                        titleImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-2px");
                    }
                    titleImage.Style.Add(HtmlTextWriterStyle.MarginRight, "5px");
                    titleImage.Style.Add(HtmlTextWriterStyle.MarginBottom, "2px");
                    if (!ShowTitleImage)
                    {
                        titleImage.Style.Add(HtmlTextWriterStyle.Display, "none");
                    }
                    titleSubDiv.Controls.Add(titleImage);

                    title.ID = "titleElement";
                    // The title text is taken from HeaderText at this point, so a later change to
                    // Title or HeaderText does not reach the label.
                    title.Text = HeaderText;
                    titleSubDiv.Controls.Add(title);

                    titleDiv.Controls.Add(titleSubDiv);

                    // The help button is positioned absolutely inside the title bar. Its offsets
                    // come from the resizer or plain-border branch above.
                    if (ShowHelpButton)
                    {
                        helpButton.ShowButton = true;
                        helpButton.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                        helpButton.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                        titleDiv.Controls.Add(helpButton);
                        // The help button is registered under 'helpControl' as a client object, so
                        // the window's script reaches its script object rather than just its
                        // element.
                        this.ScriptManager.ClientObjects.AddControl("helpControl", helpButton, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                    }

                    closeButton.Src = ResourceDealer.GetResourceLink("x.gif", "VirtualWindowControl");
                    // The hover swap is done with inline onmouseover and onmouseout attributes
                    // that switch the image between x.gif and xHover.gif.
                    closeButton.Attributes.Add("onmouseover", "this.src = '" + ResourceDealer.GetResourceLink("xHover.gif", "VirtualWindowControl") + "';");
                    closeButton.Attributes.Add("onmouseout", "this.src = '" + ResourceDealer.GetResourceLink("x.gif", "VirtualWindowControl") + "';");
                    closeButton.Style.Add(HtmlTextWriterStyle.Position, "absolute");
                    closeButton.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
                    // Registration comes before the ShowCloseButton check, so the close image is
                    // known to the client even when it is hidden.
                    this.ScriptManager.ClientObjects.AddControl("closeButton", closeButton, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    if (!ShowCloseButton)
                    {
                        closeButton.Style.Add(HtmlTextWriterStyle.Display, "none");
                    }
                    titleDiv.Controls.Add(closeButton);
                }

                contentDiv.Attributes.Add("class", CssClassContent);
                contentDiv.Style.Add(HtmlTextWriterStyle.Position, "relative");

                // Because OnLoad appends this, the messaging control becomes the last child of the
                // outer div, after the content div.
                base.Controls.Add(messagingControl);
            }
		}
		
		/// <summary>
		/// This handles the client's content-load callback. Subscribers to LoadContents get the
		/// callback parameter as args.id and add the content to Controls, meaning the content div.
		/// The content is then wrapped into the callback and rendered straight into the callback
		/// response.
		/// </summary>
		private void contentCallback_Callback(object sender, CallBackEventArgs e)
		{
			// With no subscribers, nothing is raised, and the callback still renders whatever the
			// content div already holds.
			if (_LoadContents != null)
			{
                VirtualWindowEventArgs args = new VirtualWindowEventArgs();
                // The client's callback parameter is passed through unchanged as args.id.
                args.id = e.Parameter;
				_LoadContents(this, args);
			}
            // This moves every child of the content div except the callback into the callback's
            // content. Adding a control to another collection takes it out of this one, so the
            // index stays put after a move. It only advances past the callback itself. The loop
            // ends when the callback is the only child left, e.g. [a, callback, b] becomes
            // [callback] with a and b moved.
            int i = 0;
            while (Controls.Count > i)
            {
                if (Controls[i] != contentCallback)
                {
                    contentCallback.Content.Controls.Add(Controls[i]);
                }
                else
                {
                    i++;
                }
            }

            // Only the callback's content is written to e.Output, so the reply holds the moved
            // controls and none of the window chrome.
            contentCallback.Content.RenderControl(e.Output);
        }
		
		/// <summary>
		/// This adds a control to the content area, the same as adding it to Controls.
		/// </summary>
		public void AddControl(Control control)
		{
			// contentDiv exists from construction, so this works at any time. In callback mode,
			// though, anything added before OnLoad is removed by the Clear there, so content for
			// that mode belongs in a LoadContents handler.
			contentDiv.Controls.Add(control);
		}
		
		/// <summary>
		/// Without resizing or dragging, the resize and border elements are not rendered at all.
		/// The same applies to the title bar when it is disabled.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// A control with Visible set to false is left out of rendering, so the strips are not
			// written at all here.
			if (AllowDragging == false && AllowResizing == false)
			{
				nResizeDiv.Visible = false;
				sResizeDiv.Visible = false;
				eResizeDiv.Visible = false;
				wResizeDiv.Visible = false;
				nwResizeDiv.Visible = false;
				neResizeDiv.Visible = false;
				neResizeDiv.Visible = false;
				w2ResizeDiv.Visible = false;
				e2ResizeDiv.Visible = false;
				swResizeDiv.Visible = false;
				seResizeDiv.Visible = false;
			}

			if (EnableTitlebar==false)
			{
				// Without a title bar, the title div and everything in it are left out of the
				// markup.
				titleDiv.Visible=false;
			}
			
			base.OnPreRender(e);
		}
		
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
            // This runs at render time, after OnLoad and OnPreRender, and pushes the final
            // settings into the client object. Values are written as script literals: booleans as
            // lowercase 'true' or 'false', numbers as digits, and strings wrapped in double
            // quotes.
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
            {
                // The z-index goes to the client so it can layer the window, and it must match the
                // value written into the inline style.
                ScriptManager.ClientObjects.ModifyClientObject("zIndex", ZIndex.ToString());
                if (AllowResizing)
                {
                    // bool.ToString() gives 'True' or 'False', so ToLower turns it into the 'true'
                    // or 'false' the script expects.
                    ScriptManager.ClientObjects.ModifyClientObject("lockOnLoad", EnableFixedSizingAfterLoad.ToString().ToLower());
                    ScriptManager.ClientObjects.ModifyClientObject("softenHeightOnLoad", EnableSoftHeightAfterLoad.ToString().ToLower());
                }
                else
                {
                    ScriptManager.ClientObjects.ModifyClientObject("lockOnLoad", "false");
                    ScriptManager.ClientObjects.ModifyClientObject("lockHeightOnLoad", "false");
                }
                // fixedWidth is true whenever Width is set, including the 90% that OnLoad gives an
                // iframe window with no width.
                ScriptManager.ClientObjects.ModifyClientObject("fixedWidth", (!this.Width.IsEmpty).ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("closeOnEscape", EnableCloseOnEscape.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("enableLoadMessage", EnableContentLoadMessage.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("loadMessageDisplayTime", LoadMessageDisplayTime.ToString());
                if (EnableTitlebar)
                {
                    // The title label and icon are registered here rather than in OnLoad, and only
                    // when a title bar exists.
                    ScriptManager.ClientObjects.AddControl("titleElement", title, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    ScriptManager.ClientObjects.AddControl("titleImage", titleImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                }
                ScriptManager.ClientObjects.AddControl("messagingControl", messagingControl, ScriptManager.ClientObject.ServerControlType.ClientObject);
                ScriptManager.ClientObjects.ModifyClientObject("allowDragging", AllowDragging.ToString().ToLower());
                // The localized 'Loading' string is the same one used in the callback's loading
                // panel, here sent quoted as loadingText.
                ScriptManager.ClientObjects.ModifyClientObject("loadingText", "\"" + rm.GetString("Loading") + "\"");
                if (AllowResizing || AllowDragging)
                {
                    if (EnableTitlebar)
                    {
                        // The n and s strips are registered only with a title bar. The e and w
                        // borders are registered further down whenever resizing or dragging is on.
                        ScriptManager.ClientObjects.AddControl("nResizer", nResizeDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                        ScriptManager.ClientObjects.AddControl("sResizer", sResizeDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    }
                }
                // The three okToClose strings are localized here and passed as quoted string
                // literals for the client's close confirmation.
                ScriptManager.ClientObjects.ModifyClientObject("okToCloseString1", "\"" + rm.GetString("okToClose1") + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("okToCloseString2", "\"" + rm.GetString("okToClose2") + "\"");
                ScriptManager.ClientObjects.ModifyClientObject("okToCloseString3", "\"" + rm.GetString("okToClose3") + "\"");
                // The iframe is registered only when it was created in OnLoad. Registering it
                // unconditionally would pass a null control.
                if (iframe != null)
                {
                    ScriptManager.ClientObjects.AddControl("iframe", iframe, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                }
                if (ContentUrl != null && ContentUrl != string.Empty)
                {
                    // The URL is sent quoted and only when it is non-empty. In callback mode with
                    // an iframe, this is how the client learns the real address behind
                    // about:blank.
                    ScriptManager.ClientObjects.ModifyClientObject("contentUrl", "\"" + ContentUrl + "\"");
                }
                if (EnableTitlebar)
                {
                    ScriptManager.ClientObjects.AddControl("titlebarDiv", titleDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    if (AllowDragging)
                    {
                        // A mousedown on the title bar starts a drag only when dragging is
                        // allowed.
                        ScriptManager.ClientEvents.Add(titleDiv, "mousedown", "#thisObj.startDrag(e)");
                    }
                }
                // The content div is registered in every configuration.
                ScriptManager.ClientObjects.AddControl("contentDiv", contentDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                // The same positive-only rule as the CSS limits in OnLoad applies here: zero or
                // negative limits send nothing.
                if (MaxHeight > 0)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("maxHeight", MaxHeight.ToString());
                }
                if (MaxWidth > 0)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("maxWidth", MaxWidth.ToString());
                }
                if (MinHeight > 0)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("minHeight", MinHeight.ToString());
                }
                if (MinWidth > 0)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("minWidth", MinWidth.ToString());
                }
                // This is the same condition that created the callback in OnLoad, so the client
                // object exists only when the callback was added.
                if (EnableAjaxLoading && ContentUrl == null)
                {
                    ScriptManager.ClientObjects.AddControl("contentCallback", contentCallback, ScriptManager.ClientObject.ServerControlType.ClientObject);
                }
                // DisableBackground is sent under the name modal.
                ScriptManager.ClientObjects.ModifyClientObject("modal", DisableBackground.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("disableOtherFrames", DisableOtherFrames.ToString().ToLower());
                if (!String.IsNullOrEmpty(ClientSideOnResize))
                {
                    ScriptManager.ClientObjects.ModifyClientObject("ClientSideOnResize", "\"" + ClientSideOnResize + "\"");
                }
                if (ClientSideOnShowWindowComplete != String.Empty)
                {
                    ScriptManager.ClientObjects.ModifyClientObject("clientOnShowWindow", "\"" + ClientSideOnShowWindowComplete + "\"");
                }
                if (Visible == true)
                {
                    // With Visible true, the client is told to show the window, and a delayed call
                    // to showWindow or showWindowCentered positions it.
                    ScriptManager.ClientObjects.ModifyClientObject("visible", "true");
                    // A start position is used if either coordinate is given, and the missing one
                    // defaults to 0. With neither given, the window is centred instead.
                    if (!Top.Equals(Unit.Empty) || !Left.Equals(Unit.Empty))
                    {
                        Top = Top.Equals(Unit.Empty) ? Unit.Pixel(0) : Top;
                        Left = Left.Equals(Unit.Empty) ? Unit.Pixel(0) : Left;
                        // "px" is stripped so the values pass as plain numbers, e.g. Left = 30px,
                        // Top = 0 gives showWindow(30, 0). The call is delayed 100 ms through
                        // setTimeout so the client object exists first. Non-pixel units such as
                        // 10% are passed through unchanged.
                        ScriptManager.ClientObjects.ExecuteScript("setTimeout(\"window.#thisObj.showWindow(" + Left.ToString().Replace("px", "") + ", " + Top.ToString().Replace("px", "") + ")\",100);");
                    }
                    else
                    {
                        // With neither Left nor Top given, the window is shown centred after the
                        // same 100 ms delay.
                        ScriptManager.ClientObjects.ExecuteScript("setTimeout(\"window.#thisObj.showWindowCentered()\", 100);");
                    }
                }
                else
                {
                    // With Visible false, the window stays hidden and off-screen as OnLoad styled
                    // it until client code shows it.
                    ScriptManager.ClientObjects.ModifyClientObject("visible", "false");
                }
                if (AllowResizing || AllowDragging)
                {
                    // The side borders are registered whenever resizing or dragging is on, even
                    // without a title bar.
                    ScriptManager.ClientObjects.AddControl("eBorder", eResizeDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                    ScriptManager.ClientObjects.AddControl("wBorder", wResizeDiv, ScriptManager.ClientObject.ServerControlType.HtmlElement);
                }
                // A window flagged dirty on the server is marked dirty on the client once the
                // script object exists.
                if (Dirty)
                {
                    ScriptManager.ClientObjects.ExecuteScript("window.#thisObj.setDirty()");
                }
            
                // Key events are caught at document level so escape handling works even when focus
                // is outside the window.
                ScriptManager.ClientEvents.Add("document", "keydown", "#thisObj.keyDown(e);");
                // Both handlers go to the client object's keyDown and keyUp with the browser
                // event.
                ScriptManager.ClientEvents.Add("document", "keyup", "#thisObj.keyUp(e);");
                // The callback-complete hook calls the window's client object through its
                // ClientID. That id is distinct from the "_dom"-suffixed element id.
                contentCallback.ClientSideOnCallbackComplete = "function(){" + ClientID + ".contentCallbackComplete();}";
                if (EnableTitlebar && ShowCloseButton)
                {
                    // An empty ClientSideOnCloseButtonClick keeps the default of hiding the
                    // window. Otherwise the named function is called with no arguments and the
                    // window is not hidden automatically.
                    if (ClientSideOnCloseButtonClick == string.Empty)
                    {
                        // By default, both a click and the keyboard hide the window through
                        // hideWindow.
                        ScriptManager.ClientEvents.Add(closeButton, "click", "#thisObj.hideWindow()", "#thisObj.closeButtonClickHandler", true);
                        // Key codes 32 (space) and 13 (enter) trigger the close button from the
                        // keyboard, matching its tabindex of 0.
                        ScriptManager.ClientEvents.Add(closeButton, "keypress", "if (getKeyCode(e) == 32 || getKeyCode(e) == 13) #thisObj.hideWindow()", "#thisObj.closeButtonKeyPressHandler", true);
                    }
                    else
                    {
                        // With a custom handler the named function is called with no arguments,
                        // e.g. 'confirmClose' gives confirmClose(), and hideWindow is not called.
                        ScriptManager.ClientEvents.Add(closeButton, "click", ClientSideOnCloseButtonClick + "()", "#thisObj.closeButtonClickHandler", true);
                        ScriptManager.ClientEvents.Add(closeButton, "keypress", "if (getKeyCode(e) == 32 || getKeyCode(e) == 13) " + ClientSideOnCloseButtonClick + "()", "#thisObj.closeButtonKeyPressHandler", true);
                    }
                    // The flag is set on mousedown, which fires before click, so client code can
                    // tell a close-button press apart from other mouse-downs.
                    ScriptManager.ClientEvents.Add(closeButton, "mousedown", "#thisObj.closeClicked = true");
                }
                if (ClientSideOnClose != null && ClientSideOnClose != string.Empty)
                {
                    // ClientSideOnClose must name a global function. It is looked up as
                    // window['name'] rather than run as script text.
                    ScriptManager.ClientObjects.ModifyClientObject("clientSideOnClose", "window['" + ClientSideOnClose + "']");
                }
                // Each strip starts a resize with its direction letter on mousedown. w2 and e2
                // send 'w' and 'e', the same as the side borders they extend.
                if (AllowResizing && EnableTitlebar)
                {
                    ScriptManager.ClientEvents.Add(nResizeDiv, "mousedown", "#thisObj.startResize(e, 'n')");
                    ScriptManager.ClientEvents.Add(eResizeDiv, "mousedown", "#thisObj.startResize(e, 'e')");
                    ScriptManager.ClientEvents.Add(sResizeDiv, "mousedown", "#thisObj.startResize(e, 's')");
                    ScriptManager.ClientEvents.Add(wResizeDiv, "mousedown", "#thisObj.startResize(e, 'w')");
                    ScriptManager.ClientEvents.Add(nwResizeDiv, "mousedown", "#thisObj.startResize(e, 'nw')");
                    ScriptManager.ClientEvents.Add(neResizeDiv, "mousedown", "#thisObj.startResize(e, 'ne')");
                    ScriptManager.ClientEvents.Add(w2ResizeDiv, "mousedown", "#thisObj.startResize(e, 'w')");
                    ScriptManager.ClientEvents.Add(e2ResizeDiv, "mousedown", "#thisObj.startResize(e, 'e')");
                    ScriptManager.ClientEvents.Add(swResizeDiv, "mousedown", "#thisObj.startResize(e, 'sw')");
                    ScriptManager.ClientEvents.Add(seResizeDiv, "mousedown", "#thisObj.startResize(e, 'se')");
                }

                // These three flags are sent in every configuration, in lowercase 'true'/'false'
                // form.
                ScriptManager.ClientObjects.ModifyClientObject("resizeOnChildClose", EnableResizeOnChildClose.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("enableOnScreenCheck", EnableOnScreenCheck.ToString().ToLower());
                ScriptManager.ClientObjects.ModifyClientObject("animateResize", EnableAnimateResize.ToString().ToLower());

                // The outer element is written with "_dom" appended to its ID, so its HTML id
                // differs from the client id used by the script object (see ClientID in the
                // callback-complete handler). The ID is put back straight after the begin tag.
                // Children and later lookups see the unsuffixed ID, so the append and the restore
                // must stay paired around base.RenderBeginTag.
                ID += "_dom";
                base.RenderBeginTag(writer);
                ID = ID.Replace("_dom", "");
            }
		}

        /// <summary>
        /// Markup placed between the control tags goes into the content div, not beside the title
        /// bar and resizers.
        /// </summary>
        protected override void AddParsedSubObject(object obj)
        {
            // Text between the tags arrives as a LiteralControl, so the cast holds for plain text
            // as well as server controls. Nothing is passed to the base, so parsed content never
            // lands beside the chrome.
            contentDiv.Controls.Add((Control)obj);
        }
    }
}
