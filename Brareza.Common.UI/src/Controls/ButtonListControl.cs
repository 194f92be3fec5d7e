using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using ResizeAction = Brareza.Common.UI.Controls.ButtonPanel.ResizeAction;

namespace Brareza.Common.UI.Controls
{
	#region ButtonListControl
	/// <summary>
	/// A control that can publish multiple buttons and be aware of their state.  Unlike other buttons, these buttons
	/// all share a common viewstate which allows the creation of about 5 buttons before it makes sense to use
	/// an actual ButtonListControl.
	/// </summary>
	[ToolboxData("<{0}:ButtonListControl runat=server></{0}:ButtonListControl>"),
	DefaultProperty("Buttons"),
	ParseChildren(true, "Buttons")]
	public class ButtonListControl : WebControl, INamingContainer, IPostBackEventHandler
	{
		private bool allSameSize = true;
		private bool autoResize = true;
		private bool optimalSize = true;
		private List<ButtonState> buttons = new List<ButtonState>();
		private Unit spacing;

		#region Public Properties
		/// <summary>
		/// When set to true all buttons will be sized to the width of the largest button.
		/// </summary>
		[DefaultValue(true), Category("Appearance"),
		Description("Controls whether all buttons are made the same width.")]
		public bool AllSameSize
		{
			get { return allSameSize; }
			set { allSameSize = value; }
		}

		/// <summary>
		/// When set to true the buttons will be sized by the browser to fit the length fo their button text.
		/// When set to false the buttons will be auto sized to a fixed minimum size on the client.
		/// </summary>
		[DefaultValue(true), Category("Appearance"),
		Description("Controls whether button sizes are controled by script or not.")]
		public bool AutoResize
		{
			get { return autoResize; }
			set { autoResize = value; }
		}

		/// <summary>
		/// Controls whether buttons sizes are optmized to the standard Brareza button width.
		/// The max button width will be compared with standard brareza width and set to the larger
		/// of the two.  The remaining buttons will be set to this size.
		/// Only takes effect when all same size is set to true.
		/// </summary>
		[DefaultValue(true), Category("Appearance"),
		Description("Controls whether button sizes are optimized to Brareza standard width.")]
		public bool OptimalSize
		{
			get { return optimalSize; }
			set { optimalSize = value; }
		}

		/// <summary>
		/// The client and server code will enumerate all the buttons defined herein.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerDefaultProperty), Themeable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Description("This property holds the buttons which are rendered as part of this control.")]
		public List<ButtonState> Buttons
		{
			get { return buttons; }
		}

		/// <summary>
		/// Controls the amount of spacing between buttons when more than one button is present.
		/// </summary>
		[Category("Appearance"),
		Description("Controls the spacing between buttons when more then one button is displayed.")]
		public Unit Spacing
		{
			get { return spacing; }
			set { spacing = value; }
		}
		#endregion

		/// <summary>
		/// Register the client side script for the ButtonPanel to the specified page.
		/// </summary>
		/// <remarks>Only needed to be called directly from code for which the page does not support the automatic controls.</remarks>
		public static void RegisterButtonPanelClientSideScript(ClientScriptManager clientScript)
		{
			clientScript.RegisterClientScriptResource(typeof(ButtonListControl), "Brareza.Common.UI.Controls.ButtonPanel.js");
		}

		/// <summary>
		/// Registers ButtonPanel.js as a client script on the page.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			// register this control's required javascript
			RegisterButtonPanelClientSideScript(Page.ClientScript);
			Page.ClientScript.RegisterClientScriptResource(typeof(ButtonListControl), "Brareza.Common.UI.Controls.ButtonListControl.js");

			// register hidden field that stores all changes to button selection
			Page.ClientScript.RegisterHiddenField(ClientID + "_ChangeList", string.Empty);

			// register buttons client and instance name, and flags to control sizing behavior
			// build the embedded javascript for this control
			Page.ClientScript.RegisterStartupScript(typeof(ButtonListControl),
				ClientID + "_ResizeScript", string.Format("<script language=\"javascript\" id=\"{0}\" type=\"text/javascript\">" +
				"resizeButtonButtons('{1}', {2});" +
				"var {1}_instance = new ButtonListControl('{1}');" +
				"</script>", ClientID + "_ResizeScript", ClientID, (int)GetResizeFlags()));
		}

