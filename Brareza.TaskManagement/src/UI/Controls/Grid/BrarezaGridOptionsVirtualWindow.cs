using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// Summary description for BrarezaGridOptionsVirtualWindow.
	/// </summary>
	[Guid( "ad0806b7-98ff-4929-941b-9fe871ca6d0e" )]
	public class BrarezaGridOptionsVirtualWindow : WebControl
	{
		public VirtualWindowControl Window
		{
			get
			{
				EnsureChildControls();
				return m_window;
			}
		}

		public BrarezaGridOptionsControl Options
		{
			get
			{
				EnsureChildControls();
				return m_options;
			}
		}

		public Button OK
		{
			get
			{
				EnsureChildControls();
				return m_ok;
			}
		}

		public string GridObjectClientId
		{
			get
			{
				// Name of the browser-side grid object that the OK button's script calls. It must
				// be set before PreRender.
				return m_gridObjectClientId;
			}
			set
			{
				m_gridObjectClientId = value;
			}
		}

		public bool ShowGroupBy
		{
			get
			{
				EnsureChildControls();

				return m_options.ShowGroupBy;
			}
			set
			{
				EnsureChildControls();

				m_options.ShowGroupBy = value;
			}
		}

		protected Panel m_outer = new Panel();
		protected VirtualWindowControl m_window = new VirtualWindowControl();
		protected BrarezaGridOptionsControl m_options = new BrarezaGridOptionsControl();
		protected Button m_ok = new Button();
		protected string m_gridObjectClientId;

		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( BrarezaGridOptionsVirtualWindow ) );

		public BrarezaGridOptionsVirtualWindow() : base()
		{
		}

		protected override void CreateChildControls()
		{
			// add the window
			m_window.ID = "w";
			Controls.Add( m_window );

			// configure the window
			m_window.DisableBackground = false;
			m_window.ShowCloseButton = false;

			// create the outer, fixed size panel for the window
			m_outer.ID = "m_outer";
			m_window.AddControl( m_outer );

			// set window's style
			m_outer.Style[ "display" ] = "block";
			m_outer.Style[ "position" ] = "relative";

			// create the control for the top part of the window
			Panel top = new Panel();
			top.ID = "tp";
			m_outer.Controls.Add( top );

			// set panel's style
			top.Style[ "display" ] = "block";
			top.Style[ "position" ] = "relative";

			// add the options control to the top container
			m_options.ID = "o";
			top.Controls.Add( m_options );

			// create the control for the bottom part of the window
			Panel bottom = new Panel();
			bottom.ID = "bp";
			m_window.AddControl( bottom );

			// set panel's style
			bottom.Style[ "display" ] = "block";
			bottom.Style[ "position" ] = "relative";
			bottom.Style[ "padding-left" ] = "8px";
			bottom.Style[ "padding-right" ] = "8px";
			bottom.Style[ "padding-bottom" ] = "8px";

			// create the control for the right aligned part of the bottom container
			Panel bottomRight = new Panel();
			bottomRight.ID = "rp";
			bottom.Controls.Add( bottomRight );

			// set panel's style
			bottomRight.Style[ "display" ] = "block";
			bottomRight.Style[ "position" ] = "relative";

			// add the ok button to the bottom panel
			m_ok.UseSubmitBehavior = false;
			m_ok.ID = "ok";
			bottomRight.Controls.Add( m_ok );

			// setup the OK button
			m_ok.Text = _rm.GetString( "ok" );
			m_ok.Style[ "width" ] = "6em";
		}

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// throw an exception if the grid object client id isn't set
			if( null == m_gridObjectClientId )
			{
				// Without the grid object name the generated script would call an empty name.
				throw new Exception( "GridObjectClientId must be set before PreRender" );
			}

			// create the close script
			System.IO.StringWriter writer = new System.IO.StringWriter();
			writer.WriteLine( "<script type=\"text/javascript\">" );
			// Only arguments 0 to 2 are used in the template; the window and outer panel client
			// IDs are passed but never referenced.
			writer.WriteLine( @"
				function {0}Close()
				{{
					// apply the options
					{1}.applyOptionsFromControl( '{2}', true );
				}}
				",
				ClientID,
				m_gridObjectClientId,
				m_options.ClientID,
				m_window.ClientID,
				m_outer.ClientID );
			writer.WriteLine( "</script>" );
			// Startup script, so the function is defined after the page markup it refers to.
			Page.ClientScript.RegisterStartupScript( GetType(), ClientID, writer.ToString() );

			// set the on-click handler for the ok button
			m_ok.Attributes[ "onclick" ] = string.Format( "{0}.close(); {1}Close(); return false;", m_window.ClientID, ClientID );
		}

		/// <summary>
		/// Only the children render; this control adds no wrapping tag of its own.
		/// </summary>
		protected override void Render( HtmlTextWriter writer )
		{
			// just render the children
			base.RenderChildren( writer );
		}
	}
}
