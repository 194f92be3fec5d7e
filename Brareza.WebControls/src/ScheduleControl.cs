/*
 * Renders an ASP.NET composite control where a user picks when a job runs: now, on a schedule
 * (date and time, next maintenance window or a shared schedule), or when the user chooses, with
 * prompt, batch and power-on run options. CreateChildControls builds the whole tree from controls
 * held in fields, and the Show* setters can later remove already-built panels from it. OnPreRender
 * wires client handlers to the client object's functions and registers the panels that script
 * shows or hides. A hidden toXml field carries the schedule XML: OnInit replays the posted value
 * through LoadFromXml, and ToXml parses it back out. OnLoad needs DataProvider, fills the
 * shared-schedule list, and builds a script array of each shared schedule's XML that RenderEndTag
 * writes after the control.
 */
namespace Brareza.WebControls
{
	using System;
	using System.Collections.Generic;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Text;
	using System.Xml;
	using System.Reflection;
	using System.Web;

	/// <summary>
	/// The designer and toolbox attributes only affect design time; at run time the control keeps
	/// each child control it must reach later in a field and exposes some of them to script through
	/// the ScriptManager, which the constructor enables.
	/// </summary>
	[
	System.Drawing.ToolboxBitmap(typeof(ScheduleControl), "ScheduleControl.ScheduleControl.bmp"),
	ToolboxData("<{0}:ScheduleControl runat=server></{0}:ScheduleControl>"),
	Designer(typeof(ScheduleControlDesigner)),
	System.Runtime.InteropServices.Guid("6FF1B609-68FC-40ec-BBB8-0DF932C3FB9F"),
	RenderCssAndJSFiles(true, true)
	]
	public class ScheduleControl : BrarezaCompositeControl
	{
		/// <summary>
		/// ID of the hidden field. OnInit finds it among the posted keys as UniqueID, one separator
		/// character, then this name: for a UniqueID of "ctl00$Sched" the key "ctl00$Sched$toXml"
		/// has length 11 + 1 + 5 = 17, and the length check rejects keys with anything else between
		/// the two parts.
		/// </summary>
		private const string ToXmlFieldName = "toXml";

		#region Public Properties

		/// <summary>
		/// Defaults to true. Changing it from true to false after the tree is built removes
		/// runOptionsDiv from mainDiv; setting it back to true only changes the flag, so the panel
		/// stays out of this request's tree.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Determines whether to show the run options."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowRunOptions
		{
			get { return _ShowRunOptions; }
			set
			{
				// Builds the tree if needed so runOptionsDiv and mainDiv exist before the removal
				// below.
				EnsureChildControls();
				// Acts only on a true-to-false change, and only once the panel has been filled by
				// CreateChildControls.
				if (_ShowRunOptions && (!value) && runOptionsDiv.Controls.Count > 0)
				{
					// The flag check keeps this from running twice; a second removal would get -1
					// from IndexOf and RemoveAt would throw.
					mainDiv.Controls.RemoveAt(mainDiv.Controls.IndexOf(runOptionsDiv));
				}
				_ShowRunOptions = value;
			}
		}

		/// <summary>
		/// Defaults to false, so the override panel is created hidden and OnLoad shows it only when
		/// this is true. Changing it from true to false removes the panel from mainDiv.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Determines whether to show the override maintenance window options."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowOverrideMaintenanceWindowOption
		{
			get { return _ShowOverrideMaintenanceWindowOption; }
			set
			{
				EnsureChildControls();
				// Same guard as ShowRunOptions: only a true-to-false change on a built panel
				// removes it, so IndexOf cannot return -1 here.
				if (_ShowOverrideMaintenanceWindowOption && (!value) && overrideMaintenanceWindowDiv.Controls.Count > 0)
				{
					mainDiv.Controls.RemoveAt(mainDiv.Controls.IndexOf(overrideMaintenanceWindowDiv));
				}
				_ShowOverrideMaintenanceWindowOption = value;
			}
		}

		/// <summary>
		/// Defaults to true; turning it off removes the panel holding the third main radio button,
		/// mainOption2.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Determines whether to show the 'When user chooses to run' option."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowWhenUserChoosesOption
		{
			get { return _ShowWhenUserChoosesOption; }
			set
			{
				// load control tree
				EnsureChildControls();
				// A repeated false does nothing because the flag is already false.
				if (_ShowWhenUserChoosesOption && (!value) && whenUserChoosesDiv.Controls.Count > 0)
				{
					mainDiv.Controls.RemoveAt(mainDiv.Controls.IndexOf(whenUserChoosesDiv));
				}
				_ShowWhenUserChoosesOption = value;
			}
		}

		/// <summary>
		/// Defaults to true. The batch panel sits inside runOptionsDiv, so it is removed only while
		/// run options are still shown; if ShowRunOptions was turned off first, the parent panel is
		/// already gone and only the flag changes.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Determines whether to show the 'Schedule in batches of' run option"),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowScheduleInBatches
		{
			get { return _ShowScheduleInBatches; }
			set
			{
				EnsureChildControls();

				// Requires _ShowRunOptions as well, because removing from runOptionsDiv once it
				// has left mainDiv would have no visible effect.
				if (_ShowScheduleInBatches && (!value) && _ShowRunOptions && scheduleInBatchesDiv.Controls.Count > 0)
				{
					runOptionsDiv.Controls.RemoveAt(runOptionsDiv.Controls.IndexOf(scheduleInBatchesDiv));
				}
				_ShowScheduleInBatches = value;
			}
		}

		/// <summary>
		/// Defaults to true. This works like ShowScheduleInBatches, but for the power-on panel
		/// inside runOptionsDiv.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Determines whether to show the 'Power on if needed' run option."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowPowerOnOption
		{
			get { return _ShowPowerOnOption; }
			set
			{
				EnsureChildControls();


				if (_ShowPowerOnOption && (!value) && _ShowRunOptions && powerOnDiv.Controls.Count > 0)
				{
					runOptionsDiv.Controls.RemoveAt(runOptionsDiv.Controls.IndexOf(powerOnDiv));
				}
				_ShowPowerOnOption = value;
			}
		}

		/// <summary>
		/// No server-side removal: OnPreRender only passes this to the client object as the string
		/// "true" or "false".
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Determines whether to show the ' If no maintenance window is defined:' line and options."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowIfNoMaintenanceWindowOptions
		{
			get { return _ShowIfNoMaintenanceWindowOptions; }
			set { _ShowIfNoMaintenanceWindowOptions = value; }
		}

		/// <summary>
		/// Defaults to true and decides what OnLoad adds to scheduleOptions on the first request.
		/// When true the items are AtDateTime (0), AtNextMaintenanceWindow (1) and SharedSchedule
		/// (2); when false they are AtDateTime (0) and SharedSchedule (1). LoadFromXml picks its
		/// indexes from this flag, so it has to match the list that was built.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Determines whether to show the 'At next maintenance window' option."),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowAtNextMaintenanceWindowOption
		{
			get { return _ShowAtNextMaintenanceWindowOption; }
			set { _ShowAtNextMaintenanceWindowOption = value; }
		}

		/// <summary>
		/// Gets/Sets whether to show the new button by the shared schedule dropdown
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets/Sets whether to show the new button by the shared schedule dropdown"),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowNewSharedScheduleButton
		{
			// Defaults to false. When true, OnLoad clears the new button's display:none, and
			// OnPreRender passes ClientSideOnNewSharedScheduleButtonClick to the client.
			get { return _ShowNewSharedScheduleButton; }
			set { _ShowNewSharedScheduleButton = value; }
		}

		/// <summary>
		/// Gets/Sets whether to show the edit button by the shared schedule dropdown
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets/Sets whether to show the edit button by the shared schedule dropdown"),
		DefaultValue(""),
		Localizable(false)
		]
		public bool ShowEditSharedScheduleButton
		{
			// Defaults to false. It works like ShowNewSharedScheduleButton, but for the edit
			// button and its client click handler.
			get { return _ShowEditSharedScheduleButton; }
			set { _ShowEditSharedScheduleButton = value; }
		}

