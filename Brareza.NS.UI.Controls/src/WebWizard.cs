/*
 * Builds a server web control for a multi-step wizard: it sends the list of wizard pages to the
 * browser, and client script does the navigation. The constructor builds the whole child control
 * tree once: header, loading panel, body, three message frames, and a footer with four disabled
 * buttons. Most appearance properties then write straight through to those child controls. OnInit
 * hooks the Load handler and loads properties from the query string. The Load handler saves the
 * control into session under its instance GUID, registers script variables, a stylesheet link and
 * the behaviour script, and hides everything but the loading panel. Render writes the child tree
 * followed by an XML data island with each page's index, friendly name and URL.
 */
namespace Brareza.NS.UI.Controls
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Xml;
	using System.IO;
	using System.Text;

	using Brareza.NS.UI.Controls.Utilities;
	using Brareza.NS.UI.Controls.Utilities.Persister;
	using Persister = Brareza.NS.UI.Controls.Utilities.Persister;
	using Brareza.NS.UI.Controls.Utilities.Converters;

	using Image = System.Web.UI.WebControls.Image;
	using ColorConverter = Brareza.NS.UI.Controls.Utilities.Converters.ColorConverter;

	/// <summary>
	///	Wizard web control that will render Wizard with pages defined in FriendlyName, URL format,
	///	will show the progress of wizard using a format defined in ProgressDisplayFormat and enabled
	///	disabled Wizard buttons (Next, Back, Finish) appropriately on all pages.
	/// </summary>
	[DefaultProperty("WizardName"),
	ToolboxData("<link href='include/AeXSG.css' type='text/css' rel='stylesheet'><{0}:WebWizard runat=server width='600px' height='500px' ></{0}:WebWizard>")]
	public class WebWizard : WebControl
	{
		//Member variables	
		private const int m_iMessageFrameHeight = 42;

		/// <summary>
		/// Emitted to the browser by name as sWizardMode; the WizardMode setter refuses a value
		/// that carries both the Simple and the Advanced flag.
		/// </summary>
		private WizardMode	m_eWizardMode = WizardMode.Simple;
		/// <summary>
		/// Read only in RegisterWebWizardPropertiesOnClient, where it becomes the literal
		/// bShowSummaryPage = true or false.
		/// </summary>
		private bool m_bSummaryPage = true;
		/// <summary>
		/// Holds a page's friendly name, not its index or URL; SetNextActivePageByIndex fills it
		/// from the page collection.
		/// </summary>
		private string m_sNextActivePage = "";
		/// <summary>
		/// Empty until set directly or through SetSummaryPageByIndex, which stores a friendly name
		/// taken from the collection.
		/// </summary>
		private string m_sSummaryPageFriendlyName = "";

		//Metadata: HeaderFooter Frames
		private string m_sWizardTitle = "Wizard Title", m_sWizardSubTitle = "Wizard Sub Title", 
				m_sProgressFormat = "Step {0} of {1}",
				m_sWizardName = "Brareza Wizard", m_sHeaderImageUrl = @"Images\Wiz_Img_Small.gif", 
				m_sFooterImageUrl = @"Images\brarezalogo4.gif",
				m_sCriticalErrorIconUrl = @"Images\Ani-Critical.gif", m_sWarningIconUrl = @"Images\icnExclaim16.gif",
				m_sInformationIconUrl = @"Images\icnInfo16.gif";

		/// <summary>
		/// Keyed by page URL with the friendly name as value, which is how RenderWizardInfoXml and
		/// the index methods read it.
		/// </summary>
		private WizardPageCollection m_collWizardPages;

		//Design Time Meta Data
		private Panel		m_panelHeader,		
							m_panelBody, 
							m_panelFooter,
							m_panelWarnings,
							m_panelInformation,
							m_panelCriticalErrors, 
							m_panelLoadingWizard;

		/// <summary>
		/// Kept as fields so the URL and alternate-text properties can update the rendered images
		/// after construction.
		/// </summary>
		private Image		m_imgHeaderImage,
							m_imgFooterImage,
							m_imgCriticalErrorIcon,
							m_imgWarningIcon,
							m_imgInformationIcon;

		/// <summary>
		/// The text properties write into these labels, HTML-encoding the value; the constructor's
		/// initial text is assigned as is.
		/// </summary>
		private Label		m_lblWizName,
							m_lblWizTitle,
							m_lblWizSubTitle,
							m_lblProgress;

		/// <summary>
		/// Header and footer defaults. RenderHeaderFrame and RenderFooterPanel read them through
		/// the property getters, and field initializers run before the constructor body, so those
		/// getters already return these values.
		/// </summary>
		private Color m_WizardBackColor = ColorTranslator.FromHtml("#888467");
		private Color m_WizardForeColor = ColorTranslator.FromHtml("#fffcf0");
		/// <summary>
		/// Shared CSS class applied to both header and footer panels; the alternate texts start
		/// empty.
		/// </summary>
		private string				m_sHeaderFooterCssClass = "wizTopBottomBackground",
									m_sHeaderImageAlt = "",
									m_sFooterImageAlt = "",
									m_sCriticalErrorIconAlt = "",
									m_sWarningIconAlt = "",
									m_sInformationIconAlt = "";

		/// <summary>
		/// Not added to Controls; RenderWizardInfoXml fills it and renders it by hand after the
		/// child tree.
		/// </summary>
		Xml					m_xmlWizardPagesInfo;

		/// <summary>
		/// Must end in a separator because Load appends WebWizard.js directly to it; the
		/// BehaviourPath setter enforces this for assigned values.
		/// </summary>
		private string		m_sBehaviourPath = @"Include\";

		/// <summary>
		/// No range check anywhere; the value is emitted to the client as a bare number.
		/// </summary>
		private int			m_iStartPageIndex = 0;

		private string		m_sApplyButtonText = "Apply", m_sApplyButtonAccessKey = "";

		/// <summary>
		/// Written into no control; it reaches the browser only as the sPageLoadingMessage script
		/// variable built during Load.
		/// </summary>
		private string m_sPageLoadingMessage = "Loading...";
		private	bool m_bDisableWizardButtonsWhileLoading = true;

		private object m_oCustomData;

		/// <summary>
		/// Cleared and then replaced in Load by the request's own query string collection.
		/// </summary>
		internal System.Collections.Specialized.NameValueCollection m_collQueryString = new System.Collections.Specialized.NameValueCollection();
		internal Guid m_InstanceGuid = Guid.Empty;	// Unique GUID for this instance of the WebWizard
		/// <summary>
		/// Raised whenever CustomData is assigned.
		/// </summary>
		internal bool m_bSaveWizard = false;

		private bool m_bSameWidthButtons = true;
		/// <summary>
		/// The default of 70 matches the 70px width written into each footer button's style.
		/// </summary>
		private int m_iMinButtonWidth = 70;

		/// <summary>
		/// Both redirect URLs are emitted as escaped script strings during Load; empty by default.
		/// </summary>
		private string m_sOKRedirectURL = String.Empty;
		private string m_sCancelRedirectURL = String.Empty;

		/// <summary>
		/// Empty by default, in which case the stylesheet link emitted in Load has an empty href.
		/// </summary>
		private string m_sCssPath = String.Empty;

		/// <summary>
		///		Constructor for Wizard control to set the header and footer frame.
		/// </summary>
		public WebWizard()
		{
			m_collWizardPages = new WizardPageCollection(this);
			m_xmlWizardPagesInfo = new System.Web.UI.WebControls.Xml();
			m_oCustomData = new object();

			
			// The call order fixes the order of Controls and so the order base.Render writes them:
			// header, loading panel, body, information, warning and error frames, then footer.
			// Property setters write into controls created here, so all of these must exist before
			// any setter can run.
			RenderHeaderFrame();	

			RenderLoadingMessageFrame();

			// The body receives no children here; Load hides it together with the header and
			// footer.
			m_panelBody = new Panel();
			m_panelBody.ID = "divBody";
			m_panelBody.Attributes["style"] = "PADDING: 5px; BACKGROUND: #EEEEEE; MARGIN:0px";
			
			m_panelBody.Height = Unit.Percentage(100);
			m_panelBody.Width = Unit.Percentage(100);
			this.Controls.Add(m_panelBody);
			
			RenderInformationMessageFrame();
			RenderWarningMessageFrame();
			RenderCriticalErrorMessageFrame();
			
			RenderFooterPanel();

			// A new GUID per instance; Load uses it both to scope the session store and, in braces
			// format, as the save key.
			m_InstanceGuid = Guid.NewGuid();
		}

		//Properties
#region UI Meta-Data 
		[
		Category("Header and Footer Appearance"),
		Description("The name for the WebWizard, which will be displayed in the footer frame of control"),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string WizardName 
		{ 
			get 
			{ 
				return m_sWizardName; 
			} 
			set 
			{ 
				// The field keeps the raw value for the getter while the label gets the encoded
				// one, so "A & B" is stored as is and displayed from "A &amp; B".
				m_sWizardName = value; 
				m_lblWizName.Text = HttpUtility.HtmlEncode(value);
			} 
		}
		[
		Category("Header and Footer Appearance"),
		Description("The title displayed in the Header of the WebWizard. This title can be changed for every page."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string WizardTitle 
		{ 
			get 
			{ 
				return m_sWizardTitle; 
			} 
			set 
			{ 
				m_sWizardTitle = value; 
				m_lblWizTitle.Text = HttpUtility.HtmlEncode(value);
			}
		}

		[
		Category("Header and Footer Appearance"),
		Description("The sub title displayed below the title in the Header of the WebWizard. This sub title can be changed for every page."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string WizardSubTitle 
		{ 
			get 
			{ 
				return m_sWizardSubTitle; 
			} 
			set 
			{ 
				m_sWizardSubTitle = value;
				m_lblWizSubTitle.Text = HttpUtility.HtmlEncode(value);
			} 
		}
		
		[
		Category("Header and Footer Appearance"),
		Description(
			@"The format in which the progress of the Wizard will be displayed. User can specify variables for the page index 
						and the total count of pages."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string ProgressDisplayFormat
		{
			get 
			{
				return m_sProgressFormat;
			}
			set
			{
				// The label shows the format string itself, placeholders included, such as "Step
				// {0} of {1}"; nothing on the server fills in the numbers.
				m_sProgressFormat = value;
				m_lblProgress.Text = HttpUtility.HtmlEncode(value);
			}
		}

		[
		Description("The message which will be displayed in place of progress message, while any page is loading in WebWizard."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string PageLoadingMessage
		{
			get
			{
				return m_sPageLoadingMessage;
			}
			set
			{
				// Because the value is read once in Load, a change made after the Load handler has
				// run does not reach the page.
				m_sPageLoadingMessage = value;
			}
		}

		[
		Category("Header and Footer Appearance"),
		Description("Background Color of header and footer of the WebWizard."),
		Persist(Persister.Scope.Server),
		CommandLineArgument(typeof(ColorConverter)),
		Browsable(true)
		]
		public Color WizardBackColor
		{
			get
			{
				return m_WizardBackColor;
			}
			set
			{
				// Header and footer share one background, so both panels are updated together.
				m_WizardBackColor = value;
				m_panelHeader.BackColor = value;
				m_panelFooter.BackColor = value;
			}
		}

		[
		Category("Header and Footer Appearance"),
		Description("Fore color of header and footer of the WebWizard. This will be the color for the text on Header and Footer of WebWizard."),
		Persist(Persister.Scope.Server),
		CommandLineArgument(typeof(ColorConverter)),
		Browsable(true)
		]
		public Color WizardForeColor
		{
			get
			{
				return m_WizardForeColor;
			}
			set
			{
				// The same fore color goes to all four header and footer labels so their text
				// stays uniform.
				m_WizardForeColor = value;
				m_lblWizName.ForeColor = value;
				m_lblProgress.ForeColor = value;
				m_lblWizTitle.ForeColor = value;
				m_lblWizSubTitle.ForeColor = value;
			}
		}

		[
		Category("Header and Footer Appearance"),
		Description("Css class for the Header and Footer of the WebWizard."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string WizardHeaderFooterCssClass
		{
			get
			{
				return m_sHeaderFooterCssClass;
			}
			set
			{
				// Both panels get the class; this replaces the default class given to them by
				// RenderHeaderFrame and RenderFooterPanel.
				m_sHeaderFooterCssClass = value;
				m_panelHeader.CssClass = value;
				m_panelFooter.CssClass = value;
			}
		}

		[
		Category("Header and Footer Appearance"),
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("Url of the image displayed in the WebWizard header."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		] 
		public string HeaderImageURL 
		{ 
			get
			{
				return m_sHeaderImageUrl;
			}
			set
			{
				// Like the other URL and alternate-text properties, the setter keeps the field and
				// the image control in step, while the getter returns the field.
				m_sHeaderImageUrl = value;
				m_imgHeaderImage.ImageUrl = value;
			}
		}

		[
		Category("Header and Footer Appearance"),
		Description("Alternate Text for the image displayed in the WebWizard header."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		] 
		public string HeaderImageAlternateText 
		{ 
			get
			{
				return m_sHeaderImageAlt;
			}
			set
			{
				m_sHeaderImageAlt = value;
				m_imgHeaderImage.AlternateText = value;
			}
		}

		[
		Category("Header and Footer Appearance"),
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("Url of the logo image displayed in the WebWizard footer."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string FooterImageURL 
		{ 
			get
			{
				return m_sFooterImageUrl;
			}
			set
			{
				m_sFooterImageUrl = value;
				m_imgFooterImage.ImageUrl = value;
			}
		}

		[
		Category("Header and Footer Appearance"),
		Description("Alternate Text for the logo image displayed in the WebWizard footer."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		] 
		public string FooterImageAlternateText 
		{ 
			get
			{
				return m_sFooterImageAlt;
			}
			set
			{
				m_sFooterImageAlt = value;
				m_imgFooterImage.AlternateText = value;
			}
		}
#endregion UI Meta-Data 

#region Message panel meta data
		[
		Category("Error Message Frame Appearance"),
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("Url of the icon displayed in Critical Error Message frame."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string CriticalErrorIconURL 
		{ 
			get
			{
				return m_sCriticalErrorIconUrl;
			}
			set
			{
				m_sCriticalErrorIconUrl = value;
				m_imgCriticalErrorIcon.ImageUrl = value;
			}
		}

		[
		Category("Error Message Frame Appearance"),
		Description("Alternate Text for the icon displayed in Critical Error Message frame."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		] 
		public string CriticalErrorIconAlternateText 
		{ 
			get
			{
				return m_sCriticalErrorIconAlt;
			}
			set
			{
				m_sCriticalErrorIconAlt = value;
				m_imgCriticalErrorIcon.AlternateText = value;
			}
		}

		[
		Category("Error Message Frame Appearance"),
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("Url of the icon displayed in Warning Message frame."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string WarningIconURL 
		{ 
			get
			{
				return m_sWarningIconUrl;
			}
			set
			{
				m_sWarningIconUrl = value;
				m_imgWarningIcon.ImageUrl = value;
			}
		}

		[
		Category("Error Message Frame Appearance"),
		Description("Alternate Text for the icon displayed in Warning Message frame."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		] 
		public string WarningIconAlternateText 
		{ 
			get
			{
				return m_sWarningIconAlt;
			}
			set
			{
				m_sWarningIconAlt = value;
				m_imgWarningIcon.AlternateText = value;
			}
		}

		[
		Category("Error Message Frame Appearance"),
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("Url of the icon displayed in Information Message frame."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		]
		public string InformationIconURL 
		{ 
			get
			{
				return m_sInformationIconUrl;
			}
			set
			{
				m_sInformationIconUrl = value;
				m_imgInformationIcon.ImageUrl = value;
			}
		}

		[
		Category("Error Message Frame Appearance"),
		Description("Alternate Text for the icon displayed in Information Message frame."),
		Persist(Persister.Scope.Server),
		CommandLineArgument
		] 
		public string InformationIconAlternateText 
		{ 
			get
			{
				return m_sInformationIconAlt;
			}
			set
			{
				m_sInformationIconAlt = value;
				m_imgInformationIcon.AlternateText = value;
			}
		}

#endregion Message panel meta data

		[
		Description("Collection of the WebWizard Pages added to the WebWizard."),
		Persist(Persister.Scope.Server)
		]
		public WizardPageCollection WizardPages
		{
			get
			{
				return m_collWizardPages;
			}
			set
			{
				// Replaces the collection outright; RenderWizardInfoXml and the two index methods
				// read whichever collection is current when they run.
				m_collWizardPages = value;
			}
		}

		[
		Description("Mode in which the WebWizard will run."),
		CommandLineArgument(typeof(WizardModeConverter)),
		Persist(Persister.Scope.Server)
		]
		public WizardMode WizardMode
		{
			get
			{
				return m_eWizardMode;
			}
			set
			{
				// Both bits are tested with bitwise AND, so a value holding the Simple and the
				// Advanced bit together throws a plain Exception and the old mode is kept.
				if (((value & WizardMode.Advanced) != 0) && ((value & WizardMode.Simple) != 0))
				{
					throw new Exception("Simple and Advanced modes can not be applied together to one WebWizard.");
				}
				else
				{
					m_eWizardMode = value;
				}
			}
		}

		[
		Description("Property in which user can set any custom data which will be available to all pages."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public object CustomData
		{
			get
			{
				return m_oCustomData;
			}
			set
			{
				m_oCustomData = value;
				// The flag is raised on every assignment, including assigning the same object
				// again.
				m_bSaveWizard = true;
			}
		}

		[
		Description("Boolean property to indicate whether to show Summary page as last page of WebWizard or not."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public bool SummaryPage
		{
			get
			{
				return m_bSummaryPage;
			}
			set
			{
				m_bSummaryPage = value;
			}
		}
		[
		Description(
			@"FriendlyName of the SummaryPage for the WebWizard control. If left empty then by default the 
			last page added to WebWizardPage collection is taken as SummaryPage."), 
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public string SummaryPageFriendlyName
		{
			get
			{
				return m_sSummaryPageFriendlyName;
			}
			set
			{
				m_sSummaryPageFriendlyName = value;
			}
		}

		[
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), 
		Description("Location of the folder in which the client side behaviour path for WebWizard control i.e. WebWizard.js is kept."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public string BehaviourPath
		{
			get
			{
				return m_sBehaviourPath;
			}
			set
			{
				// Adds a trailing separator only when the value ends in neither kind. It picks "/"
				// unless the value contains only backslashes: "Scripts\Wiz" becomes
				// "Scripts\Wiz\", "js" becomes "js/", "a/b\c" becomes "a/b\c/", and an empty value
				// becomes "/". A null value throws from EndsWith.
				if ((!(value.EndsWith(@"\"))) & (!(value.EndsWith("/"))))
				{
					string sSep = "/";
					if (value.IndexOf("/") != -1)
					{
						sSep = "/";
					}
					else if (value.IndexOf(@"\") != -1)
					{
						sSep = @"\";
					}
					if (!(value.EndsWith(sSep)))
					{
						value = value + sSep;
					}
				}
				m_sBehaviourPath = value;
			}
		}

		[
		Description("Zero based index of the page which will be activated first in WebWizard."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public int StartPageIndex
		{
			get
			{
				return m_iStartPageIndex;
			}
			set
			{
				// Any int is accepted, including negative values or values beyond the page count;
				// the browser receives it unchanged.
				m_iStartPageIndex = value;
			}
		}

		public string NextActivePage
		{
			get
			{
				return m_sNextActivePage;
			}
			set
			{
				m_sNextActivePage = value;
			}
		}

		[
		Description("Text to be displayed on the Wizard 'Finish' button when 'Summary' page is active in WebWizard."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public string ApplyButtonText
		{
			get
			{
				return m_sApplyButtonText;
			}
			set
			{
				m_sApplyButtonText = value;
			}
		}
		
		[
		Description("Access key for the 'Apply' button, i.e. the 'Finish' button when 'Summary' page is active."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public string ApplyButtonAccessKey
		{
			get
			{
				return m_sApplyButtonAccessKey;
			}
			set
			{
				m_sApplyButtonAccessKey = value;
			}
		}
		[
		Description("To disable the Wizard buttons while any page is getting loaded in the WebWizard."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public bool DisableWizardButtonsWhileLoading
		{
			get
			{
				return m_bDisableWizardButtonsWhileLoading;
			}
			set
			{
				m_bDisableWizardButtonsWhileLoading = value;
			}
		}

		public Guid InstanceGuid
		{
			get
			{
				// Read-only; set once in the constructor and used as the session key in Load.
				return m_InstanceGuid;
			}
		}

#region Property to set up the Wizard Buttons.

		[
		Description("Property to set or get the option for setting wizard button width. When set to True then width of all buttons will be set equal to the maximum width else every button will resize independently."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public bool SameWidthButtons
		{
			get
			{
				return m_bSameWidthButtons;
			}
			set
			{
				m_bSameWidthButtons = value;
			}
		}

		[
		Description("Property to set or get the minimum width to be kept while resizing the wizard buttons."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public int MinimumButtonWidth
		{
			get
			{
				return m_iMinButtonWidth;
			}
			set
			{
				m_iMinButtonWidth = value;
			}
		}

		[
		Description("Property to set or get the URL of page which will replace the wizard container page when user clicks OK button."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public string OKRedirectURL
		{
			get
			{
				return m_sOKRedirectURL;
			}
			set
			{
				m_sOKRedirectURL = value;
			}
		}

		[
		Description("Property to set or get the URL of page which will replace the wizard container page when user clicks Cancel button."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public string CancelRedirectURL
		{
			get
			{
				return m_sCancelRedirectURL;
			}
			set
			{
				m_sCancelRedirectURL = value;
			}
		}


#endregion Property to set up the Wizard Buttons.

		[
		Description("Property to set or get the path from where the Css will be loaded."),
		CommandLineArgument,
		Persist(Persister.Scope.Server)
		]
		public string CssPath
		{
			get
			{
				return m_sCssPath;
			}
			set
			{
				m_sCssPath = value;
			}
		}			


		/// <summary>
		/// Write out the Wizard component followed by the XML data island with the wizard pages.
		/// </summary>
		/// <param name="writer">The HtmlTextWriter to use for rendering</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// base.Render writes the control's own tag and the child tree built in the
			// constructor. The data island follows after the end tag, outside the control's
			// element.
			base.Render (writer);
			RenderWizardInfoXml(writer);
		}

		/// <summary>
		/// OnLoad event: this is executed before Render
		/// </summary>
		/// <param name="e">Standard argument to an OnLoad event</param>
		private void WebWizard_OnLoad(object sender, EventArgs e)
		{
			// Save this control
			SessionStore oSessionStore = new SessionStore(this.Page.Session, m_InstanceGuid);
			// The store is scoped by the instance GUID, and the object is saved under that GUID in
			// upper-case braces format, like "{0F8FAD5B-...}". This runs when the control's Load
			// fires, which in the ASP.NET lifecycle comes after the page's own Load handler.
			Persister.Persister persister = new Persister.Persister(oSessionStore);
			persister.SaveObject(m_InstanceGuid.ToString("B").ToUpper(), this);

			// The old collection is emptied and the field is then pointed at the request's query
			// string collection.
			m_collQueryString.Clear();
			m_collQueryString = Page.Request.QueryString;

			// This is registered before the WizLoad script below, so the variables come ahead of
			// the webWizard_OnLoad call in registration order.
			RegisterWebWizardPropertiesOnClient();
	
			// CSS path is attribute-encoded because it sits inside single quotes; an empty CssPath
			// yields href=''.
			string sCSS = @"<link href='" + EncodeAttribute(CssPath) + @"' type='text/css' rel='stylesheet'>";
			this.Page.RegisterClientScriptBlock("Css", sCSS);
			
			// BehaviourPath ends in a separator, so the default gives a script source of
			// "Include\WebWizard.js".
			string sRegisterStartup = @"<Script language='javascript' src='" + EncodeAttribute(BehaviourPath) + @"WebWizard.js'></Script>";
			sRegisterStartup+= @"<Script id='WizLoad'>webWizard_OnLoad(); </Script>";

			this.Page.RegisterStartupScript("WizLoad", sRegisterStartup);

			// Header, body and footer start hidden, and the loading panel is stretched absolutely
			// over the whole area, so the first paint shows only the loading panel. Nothing in
			// this class shows the other panels again.
			m_panelHeader.Style.Add("DISPLAY", "none");
			m_panelBody.Style.Add("DISPLAY", "none");
			m_panelFooter.Style.Add("DISPLAY", "none");

			// Assigning Attributes["style"] replaces the whole style string set when these frames
			// were built. That is why each string repeats margin, padding and overflow while
			// adding position or DISPLAY: none.
			m_panelLoadingWizard.Attributes["style"] = @"LEFT: 0px; WIDTH: 100%; POSITION: absolute; TOP: 0px; HEIGHT: 100%; BACKGROUND: #EEEEEE; MARGIN:0px; PADDING: 0px";
			m_panelCriticalErrors.Attributes["style"] = @"OVERFLOW: auto; DISPLAY: none; MARGIN: 0px; PADDING: 0px";
			m_panelWarnings.Attributes["style"] = @"OVERFLOW: auto; DISPLAY: none; MARGIN: 0px; PADDING: 0px";
			m_panelInformation.Attributes["style"] = @"OVERFLOW: auto; DISPLAY: none; MARGIN: 0px; PADDING: 0px";
		}

		/// <summary>
		/// OnInit event: Hook up the OnLoad event
		/// </summary>
		/// <param name="e">Base OnInit argument</param>
		protected override void OnInit(EventArgs e)
		{
			// Load is hooked before base.OnInit raises Init, and query-string values are loaded
			// after it. Markup attributes are already applied by then, so query-string values
			// replace them, and code in the page's Load handler can still override both.
			Load += new EventHandler(this.WebWizard_OnLoad);
			base.OnInit (e);
			CommandLineParser parser = new CommandLineParser(Page.Request.QueryString);
			parser.LoadObjectFromCommandLine(this);
		}		


		private void RenderLoadingMessageFrame()
		{
			// The frame is layout only: a full-size table centring an empty divWizLoadingMsg div;
			// the server puts no text into it.
			m_panelLoadingWizard = new Panel();
			m_panelLoadingWizard.ID = "divLoadingWizard";
			// Load replaces this style with one that also pins the panel absolutely at full
			// height.
			m_panelLoadingWizard.Attributes["style"] = @"LEFT: 0px; WIDTH: 100%; BACKGROUND: #EEEEEE; MARGIN:0px; PADDING: 0px";

			Table tblLoadingMessage = new Table();
			tblLoadingMessage.Width = Unit.Percentage(100);
			tblLoadingMessage.Height = Unit.Percentage(100);
			m_panelLoadingWizard.Controls.Add(tblLoadingMessage);

			TableRow trLoadingFrame = new TableRow();
			trLoadingFrame.VerticalAlign = VerticalAlign.Middle;
			tblLoadingMessage.Rows.Add(trLoadingFrame);

			TableCell tdLoadingFrame = new TableCell();
			tdLoadingFrame.HorizontalAlign = HorizontalAlign.Center;
			tdLoadingFrame.VerticalAlign = VerticalAlign.Middle;
			trLoadingFrame.Cells.Add(tdLoadingFrame);

			Panel divWizLoadingMsg = new Panel();
			divWizLoadingMsg.ID = "divWizLoadingMsg";
			divWizLoadingMsg.HorizontalAlign = HorizontalAlign.Center;
			divWizLoadingMsg.Style.Add("FONT-WEIGHT", "bold");
			tdLoadingFrame.Controls.Add(divWizLoadingMsg);

			this.Controls.Add(m_panelLoadingWizard);			
		}

		/// <summary>
		/// Renders the Header panel including Headerimage.
		/// </summary>
		private void RenderHeaderFrame()
		{
			// Runs first in the constructor; it reads the property getters, which return the field
			// defaults at that point.
			m_panelHeader = new Panel();
			m_panelHeader.ID = "divHeader";
			m_panelHeader.BackColor = WizardBackColor;
			m_panelHeader.CssClass = WizardHeaderFooterCssClass;
			m_panelHeader.Width = Unit.Percentage(100);			
			this.Controls.Add(m_panelHeader);

			// Header layout is one row: a left cell holding a nested table with the title above
			// the subtitle, and a right cell holding the image.
			Table tblHeader = new Table();
			tblHeader.ID = "tblHeader";
			// The chained assignment sets all three to 0; BorderWidth takes the int through Unit's
			// implicit conversion to pixels.
			tblHeader.BorderWidth = tblHeader.CellPadding = tblHeader.CellSpacing = 0;
			tblHeader.Width = Unit.Percentage(100);
			
			TableRow trHeader = new TableRow();
			tblHeader.Rows.Add(trHeader);

			TableCell tdTitles = new TableCell();
			tdTitles.HorizontalAlign = HorizontalAlign.Left;
			tdTitles.VerticalAlign = VerticalAlign.Top;
			trHeader.Cells.Add(tdTitles);

			Table tblTitles = new Table();
			tblTitles.BorderWidth = tblTitles.CellPadding = tblTitles.CellSpacing = 0;
			tblTitles.Width = Unit.Percentage(100);
			tblTitles.Attributes["style"] = "MARGIN-TOP: 3px";
			tdTitles.Controls.Add(tblTitles);

			TableRow trTitles = new TableRow();
			tblTitles.Rows.Add(trTitles);
			trTitles.VerticalAlign = VerticalAlign.Top;
			TableCell tdTitle = new TableCell();
			trTitles.Cells.Add(tdTitle);
			tdTitle.HorizontalAlign = HorizontalAlign.Left;
			
			m_lblWizTitle = new Label();
			m_lblWizTitle.ID = "divWizTitle";
			m_lblWizTitle.Attributes["style"] = "MARGIN-LEFT: 10px; FONT-WEIGHT: bolder; FONT-SIZE: medium; FONT-FAMILY: Verdana, Arial";
			m_lblWizTitle.ForeColor = WizardForeColor;
			// The initial text is the raw default; only later assignments through WizardTitle are
			// HTML-encoded.
			m_lblWizTitle.Text = WizardTitle;
			m_lblWizTitle.Width = Unit.Percentage(100);
			tdTitle.Controls.Add(m_lblWizTitle);

			m_lblWizSubTitle = new Label();
			m_lblWizSubTitle.ID = "divWizSubTitle";
			m_lblWizSubTitle.Attributes["style"] = "MARGIN-LEFT: 30px; FONT-SIZE: x-small; FONT-FAMILY: Verdana, Arial";
			m_lblWizSubTitle.ForeColor = WizardForeColor;
			m_lblWizSubTitle.Text = WizardSubTitle;
			m_lblWizSubTitle.Width = Unit.Percentage(100);
			tdTitle.Controls.Add(m_lblWizSubTitle);

			
			TableCell tdHeaderLogo = new TableCell();
			tdHeaderLogo.HorizontalAlign = HorizontalAlign.Right;
			tdHeaderLogo.VerticalAlign = VerticalAlign.Middle;
			trHeader.Cells.Add(tdHeaderLogo);
			
			m_imgHeaderImage = new Image();
			m_imgHeaderImage.ID = "imgHeader";
			m_imgHeaderImage.ImageUrl = HeaderImageURL;
			m_imgHeaderImage.AlternateText = HeaderImageAlternateText;
			m_imgHeaderImage.Attributes["style"] = "MARGIN: 4px";
			tdHeaderLogo.Controls.Add(m_imgHeaderImage);

			// The panel is already in Controls, so attaching its table last does not change where
			// it renders.
			m_panelHeader.Controls.Add(tblHeader);			

		}

		/// <summary>
		/// Renders Footer panel including footer image and footer logo.
		/// </summary>
		private void RenderFooterPanel()
		{
			// Footer layout is a two-row table. Row one holds the logo cell and the buttons cell,
			// each spanning both rows, with the name cell between them. Row two holds only the
			// progress cell, which the row spans place under the name.
			m_panelFooter = new Panel();
			m_panelFooter.ID = "divFooter";
			m_panelFooter.CssClass = WizardHeaderFooterCssClass;
			m_panelFooter.BackColor = WizardBackColor;
			m_panelFooter.Width = Unit.Percentage(100);	
			this.Controls.Add(m_panelFooter);

			Table tblFooter = new Table();
			tblFooter.ID = "tblFooter";
			tblFooter.BorderWidth = tblFooter.CellPadding = tblFooter.CellSpacing = 0;
			tblFooter.Width = Unit.Percentage(100);
			m_panelFooter.Controls.Add(tblFooter);
			

			//Rendering Image and Text (WizardName)
			TableRow trFooter = new TableRow();
			tblFooter.Rows.Add(trFooter);

			TableCell tdFooterLogo = new TableCell();
			tdFooterLogo.RowSpan = 2;
			trFooter.Cells.Add(tdFooterLogo);

			m_imgFooterImage = new Image();
			m_imgFooterImage.ID = "imgFooter";
			m_imgFooterImage.ImageUrl = FooterImageURL;
			m_imgFooterImage.Attributes["style"] = "MARGIN: 4px";
			m_imgFooterImage.AlternateText = FooterImageAlternateText;
			tdFooterLogo.Controls.Add(m_imgFooterImage);

			TableCell tdFooterText = new TableCell();
			tdFooterText.Width = Unit.Percentage(100);
			tdFooterText.VerticalAlign = VerticalAlign.Middle;
			tdFooterText.HorizontalAlign = HorizontalAlign.Center;
			m_lblWizName = new Label();
			m_lblWizName.ID = "divWizName";
			m_lblWizName.Text = WizardName;
			m_lblWizName.Attributes["style"] = "FONT-SIZE: x-small; FONT-WEIGHT: bold; FONT-FAMILY: Verdana, Arial";
			m_lblWizName.ForeColor = WizardForeColor;
			tdFooterText.Controls.Add(m_lblWizName);
			trFooter.Cells.Add(tdFooterText);

			// To Render the Image and text control + Buttons
			TableCell tdButtons = new TableCell();
			tdButtons.VerticalAlign = VerticalAlign.Middle;
			tdButtons.HorizontalAlign = HorizontalAlign.Right;
			tdButtons.RowSpan = 2;
			trFooter.Cells.Add(tdButtons);

			// All four buttons share one pattern. Type button keeps them from submitting the form.
			// Onclick returns the result of a client-side handler. Each has a fixed 70px width and
			// starts disabled.
			HtmlButton btnWizardBack = new HtmlButton();
			btnWizardBack.ID = "btnWizardBack";
			btnWizardBack.InnerHtml = "Back";
			btnWizardBack.Attributes["Type"] = "Button";
			btnWizardBack.Attributes["onclick"] = "return btnWizardBack_OnClick()";
			btnWizardBack.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana; MARGIN-LEFT: 4px; WIDTH: 70px";
			// By default the WebWizard Back button should appear as disabled this will be enabled on client side
			// when the user navigates atleast to second page of WebWizard.
			btnWizardBack.Disabled = true;
			tdButtons.Controls.Add(btnWizardBack);

			HtmlButton btnWizardNext = new HtmlButton();
			btnWizardNext.ID = "btnWizardNext";
			btnWizardNext.InnerHtml = "Next";
			btnWizardNext.Attributes["Type"] = "button";
			btnWizardNext.Attributes["onclick"] = "return btnWizardNext_OnClick()";
			btnWizardNext.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana; MARGIN-LEFT: 4px; WIDTH: 70px";
			// By default the WebWizard Next button should appear as disabled this will be enabled on client side
			// when there are Wizard pages added to WebWizard.
			btnWizardNext.Disabled = true;
			tdButtons.Controls.Add(btnWizardNext);
			
			HtmlButton btnWizardFinish = new HtmlButton();
			btnWizardFinish.ID = "btnWizardFinish";
			btnWizardFinish.InnerHtml = "Finish";
			btnWizardFinish.Attributes["Type"] = "Button";
			btnWizardFinish.Attributes["onclick"] = "return btnWizardFinish_OnClick()";
			btnWizardFinish.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana; MARGIN-LEFT: 4px; WIDTH: 70px";
			// By default the WebWizard Finish button should appear as disabled this will be enabled on client side
			// when there are Wizard pages added to WebWizard.
			btnWizardFinish.Disabled = true;
			tdButtons.Controls.Add(btnWizardFinish);

			HtmlButton btnWizardCancel = new HtmlButton();
			btnWizardCancel.ID = "btnWizardCancel";
			btnWizardCancel.InnerHtml = "Cancel";
			btnWizardCancel.Attributes["Type"] = "Button";
			btnWizardCancel.Attributes["onclick"] = "return btnWizardCancel_OnClick()";
			btnWizardCancel.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana; MARGIN-LEFT: 4px; MARGIN-RIGHT: 4px; WIDTH: 70px";
			// By default the WebWizard Cancel button should appear as disabled this will be enabled on client side.
			btnWizardCancel.Disabled = true;
			tdButtons.Controls.Add(btnWizardCancel);


			//Render the Progress Row with message "Step x of y"
			TableRow trProgress = new TableRow();
			tblFooter.Rows.Add(trProgress);
			TableCell tdProgress= new TableCell();
			trProgress.Cells.Add(tdProgress);
			
			m_lblProgress = new Label();
			m_lblProgress.ID = "divProgress";
			m_lblProgress.Text = ProgressDisplayFormat;
			m_lblProgress.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana, Arial";
			m_lblProgress.ForeColor = WizardForeColor;
			tdProgress.HorizontalAlign = HorizontalAlign.Center;
			tdProgress.VerticalAlign = VerticalAlign.Middle;
			tdProgress.Controls.Add(m_lblProgress);
			
			// This table was already added above; adding a control again first removes it from its
			// current parent, so it remains a single child.
			m_panelFooter.Controls.Add(tblFooter);
		}

		/// <summary>
		/// Renders the Information Message frame with wizard navigation information, rendered on client side.
		/// </summary>
		private void RenderInformationMessageFrame()
		{
			// Each message frame has the same shape: a panel m_iMessageFrameHeight (42) pixels
			// high with scrolling overflow, holding a one-row table. The left cell shows the icon
			// and the right cell holds a list div that starts empty.
			m_panelInformation = new Panel();
			m_panelInformation.ID = "divInformationFrame";
			m_panelInformation.Width = Unit.Percentage(100);
			m_panelInformation.CssClass = "frameStatusMessage";
			m_panelInformation.Height = Unit.Pixel(m_iMessageFrameHeight);
			// Load replaces this style with one that adds DISPLAY: none, so the frame starts
			// hidden.
			m_panelInformation.Attributes["style"] = "MARGIN: 0px; OVERFLOW: auto; PADDING: 0px";

			Table tblInformationMessage = new Table();
			tblInformationMessage.BorderWidth = tblInformationMessage.CellPadding = tblInformationMessage.CellSpacing = 0;
			tblInformationMessage.Width = Unit.Percentage(100);
			m_panelInformation.Controls.Add(tblInformationMessage);

			TableRow trInformationMessage = new TableRow();
			tblInformationMessage.Rows.Add(trInformationMessage);
			
			TableCell tdInformationImageCell = new TableCell();
			tdInformationImageCell.VerticalAlign = VerticalAlign.Top;
			tdInformationImageCell.HorizontalAlign = HorizontalAlign.Center;
			// Using the frame height as the icon column width gives a 42 by 42 pixel icon area.
			tdInformationImageCell.Width = Unit.Pixel(m_iMessageFrameHeight);
			trInformationMessage.Cells.Add(tdInformationImageCell);

			m_imgInformationIcon = new Image();
			m_imgInformationIcon.ImageUrl = InformationIconURL;
			m_imgInformationIcon.AlternateText = InformationIconAlternateText;
			tdInformationImageCell.Controls.Add(m_imgInformationIcon);

			TableCell tdInformationListCell = new TableCell();
			tdInformationListCell.Width = Unit.Percentage(100);
			tdInformationListCell.HorizontalAlign = HorizontalAlign.Left;
			trInformationMessage.Cells.Add(tdInformationListCell);

			Panel divInformationList = new Panel();
			divInformationList.ID = "divInformationList";
			divInformationList.Width = Unit.Percentage(100);
			divInformationList.Height = Unit.Percentage(100);
			divInformationList.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana";
			tdInformationListCell.Controls.Add(divInformationList);

			this.Controls.Add(m_panelInformation);
		}

		/// <summary>
		/// Renders the Warning Message frame which is rendered after a complete postback. Displays warnings on the 
		/// client any time a complete post back is done.
		/// </summary>
		private void RenderWarningMessageFrame()
		{
			// Same layout as the information frame, with the warning class, icon and the
			// divWarningList div.
			m_panelWarnings = new Panel();
			m_panelWarnings.ID = "divWarningFrame";
			m_panelWarnings.Width = Unit.Percentage(100);
			m_panelWarnings.Height = Unit.Pixel(m_iMessageFrameHeight);
			m_panelWarnings.CssClass = "frameWarningMessage";
			m_panelWarnings.Attributes["style"] = "MARGIN: 0px; OVERFLOW: auto; PADDING: 0px";
			
			Table tblWarningMessage = new Table();
			tblWarningMessage.BorderWidth = tblWarningMessage.CellPadding = tblWarningMessage.CellSpacing = 0;
			tblWarningMessage.Width = Unit.Percentage(100);
			m_panelWarnings.Controls.Add(tblWarningMessage);

			TableRow trWarningMessage = new TableRow();
			tblWarningMessage.Rows.Add(trWarningMessage);
			
			TableCell tdWarningImageCell = new TableCell();
			tdWarningImageCell.VerticalAlign = VerticalAlign.Top;
			tdWarningImageCell.HorizontalAlign = HorizontalAlign.Center;
			tdWarningImageCell.Width = Unit.Pixel(m_iMessageFrameHeight);
			trWarningMessage.Cells.Add(tdWarningImageCell);

			m_imgWarningIcon = new Image();
			m_imgWarningIcon.ImageUrl = WarningIconURL;
			m_imgWarningIcon.AlternateText = WarningIconAlternateText;
			tdWarningImageCell.Controls.Add(m_imgWarningIcon);

			TableCell tdWarningListCell = new TableCell();
			tdWarningListCell.Width = Unit.Percentage(100);
			tdWarningListCell.HorizontalAlign = HorizontalAlign.Left;
			trWarningMessage.Cells.Add(tdWarningListCell);

			Panel divWarningList = new Panel();
			divWarningList.ID = "divWarningList";
			divWarningList.Width = Unit.Percentage(100);
			divWarningList.Height = Unit.Percentage(100);
			divWarningList.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana";
			tdWarningListCell.Controls.Add(divWarningList);

			this.Controls.Add(m_panelWarnings);
		}

		/// <summary>
		/// Renders the Critical Error Message frame which is rendered after a complete postback. Displays critical errors on the 
		/// client any time a complete post back is done.
		/// </summary>
		private void RenderCriticalErrorMessageFrame()
		{
			// Same layout as the information frame, with the error class, the critical error icon
			// and the divCriticalErrorList div.
			m_panelCriticalErrors = new Panel();
			m_panelCriticalErrors.ID = "divCriticalErrorFrame";
			m_panelCriticalErrors.Width = Unit.Percentage(100);
			m_panelCriticalErrors.Height = Unit.Pixel(m_iMessageFrameHeight);
			m_panelCriticalErrors.CssClass = "frameErrorMessage";
			m_panelCriticalErrors.Attributes["style"] = "MARGIN: 0px; OVERFLOW: auto; PADDING: 0px";

			Table tblCriticalErrorMessage = new Table();
			tblCriticalErrorMessage.BorderWidth = tblCriticalErrorMessage.CellPadding = tblCriticalErrorMessage.CellSpacing = 0;
			tblCriticalErrorMessage.Width = Unit.Percentage(100);
			m_panelCriticalErrors.Controls.Add(tblCriticalErrorMessage);

			TableRow trCriticalErrorMessage = new TableRow();
			tblCriticalErrorMessage.Rows.Add(trCriticalErrorMessage);
			
			TableCell tdCriticalErrorImageCell = new TableCell();
			tdCriticalErrorImageCell.VerticalAlign = VerticalAlign.Top;
			tdCriticalErrorImageCell.HorizontalAlign = HorizontalAlign.Center;
			tdCriticalErrorImageCell.Width = Unit.Pixel(m_iMessageFrameHeight);
			trCriticalErrorMessage.Cells.Add(tdCriticalErrorImageCell);

			m_imgCriticalErrorIcon = new Image();
			m_imgCriticalErrorIcon.ImageUrl = CriticalErrorIconURL;
			m_imgCriticalErrorIcon.AlternateText = CriticalErrorIconAlternateText;
			tdCriticalErrorImageCell.Controls.Add(m_imgCriticalErrorIcon);

			TableCell tdCriticalErrorListCell = new TableCell();
			tdCriticalErrorListCell.Width = Unit.Percentage(100);
			tdCriticalErrorListCell.HorizontalAlign = HorizontalAlign.Left;
			trCriticalErrorMessage.Cells.Add(tdCriticalErrorListCell);

			Panel divCriticalErrorList = new Panel();
			divCriticalErrorList.ID = "divCriticalErrorList";
			divCriticalErrorList.Width = Unit.Percentage(100);
			divCriticalErrorList.Height = Unit.Percentage(100);
			divCriticalErrorList.Attributes["style"] = "FONT-SIZE: x-small; FONT-FAMILY: Verdana";
			tdCriticalErrorListCell.Controls.Add(divCriticalErrorList);

			this.Controls.Add(m_panelCriticalErrors);
		}

		/// <summary>
		/// Placeholder for saving the Wizard control; it currently does nothing.
		/// </summary>
		private void SaveWebWizard()
		{
		}

		/// <summary>
		/// Renders the WizardPages information (PageIndex, FriendlyName, PageURL) in HTML data island
		/// of type XML. This island will be parsed at client side and then will be used for Wizard Navigation.
		/// </summary>
		private void RenderWizardInfoXml(HtmlTextWriter writer)
		{
			// Opening tag of the data island, written by hand around the document the Xml control
			// renders below.
			writer.Write("<xml id='wizardInfoXml'>");
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter(sw);
			xw.Formatting = Formatting.Indented;
			xw.WriteStartElement("WizardPages");
			// One Page element per entry: the indexer gives the friendly name and Keys gives the
			// URL at the same position. A single page Step1.aspx named Welcome yields a
			// WizardPages element containing one Page with PageIndex="0", FriendlyName="Welcome"
			// and PageURL="Step1.aspx". With no pages, the WizardPages element is empty.
			for (int iPageIndex = 0; iPageIndex < WizardPages.Count; iPageIndex++)
			{
				xw.WriteStartElement("Page");
				xw.WriteAttributeString("PageIndex", iPageIndex.ToString());
				xw.WriteAttributeString("FriendlyName", WizardPages[iPageIndex]);
				xw.WriteAttributeString("PageURL", WizardPages.Keys[iPageIndex]);
				xw.WriteEndElement();
			}
			xw.WriteEndElement();
			// No XML declaration is written because WriteStartDocument is never called; the string
			// becomes the Xml control's document.
			m_xmlWizardPagesInfo.DocumentContent = sw.ToString();
			m_xmlWizardPagesInfo.RenderControl(writer);
			writer.Write("</xml>");
		}

		/// <summary>
		/// Registers the properties of the webWebwizard on the client, so that their values can be used
		/// by the client side methods (script).
		/// </summary>
		private void RegisterWebWizardPropertiesOnClient()
		{
			// Builds one script block of global variable declarations. Strings are escaped with
			// EscapeScriptString, booleans are written as literal true or false, and the start
			// index is written as a bare number.
			StringBuilder strWizardProperties = new StringBuilder();
			strWizardProperties.Append("<script>");
			// The enum is formatted by its name, giving for example var sWizardMode = "Simple";.
			strWizardProperties.AppendFormat("var sWizardMode = \"{0}\";",WizardMode);
			// StartPageIndex is not range-checked; an index of 2 is written as var iStartPageIndex
			// = 2;.
			strWizardProperties.AppendFormat("var iStartPageIndex = {0};", StartPageIndex.ToString());
			if (SummaryPage)
			{
				strWizardProperties.Append("var bShowSummaryPage = true;");
			}
			else
			{
				strWizardProperties.Append("var bShowSummaryPage = false;");
			}
			// A message of Say "hi" becomes var sPageLoadingMessage = "Say \"hi\"";.
			strWizardProperties.AppendFormat("var sPageLoadingMessage = \"{0}\";", EscapeScriptString(PageLoadingMessage));

			if (DisableWizardButtonsWhileLoading)
			{
				strWizardProperties.Append("var bDisableWizardButtonsWhileLoading = true;");
			}
			else
			{
				strWizardProperties.Append("var bDisableWizardButtonsWhileLoading = false;");
			}
			strWizardProperties.AppendFormat("var sOKRedirectURL = \"{0}\";", EscapeScriptString(OKRedirectURL));
			strWizardProperties.AppendFormat("var sCancelRedirectURL = \"{0}\";", EscapeScriptString(CancelRedirectURL));
			strWizardProperties.Append("</script>");

			// The key is fixed, and Page ignores a second startup script registered under an
			// existing key. With two wizards on one page, only the first one's variables are
			// registered.
			Page.RegisterStartupScript("WebWizardProperties", strWizardProperties.ToString());
		}

		/// <summary>
		/// Escapes a value so that it can be placed inside a quoted client side script string.
		/// </summary>
		private static string EscapeScriptString(string sValue)
		{
			// A null value becomes an empty string, so the emitted script reads "".
			if (sValue == null)
			{
				return "";
			}
			// Backslashes are doubled first so the backslashes added by later replacements are not
			// doubled again: a\"b becomes a\\\"b. Writing "<" as \x3C keeps a value containing
			// </script> from closing the surrounding script element.
			return sValue.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'")
				.Replace("<", "\\x3C").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		/// <summary>
		/// Encodes a value so that it can be placed inside a quoted HTML attribute.
		/// </summary>
		private static string EncodeAttribute(string sValue)
		{
			if (sValue == null)
			{
				return "";
			}
			// HtmlEncode handles &, <, > and double quotes; apostrophes are replaced as well,
			// because the attributes built in this class are single-quoted. For example,
			// css/a'b.css becomes css/a&#39;b.css.
			return HttpUtility.HtmlEncode(sValue).Replace("'", "&#39;");
		}

		/// <summary>
		/// Method to set the next active page by index. This method is to be used during forward navigation
		/// in the WebWizard control.
		/// </summary>
		/// <param name="iPageIndex">Index of the next active page.</param>
		/// <returns>True if successfull in setting the next active page index, 
		/// else false.</returns>
		public bool SetNextActivePageByIndex(int iPageIndex)
		{
			// The index must lie in [0, Count). With three pages, -1 or 3 returns false and leaves
			// NextActivePage unchanged, while 1 stores the friendly name of the second page.
			if (iPageIndex < 0 || iPageIndex >= WizardPages.Count)
			{
				return false;
			}
			else
			{
				// Stores the friendly name, matching what NextActivePage holds elsewhere, rather
				// than the index or the URL.
				NextActivePage = WizardPages[iPageIndex];
				return true;
			}
		}
	
		/// <summary>
		/// Method to set the summary page by index.
		/// </summary>
		/// <param name="iPageIndex">Index of the page to be set as summary page.</param>
		/// <returns>True if condition to set the summary page is met else false.</returns>
		public bool SetSummaryPageByIndex(int iPageIndex)
		{
			// Same bounds rule as SetNextActivePageByIndex; on failure SummaryPageFriendlyName
			// keeps its previous value.
			if (iPageIndex < 0 || iPageIndex >= WizardPages.Count)
			{
				return false;
			}
			else
			{
				// Stores the page's friendly name.
				SummaryPageFriendlyName = WizardPages[iPageIndex];
				return true;
			}
		}
	}
}
