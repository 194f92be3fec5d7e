using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// This is very similar to the BaseDialogSender control except that it uses the Session object to 
	/// communicate the value between the UI and the dialog. It should be useful with dialogs that
	/// need to send larger amounts of data. 
	/// </summary>
	public class SessionDialogSender : BaseDialogSender
	{
		#region Public Members

		// this is the name of the session value that will be used to communicate the data sent to and back from
		// the dialog. Define this differently for each instance of SessionDialogSender.
		public string SessionItemName
		{
			get	{ return m_sessionItemName; }
			set	{ m_sessionItemName = value; }
		}

		// this is automatically generated based on the sessionItemName
		public string SessionReturnValueName
		{
			// For a SessionItemName of "abc" the return value lives under the key
			// "abc.returnValue", so sender and dialog share one prefix.
			get { return string.Format( "{0}.returnValue", m_sessionItemName ); }
		}

		/// <summary>
		/// Store/read a Session value by its name.
		/// </summary>
		public object SessionValue
		{
			get
			{
				// Page is only checked as proof the control is in a request; the value itself
				// comes from the current HttpContext session.
				if( null == Page ) { throw new Exception( "This control must be added to the page before this property can be accessed" ); }
				return HttpContext.Current.Session[SessionItemName];
			}
			
			set
			{
				if( null == Page ) { throw new Exception( "This control must be added to the page before this property can be accessed" ); }
				HttpContext.Current.Session[SessionItemName] = value;
			}
		} 

		/// <summary>
		/// Store/read a return value of Session value.
		/// </summary>
		public object SessionReturnValue
		{
			get
			{
				if( null == Page ) { throw new Exception( "This control must be added to the page before this property can be accessed" ); }
				return HttpContext.Current.Session[SessionReturnValueName];
			}
			set
			{
				if( null == Page ) { throw new Exception( "This control must be added to the page before this property can be accessed" ); }
				HttpContext.Current.Session[SessionReturnValueName] = value;
			}
		}
		#endregion


		#region Protected Members
		/// <summary>
		/// Each instance starts with a fresh Guid as its session key, so two senders on one page
		/// never share data unless a name is set by hand.
		/// </summary>
		protected string m_sessionItemName = Guid.NewGuid().ToString();
		#endregion

		#region Constructors
		public SessionDialogSender()
		{
		}
		#endregion

		#region Overidden Base Class Methods
		/// <summary>
		/// The session key is saved in view state so a postback reads the same session entry the
		/// dialog wrote; without it a new Guid would be made and the data lost.
		/// </summary>
		protected override object SaveViewState()
		{
			object[] saveState = new object[2];
			saveState[0] = m_sessionItemName;
			saveState[1] = base.SaveViewState();
			return saveState;
		}

		/// <summary>
		/// Must read the array in the same order SaveViewState wrote it: key first, then the base
		/// state.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			object[] savedSate = (object[])savedState;
			m_sessionItemName = savedSate[0].ToString();
			base.LoadViewState(savedSate[1]);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");
			
			// The handle of the opened window is kept per control so the submit function can close
			// the dialog it opened.
			writer.WriteLine( " var {0}VirtualWindow;", ClientID );
			// The submit function posts back to this control first and then closes the dialog;
			// failures while closing are ignored.
			writer.WriteLine(" function {0}Submit() \r\n" 
				+ "                                {{\r\n"
				+ "                                    {1};\r\n"
				+ "\t\t\t\t\t\t\t\t\ttry {{ top.windowManager.destroyWindow( {0}VirtualWindow ); }} catch( e ) {{ }}\r\n"
				+ "                                }}"
				, ClientID
				, Page.ClientScript.GetPostBackEventReference(this, string.Empty));

			writer.WriteLine(
				"function {0}( dialogUrl )\r\n"
				+ "\t\t\t\t{{\r\n"
				+ "\t\t\t\t\t// show the dialog\r\n"
				+ "\t\t\t\t\t{4}VirtualWindow = top.windowManager.openDialog(dialogUrl + '&sessionItem={1}', '', '{2}x{3}', {4}Submit );\r\n"
				+ "\t\t\t\t}}"
				, ClientSideSendFunction
				, m_sessionItemName
				, DialogWidth
				, DialogHeight
				, ClientID);

			writer.WriteLine("</script>");

			RenderChildren(writer);
		}
		#endregion
	}
}