		/// <summary>
		/// Gets/Sets the client side function name that will be called when the main radio button options change.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets/Sets the client side function name that will be called when the main radio button options change."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnMainOptionsChange
		{
			// Empty by default; OnPreRender passes it to the client object only when it is
			// non-empty.
			get { return _ClientSideOnMainOptionsChange; }
			set { _ClientSideOnMainOptionsChange = value; }
		}

		/// <summary>
		/// Gets/Sets the client side function name that will be called when the new button for shared schedules is clicked
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets/Sets the client side function name that will be called when the new button for shared schedules is clicked"),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnNewSharedScheduleButtonClick
		{
			// Backed by _ClientSideOnNewButtonClick and sent to the client as
			// clientSideOnNewButtonClick, but only while ShowNewSharedScheduleButton is true.
			get { return _ClientSideOnNewButtonClick; }
			set { _ClientSideOnNewButtonClick = value; }
		}

		/// <summary>
		/// Gets/Sets the client side function name that will be called when the edit button for shared schedules is clicked
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets/Sets the client side function name that will be called when the edit button for shared schedules is clicked"),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnEditSharedScheduleButtonClick
		{
			// Sent to the client as clientSideOnEditButtonClick, but only while
			// ShowEditSharedScheduleButton is true.
			get { return _ClientSideOnEditSharedScheduleButtonClick; }
			set { _ClientSideOnEditSharedScheduleButtonClick = value; }
		}

