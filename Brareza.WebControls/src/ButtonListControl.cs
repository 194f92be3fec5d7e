/*
 * Renders a row of HTML input buttons described by a list of ButtonState objects and routes their
 * clicks back to server-side Click handlers. SaveViewState and LoadViewState keep the control
 * settings and each button's state in one object array. The buttons are matched by their position
 * in the list. A hidden "_ChangeList" field, registered on every render, lets client script report
 * enable/disable changes, which LoadViewState applies on the next postback. Buttons with
 * AutoPostBack fill the standard __EVENTTARGET/__EVENTARGUMENT fields with "Click:<index>", and
 * RaisePostBackEvent turns that index back into a ButtonState.RaiseClick call. Closing script
 * polls until the client resize helpers exist, then sizes the buttons and creates the client
 * object.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web;

namespace Brareza.WebControls
{
	#region Button List Control
	[Guid("FA49E24E-BDFC-4cc9-9439-E6A61FF4C23B")]
	[ParseChildren(true, "Buttons")]
	[ToolboxData("<{0}:ButtonListControl runat=server></{0}:ButtonListControl>")]
	[ToolboxBitmap(typeof(ButtonListControl), "ButtonListControl.ButtonListControl.bmp")]
	[Designer(typeof(ButtonListControlDesigner))]
	[DefaultProperty("Buttons")]
	[RenderCssAndJSFiles(false, true)]
	public class ButtonListControl : BrarezaCompositeControl, INamingContainer, IPostBackEventHandler
	{
		#region class variables

		/// <summary>
		/// Sent to the client only through GetResizeFlags, and only when auto sizing is also on.
		/// </summary>
		private bool m_EnableUniformSizing = true;
		private bool m_EnableAutoSizing = true;
		private bool m_EnableOptimalSizing = true;

		/// <summary>
		/// List position is each button's identity: viewstate slots, client change entries and
		/// postback arguments all refer to buttons by index.
		/// </summary>
		private List<ButtonState> buttons = new List<ButtonState>();
		/// <summary>
		/// Defaults to 7, the smallest width the Spacing setter accepts.
		/// </summary>
		private Unit spacing = Unit.Parse("7");

		#endregion

		#region properties

		[Category("Brareza")]
		[Bindable(true)]
		[Localizable(false)]
		[Description("Controls whether all buttons are sized to the same width.")]
		[DefaultValue(true)]
		public bool EnableUniformSizing
		{
			get
			{
				return m_EnableUniformSizing;
			}
			set
			{
				m_EnableUniformSizing = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Description("Gets or sets whether the client-side loop should be run to resize buttons in the ButtonListControl.")]
		[DefaultValue(true)]
		[Localizable(false)]
		public bool EnableAutoSizing
		{
			get
			{
				return m_EnableAutoSizing;
			}
			set
			{
				m_EnableAutoSizing = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Description("Gets or sets whether to shrink or expand buttons based on Brareza Optimal Button size standards. This property is deprecated.  Setting it will have no effect on the control rendering.")]
		[DefaultValue(true)]
		[Localizable(false)]
		public bool EnableOptimalSizing
		{
			get
			{
				return m_EnableOptimalSizing;
			}
			set
			{
				m_EnableOptimalSizing = value;
			}
		}

		[Category("Brareza")]
		[Description("Gets the collection of buttons details to be displayed.")]
		[Bindable(true)]
		[Localizable(false)]
		[PersistenceMode(PersistenceMode.InnerDefaultProperty)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Themeable(false)]
		[DefaultValue("")]
		public List<ButtonState> Buttons
		{
			get
			{
				return buttons;
			}
		}
			
		[Category("Brareza")]
		[Bindable(true)]
		[Description("Controls the spacing between buttons when more then one button is displayed.")]
		[DefaultValue("")]
		[Localizable(false)]
		public Unit Spacing
		{
			get
			{
				return this.spacing;
			}
			set
			{
				// Values whose whole part is under 7 are silently ignored, so the spacing never
				// drops below 7. For example, 5 leaves the old value and 10 is stored.
				if( Convert.ToInt32(value.Value) >= 7 )
				{
					this.spacing = value;
				}
			}
		}
		#endregion

		#region Overridden methods
		protected override void LoadViewState(object savedState)
		{
			// The array layout mirrors SaveViewState: [0] base state, [1] uniform sizing, [2] auto
			// sizing, [4] spacing, then one entry per button from index 5.
			object[] data = (object[])savedState;

			// parse base control viewstate
			base.LoadViewState( data[0] );

			// parse ButtonListControl viewstate
			m_EnableUniformSizing = (bool)data[1];
			m_EnableAutoSizing = (bool)data[2];
			this.spacing = (Unit)data[4];

			// load button viewstate
			for ( int dataInd = 0, maxDataInd = data.Length - 5; dataInd < maxDataInd; dataInd++ )
			{
				if ( dataInd < buttons.Count )
				{
					// Update existing ButtonState
					buttons[dataInd].UpdateFromViewState ( data[5+dataInd] != null?(object[])data[5+dataInd]:null);
				}
				else
				{
					// Add button that is not in the viewstate (found during Page_Init on LayoutCgangeHint)
					buttons.Add ( new ButtonState(data[5+dataInd]!=null?(object[])data[5+dataInd]:null));
				}
			}
			
			//(prj.1080.4.0.3) client side state not persisted
			string changeList = Page.Request[ this.ClientID+"_ChangeList" ];
			// The field is absent when the hidden field was not posted, in which case the restored
			// button states stand unchanged.
			if( changeList != null )
			{
				// Expected format is "e<index>=<bool>;" pairs. For example, "e0=false;e2=true;"
				// disables button 0 and enables button 2. Entries with any other shape, a bad
				// index or a non-boolean value are skipped.
				string[] changes = changeList.Split( new Char[]{';'}, StringSplitOptions.RemoveEmptyEntries );
				foreach( string change in changes )
				{
					string[] change_pair = change.Split( new Char[]{'='} );
					if( change_pair.Length == 2 && change_pair[0].StartsWith( "e" ) )	//is it a enabled change
					{
						int cmd_id;
						if( !int.TryParse( change_pair[0].Substring("e".Length), out cmd_id ) ) continue;	//not in expected format
						// Only indexes of buttons restored above are accepted, so the change list
						// cannot add buttons.
						if( cmd_id < 0 || cmd_id >= buttons.Count ) continue;	//no such button
						bool enableState;
						if( !bool.TryParse( change_pair[1], out enableState ) ) continue;	//not in expected format
						buttons[cmd_id].Enabled = enableState;	//set the state on the server
					}
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			
			// auto setup button ids
			for ( int dataInd = 0; dataInd < buttons.Count; dataInd++ )
			{
				// Runs after LoadViewState, because ID is not part of the button viewstate.
				// Buttons without an ID get their list index, e.g. "0", "1", which RenderContents
				// turns into element ids like "<ClientID>_0".
				if ( String.IsNullOrEmpty ( buttons[dataInd].ID ) )
					buttons[dataInd].ID = dataInd.ToString();
			}
		}
		
		protected override void OnPreRender (EventArgs e)
		{
			base.OnPreRender (e);
			// Registered empty on each render so the client script has a field to write changes
			// into, which LoadViewState reads on the next postback.
			this.Page.ClientScript.RegisterHiddenField ( this.ClientID + "_ChangeList", string.Empty );
		}

		protected override object SaveViewState()
		{
			// Five fixed slots plus one per button. The button entries must stay at index 5
			// onward, where LoadViewState looks for them.
			object[] returnValue = new object[5+buttons.Count];

			// save base control viewstate
			returnValue[0] = base.SaveViewState();

			// save ButtonListControl viewstate
			returnValue[1] = m_EnableUniformSizing;
			returnValue[2] = m_EnableAutoSizing;
			returnValue[3] = string.Empty;
			returnValue[4] = spacing;

			// save button viewstate
			for ( int dataInd = 0; dataInd<buttons.Count; dataInd++ )
			{
				// Each entry holds only text, access key, enabled, tooltip and client click
				// script. ID, Visible and AutoPostBack are not included in this array.
				returnValue[5+dataInd] = buttons[dataInd].ToViewState();
			}

			return returnValue;
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			string postBackScript = Page.ClientScript.GetPostBackEventReference ( this, string.Empty );

			// The child controls are rendered first, ahead of the buttons written below.
			base.RenderChildren (writer); // Just need this for the IPostBackEventHandler to show up controls will still be defined below

			for ( int buttonInd = 0; buttonInd < buttons.Count; buttonInd++ )
			{
				// A spacer is written only between buttons, never before the first one. It gets
				// half the spacing as margin on each side, e.g. spacing 7 gives margin-left and
				// margin-right of 3.5px.
				if ( buttonInd > 0 && this.spacing != Unit.Empty )
					writer.Write(
						"<span style='display: inline; margin-left: {0}px; margin-right: {0}px; width:1px;'></span>",//According to the Official UI, the space between buttons should be 7 pixels
						( (double)(this.spacing.Value / 2) ).ToString()//Official UI says 7 pixels between buttons which is equal to either/both sides of the dash adjusted for the one pixel in the middle
						);
				
				string onclickScript = "";
				if ( buttons[buttonInd].AutoPostBack )
				{
					// Sets the form's event target to this control's UniqueID and the argument to
					// "Click:<index>", which RaisePostBackEvent parses. The enclosing input is of
					// type submit, so the form then posts.
					onclickScript = "if($awc_get('__EVENTTARGET') != null ){$awc_get('__EVENTTARGET').value='" + UniqueID + "'};";
					onclickScript += "if($awc_get('__EVENTARGUMENT') != null){$awc_get('__EVENTARGUMENT').value='Click:" + buttonInd.ToString() + "'};";
				}
				if ( buttons[buttonInd].ClientSideOnClick != null )
				{
					string userOnClick = buttons[buttonInd].ClientSideOnClick;

					// Button might be set to a function name e.g. "MyMethod", need to make sure this is syntactically valid "MyMethod();"
					if ( userOnClick.IndexOf("(") == -1 )
					{
						userOnClick += "();";
					}
				
					if ( !userOnClick.EndsWith(";") )
					{
						userOnClick += ";";
					}
					if ( !buttons[buttonInd].AutoPostBack )
					{
						onclickScript = userOnClick;
					}
					else
					{
						// The user script runs before the event fields are filled, so it executes
						// first on the client before the form posts.
						onclickScript = userOnClick + onclickScript;
					}
				}

				// The element id combines the control's ClientID and the button ID assigned in
				// OnLoad.
				writer.AddAttribute (HtmlTextWriterAttribute.Id, ClientID + "_" + buttons[buttonInd].ID);
				
				if( buttons[buttonInd].AutoPostBack )
				{
					writer.AddAttribute (HtmlTextWriterAttribute.Type, "submit");
				}
				else
				{
					writer.AddAttribute (HtmlTextWriterAttribute.Type, "button");
				}
				
				writer.AddAttribute (HtmlTextWriterAttribute.Onclick, onclickScript);
				writer.AddAttribute (HtmlTextWriterAttribute.Value, buttons[buttonInd].Text);
				writer.AddAttribute ("style", "font-family:Verdana;font-size:11px");	//fonts same as WebHuiControls custom 'LightUI'
				
				if ( buttons[buttonInd].AccessKey != null )
				{
					writer.AddAttribute (HtmlTextWriterAttribute.Accesskey, buttons[buttonInd].AccessKey);
				}

				// Hidden buttons are still rendered, with display:none, so their list index and
				// client element stay in place.
				writer.AddStyleAttribute (HtmlTextWriterStyle.Display,buttons[buttonInd].Visible ? "" : "none");
				
				if ( buttons[buttonInd].ToolTip != null )
				{
					writer.AddAttribute ( HtmlTextWriterAttribute.Title, buttons[buttonInd].ToolTip );
				}
				
				// A button renders disabled when either the whole control or that button is
				// disabled.
				if ( !( this.Enabled && buttons[buttonInd].Enabled ) )
				{
					writer.AddAttribute( HtmlTextWriterAttribute.Disabled, "disabled");
				}

				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}
		}

		/// <summary>
		/// Client side code for auto resizing is run from here rather than from Page_PreRenderComplete as it is much quicker for the client
		/// and addresses AS-1931
		/// If there are no buttons then don't run this code
		/// </summary>
		/// <param name="writer"></param>
		public override void RenderEndTag( HtmlTextWriter writer )
		{
			// The script defines a creator function that retries every 100 ms until
			// window.resizeButtons and the Brareza_WebControls_ButtonListControl constructor
			// exist. When there are buttons, it also waits until the first input is wider than 10
			// pixels. It then resizes the buttons, builds the client instance and exposes it as
			// window.<ClientID>. The first attempt runs after 10 ms.
			writer.WriteLine( "<script language=\"javascript\" type=\"text/javascript\">" );
			writer.WriteLine( "var " + ClientID + "_instance" );
			writer.WriteLine( "function createButtonListControl_" + ClientID + "(){" );
			writer.WriteLine(  "if(window.resizeButtons && window.Brareza_WebControls_ButtonListControl" + ((buttons.Count > 0) ? (" && $awc_get('" + this.ClientID + "').getElementsByTagName('input')[0].offsetWidth > 10"): "" ) + "){" );
			writer.WriteLine( "resizeButtons('" + ClientID + "', " + ((int)GetResizeFlags()).ToString() + ");" );
			writer.WriteLine( ClientID + "_instance = " + "new Brareza_WebControls_ButtonListControl('" + ClientID + "');" );
			writer.WriteLine( "window." + ClientID + " = " + ClientID + "_instance;" );
			writer.WriteLine( "}else{" );
			writer.WriteLine( "setTimeout('" + "createButtonListControl_" + ClientID + "()" + "'" + ",100);" );
			writer.WriteLine( "}};" );
			writer.WriteLine( "setTimeout('" + "createButtonListControl_" + ClientID + "()" + "'" + ",10);" );
			writer.WriteLine( "</script>" );

			base.RenderEndTag ( writer );
		}
		#endregion

		#region Button Code
		/// <summary>
		/// Auto sizing adds EnsureMinWidth, and MakeSameWidth is added only when uniform sizing is
		/// also on. With auto sizing off the result is 0 whatever the uniform setting.
		/// </summary>
		ResizeAction GetResizeFlags()
		{
			ResizeAction returnValue = 0;
			
			if (m_EnableAutoSizing)
			{
				returnValue |= ResizeAction.EnsureMinWidth;
				if (m_EnableUniformSizing)
				{
					returnValue |= ResizeAction.MakeSameWidth;
				}
			}
			
			return returnValue; 
		}
		#endregion
			
		#region IPostBackEventHandler Members

		/// <summary>
		/// Accepts only "Click:&lt;index&gt;" with an index inside the Buttons list, e.g. "Click:1"
		/// raises the second button's Click. Empty, unknown, malformed or out-of-range arguments
		/// return without doing anything.
		/// </summary>
		public void RaisePostBackEvent( string eventArgument )
		{
			if( string.IsNullOrEmpty( eventArgument ) ) return;	//shortcircuit doing anything

			string[] cmdArgs = eventArgument.Split( new Char [] {':'} );
			
			if ( cmdArgs[0] != "Click" )
				return;	//Unknown command

			//parse the index of selected row
			//(prj.1080.1.0.1) don't crash control if ViewState is bad or tampered with

			if ( cmdArgs.Length != 2 )
				return;	//not in expected format

			int cmd_id;
			if( ! int.TryParse ( cmdArgs[1], out cmd_id ) ) return;	//not in expected format

			if( cmd_id < 0 || cmd_id >= this.Buttons.Count ) return;	//no such button

			ButtonState clickedButton = this.Buttons[cmd_id];

			clickedButton.RaiseClick();
		}

		#endregion
	}
	#endregion

	#region ButtonState Class
	[Serializable()]
	public class ButtonState:ICoreButtonState
	{
		private string _ID;
		public ButtonState() {}
		/// <summary>
		/// The control is not put into using a constructor that takes all the state because this could ever node up to a lot
		/// of parameters for the constructor
		/// </summary>
		/// <param name="viewState"></param>
		internal ButtonState( object[] viewState )
		{
			// Only the five viewstate fields are set here, so ID, Visible and AutoPostBack keep
			// their defaults of null, true and true.
			UpdateFromViewState ( viewState );
		}
		/// <summary>
		/// Used for the lazy deserializtion to not infinitely recurse when doing deep copy
		/// </summary>
		/// <param name="viewState"></param>
		internal void UpdateFromViewState ( object[] viewState )
		{
			// Order must match ToViewState: text, access key, enabled, tooltip, client click
			// script.
			text = (string)viewState[0];
			accessKey = (string)viewState[1];
			enabled = (bool)viewState[2];
			m_ToolTip = (string)viewState[3];
			m_ClientSideOnClick =(string)viewState[4];
		}
		#region instance members

		private string text;
		private string accessKey;
		private bool enabled = true;

		private string m_ToolTip;
		private string m_ClientSideOnClick;

		private bool _Visible = true;
		private bool _AutoPostBack = true;

		#endregion
		#region constructors
		public ButtonState(string text, string accessKey, bool enabled, string m_ToolTipText)
		{
			if (text == null)
			{
				// A null text is rejected here and in the Text setter. UpdateFromViewState assigns
				// the field directly without this check.
				throw new ArgumentNullException("text", "Button text must not be null.");
			}

			this.text = text;
			this.accessKey = accessKey;
			this.enabled = enabled;
			m_ToolTip = m_ToolTipText;
		}
		#endregion constructors

		internal object[] ToViewState ()
		{
			return new object[] {
									text,
									accessKey,
									enabled,
									m_ToolTip,
									m_ClientSideOnClick
								};
		}
		#region properties
		[Category("Brareza")]
		[Bindable(true)]
		[DefaultValue("")]
		[Localizable(false)]
		[Description("Gets/Sets ID of the button.")]
		public string ID
		{
			get
			{
				return _ID;
			}
			set
			{
				_ID = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Localizable(false)]
		[Description("Gets or sets the text to be displayed on the button.")]
		[DefaultValue("")]
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value", "Button text must not be null.");
				}

				text = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Description("Gets or sets whether the button is visible.")]
		[Localizable(false)]
		[DefaultValue(true)]
		public bool Visible
		{
			get
			{
				return _Visible;
			}
			set
			{
				_Visible = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Localizable(false)]
		[Description("Gets or sets the access key for the button.")]
		[DefaultValue("")]
		public string AccessKey
		{
			get
			{
				return accessKey;
			}
			set
			{
				accessKey = value;
			}
		}
		[Category("Brareza")]
		[Bindable(true)]
		[Localizable(false)]
		[Description("Gets or sets a value indicating whether an automatic post back to the server occurs when the button is clicked.")]
		[DefaultValue(true)]
		public bool AutoPostBack
		{
			get
			{
				return _AutoPostBack;
			}
			set
			{
				_AutoPostBack = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Description("Gets or sets whether the button is enabled.")]
		[Localizable(false)]
		[DefaultValue(true)]
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Description("Gets or sets the text for the button's tooltip.")]
		[Localizable(false)]
		[DefaultValue("")]
		public string ToolTip
		{
			get
			{
				return m_ToolTip;
			}
			set
			{
				m_ToolTip = value;
			}
		}

		[Category("Brareza")]
		[Bindable(true)]
		[Description("Gets or sets the client side script to run when the button is clicked.")]
		[Localizable(false)]
		[DefaultValue("")]
		public string ClientSideOnClick
		{
			get
			{
				return m_ClientSideOnClick;
			}
			set
			{
				m_ClientSideOnClick = value;
			}
		}
		#endregion properties

		#region events

		private event EventHandler _Click;

		/// <summary>
		/// Occurs when the button is clicked.
		/// </summary>
		public event EventHandler Click
		{
			// Every handler added is kept and invoked in order.
			add
			{
				_Click += value;
			}
			remove
			{
				_Click -= value;
			}
		}
		
		#endregion events

		#region methods

		internal void RaiseClick()
		{
			// Does nothing when no handler is attached. Called from
			// ButtonListControl.RaisePostBackEvent after the index has been validated.
			if (_Click != null)
			{
				_Click(this, EventArgs.Empty);
			}
		}

		#endregion methods
	}
	#endregion
}
