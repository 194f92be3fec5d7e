/*
 * Server text box that shows a prompt while empty and, in the browser, calls a named script
 * function once typing pauses for Delay milliseconds. OnPreRender puts the prompt into Text and
 * points onkeydown, onfocus and onblur at script functions whose names start with ClientID. Render
 * writes those functions right after the input, so both must use the same ClientID prefix.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Brareza.DotNetLib.UI.Web;

namespace Brareza.TaskManagement.UI.Controls
{
	public class TimerTextBox : TextBox
    {
        #region Protected data members
        /// <summary>
        /// Pause in milliseconds after the last keystroke before ClientSideOnProcess is called; it
        /// is also the setTimeout delay.
        /// </summary>
        protected int m_nDelay = 500;
        /// <summary>
        /// Name of a client-side function, which the script calls as name(ctrl, ctrl.value) with
        /// the input element and its current text.
        /// </summary>
        protected string m_clientSideOnProcess = string.Empty;
        protected string m_promptText = "Search";
        #endregion

        #region Constructors
        public TimerTextBox()
			: base()
		{
			// Starts in the prompt style; the focus handler switches to AGridToolbarText and blur
			// switches back.
			CssClass = "AGridToolbarTextPrompt";
		}
        #endregion

        #region Public properties
        public int Delay
        {
            get { return m_nDelay; }
            set { m_nDelay = value; }
        }

        public string ClientSideOnProcess
        {
            get { return m_clientSideOnProcess; }
            set { m_clientSideOnProcess = value; }
        }

        public string PromptText
        {
            get { return m_promptText; }
            set { m_promptText = value; }
        }
        #endregion

		#region Protected methods
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// set the prompt if there is no text
			if( string.Empty == Text )
				Text = m_promptText;

			Attributes["onkeydown"] = string.Format( "{0}KeyDown(event);", ClientID );
			Attributes["onfocus"] = string.Format( "{0}Focus(this);", ClientID );
			Attributes["onblur"] = string.Format( "{0}Blur(this);", ClientID );
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render (writer);

			// write out script
			writer.WriteLine( "<script type=\"text/javascript\">" );
			// Each key other than Tab stamps the time and schedules a check after Delay ms, and
			// the check acts only if no later key came. With Delay 500 and keys at 0 and 300 ms,
			// the check at 500 ms sees 200 ms and does nothing, while the check at 800 ms sees 500
			// and calls the function. The prompt is escaped because it lands inside a
			// single-quoted script string.
			writer.WriteLine( @"
				var g_{0}KeyTime = 0;
				var g_{0}PromptText = '{3}';
				function {0}KeyDown(event)
				{{
					// ignore tab
					if( 9 != event.keyCode )
					{{
						var dt = new Date();
						g_{0}KeyTime = dt.getTime();
						window.setTimeout( '{0}Process()', {1} );
					}}
					return true;
				}}

			
				function {0}Process()
				{{
					// see if we're past the time, or if they've typed more
					var dt = new Date();
	                if( ( dt.getTime() - g_{0}KeyTime ) >= {1} )
					{{
						var ctrl = document.getElementById( '{0}' );
						eval( '{2}( ctrl, ctrl.value );' );
					}}
				}}

				function {0}Focus( ctrl )
				{{
					// clear the box if the default prompt text is still there
					if( ctrl.value == g_{0}PromptText )
						ctrl.value = '';
					ctrl.className = 'AGridToolbarText';
					return true;
				}}
				
				function {0}Blur( ctrl )
				{{
					// reset the box if there is no text
					if( '' == ctrl.value )
						ctrl.value = g_{0}PromptText;
					ctrl.className = 'AGridToolbarTextPrompt';
					return true;
				}}
				",
				ClientID,
				m_nDelay.ToString(),	// 1
				m_clientSideOnProcess,	// 2
				JavascriptHelper.EscapeScriptString( m_promptText ) );	// 3
			writer.WriteLine( "</script>" );
		}
        #endregion
    }
}