		private ResizeAction GetResizeFlags()
		{
			ResizeAction flags = ResizeAction.None;

			if (autoResize)
			{
				// if auto button sizing desired by the user
				flags |= ResizeAction.EnsureMinWidth; // always there, since autoResize is on

				// if the user wants to actually size the buttons down
				if (allSameSize)
				{
					flags |= ResizeAction.MakeSameWidth;
				}

				// optimize button sizes along with setting all to 'maxWidth'
				if (optimalSize)
				{
					flags |= ResizeAction.MakeOptimalWidth;
				}
			}

			return flags;
		}

		/// <summary>
		/// Render all child buttons
		/// </summary>
		protected override void RenderChildren(HtmlTextWriter writer)
		{
			// auto render tags for self
			base.RenderChildren (writer);

			// render child buttons
			for (int i = 0; i < buttons.Count; i++)
			{
				// render spacing
				if ((i != 0) && (spacing != Unit.Empty))
				{
					writer.Write("<span style=\"display: inline-block; width: {0}; overflow: hidden\">&nbsp;</span>", Escaping.Escape(spacing.ToString(), EscapeFor.Visual));
				}

				// render button
				string js = Page.ClientScript.GetPostBackEventReference(this, "Click:" + i);

				if (buttons[i].OnClientClick != null)
				{
					string clientClick = buttons[i].OnClientClick;

					if (!clientClick.EndsWith(";"))
					{
						clientClick += ";";
					}

					js = clientClick + js;
				}

				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_" + i);
				writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
				writer.AddAttribute(HtmlTextWriterAttribute.Onclick, js);
				writer.AddAttribute(HtmlTextWriterAttribute.Value, buttons[i].Text);

				if (buttons[i].AccessKey != null)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Accesskey, buttons[i].AccessKey);
				}

