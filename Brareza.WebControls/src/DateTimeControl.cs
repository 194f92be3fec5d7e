/*
 * Builds a composite web control for picking a date plus an hour and minute, and keeps the chosen
 * value in its child controls rather than in a field of its own. The constructor calls
 * EnsureChildControls, so the text boxes, the two ComponentArt calendars and the layout table
 * exist before any property is set. Property setters then rebuild a cell or rearrange the layout
 * table in place. SelectedDate reads the date from Picker and the time from the two text boxes,
 * and its setter writes all of them. RenderBeginTag registers client-side events and client object
 * members through ScriptManager at render time, adds the pop-up calendar to the tree when the date
 * part is shown, and renders the wrapper under a temporarily suffixed ID.
 */
using Brareza.Common;
using System;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Brareza.WebControls.Secure;
using System.ComponentModel.Design;
using ComponentArt.Web.UI;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Brareza.WebControls
{
	/// <summary>
	/// The DateTimeControl control group provides a standard date and time selection tool.
	/// The control has three distinct parts: a text box to manually enter the time, a spinner
	/// to adjust the time, and a calendar to select the date.
	/// <para>
	/// It must be stopped here that time should not be manually entered or adjusted into the
	/// date selection box (nor date entered into the time box).  The latest value for one portion
	/// that is changed will be retained with priority.  
	/// </para>
	/// </summary>
	[Guid("24CBEDEF-28BB-4ff0-8896-FA28E1E41CDD")]
	[DefaultProperty("Text"), 
		Designer(typeof(DateTimeControlDesigner)),ToolboxData("<{0}:DateTimeControl runat=server></{0}:DateTimeControl>")]
	[ToolboxBitmap(typeof(DateTimeControl), "DateTimeControl.DateTimeControl.bmp")]
	[RenderCssAndJSFiles(true, true)]
	public class DateTimeControl : BrarezaCompositeControl
	{	
		/// <summary>
		/// Backing value for Enabled; it starts true, and CreateChildControls assigns Enabled again
		/// so its setter fills in the calendar button image source.
		/// </summary>
		private bool _Active = true;
		private bool _ShowTimeSelector = true;
		private bool _ShowDateSelector = true;
		private bool _ShowDateSelectorLabel = true;
		private bool _ShowTimeSelectorLabel = true;
		/// <summary>
		/// Read only when rendering, where it is sent to the client as enable24thHour; the
		/// server-side SelectedDate getter does not check it.
		/// </summary>
		private bool _Enable24thHour;
		private DateTimeAlignment _DateTimeAlign = DateTimeAlignment.Horizontal;
		/// <summary>
		/// Name of a client-side function; when it is non-empty, RenderBeginTag passes it to the
		/// client and adds keyup handlers to both time boxes.
		/// </summary>
		private string _ClientSideOnTimeChange;

		//sets the page to dirty on changes
		private PageDirtyControl _PageDirtyControl;
		/// <summary>
		/// Read in RenderBeginTag only inside the date selector branch, so with ShowDateSelector
		/// false the setPageDirty flag is never sent.
		/// </summary>
		private bool _EnableSettingPageDirtyOnChange;

		//resource manager for components
		System.Resources.ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

		/// <summary>
		/// Both boxes take numeric input only, which the int.TryParse calls in the SelectedDate getter
		/// expect.
		/// </summary>
		FilteredTextBoxControl txtHour = new FilteredTextBoxControl(InputFormat.Numeric);
		/// <summary>
		/// Both boxes are created with the instance and styled in CreateChildControls; their Text
		/// is the time part that SelectedDate reads back.
		/// </summary>
		FilteredTextBoxControl txtMinute = new FilteredTextBoxControl(InputFormat.Numeric);
		
		/// <summary>
		/// The calender control that displays and selects only the time
		/// </summary>
		ComponentArt.Web.UI.Calendar Picker;
		/// <summary>
		/// The calendar control for the calendar box that selected the date
		/// </summary>
		ComponentArt.Web.UI.Calendar DatePicker;

		/// <summary>
		/// The layout table and its two cells are created once and kept; the build and arrange
		/// methods clear and refill them rather than replacing them, so the table added to Controls
		/// in CreateChildControls stays the one that renders.
		/// </summary>
		System.Web.UI.HtmlControls.HtmlTable _LayoutTable = new System.Web.UI.HtmlControls.HtmlTable();
		System.Web.UI.HtmlControls.HtmlTableCell _DateCell = new System.Web.UI.HtmlControls.HtmlTableCell();
		System.Web.UI.HtmlControls.HtmlTableCell _TimeCell = new System.Web.UI.HtmlControls.HtmlTableCell();

		/// <summary>
		/// Created once so the same object serves as the pop-up anchor and the registered calendar
		/// button; Enabled swaps its Src between the normal and disabled images.
		/// </summary>
		System.Web.UI.HtmlControls.HtmlImage calendarImage = new System.Web.UI.HtmlControls.HtmlImage();
		/// <summary>
		/// These four are replaced with new images each time BuildTimeSelectorCell runs, so
		/// RenderBeginTag wires and registers whichever set the latest build placed in the time
		/// cell.
		/// </summary>
		System.Web.UI.HtmlControls.HtmlImage hourUpImage;
		System.Web.UI.HtmlControls.HtmlImage hourDownImage;
		System.Web.UI.HtmlControls.HtmlImage minuteUpImage;
		System.Web.UI.HtmlControls.HtmlImage minuteDownImage;

		/// <summary>
		/// Builds the date selector cells.
		/// </summary>
		private void BuildDateSelectorCell()
		{
			// Clearing first lets ShowDateSelectorLabel rebuild this cell without leaving the
			// earlier table behind. The cell gets a nested one-row table: optional label, the
			// time-formatted Picker, then the calendar button image.
			_DateCell.Controls.Clear();

			System.Web.UI.HtmlControls.HtmlTable tempDateTable = new System.Web.UI.HtmlControls.HtmlTable();
			tempDateTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
			tempDateTable.Style.Add(HtmlTextWriterStyle.Padding, "0px");
			tempDateTable.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
			tempDateTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");

			System.Web.UI.HtmlControls.HtmlTableRow dateRow = new System.Web.UI.HtmlControls.HtmlTableRow();

			if (ShowDateSelectorLabel)
			{
				System.Web.UI.HtmlControls.HtmlTableCell dateLabelCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				dateLabelCell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
				
				LabelControl dateLabel = new LabelControl();
				// The text is looked up under the "Date" key in this type's resources with a colon
				// appended; a missing entry yields null, and null plus ":" leaves just the colon.
				dateLabel.Text = rm.GetString("Date") + ":";
				dateLabel.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
				dateLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
				dateLabel.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");

				dateLabelCell.Controls.Add(dateLabel);
				dateRow.Cells.Add(dateLabelCell);
			}

			System.Web.UI.HtmlControls.HtmlTableCell pickerCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			pickerCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");
			// Picker must already exist here; the constructor's EnsureChildControls call makes
			// CreateChildControls create it before any setter can rebuild this cell.
			pickerCell.Controls.Add(Picker);
			dateRow.Cells.Add(pickerCell);

			System.Web.UI.HtmlControls.HtmlTableCell calendarCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			calendarCell.Style.Add(HtmlTextWriterStyle.Margin, "5px");
			calendarImage.ID = "calendarImage";
			calendarImage.Attributes.Add("class","calendar_button");
			calendarImage.Style.Add(HtmlTextWriterStyle.Width, "25px");
			calendarImage.Style.Add(HtmlTextWriterStyle.Height, "22px");
			// A tabindex of 0 puts the button in keyboard focus order, which lets the space-key
			// handler registered in RenderBeginTag toggle the pop-up calendar.
			calendarImage.Attributes.Add("tabindex","0");
			calendarCell.Controls.Add(calendarImage);
			dateRow.Cells.Add(calendarCell);

			tempDateTable.Rows.Add(dateRow);

			_DateCell.Controls.Add(tempDateTable);
		}

		/// <summary>
		/// Builds the time selector cell.
		/// </summary>
		private void BuildTimeSelectorCell()
		{
			// Same rebuild pattern as the date cell, so ShowTimeSelectorLabel can call it again
			// without duplicating content.
			_TimeCell.Controls.Clear();

			System.Web.UI.HtmlControls.HtmlTable tempTimeTable = new System.Web.UI.HtmlControls.HtmlTable();
			tempTimeTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
			tempTimeTable.Style.Add(HtmlTextWriterStyle.Padding, "0px");
			tempTimeTable.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
			tempTimeTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
			tempTimeTable.Style.Add(HtmlTextWriterStyle.MarginTop, "-1px");

			System.Web.UI.HtmlControls.HtmlTableRow timeRow = new System.Web.UI.HtmlControls.HtmlTableRow();

			if (ShowTimeSelectorLabel)
			{
				System.Web.UI.HtmlControls.HtmlTableCell timeLabelCell = new System.Web.UI.HtmlControls.HtmlTableCell();
				timeLabelCell.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
				timeLabelCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
				timeLabelCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
				
				LabelControl timeLabel = new LabelControl();
				// Uses the "Time" resource key in the same way the date label uses "Date".
				timeLabel.Text = rm.GetString("Time") + ":";
				timeLabel.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
				timeLabel.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
				timeLabel.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");

				timeLabelCell.Controls.Add(timeLabel);
				timeRow.Cells.Add(timeLabelCell);
			}

			System.Web.UI.HtmlControls.HtmlTableCell hourCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			hourCell.Controls.Add(txtHour);

			System.Web.UI.HtmlControls.HtmlTableCell hourSpinnerCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			hourUpImage = new System.Web.UI.HtmlControls.HtmlImage();
			hourUpImage.ID = "hourUpImage";
			hourUpImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
			hourUpImage.Style.Add(HtmlTextWriterStyle.Display, "block");
			hourUpImage.Style.Add(HtmlTextWriterStyle.Padding, "1px 0px 2px 0px");
			hourUpImage.Style.Add(HtmlTextWriterStyle.MarginTop, "1px");
			hourUpImage.Style.Add("border", "1px solid lightgrey");
			hourUpImage.Src = ResourceDealer.GetResourceLink("arrow_increment.gif", "DateTimeControl");
			hourSpinnerCell.Controls.Add(hourUpImage);

			hourDownImage = new System.Web.UI.HtmlControls.HtmlImage();
			hourDownImage.ID = "hourDownImage";
			hourDownImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
			hourDownImage.Style.Add(HtmlTextWriterStyle.Display, "block");
			hourDownImage.Style.Add(HtmlTextWriterStyle.Padding, "2px 0px 1px 0px");
			hourDownImage.Style.Add(HtmlTextWriterStyle.MarginTop, "1px");
			hourDownImage.Style.Add("border", "1px solid lightgrey");
			hourDownImage.Src = ResourceDealer.GetResourceLink("arrow_decrement.gif", "DateTimeControl");
			hourSpinnerCell.Controls.Add(hourDownImage);

			System.Web.UI.HtmlControls.HtmlTableCell timeSeparatorCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			LabelControl timeSeparator = new LabelControl();
			timeSeparator.Text = ":";
			timeSeparatorCell.Controls.Add(timeSeparator);

			System.Web.UI.HtmlControls.HtmlTableCell minuteCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			minuteCell.Controls.Add(txtMinute);

			System.Web.UI.HtmlControls.HtmlTableCell minuteSpinnerCell = new System.Web.UI.HtmlControls.HtmlTableCell();
			minuteUpImage = new System.Web.UI.HtmlControls.HtmlImage();
			minuteUpImage.ID = "minuteUpImage";
			minuteUpImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
			minuteUpImage.Style.Add(HtmlTextWriterStyle.Display, "block");
			minuteUpImage.Style.Add(HtmlTextWriterStyle.Padding, "1px 0px 2px 0px");
			minuteUpImage.Style.Add(HtmlTextWriterStyle.MarginTop, "1px");
			minuteUpImage.Style.Add("border", "1px solid lightgrey");
			minuteUpImage.Src = ResourceDealer.GetResourceLink("arrow_increment.gif", "DateTimeControl");
			minuteSpinnerCell.Controls.Add(minuteUpImage);

			minuteDownImage = new System.Web.UI.HtmlControls.HtmlImage();
			minuteDownImage.ID = "minuteDownImage";
			minuteDownImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
			minuteDownImage.Style.Add(HtmlTextWriterStyle.Display, "block");
			minuteDownImage.Style.Add(HtmlTextWriterStyle.Padding, "2px 0px 1px 0px");
			minuteDownImage.Style.Add(HtmlTextWriterStyle.MarginTop, "1px");
			minuteDownImage.Style.Add("border", "1px solid lightgrey");
			minuteDownImage.Src = ResourceDealer.GetResourceLink("arrow_decrement.gif", "DateTimeControl");
			minuteSpinnerCell.Controls.Add(minuteDownImage);

			// Cells are added only here, in the visual order hour box, hour spinner, separator,
			// minute box, minute spinner.
			timeRow.Cells.Add(hourCell);
			timeRow.Cells.Add(hourSpinnerCell);
			timeRow.Cells.Add(timeSeparatorCell);
			timeRow.Cells.Add(minuteCell);
			timeRow.Cells.Add(minuteSpinnerCell);

			tempTimeTable.Rows.Add(timeRow);

			_TimeCell.Controls.Add(tempTimeTable);
		}

		/// <summary>
		/// Bases on the property values, determines how the control should be laid out.
		/// </summary>
		private void ArrangeDateTimeControls()
		{
			// Clearing rows first means repeated calls from the property setters rebuild the
			// layout instead of appending duplicate rows.
			_LayoutTable.Rows.Clear();
			System.Web.UI.HtmlControls.HtmlTableRow row;
			// Vertical gives one row per shown part, date above time; any other alignment puts the
			// shown parts side by side in a single row.
			if (DateTimeAlign == DateTimeAlignment.Vertical)
			{
				if (ShowDateSelector)
				{
					row = new System.Web.UI.HtmlControls.HtmlTableRow();
					row.Cells.Add(_DateCell);
					_LayoutTable.Rows.Add(row);
				}

				if (ShowTimeSelector)
				{
					row = new System.Web.UI.HtmlControls.HtmlTableRow();
					row.Cells.Add(_TimeCell);
					_LayoutTable.Rows.Add(row);
				}
			}
			else
			{
				row = new System.Web.UI.HtmlControls.HtmlTableRow();

				if (ShowDateSelector)
				{
					row.Cells.Add(_DateCell);
				}
				if (ShowTimeSelector)
				{
					row.Cells.Add(_TimeCell);
				}

				// With both parts hidden the table is left with no rows at all.
				if (ShowDateSelector || ShowTimeSelector)
				{
					_LayoutTable.Rows.Add(row);
				}
			}
		}

		/// <summary>
		/// Creates the child controls, which are the the date time selection control and wraps
		/// the component art calendar controls
		/// </summary>
		protected override void CreateChildControls()
		{
			#region set properties for controls

			#region txtMinute
			// The minute and hour boxes share one look: 25px wide, centred, at most two
			// characters, with the text selected on focus so typing replaces the old value.
			txtMinute.ID = "txtMinute";
			txtMinute.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
			txtMinute.Style.Add(HtmlTextWriterStyle.Width, "25px");
			txtMinute.Style.Add(HtmlTextWriterStyle.Height, "15px");
			txtMinute.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			txtMinute.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
			txtMinute.Style.Add(HtmlTextWriterStyle.BorderColor, "#a5acb2");
			txtMinute.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
			txtMinute.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
			txtMinute.Attributes.Add("maxlength", "2");
			txtMinute.Attributes.Add("onfocus", "this.select();");
			txtMinute.AutoPostBack = false;
			txtMinute.EnableViewState = true;
			#endregion

			#region txtHour
			txtHour.ID = "txtHour";
			txtHour.Style.Add(HtmlTextWriterStyle.TextAlign, "center");
			txtHour.Style.Add(HtmlTextWriterStyle.Width, "25px");
			txtHour.Style.Add(HtmlTextWriterStyle.Height, "15px");
			txtHour.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
			txtHour.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, Sans-Serif, MS Sans Serif");
			txtHour.Style.Add(HtmlTextWriterStyle.BorderColor, "#a5acb2");
			txtHour.Style.Add(HtmlTextWriterStyle.BorderWidth, "1px");
			txtHour.Style.Add(HtmlTextWriterStyle.BorderStyle, "solid");
			txtHour.Attributes.Add("maxlength", "2");
			txtHour.Attributes.Add("onfocus", "this.select();");
			txtHour.AutoPostBack = false;
			txtHour.EnableViewState = true;
			#endregion

			#region Picker

			// Picker is the ComponentArt calendar in picker mode with a time format, and
			// SelectedDate reads its date part. It starts at DateTime.Now, which the assignment
			// further down replaces.
			Picker = new ComponentArt.Web.UI.Calendar();
			Picker.ID = "Picker";
			Picker.ControlType = CalendarControlType.Picker;
			Picker.PickerFormat = DateTimeFormatType.Time;
			Picker.PickerCssClass = "picker";
			Picker.Culture = System.Globalization.CultureInfo.CurrentCulture;
			Picker.SelectedDate = DateTime.Now;

			#endregion

			#region DatePicker
			// DatePicker is the pop-up month calendar, limited to single-day selection. It is not
			// added to Controls here; RenderBeginTag adds it only when the date part is shown.
			DatePicker = new ComponentArt.Web.UI.Calendar();
			DatePicker.ID = "DatePicker";
			DatePicker.AllowMonthSelection = false;
			DatePicker.AllowMultipleSelection = false;
			DatePicker.AllowWeekSelection = false;
			DatePicker.CalendarCssClass = "calendar";
			DatePicker.TitleCssClass = "title";
			DatePicker.ControlType = CalendarControlType.Calendar;
			DatePicker.DayCssClass = "day";
			DatePicker.DayHeaderCssClass = "dayheader";
			DatePicker.DayHoverCssClass = "dayhover";
			DatePicker.DayNameFormat = System.Web.UI.WebControls.DayNameFormat.Short;
			DatePicker.ImagesBaseUrl = "";
			DatePicker.MonthCssClass = "month";
			DatePicker.NextImageUrl = ResourceDealer.GetResourceLink("cal_nextMonth.gif", "DateTimeControl");
			DatePicker.NextPrevCssClass = "nextprev";
			DatePicker.OtherMonthDayCssClass = "othermonthday";
			DatePicker.PopUp = CalendarPopUpType.Manual;
			DatePicker.PrevImageUrl = ResourceDealer.GetResourceLink("cal_prevMonth.gif", "DateTimeControl");
			DatePicker.SelectedDayCssClass = "selectedday";
			DatePicker.SelectMonthCssClass = "selector";
			DatePicker.SelectMonthText = "¤";
			DatePicker.SelectWeekCssClass = "selector";
			DatePicker.SelectWeekText = "»";
			DatePicker.SwapDuration = 300;
			DatePicker.SwapSlide = SlideType.Random;
			DatePicker.Culture = System.Globalization.CultureInfo.CurrentCulture;
			#endregion

			// The SelectedDate getter runs here while both time boxes are still empty, so it
			// writes "00" into them and returns today's date at midnight. For example, built at
			// 14:37, Picker first holds 14:37, then both calendars are set to 00:00 of the same
			// day.
			Picker.SelectedDate = SelectedDate;
			DatePicker.SelectedDate = SelectedDate;
			DatePicker.VisibleDate = SelectedDate;
			
			#endregion

			_LayoutTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
			_LayoutTable.Style.Add(HtmlTextWriterStyle.Padding, "0px");
			_LayoutTable.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");
			_LayoutTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
			_DateCell.Style.Add(HtmlTextWriterStyle.Padding, "0px");

			// Both cells are filled before arranging so the layout table receives complete cells.
			BuildDateSelectorCell();
			BuildTimeSelectorCell();

			ArrangeDateTimeControls();

			Controls.Add(_LayoutTable);

			// Assigning Enabled runs its setter, which needs Picker to exist and gives the
			// calendar button its image source.
			Enabled = true;

			base.CreateChildControls();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DateTimeControl"/> class.
		/// </summary>
		public DateTimeControl()
		{
			EnableScriptManager = true;
			// Building the children in the constructor is what the setters rely on:
			// CssClassDateSelector reads DatePicker, Enabled touches Picker, and the label setters
			// rebuild cells that contain Picker.
			this.EnsureChildControls();
		}

		/// <summary>
		/// The control should be enabled or not.
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets whether this control should be enabled."), Bindable(true)]
		public bool Enabled
		{
			get
			{
				return _Active;
			}
			set
			{
				_Active = value;
				// On the server only the two time boxes and Picker follow this flag; DatePicker is
				// not touched here, and the client learns the state in RenderBeginTag.
				txtHour.Enabled = _Active;
				txtMinute.Enabled = _Active;
				((WebControl)Picker).Enabled = _Active;

				if (_Active)
				{
					calendarImage.Src = ResourceDealer.GetResourceLink("calendar.gif", "DateTimeControl");
				}
				else
				{
					calendarImage.Src = ResourceDealer.GetResourceLink("calendar_disabled.gif", "DateTimeControl");
				}
			}
		}

		/// <summary>
		/// Whether to show the 24th hour (the 'h' or 'H' inputted in the hour input)
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets whether the 24th hour should be available in the hour box."), Bindable(true)]
		public bool Enable24thHour
		{
			get
			{
				return _Enable24thHour;
			}
			set
			{
				_Enable24thHour = value;
			}
		}

		/// <summary>
		/// The css class of the date portion of the control
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets the css class to use for the date selector."), Bindable(true)]
		public string CssClassDateSelector
		{
			get
			{
				// Stored directly on DatePicker rather than in ViewState, unlike
				// CssClassTimeSelector; a value set here replaces the "calendar" class given in
				// CreateChildControls.
				return DatePicker.CalendarCssClass;
			}
			set
			{
				DatePicker.CalendarCssClass = value;
			}
		}

		/// <summary>
		/// The function to run when the time input fields are changed
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets the name of a client-side function to run when the time is changed."), Bindable(true)]
		public string ClientSideOnTimeChange
		{
			get
			{
				return _ClientSideOnTimeChange;
			}
			set
			{
				_ClientSideOnTimeChange = value;
			}
		}

		/// <summary>
		/// The css class of the time portion of the control
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets the css class to use for the time selector."), Bindable(true)]
		public string CssClassTimeSelector
		{
			get
			{
				// A missing ViewState entry reads as an empty string, so this getter never returns
				// null.
				String s = (String)ViewState["CssClassTimeSelector"];
				return ((s == null) ? String.Empty : s);
			}
			set
			{
				ViewState["CssClassTimeSelector"] = value;
			}
		}

		/// <summary>
		/// The control should have the hour and minutes textboxes and the up/down nav buttons' appear or not
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets whether to show the time selection box."), Bindable(true)]
		public bool ShowTimeSelector
		{
			get
			{
				return _ShowTimeSelector;
			}
			set
			{
				// The layout is rearranged only on a real change, so assigning the same value
				// again leaves the rows as they are.
				if (_ShowTimeSelector != value)
				{
					_ShowTimeSelector = value;
					ArrangeDateTimeControls();
				}
			}
		}

		/// <summary>
		/// The control should have the month box and the calendar button appear or not
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets whether to show the date selection controls."), Bindable(true)]
		public bool ShowDateSelector
		{
			get
			{
				return _ShowDateSelector;
			}
			set
			{
				if (_ShowDateSelector != value)
				{
					// Besides the layout, this flag decides in RenderBeginTag whether the pop-up
					// calendar, the calendar button events and the date-related client members are
					// added at all.
					_ShowDateSelector = value;
					ArrangeDateTimeControls();
				}
			}
		}

		/// <summary>
		/// Adds a 'Date:' line before the date selection controls
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets whether to show the label for the date controls (i.e.: 'Date:')."), Bindable(true)]
		public bool ShowDateSelectorLabel
		{
			get
			{
				return _ShowDateSelectorLabel;
			}
			set
			{
				if (_ShowDateSelectorLabel != value)
				{
					_ShowDateSelectorLabel = value;
					// Only the date cell is rebuilt; the layout table keeps the same cell object,
					// so no rearrangement is needed.
					BuildDateSelectorCell();
				}
			}
		}

		/// <summary>
		/// Adds a 'Time:' line before the time selection controls
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets whether to show the label for the time controls (i.e.: 'Time:')."), Bindable(true)]
		public bool ShowTimeSelectorLabel
		{
			get
			{
				return _ShowTimeSelectorLabel;
			}
			set
			{
				if (_ShowTimeSelectorLabel != value)
				{
					_ShowTimeSelectorLabel = value;
					BuildTimeSelectorCell();
				}
			}
		}

		/// <summary>
		/// Gets or sets the page dirty control.
		/// </summary>
		/// <value>The page dirty control.</value>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets the PageDirtyControl to use"), Bindable(true), Obsolete("This property no longer does anything. Use EnableSettingPageDirtyOnChange in conjunction with a PageDirtyControl on the page.")]
		public PageDirtyControl PageDirtyControl
		{
			get
			{
				return _PageDirtyControl;
			}
			set
			{
				// The value is only stored; nothing in this class reads it.
				_PageDirtyControl = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to set the page to dirty on changes
		/// </summary>
		[Description("Gets or sets whether to set the page to dirty on any changes")]
		public bool EnableSettingPageDirtyOnChange
		{
			get{ return this._EnableSettingPageDirtyOnChange; }
			set{ _EnableSettingPageDirtyOnChange = value; }
		}

		/// <summary>
		/// The date and time selected in the control as a whole, this references both the date and time 
		/// component properties.
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Gets or sets the selected date of the control."), Bindable(true)]
		public DateTime SelectedDate
		{
			get
			{
				// Reading the value changes the boxes: empty ones are filled with "00", so after
				// any read they show a time even if the user had cleared them.
				if (String.IsNullOrEmpty(this.txtHour.Text))
				{
					this.txtHour.Text = "00";
				}
				if (String.IsNullOrEmpty(this.txtMinute.Text))
				{
					this.txtMinute.Text = "00";
				}
				DateTime dateSelect = this.Picker.SelectedDate;
				// The year, month and day come from Picker, not DatePicker. The hour and minute
				// come from the text boxes. Text that is not a number counts as 0. The hour and
				// minute are added to the date, so an hour of "24" gives 00:00 on the next day.
				int hour;
				int minute;
				int.TryParse(this.txtHour.Text, out hour);
				int.TryParse(this.txtMinute.Text, out minute);
				// Example: hour "7" and minute "90" give 08:30 on the picked day, because the
				// minutes are added after the hours. Seconds are always zero, and whatever time of
				// day Picker holds is dropped.
				DateTime returnDate = new DateTime(dateSelect.Year, Picker.SelectedDate.Month, Picker.SelectedDate.Day, 0, 0, 0).AddHours(hour).AddMinutes(minute);

				return returnDate;
			}
			set
			{
				//Parse for two foward slashes in the selected date. This is a work around as component
				//art only accepts one foward slash as compared to .NET and will throw a javascript
				//exception eventually on the page.
				string dateSeparatorPattern = this.DatePicker.DateTimeFormat.ShortDatePattern;
				// The C# literal "\\\\" is two backslashes, so each doubled backslash in the short
				// date pattern is collapsed into one and written back before any date is assigned.
				dateSeparatorPattern = dateSeparatorPattern.Replace("\\\\", "\\");
				this.DatePicker.DateTimeFormat.ShortDatePattern = dateSeparatorPattern;

				// The pop-up calendar, its visible month and Picker all get the same value, so the
				// getter, which reads Picker, returns this date.
				this.DatePicker.SelectedDate = value;
				this.DatePicker.VisibleDate = value;
				this.Picker.SelectedDate = value;

				// The mm and HH formats give two-digit minutes and 24-hour hours; for 14:05 the
				// boxes become "05" and "14". Seconds are not kept, so a value set at 14:05:30
				// reads back as 14:05:00.
				txtMinute.Text = string.Format("{0:mm}", value);
				txtHour.Text = string.Format("{0:HH}", value);
			}
		}

		/// <summary>
		/// If both date and time selectors are showing, this option for vertical or horizontal layout
		/// is available.
		/// <example>
		/// Date: _____________ Calendar Button
		/// Time: __ up/down : __ up/down
		/// </example>
		/// </summary>
		[Localizable(false), DefaultValue(""), Category("Brareza"),
        Description("Indicates if the date and time selection controls should be stacked vertically or horizontally."), Bindable(true)]
		public DateTimeAlignment DateTimeAlign
		{
			get
			{
				return _DateTimeAlign;
			}
			set
			{
				if (_DateTimeAlign != value)
				{
					_DateTimeAlign = value;
					ArrangeDateTimeControls();
				}
			}
		}
		#region wire events
		/// <summary>
		/// All client wiring happens here, at render time, so it reflects the final values of
		/// ShowDateSelector, ShowTimeSelector, Enabled and the other properties.
		/// </summary>
		public override void RenderBeginTag(HtmlTextWriter writer)
		{
			if (ShowDateSelector)
			{
				// Key code 32 is the space bar. When the control is enabled, pressing space on the
				// focused calendar button hides the pop-up if it is showing and opens it
				// otherwise.
				this.ScriptManager.ClientEvents.Add(this.calendarImage, "keypress", "if (getKeyCode(e) == 32 && #thisObj.enabled) if(#thisObj.datePicker.get_popUpShowing()) #thisObj.datePicker.hide(); else #thisObj.showCalendar(#element)");
			}

			// Because the getter never returns null, both boxes receive the stored class, or an
			// empty class when none was set.
			if (CssClassTimeSelector != null)
			{
				this.txtMinute.CssClass = CssClassTimeSelector;
			}

			if (CssClassTimeSelector != null)
			{
				this.txtHour.CssClass = CssClassTimeSelector;
			}

			// Every hour and minute event, including the spinner clicks and the hover borders, is
			// registered only when the time part is shown.
			if (ShowTimeSelector)
			{
				if (!String.IsNullOrEmpty(ClientSideOnTimeChange))
				{
					this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnTimeChange", "\"" + ClientSideOnTimeChange + "\"");
				}

				this.ScriptManager.ClientEvents.Add(this.txtMinute, "blur", "#thisObj.emptyCheckMinute(#element)");
				this.ScriptManager.ClientEvents.Add(this.txtMinute, "keydown", "#thisObj.getMinuteKey(e, #element);");
				// The keypress handler is written as a plain attribute that returns the client
				// object's result, so keyPress can cancel a keystroke by returning false.
				this.txtMinute.Attributes.Add("onkeypress", "return " + this.ClientID + ".keyPress(event);");
				if (!String.IsNullOrEmpty(ClientSideOnTimeChange))
				{
					this.ScriptManager.ClientEvents.Add(this.txtMinute, "keyup", "#thisObj.checkForTimeChange(#element)");
				}

				this.ScriptManager.ClientEvents.Add(this.txtHour, "blur", "#thisObj.emptyCheckHour(#element)");
				this.ScriptManager.ClientEvents.Add(this.txtHour, "keydown", "#thisObj.getHourKey(e, #element);");
				this.txtHour.Attributes.Add("onkeypress", "return " + this.ClientID + ".keyPress(event);");
				if (!String.IsNullOrEmpty(ClientSideOnTimeChange))
				{
					this.ScriptManager.ClientEvents.Add(this.txtHour, "keyup", "#thisObj.checkForTimeChange(#element)");
				}
				// The current Enabled value is passed with each spinner click and hover
				// registration below.
				bool enableEvents = this.Enabled;

				this.ScriptManager.ClientEvents.Add(this.hourUpImage, "click", "#thisObj.incrementHour();", "#thisObj.hourUpClickHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.hourDownImage, "click", "#thisObj.decrementHour();", "#thisObj.hourDownClickHandler", enableEvents);

				this.ScriptManager.ClientEvents.Add(this.minuteUpImage, "click", "#thisObj.incrementMinute();", "#thisObj.minuteUpClickHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.minuteDownImage, "click", "#thisObj.decrementMinute();", "#thisObj.minuteDownClickHandler", enableEvents);

				this.ScriptManager.ClientEvents.Add(this.hourUpImage, "mouseover", "#element.style.border = '1px solid black';", "#thisObj.hourUpMouseOverHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.hourUpImage, "mouseout", "#element.style.border = '1px solid lightgrey';", "#thisObj.hourUpMouseOutHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.hourDownImage, "mouseover", "#element.style.border = '1px solid black';", "#thisObj.hourDownMouseOverHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.hourDownImage, "mouseout", "#element.style.border = '1px solid lightgrey';", "#thisObj.hourDownMouseOutHandler", enableEvents);

				this.ScriptManager.ClientEvents.Add(this.minuteUpImage, "mouseover", "#element.style.border = '1px solid black';", "#thisObj.minuteUpMouseOverHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.minuteUpImage, "mouseout", "#element.style.border = '1px solid lightgrey';", "#thisObj.minuteUpMouseOutHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.minuteDownImage, "mouseover", "#element.style.border = '1px solid black';", "#thisObj.minuteDownMouseOverHandler", enableEvents);
				this.ScriptManager.ClientEvents.Add(this.minuteDownImage, "mouseout", "#element.style.border = '1px solid lightgrey';", "#thisObj.minuteDownMouseOutHandler", enableEvents);
			}

			if (ShowDateSelector)
			{
				//onselection, we want to change the display of the time to the selected date and time.
				this.Picker.ClientSideOnSelectionChanged = "function(){" + this.ClientID + ".setCalendarFromPicker();}";
				this.DatePicker.ClientSideOnSelectionChanged = "function(){" + this.ClientID + ".setPickerFromCalendar();}";
				// The pop-up is tied to the calendar button's client id; the button received its
				// ID when the date cell was built.
				this.DatePicker.PopUpExpandControlId = calendarImage.ClientID;

				// DatePicker joins the control tree only here, so it renders only when the date
				// part is shown.
				Controls.Add(DatePicker);

				if (EnableSettingPageDirtyOnChange)
				{
					this.ScriptManager.ClientObjects.ModifyClientObject("setPageDirty", "true");
				}

				
				// Both calendars are exposed to the client object as datePicker and picker. Picker
				// is registered only in this branch, so it is not exposed when the date part is
				// hidden.
				this.ScriptManager.ClientObjects.AddControl("datePicker", DatePicker, ScriptManager.ClientObject.ServerControlType.ClientObject);
				this.ScriptManager.ClientObjects.AddControl("picker", Picker, ScriptManager.ClientObject.ServerControlType.ClientObject);
				
				//on mouse over and out of the image, change the color of the images or url of the links from the resources path.
				this.ScriptManager.ClientEvents.Add(this.calendarImage, "click", "#thisObj.showCalendar(#element)", "#thisObj.calendarClickHandler", this.Enabled);
				// The hover and out images are resolved to resource links on the server and
				// embedded in the script text.
				this.ScriptManager.ClientEvents.Add(this.calendarImage, "mouseover", "#element.src = '" + ResourceDealer.GetResourceLink("calendarHover.gif", "DateTimeControl") + "';", "#thisObj.calendarMouseOverHandler",  this.Enabled);
				this.ScriptManager.ClientEvents.Add(this.calendarImage, "mouseout", "#element.src = '" + ResourceDealer.GetResourceLink("calendar.gif", "DateTimeControl") + "';", "#thisObj.calendarMouseOutHandler",  this.Enabled);

				// Only the enabled case sends the enabled flag and calls SetSelectedDate; when
				// disabled, ClearSelectedDate is called on the client pop-up calendar instead.
				if (this.Enabled)
				{
					this.ScriptManager.ClientObjects.ModifyClientObject("enabled", "true");
					this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.datePicker.SetSelectedDate();");
				}
				else
				{
					this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.datePicker.ClearSelectedDate();");
				}
			}

			// C# prints booleans as "True" and "False"; lowering them gives the script literals
			// true and false.
			this.ScriptManager.ClientObjects.ModifyClientObject("showDateSelector", this.ShowDateSelector.ToString().ToLower());
			this.ScriptManager.ClientObjects.ModifyClientObject("showTimeSelector", this.ShowTimeSelector.ToString().ToLower());
			this.ScriptManager.ClientObjects.ModifyClientObject("enable24thHour", Enable24thHour.ToString().ToLower());
			this.ScriptManager.ClientObjects.ModifyClientObject("activeButtonSrc", "'" + ResourceDealer.GetResourceLink("calendar.gif", "DateTimeControl") + "'");
			this.ScriptManager.ClientObjects.ModifyClientObject("inactiveButtonSrc", "'" + ResourceDealer.GetResourceLink("calendar_disabled.gif", "DateTimeControl") + "'");
			// Sent on every render, wrapped in single quotes, even when the name is empty; the
			// double-quoted value in the time branch is sent only when a name is set.
			this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnTimeChange", "'" + ClientSideOnTimeChange + "'");

			if (ShowTimeSelector)
			{
				// The text boxes and spinner images are registered as plain elements only when the
				// time part is shown, matching the events added for them above.
				this.ScriptManager.ClientObjects.AddControl("txtHour", this.txtHour, ScriptManager.ClientObject.ServerControlType.HtmlElement);
				this.ScriptManager.ClientObjects.AddControl("txtMinute", this.txtMinute, ScriptManager.ClientObject.ServerControlType.HtmlElement);
				this.ScriptManager.ClientObjects.AddControl("hourUpImage", hourUpImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
				this.ScriptManager.ClientObjects.AddControl("hourDownImage", hourDownImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
				this.ScriptManager.ClientObjects.AddControl("minuteUpImage", minuteUpImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
				this.ScriptManager.ClientObjects.AddControl("minuteDownImage", minuteDownImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
			}
			if (ShowDateSelector)
			{
				this.ScriptManager.ClientObjects.AddControl("calendarButton", calendarImage, ScriptManager.ClientObject.ServerControlType.HtmlElement);
			}

			// Reading SelectedDate here also fills empty time boxes with "00". The fallback to the
			// current time applies only when Picker holds January 1 of year 1 and the boxes give
			// 0:00.
			if (SelectedDate == default(DateTime))
			{
				Picker.SelectedDate = DateTime.Now;
			}

			// The wrapper element is rendered with "_dom" appended to the ID, so its DOM id
			// differs from the ClientID-based client object name used in the script strings built
			// above.
			ID += "_dom";

			base.RenderBeginTag(writer);

			// The ID is restored right after the tag is written, so later code sees the unsuffixed
			// ID.
			ID = ID.Replace("_dom", "");
		}
		#endregion
	}
}
