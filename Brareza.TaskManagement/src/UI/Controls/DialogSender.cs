namespace Brareza.TaskManagement.UI.Controls
{
	using System.Web;
	using System.Web.UI;

	using Brareza.DotNetLib.UI.WebControls;

	/// <summary>
	/// Hides the additional javascript required to call a dialog and process the return value.
	/// </summary>
	public class DialogSender : BaseDialogSender
	{
		// controls
		private HiddenInputCtrl m_input = new HiddenInputCtrl();

		/// <summary>
		/// Property <c>DialogReturnValue</c> is a shortcut to fetch the return value from the
		/// dialog. You do not normally have to know the ID of the control you are binding this
		/// to with this compoenent.
		/// </summary>
		public string DialogReturnValue
		{
			get
			{
				// Runs CreateChildControls if it has not run yet, so the hidden input exists with
				// its ID set before its value is read.
				EnsureChildControls();
				return m_input.Value;
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// define our ids
			m_input.ID = "m_input";

			// add our controls
			Controls.Add( m_input );
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// render our javascript
			writer.WriteLine( "<script language=\"javascript\" type=\"text/javascript\">" );
			// Names are prefixed with ClientID so several senders on one page don't clash. The
			// result goes into the hidden input before the postback fires.
			writer.WriteLine( @"
				var {0}VirtualWindow;
				function {0}Submit() 
                {{
					// save our value
					document.getElementById( '{1}' ).value = {0}VirtualWindow.returnValue;
					try {{ top.windowManager.destroyWindow( {0}VirtualWindow ); }} catch( e ) {{ }}
                    {2};
                }}",
				ClientID,
				m_input.ClientID,
				Page.ClientScript.GetPostBackEventReference(this, string.Empty));
			// The size reads as width x height, so 400 and 300 give '400x300'.
			writer.WriteLine( @"
				function {0}( dialogUrl )
				{{
					// show the dialog
					{3}VirtualWindow = top.windowManager.openDialog( dialogUrl, '', '{1}x{2}', {3}Submit );
				}}",
				new object[] { ClientSideSendFunction, DialogWidth, DialogHeight, ClientID} );
			writer.WriteLine( "</script>" );

			RenderChildren( writer );
		}
	}
}
