using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.Presentation;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
	/// This control provides a toggle button for the tool bar.  It keeps it's toggled in/out state in
	/// the ViewState object.
	/// </summary>
	public class TBToggleButton : ToolBarButton, IToolBarButton
	{
		#region Declarations

		private string myToggledCssClass = "btnPushedIn";
		private string myToggledClientScript;
		private static readonly object EventToggleIn = new object();
		private static readonly object EventToggleOut = new object();

		#endregion

		#region Properties


		private bool myIsToggled
		{
			get
			{
				object o = ViewState["myIsToggled"];
				// With no saved state the button counts as toggled out, matching the IsToggled
				// attribute default of false.
				if (null == o) { return false; }
				else { return (bool)o; }
			}
			set { ViewState["myIsToggled"] = value; }
		}

		[ Category("Appearance"),
		DefaultValue("btnPushedIn"),
		Bindable(true),
		Description("The CssCless to use button is in the toggled (pressed in) state.")
		]
		public string ToggledCssClass
		{
			get
			{
				return myToggledCssClass;
			}
			set
			{
				myToggledCssClass = value;
			}
		}

		[
		  Category("Appearance"),
		  DefaultValue("false"),
		  Bindable(true),
		  Description("Is the button toggled in?")
		  ]
		public bool IsToggled
		{
			get
			{
				return myIsToggled;
			}
			set
			{
				myIsToggled = value;
			}
		}

		/// <summary>
		/// The code to use when the button is in the toggled in state.
		/// </summary>
		[
		Category("Data"),
		DefaultValue(""),
		Bindable(true)
		]
		public string ToggledClientScript
		{
			get
			{
				return myToggledClientScript;
			}
			set
			{
				myToggledClientScript = value;
			}
		}

		#endregion

		#region Construction


		/// <summary>
		/// Renders the button as dictated from an application.
		/// </summary>
		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
			// just a normal button when not toggled in
			if (!IsToggled)
			{
				base.Render(output);
			}
			else
			{
				// save state of properties
				string origClientScript = this.ClientScript;
				// Render changes ClientScript and CssClass only for this output and then restores
				// them, so the toggled look is never saved into the normal properties.
				string origCssClass = this.CssClass;

				// set the toggled state
				if (null != ToggledClientScript && ToggledClientScript != string.Empty)
				{
					ClientScript = ToggledClientScript;
				}

				CssClass = ToggledCssClass;

				// render the changes
				base.Render(output);
				// restore state
				ClientScript = origClientScript;
				CssClass = origCssClass;
			}
		}

		#endregion

		#region Events

		/// <summary> I made this event custom instead of inheriting from one of the MS defined events so that I don't confuse the client
		/// script generator. </summary>
		[
		Category("Action"),
		Description("Raised when Button is toggled in.")
		]
		public event EventHandler ToggleIn
		{
			add { Events.AddHandler(EventToggleIn, value); }
			remove { Events.RemoveHandler(EventToggleIn, value); }
		}

		/// <summary> I made this event custom instead of inheriting from one of the MS defined events so that I don't confuse the client
		/// script generator. </summary>
		[
		Category("Action"),
		Description("Raised when Button is toggled out.")
		]
		public event EventHandler ToggleOut
		{
			add { Events.AddHandler(EventToggleOut, value); }
			remove { Events.RemoveHandler(EventToggleOut, value); }
		}

		protected override void OnClick(ImageClickEventArgs e)
		{
			// OnClick is called after the client code or server has done it's thing.
			// so before we call our base implementation, we have to save the current state of the 
			// toggle-ness of the button, because the click has already done it's thing.
			bool isToggled = IsToggled;

			base.OnClick(e);

			// Now, since this click has already happened, lets raise the appropriate event
			if (isToggled)
			{
				OnToggleOut(e);
			}
			else
			{
				OnToggleIn(e);
			}
		}

		protected virtual void OnToggleIn(EventArgs e)
		{
			EventHandler handler = (EventHandler)Events[EventToggleIn];
			if (null != handler) handler(this, e);
			// The new state is stored after the handlers run, so handlers still see the old
			// IsToggled value.
			IsToggled = true;
		}

		protected virtual void OnToggleOut(EventArgs e)
		{
			EventHandler handler = (EventHandler)Events[EventToggleOut];
			if (null != handler) handler(this, e);
			IsToggled = false;
		}

		#endregion
	}
}