		/// <summary>
		/// Gets/Sets the client side function name that will be called when the schedule type dropdown is changed.
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets/Sets the client side function name that will be called when the schedule type dropdown is changed."),
		DefaultValue(""),
		Localizable(false)
		]
		public string ClientSideOnScheduleTypeChange
		{
			// Empty by default; OnPreRender passes it to the client only when it is non-empty.
			get { return _ClientSideOnScheduleTypeChange; }
			set { _ClientSideOnScheduleTypeChange = value; }
		}

		// Shows a choice of the time zone the schedule's times are in.
		public bool ShowTimeZoneOption { get; set; }

		// Whether the agent's local time is offered as the schedule's time zone (the default), besides server time and UTC.
		public bool AllowAgentTimeZoneOption
		{
			// Defaults to true. When false, OnPreRender removes the "Local" item from the time
			// zone list before rendering.
			get { return _AllowAgentTimeZoneOption; }
			set { _AllowAgentTimeZoneOption = value; }
		}

		/// <summary>
		/// Gets/Sets the FromXml (as an XmlDocument).
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets/Sets the FromXml (as an XmlDocument)."),
		DefaultValue(""),
		Localizable(false)
		]
		public XmlDocument FromXml
		{
			// Starts as an empty XmlDocument with no child nodes, which OnLoad treats as nothing
			// to load.
			get { return _FromXml; }
			set
			{
				// Builds the tree first so the controls LoadFromXml fills are already placed in
				// it.
				EnsureChildControls();
				_FromXml = value;
				// Applies the XML at once only after OnLoad has run, because OnLoad adds the
				// scheduleOptions items whose indexes LoadFromXml sets. A value set earlier is
				// applied by OnLoad instead. Null is not accepted: both paths read from the
				// document.
				if (OnLoadComplete)
				{
					LoadFromXml();
				}
			}
		}

		/// <summary>
		/// Gets the ToXml (as an XmlDocument).
		/// </summary>
		[
		Bindable(true),
		Category("Brareza"),
		Description("Gets the ToXml (as an XmlDocument)."),
		DefaultValue(""),
		Localizable(false)
		]
		public XmlDocument ToXml
		{
			// Each read parses the hidden field again, so changes made to the returned document
			// are not written back into the control.
			get
			{
				EnsureChildControls();

				// An empty hidden field gives a new empty document rather than null; malformed
				// content makes LoadXml throw an XmlException.
				if (scheduleXml.Value == "")
					return new XmlDocument();
				else
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(scheduleXml.Value);
					// Looks for the lower-case element first, then the capitalized one, the same
					// order LoadFromXml uses, and stamps tz on the first match only.
					XmlElement schedule = (doc.SelectSingleNode("//schedule") ?? doc.SelectSingleNode("//Schedule")) as XmlElement;
					// The time zone is added only when the choice is shown; otherwise any tz
					// already in the stored XML passes through unchanged.
					if (ShowTimeZoneOption && schedule != null)
						schedule.SetAttribute("tz", timeZone.SelectedValue);
					return doc;
				}
			}
		}
		#endregion


		#region Variables, Controls
		/// <summary>
		/// Refilled from DataProvider in every OnLoad, so its items follow the provider rather than
		/// view state.
		/// </summary>
		DropDownList sharedSchedule = new DropDownList();
		/// <summary>
		/// Collects the script that OnLoad builds, one assignment per shared schedule, and
		/// RenderEndTag writes it after the control.
		/// </summary>
		StringBuilder sharedScheduleScript = new StringBuilder();
		/// <summary>
		/// The three main radio buttons: 0 is now, 1 is schedule, 2 is when the user chooses.
		/// LoadFromXml maps the option ids runNow, runSchedule and runWhenUserChooses to them in
		/// that order, and the client handlers pass the same numbers.
		/// </summary>
		RadioButton mainOption0 = new RadioButton();
		RadioButton mainOption1 = new RadioButton();
		RadioButton mainOption2 = new RadioButton();
		/// <summary>
		/// Its items are added in OnLoad on the first request only, and LoadFromXml selects them by
		/// index.
		/// </summary>
		DropDownList scheduleOptions = new DropDownList();
		DateTimeControl dateTime1 = new DateTimeControl();
		CheckBox repeatEveryChkBox = new CheckBox();
		DropDownList repeatUnits = new DropDownList();
		DropDownList repeatUnitType = new DropDownList();
		DateTimeControl ifNoMainWinDateTime = new DateTimeControl();
		DropDownList ifNoMaintenanceWindowSelect = new DropDownList();
		/// <summary>
		/// Registered in OnPreRender as optionDiv0 so client script can show or hide the date and
		/// repeat area.
		/// </summary>
		Panel div16 = new Panel();
		/// <summary>
		/// Registered as optionDiv1 and holds the list and date used when no maintenance window
		/// exists.
		/// </summary>
		Panel div35 = new Panel(); //IfNoMaintenanceWindow:
		/// <summary>
		/// Registered as optionDiv3 and holds the shared schedule list with its new and edit
		/// buttons.
		/// </summary>
		Panel div59 = new Panel(); //Select Shared Schedule
		HtmlGenericControl editButton = new HtmlGenericControl("div");
		HtmlGenericControl newButton = new HtmlGenericControl("div");
		/// <summary>
		/// Holds the schedule XML as text: LoadFromXml writes it, ToXml reads it, and on postback
		/// OnInit reads its posted form value.
		/// </summary>
		HiddenField scheduleXml = new HiddenField();
		CheckBox runOption1 = new CheckBox();
		CheckBox runOption2 = new CheckBox();
		CheckBox allowUserToDefer = new CheckBox();
		CheckBox runOption3 = new CheckBox();
		TextBox promptMessage = new TextBox();
		DropDownList deferTimeUnits = new DropDownList();
		DropDownList deferTimeUnitsType = new DropDownList();
		TextBox batchSize = new TextBox();
		DropDownList batchIntervalUnits = new DropDownList();
		DropDownList batchIntervalUnitType = new DropDownList();
		Panel scheduleInBatchesDiv = new Panel();
		Panel powerOnDiv = new Panel();
		/// <summary>
		/// In a field initializer GetCurrentMethod is the constructor, so the ResourceManager is
		/// keyed to ScheduleControl; every rm.GetString key used below has to exist in those
		/// resources.
		/// </summary>
		System.Resources.ResourceManager rm = new ResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
		/// <summary>
		/// Value of the shared schedule from the last loaded XML. OnPreRender uses it to reselect
		/// the matching list item after OnLoad has refilled the list.
		/// </summary>
		string _SharedGuid = string.Empty;
		CheckBox overrideMaintenanceWindow = new CheckBox();
		DropDownList timeZone = new DropDownList();
		Panel timeZoneDiv = new Panel();
		private bool _AllowAgentTimeZoneOption = true;
		/// <summary>
		/// These four panels are created in CreateChildControls and are null before it runs, which
		/// is why their setters call EnsureChildControls first.
		/// </summary>
		private Panel runOptionsDiv;
		private Panel mainDiv;
		private Panel whenUserChoosesDiv;
		private Panel overrideMaintenanceWindowDiv;

		#endregion
		#region Constructors, deconstructors
		//Constructor
		public ScheduleControl()
		{
			// The ScriptManager is used throughout for client events, client objects and the init
			// script, so it is switched on when the instance is created.
			EnableScriptManager = true;
		}
		#endregion
		#region Variables
		private bool _ShowRunOptions = true;
		private bool _ShowWhenUserChoosesOption = true;
		private bool _ShowScheduleInBatches = true;
		private bool _ShowPowerOnOption = true;
		private bool _ShowIfNoMaintenanceWindowOptions = true;
		private bool _ShowAtNextMaintenanceWindowOption = true;
		/// <summary>
		/// Has no initializer, so it is false.
		/// </summary>
		private bool _ShowOverrideMaintenanceWindowOption;
		/// <summary>
		/// Both button flags default to false, so the buttons render with display:none unless they
		/// are enabled before OnLoad.
		/// </summary>
		private bool _ShowNewSharedScheduleButton;
		private bool _ShowEditSharedScheduleButton;
		/// <summary>
		/// The client callback names default to empty strings, which OnPreRender treats as not set.
		/// </summary>
		private string _ClientSideOnMainOptionsChange = "";
		private string _ClientSideOnNewButtonClick = "";
		private string _ClientSideOnEditSharedScheduleButtonClick = "";
		private string _ClientSideOnScheduleTypeChange = "";
		/// <summary>
		/// An empty document by default; OnLoad replays it only when it has child nodes.
		/// </summary>
		private XmlDocument _FromXml = new XmlDocument();
		#endregion
		/// <summary>
		/// Must be set before OnLoad, which throws without it and calls GetSharedSchedules on every
		/// request, postbacks included.
		/// </summary>
		public IScheduleProvider DataProvider;
		/// <summary>
		/// Set at the end of OnLoad so the FromXml setter knows whether the scheduleOptions items
		/// already exist.
		/// </summary>
		private bool OnLoadComplete = false;
		#region void OnInit(...)
		/// <summary>
		/// Restores the posted schedule early in the life cycle by reading the raw form collection,
		/// not the hidden field's own value.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// On the first request there is no posted value, so state comes from FromXml in
			// OnLoad.
			if (Page.IsPostBack)
			{ // look in the form data for this control's "toXml" hidden field
				foreach (string key in Page.Request.Form.Keys)
				{
					// Both StartsWith and EndsWith must hold and the length must be exact, so only
					// this control's own toXml key matches.
					if (key.StartsWith(UniqueID) && key.EndsWith(ToXmlFieldName) && key.Length == UniqueID.Length + 1 + ToXmlFieldName.Length)
					{
						string schedule = Page.Request.Form[key];
						// if we found it, then (re)load it
						if (!string.IsNullOrEmpty(schedule))
						{
							// Only a non-empty value is loaded and the first matching key wins.
							// Errors inside LoadFromXml(string) are caught, so a bad posted value
							// leaves the controls as they were.
							LoadFromXml(schedule);
							break;
						}
					}
				}
			}
		}
		#endregion

		#region void LoadFromXml()
		/// <summary>
		/// Applies _FromXml; it is called from OnLoad and from the FromXml setter once OnLoad has
		/// finished.
		/// </summary>
		private void LoadFromXml()
		{
			LoadFromXml(_FromXml);
		}
		//Overloaded method to handle loading from raw XML
		private void LoadFromXml(string xmlStr)
		{
			XmlDocument xml = new XmlDocument();
			// The catch covers parsing and the whole XmlDocument overload, including the
			// exceptions that overload throws, so a string input never fails the request.
			try
			{
				xml.LoadXml(xmlStr);
				LoadFromXml(xml);
			}
			catch (Exception)
			{
				//Invalid schedule string
			}
		}

		/// <summary>
		/// Maps a schedule document onto the server controls. It only ever sets or checks controls,
		/// never clears a check box left on by an earlier load, and wraps any failure in an
		/// Exception.
		/// </summary>
		private void LoadFromXml(XmlDocument xml)
		{
			XmlNode mainOptions = null;
			XmlNode selectedOption = null;
			XmlNode scheduleNode = null;
			XmlNode selectedMaintenanceWindowOverride = null;
			// The raw XML is stored before anything is parsed, so ToXml returns this document even
			// if a later step throws.
			scheduleXml.Value = xml.OuterXml;

			//Setup xpaths
			try
			{
				// The document element must be scheduleControl with a mainOptions child. Otherwise
				// mainOptions is null, the next call throws, and the catch below replaces the
				// error with the format message.
				mainOptions = xml.DocumentElement.SelectSingleNode("/scheduleControl/mainOptions");
				// A path starting with // searches the whole document whatever node it is called
				// on, so this finds the first option with selected='true' anywhere, not just under
				// mainOptions. The same holds for every // query below.
				selectedOption = mainOptions.SelectSingleNode("//option[@selected='true']");
				selectedMaintenanceWindowOverride = mainOptions.SelectSingleNode("//chkOption");
				// Tries the lower-case schedule element, then the capitalized one, matching the
				// order ToXml uses.
				scheduleNode = xml.DocumentElement.SelectSingleNode("//schedule");
				if (scheduleNode == null)
				{
					scheduleNode = xml.DocumentElement.SelectSingleNode("//Schedule"); // DRM schedule xml has this capitalized
				}
				// Applies tz only when it equals an item value (Local, Server or UTC); any other
				// value leaves the current selection, and the check also keeps SelectedValue from
				// throwing.
				XmlAttribute tz = scheduleNode == null ? null : scheduleNode.Attributes["tz"];
				if (tz != null && timeZone.Items.FindByValue(tz.Value) != null)
					timeZone.SelectedValue = tz.Value;

			}
			catch (Exception)
			{
				// Every lookup failure gets this one message, and the original exception is not
				// attached.
				throw new Exception("Failed to load schedule xml.  Please verify that the xml is in the correct format. <scheduleControl><mainOptions>...</mainOptions></scheduleControl>");
			}

			try
			{
				//Set main options
				if (selectedOption != null)
				{
					// The id attribute is required on the selected option; an unknown id leaves
					// all three radio buttons as they were.
					switch (selectedOption.Attributes["id"].Value)
					{
						case "runNow":
							mainOption0.Checked = true;
							break;
						case "runSchedule":
							mainOption1.Checked = true;
							break;
						case "runWhenUserChooses":
							mainOption2.Checked = true;
							break;
						default:
							break;
					}
				}

				//MaintenanceWindow Override
				if (selectedMaintenanceWindowOverride != null)
				{
					// The chkOption element needs a selected attribute, and only the exact string
					// "true" checks the box.
					if (selectedMaintenanceWindowOverride.Attributes["selected"].Value == "true")
					{
						overrideMaintenanceWindow.Checked = true;
					}
					else
					{
						overrideMaintenanceWindow.Checked = false;
					}
				}



				//Set schedule options
				XmlNode sharedScheduleGuid = null;
				// Stays null when there is no schedule element; the repeat branch below reads it
				// when DaysInterval is 1.
				XmlNode triggers = null;

				if (scheduleNode != null)
				{
					// Both branches run the same document-wide search, because // ignores the node
					// it is called on.
					sharedScheduleGuid = scheduleNode.SelectSingleNode("//sharedScheduleGuid");
					// Picks the first Trigger in the document; its attributes feed the next-window
					// choice and the repeat interval.
					triggers = scheduleNode.SelectSingleNode("//Trigger");
				}
				else //See if we were passed a DRM scheduleNode
				{
					sharedScheduleGuid = xml.DocumentElement.SelectSingleNode("//sharedScheduleGuid");
				}

				// Now see what type of schedule we need to work with.
				XmlNode sharedScheduleSelected = xml.DocumentElement.SelectSingleNode("//sharedScheduleGuid");

				//16.1.4.2: We need to store the shared schedule so if it gets
				//edited while our page is still open we will put the correct one back
				//into the dropdown list
				if (sharedScheduleSelected != null)
				{
					// Refreshed only when the XML has a shared schedule, so an earlier value
					// survives XML without one.
					_SharedGuid = sharedScheduleSelected.InnerText;
				}

				// Three paths set scheduleOptions in priority order: a Type 10 trigger, then a
				// shared schedule, then the date and repeat fields. This flag stops the later
				// paths once one has matched.
				bool scheduleSelected = false;
				// When the next-window item is listed and a Type 10 trigger exists, index 1 is
				// selected, and OnLoad fills that index with the AtNextMaintenanceWindow item.
				if (triggers != null)
				{
					// A Type 10 trigger maps to "At date/time", which is scheduleOptions index 1.
					// That index holds only if "At next maintenance window" is listed; otherwise
					// index 1 is "Shared schedule", so the trigger is matched only when it is listed.
					if (_ShowAtNextMaintenanceWindowOption && scheduleNode.SelectSingleNode("//Trigger[@Type='10']") != null)
					{
						//At DateTime is selected
						scheduleOptions.SelectedIndex = 1;

						// The first Trigger must carry ifNoMaintenance. Only "RunAtDateTime"
						// changes the fallback list, to index 1 (ScheduleAtDateTime); any other
						// value leaves it unchanged.
						if (triggers.Attributes.GetNamedItem("ifNoMaintenance").Value == "RunAtDateTime")
						{
							ifNoMaintenanceWindowSelect.SelectedIndex = 1;//Schedule at date/time is selected
							// DateTime.Parse uses the current culture, so the date text must be in
							// a format that culture accepts.
							ifNoMainWinDateTime.SelectedDate = DateTime.Parse(triggers.Attributes.GetNamedItem("ifNoMaintenanceBeginDate").Value);
						}
						scheduleSelected = true;
					}
				}

				// A shared schedule is chosen only if the trigger path did not match.
				if (sharedScheduleGuid != null && !scheduleSelected)
				{

					// 22.1.4.2: Now that we don't need it, we need to go ahead and check the shared schedule selection again.
					if (_ShowAtNextMaintenanceWindowOption)
					{
						// The index follows the item list: 2 with the next-window item listed. For
						// example, with the option hidden the list is AtDateTime, SharedSchedule,
						// so the else branch picks 1.
						scheduleOptions.SelectedIndex = 2;
					}
					else
					{
						scheduleOptions.SelectedIndex = 1;
					}
					scheduleSelected = true;
				}

				// Fills dates and repeats only when neither earlier path matched; scheduleOptions
				// keeps its current selection, which is index 0, AtDateTime, unless something else
				// set it.
				if (scheduleNode != null && !scheduleSelected)
				{
					XmlNode dateTimeNode = scheduleNode.SelectSingleNode("//BeginDate");
					if (dateTimeNode != null)
					{
						// dateTime1 starts at DateTime.Now from CreateChildControls and is
						// replaced only when a BeginDate exists.
						dateTime1.SelectedDate = DateTime.Parse(dateTimeNode.InnerText);
					}

					//Repeat Options
					XmlNode drmRepeatNode = scheduleNode.SelectSingleNode("//DaysInterval");
					if (drmRepeatNode != null)
					{
						repeatEveryChkBox.Checked = true;
						// With DaysInterval 1 and a non-zero Interval, the repeat is in minutes or
						// hours; this reads the first Trigger, so one must exist.
						if (drmRepeatNode.InnerText == "1" && triggers.Attributes.GetNamedItem("Interval").Value != "0")
						{
							if (Int32.Parse(triggers.Attributes.GetNamedItem("Interval").Value) < 60)
							{
								// Under 60 means minutes: Interval 15 gives index 14, the item
								// "15", with unit index 0 (minutes).
								repeatUnits.SelectedIndex = Int32.Parse(triggers.Attributes.GetNamedItem("Interval").Value) - 1;
								repeatUnitType.SelectedIndex = 0;
							}
							else
							{
								// Integer division into hours: Interval 90 gives 90/60 − 1 = 0,
								// that is "1" hours, and 150 gives index 1, that is 2 hours,
								// dropping the 30 minutes. repeatUnits has items 1 to 59, so the
								// index must be at most 58.
								repeatUnits.SelectedIndex = (Int32.Parse(triggers.Attributes.GetNamedItem("Interval").Value) / 60) - 1;
								repeatUnitType.SelectedIndex = 1;
							}
						}
						else
						{
							// Otherwise the interval is in days: DaysInterval 3 gives index 2
							// ("3"), and Interval 0 with DaysInterval 1 gives every 1 day.
							repeatUnits.SelectedIndex = Int32.Parse(drmRepeatNode.InnerText) - 1;
							repeatUnitType.SelectedIndex = 2;
						}
					}

					// This runs after the days check, so when both intervals exist the weeks value
					// wins; WeeksInterval 2 gives index 1 with unit index 3 (weeks).
					XmlNode drmRepeatNodeWeek = scheduleNode.SelectSingleNode("//WeeksInterval");
					if (drmRepeatNodeWeek != null)
					{
						repeatEveryChkBox.Checked = true;
						repeatUnits.SelectedIndex = Int32.Parse(drmRepeatNodeWeek.InnerText) - 1;
						repeatUnitType.SelectedIndex = 3;
					}

				}

				//Events for user
				XmlNode runOptionsNode = xml.DocumentElement.SelectSingleNode("//selectedRunOptions");
				if (runOptionsNode != null)
				{
					XmlNode promptBeforeRunningNode = runOptionsNode.SelectSingleNode("//promptBeforeRunning");
					if (promptBeforeRunningNode != null)
					{
						runOption1.Checked = true;
						// The // search takes the first message element anywhere in the document,
						// not necessarily the one inside promptBeforeRunning.
						XmlNode messageNode = promptBeforeRunningNode.SelectSingleNode("//message");
						if (messageNode != null)
						{
							promptMessage.Text = messageNode.InnerText;
						}

						// userMayDeferRunning is required on the element; anything but "true"
						// leaves the defer controls unchanged.
						if (promptBeforeRunningNode.Attributes.GetNamedItem("userMayDeferRunning").Value == "true")
						{
							allowUserToDefer.Checked = true;
							// deferUnits n selects index n − 1 of the items 1 to 30, so "4"
							// selects "4"; values outside 1 to 30 have no item.
							deferTimeUnits.SelectedIndex = Int32.Parse(promptBeforeRunningNode.Attributes.GetNamedItem("deferUnits").Value) - 1;
							// Unit indexes follow the list order hours (0), minutes (1), seconds
							// (2); "hours" or any other value keeps the current selection.
							if (promptBeforeRunningNode.Attributes.GetNamedItem("deferUnitType").Value == "minutes")
							{
								deferTimeUnitsType.SelectedIndex = 1;
							}
							else if (promptBeforeRunningNode.Attributes.GetNamedItem("deferUnitType").Value == "seconds")
							{
								deferTimeUnitsType.SelectedIndex = 2;
							}
						}
					}

					XmlNode scheduleInBatchesNode = runOptionsNode.SelectSingleNode("//scheduleInBatches");
					if (scheduleInBatchesNode != null)
					{
						runOption2.Checked = true;
						// batchSize is required; an empty value checks the box but keeps the
						// default size of 100 and the current interval.
						if (scheduleInBatchesNode.Attributes.GetNamedItem("batchSize").Value != "")
						{
							batchSize.Text = scheduleInBatchesNode.Attributes.GetNamedItem("batchSize").Value;
							// Uses the same n − 1 mapping over 1 to 30 as the defer units; the
							// unit type below follows the same hours, minutes, seconds order.
							batchIntervalUnits.SelectedIndex = Int32.Parse(scheduleInBatchesNode.Attributes.GetNamedItem("runFrequencyUnits").Value) - 1;
							if (scheduleInBatchesNode.Attributes.GetNamedItem("runFrequencyUnitType").Value == "minutes")
							{
								batchIntervalUnitType.SelectedIndex = 1;
							}
							else if (scheduleInBatchesNode.Attributes.GetNamedItem("runFrequencyUnitType").Value == "seconds")
							{
								batchIntervalUnitType.SelectedIndex = 2;
							}
						}
					}

					// Only an element with value='true' matches, so any other value leaves
					// power-on as it was.
					XmlNode powerOnIfNeededNode = runOptionsNode.SelectSingleNode("//powerOnIfNeeded[@value='true']");
					if (powerOnIfNeededNode != null)
					{
						runOption3.Checked = true;
					}
				}
			}
			catch (Exception exc)
			{
				// Only the message is kept; the original exception type and stack trace are lost.
				throw new Exception(exc.Message);
			}
		}
		#endregion

		#region CreateChildControls
		/// <summary>
		/// Builds the control tree. The order of Controls.Add calls sets the render order, and
		/// child IDs combine with this control's UniqueID, which OnInit relies on to find the
		/// hidden field.
		/// </summary>
		protected override void CreateChildControls()
		{
			mainDiv = new Panel();
			mainDiv.ID = "Div";
			mainDiv.CssClass = "aliScheduleControl";

			// add the hidden field that we use to actually pass data to postback - it will have a unique ID on the page
			scheduleXml.ID = ToXmlFieldName;
			mainDiv.Controls.Add(scheduleXml);

			Panel div3 = new Panel();	//Now Option
			mainDiv.Controls.Add(div3);
			div3.ID = "NowOptionDiv";
			div3.CssClass = "aliScheduleControlNowOption";
			div3.Controls.Add(mainOption0);
			mainOption0.ID = "MainOptions0";
			mainOption0.Text = " " + rm.GetString("Now");
			// The radio value is the lower-cased resource text, so it depends on the current UI
			// culture.
			mainOption0.Attributes.Add("value", rm.GetString("Now").ToLower());

			Panel div4 = new Panel();	//Right Options
			mainDiv.Controls.Add(div4);
			div4.ID = "ScheduleOptionDiv";
			div4.CssClass = "aliScheduleControlScheduleOption";
			div4.Controls.Add(mainOption1);
			mainOption1.ID = "MainOptions1";
			mainOption1.Attributes.Add("value", rm.GetString("Schedule").ToLower());
			mainOption1.Text = " " + rm.GetString("Schedule") + ": ";
			div4.Controls.Add(scheduleOptions);
			scheduleOptions.ID = "ScheduleOptions";
			scheduleOptions.CssClass = "aliScheduleControlDropdownList";

			Panel div15 = new Panel();
			div4.Controls.Add(div15);
			div15.ID = "ScheduleOptionInnerDiv";
			div15.CssClass = "aliScheduleControlScheduleOptionInner";

			//ScheduleOptionInner0Div
			div15.Controls.Add(div16);
			div16.ID = "ScheduleOptionInner0Div";
			div16.CssClass = "aliScheduleControlScheduleOptionInner0";
			
			Panel div17 = new Panel();
			div17.ID = "AtDateTimeScheduleSelect";
			div17.CssClass = "AtDateTimeScheduleSelect";
			dateTime1.ID = "dateTime1";
			dateTime1.Font.Size = 8;
			dateTime1.Font.Names = new string[] {"verdana"};
			// Defaults to now; LoadFromXml replaces it only when the XML has a BeginDate.
			dateTime1.SelectedDate = System.DateTime.Now;
			// Names the client object's toXML function for the time-change callback; OnPreRender
			// sets it again.
			dateTime1.ClientSideOnTimeChange = ClientID + ".toXML";
			div17.Controls.Add(dateTime1);

			div16.Controls.Add(div17);

			Panel div29 = new Panel();
			div16.Controls.Add(div29);
			div29.ID="ScheduleOptionInner1RepeatOptionsDiv";
			div29.CssClass = "aliScheduleControlScheduleOptionInner0RepeatOptions";
			div29.Controls.Add(repeatEveryChkBox);
			repeatEveryChkBox.ID = "repeatEveryChkBox";
			Brareza.WebControls.Secure.LabelControl repeatEveryLabel = new Brareza.WebControls.Secure.LabelControl();
			div29.Controls.Add(repeatEveryLabel);
			repeatEveryLabel.ID = "repeatEveryLabel";

			repeatEveryLabel.Text = " " + rm.GetString("RepeatEvery") + ": ";
			div29.Controls.Add(repeatUnits);
			repeatUnits.ID = "select80";
			repeatUnits.CssClass = "aliScheduleControlDropdownList";
			// 59 items with values 1 to 59, so item index = number − 1, the mapping LoadFromXml
			// uses.
			for (int i = 1; i <= 59; i++)
			{
				repeatUnits.Items.Add(new ListItem(i.ToString(), i.ToString()));
			}
			div29.Controls.Add(new LiteralControl("&nbsp;"));
			div29.Controls.Add(repeatUnitType);
			repeatUnitType.ID = "select81";
			repeatUnitType.CssClass = "aliScheduleControlDropdownList";
			// Item order is fixed: minutes 0, hours 1, days 2, weeks 3. LoadFromXml selects these
			// by index.
			repeatUnitType.Items.Add(new ListItem(rm.GetString("Minutes"), "minutes"));
			repeatUnitType.Items.Add(new ListItem(rm.GetString("Hours"), "hours"));
			repeatUnitType.Items.Add(new ListItem(rm.GetString("Days"), "days"));
			repeatUnitType.Items.Add(new ListItem(rm.GetString("Weeks"), "weeks"));

			//ScheduleOptionInner1Div
			div15.Controls.Add(div35);
			div35.ID = "ScheduleOptionInner1Div";
			div35.CssClass = "aliScheduleControlScheduleOptionInner1";

			div35.Controls.Add(new LiteralControl(rm.GetString("IfNoMaintenanceWindow") + ": "));
			div35.Controls.Add(ifNoMaintenanceWindowSelect);
			
			ifNoMaintenanceWindowSelect.CssClass = "aliScheduleControlDropdownList";
			ifNoMaintenanceWindowSelect.ID = "ifNoMaintenanceWindowSelect";
			// Index 0 is DoNotSchedule and index 1 is ScheduleAtDateTime; LoadFromXml selects 1
			// for RunAtDateTime.
			ifNoMaintenanceWindowSelect.Items.Add(new ListItem(rm.GetString("DoNotSchedule"), "DoNotSchedule"));
			ifNoMaintenanceWindowSelect.Items.Add(new ListItem(rm.GetString("ScheduleAtDateTime"), "ScheduleAtDateTime"));

			Panel div37 = new Panel();
			div37.ID = "IfNoMainWinDateTimeDiv";
			div37.CssClass = "IfNoMainWinDateTimeDiv";
			ifNoMainWinDateTime.ID = "dateTime2";
			ifNoMainWinDateTime.Font.Size = 8;
			ifNoMainWinDateTime.Font.Names = new string[] { "verdana" };
			ifNoMainWinDateTime.ClientSideOnTimeChange = ClientID + ".toXML";
			div37.Controls.Add(ifNoMainWinDateTime);

			div35.Controls.Add(div37);


			//ScheduleOptionInner3Div
			div15.Controls.Add(div59);
			div59.ID = "ScheduleOptionInner3Div";
			div59.CssClass = "aliScheduleControlScheduleOptionInner3";

			HtmlTable mainSharedScheduleTable = new HtmlTable();
			mainSharedScheduleTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
			
			HtmlTableRow htmlTableRow = new HtmlTableRow();
			mainSharedScheduleTable.Rows.Add(htmlTableRow);
			HtmlTableCell selectSharedScheduleTableCell = new HtmlTableCell();
			selectSharedScheduleTableCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
			htmlTableRow.Cells.Add(selectSharedScheduleTableCell);
			selectSharedScheduleTableCell.Controls.Add(new LiteralControl(" " + rm.GetString("SelectSharedSchedule") + ": "));
			selectSharedScheduleTableCell.Controls.Add(sharedSchedule);
			sharedSchedule.CssClass = "aliScheduleControlDropdownList";
			sharedSchedule.ID = "SharedSchedule";

			//Add the new button
			HtmlTableCell newButtonCell = new HtmlTableCell();
			newButtonCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
			htmlTableRow.Cells.Add(newButtonCell);

			newButton.ID = "newButton";
			newButton.Attributes.Add("tabindex", "0");
			newButton.Style.Add(HtmlTextWriterStyle.Margin, "0px 0px 0px 10px");
			newButton.Style.Add("border", "1px solid white");
			newButton.Style.Add(HtmlTextWriterStyle.Padding, "0px 2px");
			newButton.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
			newButton.Attributes.Add("onmouseover", "this.style.border='1px solid gray'; this.style.backgroundColor = '#fff1bf';");
			newButton.Attributes.Add("onmouseout", "this.style.border='1px solid white'; this.style.backgroundColor = '';");
			// Hidden at build time; OnLoad clears the display when ShowNewSharedScheduleButton is
			// true.
			newButton.Style.Add(HtmlTextWriterStyle.Display, "none");
			// Key codes 13 (Enter) and 32 (Space) trigger the same client handler as a click, so
			// the focusable div works as a button from the keyboard.
			ScriptManager.ClientEvents.Add(newButton, "keypress", "if(getKeyCode(e) == 13 || getKeyCode(e) == 32) #thisObj.newButtonClick();");
			ScriptManager.ClientEvents.Add(newButton, "click", "#thisObj.newButtonClick()");

			HtmlImage newImage = new HtmlImage();
			newImage.Src = ResourceDealer.GetResourceLink("new.gif", "ScheduleControl");
			newImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-2px");
			newImage.Style.Add(HtmlTextWriterStyle.Margin, "0px 3px");
			newButton.Controls.Add(newImage);

			Brareza.WebControls.Secure.LabelControl newButtonLabel = new Brareza.WebControls.Secure.LabelControl();
			newButtonLabel.Text = rm.GetString("New") + " ";
			newButton.Controls.Add(newButtonLabel);

			newButtonCell.Controls.Add(newButton);

			//Add the edit button
			HtmlTableCell editButtonCell = new HtmlTableCell();
			editButtonCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
			htmlTableRow.Cells.Add(editButtonCell);

			editButton.ID = "editButton";
			editButton.Attributes.Add("tabindex", "0");
			editButton.Style.Add(HtmlTextWriterStyle.Margin, "0px");
			editButton.Style.Add("border", "1px solid white");
			editButton.Style.Add(HtmlTextWriterStyle.Padding, "0px 2px");
			editButton.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
			editButton.Attributes.Add("onmouseover", "this.style.border='1px solid gray'; this.style.backgroundColor = '#fff1bf';");
			editButton.Attributes.Add("onmouseout", "this.style.border='1px solid white'; this.style.backgroundColor = '';");
			// Hidden at build time, like the new button, and shown by OnLoad only when
			// ShowEditSharedScheduleButton is true.
			editButton.Style.Add(HtmlTextWriterStyle.Display, "none");
			ScriptManager.ClientEvents.Add(editButton, "keypress", "if(getKeyCode(e) == 13 || getKeyCode(e) == 32) #thisObj.editButtonClick();");
			ScriptManager.ClientEvents.Add(editButton, "click", "#thisObj.editButtonClick()");

			HtmlImage editImage = new HtmlImage();
			editImage.Src = ResourceDealer.GetResourceLink("icon_edit.gif", "ScheduleControl");
			editImage.Style.Add(HtmlTextWriterStyle.VerticalAlign, "-4px");
			editImage.Style.Add(HtmlTextWriterStyle.Margin, "0px 3px");
			editButton.Controls.Add(editImage);			

			Brareza.WebControls.Secure.LabelControl editButtonLabel = new Brareza.WebControls.Secure.LabelControl();
			editButtonLabel.Text = rm.GetString("Edit") + " ";
			editButton.Controls.Add(editButtonLabel);		

			editButtonCell.Controls.Add(editButton);

			div59.Controls.Add(mainSharedScheduleTable);

			//User Choice
			whenUserChoosesDiv = new Panel();
			mainDiv.Controls.Add(whenUserChoosesDiv);
			whenUserChoosesDiv.ID = "UserChoosesOptionDiv";
			whenUserChoosesDiv.CssClass = "aliScheduleControlUserChoosesOption";

			whenUserChoosesDiv.Controls.Add(mainOption2);
			mainOption2.ID = "MainOptions2";
			mainOption2.Attributes.Add("value", "userrun");
			mainOption2.Text = " " + rm.GetString("WhenUserChooses") + "  ";

			//Maintenance Window Override
			overrideMaintenanceWindowDiv = new Panel();
			mainDiv.Controls.Add(overrideMaintenanceWindowDiv);
			overrideMaintenanceWindowDiv.ID = "OverrideMaintenanceWindowDiv";
			overrideMaintenanceWindowDiv.CssClass = "aliSceduleControlOverrideMaintenanceWindow";

			overrideMaintenanceWindowDiv.Controls.Add(overrideMaintenanceWindow);
			overrideMaintenanceWindow.Attributes.Add("type", "checkbox");
			overrideMaintenanceWindow.ID = "overrideMaintenanceWindow";
			overrideMaintenanceWindow.Attributes.Add("value", "false");
			overrideMaintenanceWindow.Text = " ";

			HtmlGenericControl overrideMaintenanceWindowLabel = new HtmlGenericControl("label");
			overrideMaintenanceWindowDiv.Controls.Add(overrideMaintenanceWindowLabel);
			overrideMaintenanceWindowLabel.ID = "ScheduleOverrideLabel";
			overrideMaintenanceWindowLabel.InnerHtml = rm.GetString("OverrideMaintenanceWindow");
			// The override panel starts hidden and OnLoad shows it when
			// ShowOverrideMaintenanceWindowOption is true.
			overrideMaintenanceWindowDiv.Style.Add(HtmlTextWriterStyle.Display, "none");

			//Run Options
			runOptionsDiv = new Panel();
			// Kept in a field so the ShowRunOptions setter can remove it from mainDiv; the batch
			// and power-on panels added to it below can be removed the same way.
			mainDiv.Controls.Add(runOptionsDiv);
			runOptionsDiv.ID = "ScheduleRunOptionsDiv";
			runOptionsDiv.CssClass = "aliScheduleControlScheduleRunOption";

			HtmlGenericControl boldRunOptions = new HtmlGenericControl("strong");
			runOptionsDiv.Controls.Add(boldRunOptions);
			boldRunOptions.InnerHtml = rm.GetString("RunOptions");

			//Event for user div
			Panel Div20 = new Panel();
			runOptionsDiv.Controls.Add(Div20);
			Div20.ID = "ScheduleRunOption1Div";
			Div20.CssClass = "aliScheduleControlScheduleRunOption1";
			Div20.Controls.Add(runOption1);
			runOption1.Attributes.Add("type", "checkbox");
			runOption1.ID = "ScheduleRunOption1chk";
			runOption1.Attributes.Add("value", "true");		
			runOption1.Text = " ";

			HtmlGenericControl runOption1Label = new HtmlGenericControl("label");
			Div20.Controls.Add(runOption1Label);
			runOption1Label.ID = "ScheduleRunOption1Label";
			runOption1Label.InnerHtml = rm.GetString("PromptUser") + ":";

			//Text box and message
			Panel promptMessageDiv = new Panel();
			Div20.Controls.Add(promptMessageDiv);
			promptMessageDiv.ID = "PromptMessageDiv";
			promptMessageDiv.CssClass = "aliScheduleControlPromptMessage";
			promptMessageDiv.Controls.Add(promptMessage);
			promptMessage.Attributes.Add("type", "text");
			promptMessage.Attributes.Add("size", "60");
			promptMessage.ID = "PromptMessage";
			promptMessage.CssClass = "aliScheduleControlTextbox";
			promptMessage.Attributes.Add("value", rm.GetString("TypeMessage") + ".");
			// The message box and both defer lists render disabled.
			promptMessage.Attributes.Add("disabled", "disabled");

			//Allow Defer Text Fields
			Panel allowDeferDiv = new Panel();
			Div20.Controls.Add(allowDeferDiv);
			allowDeferDiv.ID = "AllowDeferDiv";
			allowDeferDiv.CssClass = "aliScheduleControlAllowDefer";
			allowDeferDiv.Controls.Add(allowUserToDefer);
			allowUserToDefer.Attributes.Add("type", "checkbox");
			allowUserToDefer.ID = "ScheduleRunOption1subAchk";
			allowUserToDefer.Attributes.Add("value", "true");
			allowUserToDefer.Text = "";

			HtmlGenericControl allowDeferLabel = new HtmlGenericControl("span");
			allowDeferDiv.Controls.Add(allowDeferLabel);
			allowDeferLabel.ID = "AllowDeferLabel";
			allowDeferLabel.Attributes.Add("class", "aliScheduleControlAllowDeferLabel");

			Brareza.WebControls.Secure.LabelControl allowDeferText = new Brareza.WebControls.Secure.LabelControl();
			allowDeferLabel.Controls.Add(allowDeferText);
			allowDeferText.ID = "Label1";
			allowDeferText.Text = " " + rm.GetString("AllowToDefer") + ": ";

			allowDeferDiv.Controls.Add(deferTimeUnits);
			deferTimeUnits.ID = "AllowDeferTime1";
			deferTimeUnits.CssClass = "aliScheduleControlDropdownList";
			deferTimeUnits.Attributes.Add("disabled", "true");

			// Values 1 to 30; LoadFromXml maps deferUnits n to index n − 1.
			for (int i = 1; i <= 30; i++)
			{
				deferTimeUnits.Items.Add(new ListItem(i.ToString(), i.ToString()));
			}

			allowDeferDiv.Controls.Add(new LiteralControl("&nbsp;"));
			allowDeferDiv.Controls.Add(deferTimeUnitsType);
			deferTimeUnitsType.ID = "AllowDeferTime2";
			deferTimeUnitsType.CssClass = "aliScheduleControlDropdownList";
			deferTimeUnitsType.Attributes.Add("disabled", "disabled");
			// The order hours, minutes, seconds gives the indexes 0, 1, 2 that LoadFromXml uses
			// for deferUnitType.
			deferTimeUnitsType.Items.Add(new ListItem(rm.GetString("Hours"), "hours"));
			deferTimeUnitsType.Items.Add(new ListItem(rm.GetString("Minutes"), "minutes"));
			deferTimeUnitsType.Items.Add(new ListItem(rm.GetString("Seconds"), "seconds"));

			//Run in Batches
			runOptionsDiv.Controls.Add(scheduleInBatchesDiv);
			scheduleInBatchesDiv.ID = "ScheduleRunOption2Div";
			scheduleInBatchesDiv.CssClass = "aliScheduleControlScheduleRunOption2";

			//Checkbox for scheduled in batches
			scheduleInBatchesDiv.Controls.Add(runOption2);
			runOption2.Attributes.Add("type", "checkbox");
			runOption2.ID = "ScheduleRunOption2chk";
			runOption2.Attributes.Add("value", "true");
			runOption2.Text = " ";

			Brareza.WebControls.Secure.LabelControl runOption2Label = new Brareza.WebControls.Secure.LabelControl();
			scheduleInBatchesDiv.Controls.Add(runOption2Label);
			runOption2Label.ID = "ScheduleRunOption2Label";
			runOption2Label.Text = rm.GetString("ScheduleInBatches") + ": ";

			batchSize.ID = "BatchSize";
			scheduleInBatchesDiv.Controls.Add(batchSize);
			batchSize.Width = Unit.Pixel(40);
			batchSize.CssClass = "aliScheduleControlTextbox";
			// Default batch size, which is kept when the loaded XML has an empty batchSize.
			batchSize.Text = "100";

			Brareza.WebControls.Secure.LabelControl div22Span = new Brareza.WebControls.Secure.LabelControl();
			div22Span.Text = " " + rm.GetString("Every") + ": ";
			scheduleInBatchesDiv.Controls.Add(div22Span);

			scheduleInBatchesDiv.Controls.Add(batchIntervalUnits);
			batchIntervalUnits.ID = "ScheduleRunOption2BatchTime1";
			batchIntervalUnits.CssClass = "aliScheduleControlDropdownList";
			for (int i = 1; i <= 30; i++)
			{
				batchIntervalUnits.Items.Add(new ListItem(i.ToString(), i.ToString()));
			}

			scheduleInBatchesDiv.Controls.Add(new LiteralControl("&nbsp;"));
			scheduleInBatchesDiv.Controls.Add(batchIntervalUnitType);
			batchIntervalUnitType.ID = "ScheduleRunOption2BatchTime2";
			batchIntervalUnitType.CssClass = "aliScheduleControlDropdownList";
			// Same order as the defer unit list; LoadFromXml uses the same indexes for
			// runFrequencyUnitType.
			batchIntervalUnitType.Items.Add(new ListItem(rm.GetString("Hours"), "hours"));
			batchIntervalUnitType.Items.Add(new ListItem(rm.GetString("Minutes"), "minutes"));
			batchIntervalUnitType.Items.Add(new ListItem(rm.GetString("Seconds"), "seconds"));

			//Power on if needed
			runOptionsDiv.Controls.Add(powerOnDiv);
			powerOnDiv.ID = "ScheduleRunOption3Div";
			powerOnDiv.CssClass = "aliScheduleControlScheduleRunOption3";

			powerOnDiv.Controls.Add(runOption3);
			runOption3.ID = "ScheduleRunOption3chk";
			runOption3.Attributes.Add("value", "true");
			runOption3.Text = " ";

			Brareza.WebControls.Secure.LabelControl runOption3Label = new Brareza.WebControls.Secure.LabelControl();
			powerOnDiv.Controls.Add(runOption3Label);
			runOption3Label.ID = "ScheduleRunOption3Label";
			runOption3Label.Text = rm.GetString("PowerOn");

			//Time zone of the schedule's times (the schedule's tz attribute)
			mainDiv.Controls.Add(timeZoneDiv);
			timeZoneDiv.ID = "ScheduleTimeZoneDiv";
			timeZoneDiv.Controls.Add(new LiteralControl(rm.GetString("TimeZone") + " "));
			timeZoneDiv.Controls.Add(timeZone);
			timeZone.ID = "ScheduleTimeZone";
			// These values are what the tz attribute holds in both LoadFromXml and ToXml; the
			// Local item is removed in OnPreRender when AllowAgentTimeZoneOption is false.
			timeZone.Items.Add(new ListItem(rm.GetString("AgentTime"), "Local"));
			timeZone.Items.Add(new ListItem(rm.GetString("ServerTime"), "Server"));
			timeZone.Items.Add(new ListItem(rm.GetString("UTC"), "UTC"));

			Controls.Add(mainDiv);
			EnsureChildControls();
		}
		#endregion

		#region OnLoad(...)
		protected override void OnLoad(System.EventArgs e)
		{
			// The whole load is timed by the profiler, with the provider call timed separately
			// inside it.
			using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
			{
				this.EnsureChildControls();
				// Show flags set before this point are applied here by clearing display:none;
				// flags set later do not show the buttons or the override panel.
				if (ShowNewSharedScheduleButton)
				{
					newButton.Style.Add(HtmlTextWriterStyle.Display, "");
				}

				if (ShowEditSharedScheduleButton)
				{
					editButton.Style.Add(HtmlTextWriterStyle.Display, "");
				}

				if (ShowOverrideMaintenanceWindowOption)
				{
					overrideMaintenanceWindowDiv.Style.Add(HtmlTextWriterStyle.Display, "");
				}

				//Add Shared Schedules
				if (DataProvider == null)
					throw new Exception("ScheduleControl: You must define a data provider.");
				else
				{
					IList<ISharedSchedule> sharedScheduleList = new List<ISharedSchedule>();
					using (Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.GetType().FullName, "GetSharedSchedules"))
					{
						sharedScheduleList = DataProvider.GetSharedSchedules();
					}

					int i = 0;
					// Declares a client array named after ClientID and sized to the list, for
					// example ctl00_Sched_sharedScheduleXml with length 3, whose indexes match the
					// dropdown item order.
					sharedScheduleScript.AppendLine("var " + ClientID + "_sharedScheduleXml = new Array(" + sharedScheduleList.Count + ");");
					// Cleared each request so provider items replace any restored from view state
					// instead of being appended.
					sharedSchedule.Items.Clear();
					foreach (ISharedSchedule scheduleItem in sharedScheduleList)
					{
						ListItem tempListItem = new ListItem();
						tempListItem.Text = scheduleItem.Text;
						tempListItem.Value = scheduleItem.Value;
						sharedSchedule.Items.Add(tempListItem);

						string xmlToString = scheduleItem.ScheduleXml;
						// Line breaks are removed because the value goes into a single-quoted
						// JavaScript string literal.
						xmlToString = xmlToString.Replace("\r", "").Replace("\n", "");
						// Backslashes are doubled first so the escapes added next are not doubled
						// again; then quotes are escaped and "</" becomes "<\/" so a "</script>"
						// in the XML cannot close the script element. For example, <a x='1'></a>
						// becomes <a x=\'1\'><\/a>.
						xmlToString = xmlToString.Replace("\\", "\\\\").Replace("'", "\\'").Replace("</", "<\\/");
						sharedScheduleScript.AppendLine(ClientID + "_sharedScheduleXml[" + i + "] = '" + xmlToString + "';");
						i++;
					}
				}

				// Items are added only on the first request; on postback the list comes from view
				// state, so ShowAtNextMaintenanceWindowOption has to stay the same across
				// postbacks to keep the indexes valid.
				if (!Page.IsPostBack)
				{
					scheduleOptions.Items.Add(new ListItem(rm.GetString("AtDateTime"), "AtDateTime"));
					if (_ShowAtNextMaintenanceWindowOption)
					{
						scheduleOptions.Items.Add(new ListItem(rm.GetString("AtNextMaintenanceWindow"), "AtNextMaintenanceWindow"));
					}
					scheduleOptions.Items.Add(new ListItem(rm.GetString("SharedSchedule"), "SharedSchedule"));
				}

				//Make sure that the xml will be stored, incase someone set the fromxml before
				//this event was raised.
				if (_FromXml.ChildNodes.Count > 0)
				{
					LoadFromXml();
				}
				// From here on, setting FromXml applies the XML at once.
				OnLoadComplete = true;

				base.OnLoad(e);
			}
		}

		#endregion

		#region This section of code sets up all of the javascript files needed

		protected override void OnPreRender(EventArgs e)
		{
			// Hides the time zone panel on the server rather than with script, so it is not
			// rendered when the option is off.
			timeZoneDiv.Visible = ShowTimeZoneOption;
			ListItem agentTime = timeZone.Items.FindByValue("Local");
			if (!AllowAgentTimeZoneOption && agentTime != null)
				timeZone.Items.Remove(agentTime);
			//16.1.4.2: We need to store the shared schedule so if it gets
			//edited while our page is still open we will put the correct one back
			//into the dropdown list
			if (!string.IsNullOrEmpty(_SharedGuid))
			{
				// Reselects the loaded shared schedule by value after OnLoad refilled the list; if
				// the provider no longer returns it, the selection is left unchanged.
				for (int index = 0; index < sharedSchedule.Items.Count; index++)
				{
					if (_SharedGuid.Equals(sharedSchedule.Items[index].Value))
					{
						sharedSchedule.SelectedIndex = index;
						break;
					}
				}
			}

			//Main Options
			mainOption0.Attributes.Add("onclick", ClientID + ".mainOptionsChange(0)");
			mainOption1.Attributes.Add("onclick", ClientID + ".mainOptionsChange(1)");

			//Schedule options
			scheduleOptions.Attributes.Add("onchange", this.ClientID + ".mainOptionsChange(1);" + this.ClientID + ".scheduleTypeChanged(this);");

			repeatEveryChkBox.Attributes.Add("onclick", this.ClientID + ".scheduleRepeatChkBoxChanged(this);");
			ifNoMaintenanceWindowSelect.Attributes.Add("onchange", this.ClientID + ".ifNoMaintenanceWindowOptionChange(this)");

			//Maintenance Window option
			mainOption2.Attributes.Add("onclick", ClientID + ".mainOptionsChange(2)");

			//Maintenance Window override
			overrideMaintenanceWindow.Attributes.Add("onclick", ClientID + ".toXML()");

			//Events for user
			runOption1.Attributes.Add("onclick", ClientID + ".scheduleControlPromptUserChange(this)");
			allowUserToDefer.Attributes.Add("onclick", ClientID + ".scheduleAllowDeferChkBoxChanged(this)");

			//Run in batches
			runOption2.Attributes.Add("onclick", ClientID + ".scheduleControlBatchesChange(this)");

			repeatUnits.Attributes.Add("onchange", ClientID + ".toXML()");
			repeatUnitType.Attributes.Add("onchange", ClientID + ".repeatUnitChanged(true); " + ClientID + ".toXML()");
			sharedSchedule.Attributes.Add("onchange", ClientID + ".toXML()");
			promptMessage.Attributes.Add("onblur", ClientID + ".toXML()");
			deferTimeUnits.Attributes.Add("onchange", ClientID + ".toXML()");
			deferTimeUnitsType.Attributes.Add("onchange", ClientID + ".toXML()");
			batchSize.Attributes.Add("onblur", ClientID + ".toXML()");
			batchIntervalUnits.Attributes.Add("onchange", ClientID + ".toXML()");
			batchIntervalUnitType.Attributes.Add("onchange", ClientID + ".toXML()");

			dateTime1.ClientSideOnTimeChange = ClientID + ".toXML";
			ifNoMainWinDateTime.ClientSideOnTimeChange = ClientID + ".toXML";
			// Passes the currently selected repeat value to the client object.
			ScriptManager.ClientObjects.ModifyClientObject("selectedUnitValue", repeatUnits.SelectedValue);
			//Overrides

			ScriptManager.ClientObjects.ModifyClientObject("showIfNoMaintenanceWindowOptions", this._ShowIfNoMaintenanceWindowOptions.ToString().ToLower());

			if (!string.IsNullOrEmpty(_ClientSideOnMainOptionsChange))
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnMainOptionsChange", _ClientSideOnMainOptionsChange);
			}
			if (!string.IsNullOrEmpty(_ClientSideOnScheduleTypeChange))
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnScheduleTypeChange", _ClientSideOnScheduleTypeChange);
			}
			ScriptManager.ClientObjects.ModifyClientObject("showAtNextMaintenanceWindowOption", this._ShowAtNextMaintenanceWindowOption.ToString().ToLower());
			//Add all controls, so we can hide/show controls client side.  We have to do this because it is nigh impossible
			//to get at certain .Net controls via DHtml because their IDs can not be consistantly determined based on the
			//position in the page in IE and Mozilla - you need to delve into the DOM for that, which we don't want to do.
			ScriptManager.ClientObjects.AddControl("optionDiv0", div16, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("optionDiv1", div35, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("optionDiv3", div59, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("scheduleOptions", scheduleOptions, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("repeatUnits", repeatUnits, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("repeatUnitType", repeatUnitType, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("dateTime1", dateTime1, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			ScriptManager.ClientObjects.AddControl("dateTime2", ifNoMainWinDateTime, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			ScriptManager.ClientObjects.AddControl("repeatEveryChkBox", repeatEveryChkBox, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
			ScriptManager.ClientObjects.AddControl("overrideMaintenanceWindow", overrideMaintenanceWindow, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);

			//Shared Schedule buttons

			if (!string.IsNullOrEmpty(ClientSideOnNewSharedScheduleButtonClick) && ShowNewSharedScheduleButton)
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnNewButtonClick", ClientSideOnNewSharedScheduleButtonClick);
			}

			if (!string.IsNullOrEmpty(ClientSideOnEditSharedScheduleButtonClick) && ShowEditSharedScheduleButton)
			{
				ScriptManager.ClientObjects.ModifyClientObject("clientSideOnEditButtonClick", ClientSideOnEditSharedScheduleButtonClick);
			}

			// Queued after every client object and callback above is registered, so init runs with
			// all of them in place.
			ScriptManager.ClientObjects.ExecuteScript("#thisObj.init()");

			base.OnPreRender(e);
		}

		#endregion

		#region RenderBeginTag(...)
		/// <summary>
		/// Registers both date-time controls under further client names as rendering starts.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			ScriptManager.ClientObjects.AddControl("scheduleDateTime", dateTime1, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
			ScriptManager.ClientObjects.AddControl("ifNoMainWinDateTime", ifNoMainWinDateTime, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);

			base.RenderBeginTag(writer);
		}

		public override void RenderEndTag(HtmlTextWriter writer)
		{
			//Pass the shared scheduling xml to javascript to be used in the toXML function.
			writer.Write("<script type=\"text/javascript\">" + sharedScheduleScript + "</script>");
			base.RenderEndTag(writer);
		}
		#endregion
	}
}
