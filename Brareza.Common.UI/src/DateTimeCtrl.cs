/*
 * Renders a date/time picker for an ASP.NET page, as an ActiveX object tag with param children
 * when the browser reports ActiveX support and EnableActiveX is true, and as a plain text input
 * otherwise. OnPreRender registers hidden fields and client script blocks taken from resources and
 * filled with localized messages. Render then writes the markup. Settings survive postbacks in an
 * 11-slot view state array whose order SaveViewState and LoadViewState must share. On load, a
 * posted form value under ClientID replaces the stored Value when it parses.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using Brareza.Common;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Globalization;
using System.Resources;
using Brareza.SV.Resources;

namespace Brareza.Common.UI
{
	/// <summary>
	/// Date/time picker web control.
	/// </summary>
	[Designer("Brareza.Common.UI.DateTimeCtrlDesigner, Brareza.Common.UI"), 
		Guid("B3D2588F-8B32-4890-ADC8-354EA30B2A25"), 
		DefaultProperty("Value"),
		ToolboxData("<{0}:DateTimeCtrl runat=server></{0}:DateTimeCtrl>")]
	public class DateTimeCtrl : Control, INamingContainer
	{
		private DateTimeFormat _format;
		/// <summary>
		/// Each instance starts at midnight of the current day until view state or the posted form
		/// value replaces it.
		/// </summary>
		private DateTime _value = DateTime.Today;
		private string _onChange = "";
		/// <summary>
		/// The backslashes make each colon a literal character instead of the culture's time
		/// separator.
		/// </summary>
		private string _custFormat = "yyyy-MM-dd HH\\:mm\\:ss";
		private bool _upDown = true;
		private System.Web.UI.WebControls.Unit _width = System.Web.UI.WebControls.Unit.Parse("200px");
		private System.Web.UI.WebControls.Unit _height = System.Web.UI.WebControls.Unit.Parse("25px");
		/// <summary>
		/// These bounds are sent to the ActiveX picker as its MinDate and MaxDate params in
		/// yyyy/MM/dd form.
		/// </summary>
		private DateTime _minDate = DateTime.Parse("1900/01/01");
		private DateTime _maxDate = DateTime.Parse("9998/12/31");
		private bool _enabled = true;
		private int _fontSize = 10;
		private string _fontName = "Verdana";
		private bool _enableActiveX = true;

		/// <summary>
		/// Lazily creates one static ResourceManagerEx, shared by every instance and keyed on
		/// DateTimeCtrl, the type that declares this getter; it supplies both the script templates
		/// and the message strings.
		/// </summary>
		private ResourceManagerEx ResMgr
		{
			get
			{
				if (_resMgr == null)
				{
					_resMgr = new ResourceManagerEx(MethodInfo.GetCurrentMethod().DeclaringType);
				}
				return _resMgr;
			}
		}
		private static ResourceManagerEx _resMgr = null;

		[ DefaultValue("true"), 
		Bindable(true), 
		Category("Behavior")]
		public bool EnableActiveX {
			get { return (_enableActiveX); }
			set { _enableActiveX = value; }
		}
		[ DefaultValue("true"), 
		Bindable(true),
		Category("Behavior")]
		public bool Enabled {
			get { return (_enabled); }
			set { _enabled = value; }
		}
		[ DefaultValue("200px"), 
		Bindable(true),
		Category("Layout")]
		public System.Web.UI.WebControls.Unit Width {
			get { return (_width); }
			set {_width = value; }
		}
		[ Bindable(true),
		Category("Layout"),
		DefaultValue("25px")]
		public System.Web.UI.WebControls.Unit Height {
			get { return (_height); }
			set {_height = value; }
		}
		/// <summary>
		/// The name of the font
		/// </summary>
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("Verdana")
		]
		public string FontName 
		{
			get 
			{
				return _fontName;  
			}
			set 
			{
				_fontName = value;  
			}
		}
		/// <summary>
		/// The font size
		/// </summary>
		[
		DefaultValue("10"),
		Category("Appearance"),
		Bindable(true)
		]
		public int FontSize 
		{
			get 
			{
				return _fontSize;  
			}
			set 
			{
				_fontSize = value;  
			}
		}
		/// <summary>
		/// Date is always rendered in a fixed format, but is not internally represented that way.
		/// </summary>
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("")
		]
		public DateTime Value
		{
			get 
			{
				return _value;
			}
			set 
			{
				_value = value;  
			}
		}
		public enum DateTimeFormat {
			LongDate,
			ShortDate,
			Time,
			Custom
		}
		/// <summary>
		/// Gets or sets the format (long, short, etc.)
		/// </summary>
		[
		DefaultValue("0"),
		Category("Appearance"),
		Bindable(false)
		]
		public DateTimeFormat Format 
		{
			get 
			{
				return _format;  
			}
			set 
			{
				_format = value;  
			}
		}
		/// <summary>
		/// Gets/Sets the custom format string (Format must be Custom)
		/// </summary>
		[
		DefaultValue("yyyy-MM-dd HH\\:mm\\:ss"),
		Category("Appearance"),
		Bindable(false)
		]
		public string CustomFormat 
		{
			get 
			{
				return _custFormat;  
			}
			set 
			{
				_custFormat = value;  
			}
		}
		/// <summary>
		/// Enables/Disables selection of time by increment/decrement
		/// </summary>
		[
		DefaultValue("true"),
		Category("Appearance"),
		Bindable(false)
		]
		public bool UpDown 
		{
			get 
			{
				return _upDown;  
			}
			set 
			{
				_upDown = value;  
			}
		}
		/// <summary>
		/// Gets or Sets the earliest selectable date
		/// </summary>
		[
		DefaultValue(""),
		Category("Appearance"),
		Bindable(false)
		]
		public DateTime MinDate 
		{
			get 
			{
				return _minDate;  
			}
			set 
			{
				_minDate = value;  
			}
		}
		[
		Category("Appearance"),
		Bindable(false),
		DefaultValue("")
		]
		public DateTime MaxDate 
		{
			get 
			{
				return _maxDate;  
			}
			set 
			{
				_maxDate = value;  
			}
		}
		/// <summary>
		/// Write-only; SaveViewState reads the handler back through GetOnChange.
		/// </summary>
		public string OnChange {
			set {
				_onChange = value;
			}
		}
		protected string GetOnChange() 
		{
			return (_onChange);
		}
		/// <summary>
		/// Returns the Value in a hard coded format
		/// </summary>
		private string ValueAsString
		{
			// Uses a fixed pattern with en-US so the client script always gets four-digit
			// year/two-digit month/two-digit day and 24-hour time whatever the page culture is;
			// for example, 2:05 pm gives a time part of 14:05:00.
			get
			{
				CultureInfo culture = new CultureInfo("en-US");//always display in this culture, no matter what the context of the page is running
				return(_value.ToString("yyyy/MM/dd HH\\:mm\\:ss", culture));
			}
		}
		private bool ActiveXEnabled
		{
			get
			{
				// Both the browser capability and the control flag must be true; it reads
				// Page.Request, so it only works during a request.
				return (this.Page.Request.Browser.ActiveXControls && _enableActiveX);
			}
		}

		private string BaseName
		{
			get
			{
				return (ClientID);
			}
		}
		private void RenderDTPickerParam(HtmlTextWriter output, string name, string value0, bool fEncode)
		{
			// Writes the name and value attributes unencoded and ends the tag with a bare right
			// bracket and a newline.
			output.WriteBeginTag("param");
			output.WriteAttribute("name", name, false);
			output.WriteAttribute("value", value0, false);
			output.Write(HtmlTextWriter.TagRightChar);
			output.WriteLine();
		}
		private void RenderComment(HtmlTextWriter output, string comment) 
		{
			output.WriteLine();
			output.WriteLine("<!-- {0} -->", comment);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The handler text is always posted in a hidden field named after the client ID plus
			// "_onChange".
			this.Page.ClientScript.RegisterHiddenField(this.BaseName + "_onChange", 	this._onChange);
			// The value field named BaseName is registered only in ActiveX mode, because the
			// fallback text input already posts under that same name.
			if (ActiveXEnabled)
			{
				this.Page.ClientScript.RegisterHiddenField(this.BaseName, this.ValueAsString);
			}
			// The resource string is a format pattern; its {0} receives the client ID.
			string onClickMsg = String.Format(ResMgr.GetString("OnClickErrMsgRef"), BaseName);
			string onInvalidDateMsg = ResMgr.GetString("InvalidDateErrMsgRef");
			string scriptClassName = MethodInfo.GetCurrentMethod().ReflectedType.FullName;
			// argsLocalized puts BaseName first so the ActiveX event script sees the ID as {0} and
			// the messages as {1} and {2}; args shifts the messages to {0} and {1}.
			object[] argsLocalized = new object[] {BaseName, onClickMsg, onInvalidDateMsg};
			object[] args = new object[] {onClickMsg, onInvalidDateMsg};
			//Render scripts
			RenderScriptBlock(scriptClassName, "DateTimeCtrl_HelperScript_nonlocalized", true, args);
			RenderScriptBlock(scriptClassName, "DateTimeCtrl_InterfaceScript_nonlocalized", true, args);
			if (ActiveXEnabled)
				RenderScriptBlock(scriptClassName, "DTPicker_EventScript_ActiveX_nonlocalized", false, argsLocalized);
			
			base.OnPreRender(e);
		}
		protected void RenderScriptBlock(string typeName, string scriptName, bool isShared, object[] args) 
		{
			// Shared scripts are keyed by type name plus script name, and per-instance scripts
			// also add UniqueID.
			string regName = typeName+"_"+scriptName;
			if (!isShared)
			{//Append UniqueID
				regName = regName + "_" + UniqueID;
			}
			string script = ResMgr.GetString(scriptName);
			// A missing or empty resource stops page rendering with an exception instead of
			// emitting a blank script.
			if (script == null || script.Length == 0)
			{
				throw (new InvalidOperationException("ScriptBlock resource not found"));
			}
			// Because string.Format fills the template, any literal braces in the script resource
			// must be doubled.
			script = string.Format(script, args);
			// When the key is already registered, the first text stays in place and later text for
			// the same key is dropped.
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(DateTimeCtrl), regName))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(DateTimeCtrl), regName, script);
			}
		}

		protected override void Render(HtmlTextWriter output)
		{
			string objName = BaseName + "_dtPicker";
			CultureInfo culture = new CultureInfo("en-US");
			// Dates in en-US with a slash pattern give the picker a fixed yyyy/MM/dd string.
			string dtMaxvalue = _maxDate.ToString("yyyy/MM/dd", culture);
			string dtMinvalue = _minDate.ToString("yyyy/MM/dd", culture);
			RenderComment(output, "DateTimeCtrl (ClientID:" + ClientID + " UniqueID:" + UniqueID + ") Start");
			if (ActiveXEnabled) 
			{
				//Output object tag
				output.WriteBeginTag("object");
				output.WriteAttribute("name", objName, false);
				output.WriteAttribute("id", objName, false);
				output.WriteAttribute("type", "DTPicker", false);
				output.WriteAttribute("width", _width.ToString(), false);
				output.WriteAttribute("height", _height.ToString(), false);
				//render fonts/sizes as css
				output.WriteAttribute("style", (string.Format("font: {0}pt {1}", _fontSize, _fontName)), false);
				output.WriteAttribute("classid", "clsid:D576AB8D-02C7-4588-98AC-5C2533A4481B", false);
				output.WriteAttribute("codebase", "/Brareza/NS/Includes/AppWeaverControls.CAB#version=1,0,0,27");
				output.WriteLine(HtmlTextWriter.TagRightChar);
				//Output params
				RenderDTPickerParam(output, "Value", ValueAsString, false);
				RenderDTPickerParam(output, "Enabled", _enabled.ToString(), false);
				// The picker gets the enum's integer: LongDate 0, ShortDate 1, Time 2, Custom 3.
				RenderDTPickerParam(output, "Format", ((int)_format).ToString(), false);
				// CustomFormat is sent only for Custom and is otherwise left to the picker's own
				// default.
				if (_format == DateTimeFormat.Custom)
					RenderDTPickerParam(output, "CustomFormat", _custFormat.ToString(), false);
				RenderDTPickerParam(output, "UpDown", _upDown.ToString(), false);
				// Convert format in case culture does stupid things (like using spaces),
				//	yielding unparseable results
				RenderDTPickerParam(output, "MaxDate", dtMaxvalue, false);
				RenderDTPickerParam(output, "MinDate", dtMinvalue, false);
				output.WriteEndTag("object");
			} 
			else 
			{
				RenderComment(output, "ActiveX disabled or not supported by browser");
				output.WriteBeginTag("input");
				output.WriteAttribute("type", "text");
				output.WriteAttribute("name", BaseName);
				output.WriteAttribute("id", BaseName);
				// Unlike the ActiveX path, this value uses the server's current culture and
				// DateTime's default pattern.
				output.WriteAttribute("value", _value.ToString());
				output.WriteAttribute("width", _width.ToString());
				output.WriteAttribute("height", _height.ToString());
				// Only the onchange attribute is HTML-encoded; the others are written as given.
				output.WriteAttribute("onchange", _onChange, true);
				output.Write(HtmlTextWriter.TagRightChar);
				output.WriteEndTag("input");
			}
			RenderComment(output, "DateTimeCtrl (ID:" + ID + ") End");
		}
		/// <summary>
		/// Indexes must match the order in SaveViewState, with slot 0 holding the base state.
		/// Enabled, FontSize and FontName are not stored, so on postback they fall back to markup
		/// or field defaults.
		/// </summary>
		protected override void LoadViewState(object savedState) 
		{
			object[] states = (object[])savedState;
			object parentState = states[0];		
			Value = (DateTime)states[1];
			OnChange = (string)states[2];
			Format = (DateTimeFormat)states[3];
			CustomFormat = (string)states[4];
			UpDown = (bool)states[5];
			Width = (System.Web.UI.WebControls.Unit)states[6];
			Height = (System.Web.UI.WebControls.Unit)states[7];
			MinDate = (DateTime)states[8];
			MaxDate = (DateTime)states[9];
			EnableActiveX = (bool)states[10];

			base.LoadViewState(parentState);
			
			try
			{	//force culture into string
				// This parses with the current culture. With no posted field, DateTime.Parse gets
				// null and throws ArgumentNullException. Text that cannot be parsed throws
				// FormatException. Both are caught, and in either case the view state Value is
				// kept.
				_value = DateTime.Parse(Page.Request.Form[ClientID]);
			}
			catch (FormatException) 
			{
			}
			catch (System.ArgumentNullException)
			{
			}

		}
		protected override object SaveViewState() 
		{
			object parentState = base.SaveViewState();
			// The base state comes first, then ten control settings; appending a setting means
			// adding the matching cast at the same index in LoadViewState.
			object[] states = new object[] {	parentState, 
												 Value, 
												 GetOnChange(), 
												 Format, 
												 CustomFormat,
												 UpDown,
												 Width,
												 Height,
												 MinDate,
												 MaxDate,
												 EnableActiveX };
			return states;
		}
	}
}