				if (buttons[i].ToolTip != null)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Title, buttons[i].ToolTip);
				}

				if ((!Enabled) || (!buttons[i].Enabled))
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
				}

				writer.RenderBeginTag(HtmlTextWriterTag.Input);
				writer.RenderEndTag();
			}
		}

		/// <summary>
		/// Load the control state from the viewstate.
		/// </summary>
		protected override void LoadControlState(object savedState)
		{
			base.LoadControlState (savedState);
		}

		/// <summary>
		/// Save up the view state for raising control state events.
		/// </summary>
        protected override object SaveControlState()
		{
			return base.SaveControlState();
		}

		/// <summary>
		/// Restore the control's state from its view state.  This function will delegate common
		/// buttonState variables to all the buttonStates which are controlled herein.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			object[] viewState = (object[]) savedState;

			// Load the base viewstate first.
			base.LoadViewState (viewState[0]);

			// Then load the properties of this class.
			allSameSize = (bool) viewState[1];
			autoResize = (bool) viewState[2];
			optimalSize = (bool) viewState[3];
			spacing = (Unit) viewState[4];

			// Now load the child button states.
			int buttonStateCount = viewState.Length - 5, i;

			for (i = 0; i < buttonStateCount; i++)
			{
				// if we already have the buttonState in our collection, update it with the new viewstate.  Otherwise, we need to add
				// a new ButtonState and update its stored state from the latest view state
				if (i < buttons.Count)
				{
					buttons[i].UpdateFromViewState((object[]) viewState[i + 5]);
				}
				else
				{
					buttons.Add(new ButtonState((object[]) viewState[i + 5]));
				}
			}

			// Read the list of changes the client stored in the hidden field
			string changeList = Page.Request[ClientID + "_ChangeList"];

			// apply each enabled state change from the change list
			if (changeList != null)
			{
				string[] changeListArray = changeList.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

				foreach (string change in changeListArray)
				{
					string[] nameValuePair = change.Split("=".ToCharArray());

					if (nameValuePair[0].StartsWith("e"))
					{
						int indexOfButton = int.Parse(nameValuePair[0].Substring("e".Length));
						bool enabledValue = bool.Parse(nameValuePair[1]);

						buttons[indexOfButton].Enabled = enabledValue;
					}
				}
			}
		}

		/// <summary>
		/// Save the initial view state for the control state of this object.
		/// </summary>
		protected override object SaveViewState()
		{
			object[] viewState = new object[buttons.Count + 5];

			// set the base viewstate first
			viewState[0] = base.SaveViewState();

			// store the ButtonPanelControl properties in the view state
			viewState[1] = allSameSize;
			viewState[2] = autoResize;
			viewState[3] = optimalSize;
			viewState[4] = spacing;

			// store all button ButtonList properties
			for (int i = 0; i < buttons.Count; i++)
			{
				viewState[i + 5] = buttons[i].ToViewState();
			}

			return viewState;
		}

		/// <summary>
		/// Raise a control event on click of a button control.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			// nothing to do if event isn't specified
			if (string.IsNullOrEmpty(eventArgument))
				return;

			// get event and target
			string[] split = eventArgument.Split(':');

			// nothing to do if not a button click event
			if (split[0] != "Click")
				return;

			// must have a target and an action
			if (split.Length != 2)
				return;

			// must be valid index
			int index;

			if (!int.TryParse(split[1], out index))
				return;

			// raise targeted event
			ButtonState state = Buttons[index];
			state.RaiseClick();
		}
	}
	#endregion

	#region ButtonState
	/// <summary>
	/// A class to represent the state of a button.
	/// </summary>
	[Serializable]
	public class ButtonState : ICoreButtonState
	{
		private string text = null;
		private string accessKey = null;
		private string toolTip = null;
		private bool enabled = true;
		private EventHandler m_onClick;
		private string onClientClick = null;

		#region Constructors
		/// <summary>
		/// Required nop default constructor to survive application restart.
		/// </summary>
		public ButtonState() { }

		internal ButtonState(object[] viewState)
		{
			UpdateFromViewState(viewState);
		}

		internal void UpdateFromViewState(object[] viewState)
		{
			this.text = (string) viewState[0];
			this.accessKey = (string) viewState[1];
			this.enabled = (bool) viewState[2];
			this.toolTip = (string) viewState[3];
			this.onClientClick = (string) viewState[4];
		}

		public ButtonState(string text, string accessKey, bool enabled, string toolTip)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text", "Button text must not be null.");
			}

			this.text = text;
			this.accessKey = accessKey;
			this.enabled = enabled;
			this.toolTip = toolTip;
		}

		internal object[] ToViewState()
		{
			object[] viewState = new object[5];
			viewState[0] = this.text;
			viewState[1] = this.accessKey;
			viewState[2] = this.enabled;
			viewState[3] = this.toolTip;
			viewState[4] = this.onClientClick;

			return viewState;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The text displayed on the button
		/// </summary>
		[DefaultValue(""), Category("Appearance"),
		Description("The text to be displayed on the button.")]
		public string Text
		{
			get { return this.text; }

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value", "Button text must not be null.");
				}
				this.text = value;
			}
		}

		/// <summary>
		/// The access key applied to this button.
		/// </summary>
		[DefaultValue(""), Category("Behavior"),
		Description("The access key for keyboard activation of this button.")]
		public string AccessKey
		{
			get { return this.accessKey; }
			set { this.accessKey = value; }
		}

		/// <summary>
		/// Whether the button is enabled or not.
		/// When not enabled, the button will show in a grayed style.
		/// </summary>
		[DefaultValue(true), Category("Behavior"),
		Description("Enabled state of the button.")]
		public bool Enabled
		{
			get { return this.enabled; }
			set { this.enabled = value; }
		}

		/// <summary>
		/// A value to display on hover
		/// </summary>
		[DefaultValue(""), Category("Behavior"),
		Description("Tooltip shown on mouse over for this button.")]
		public string ToolTip
		{
			get { return this.toolTip; }
			set { this.toolTip = value; }
		}

		/// <summary>
		/// Clientside event to fire before postback.
		/// </summary>
		[DefaultValue(""), Category("Behavior"),
		Description("Client side script run on client side click even for this button.")]
		public string OnClientClick
		{
			get { return this.onClientClick; }
			set { this.onClientClick = value; }
		}
		#endregion

		#region Events
		/// <summary>
		/// Event for signalling when is button has been clicked.  Use the Page property
		/// of the control to get information about the click.
		/// </summary>
		public event EventHandler Click
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_onClick += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_onClick -= value;
			}
		}
		#endregion

		/// <summary>
		/// Raise an event on this object.
		/// </summary>
		internal void RaiseClick()
		{
			if (m_onClick != null)
				m_onClick(this, EventArgs.Empty);
		}
	}
	#endregion
}
