using System;
using System.Web.UI;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Control for displaying top-bottom sections of web content on a page
	/// </summary>
	/// 
	[ ToolboxData( "<{0}:TopBottomSectionControl runat=\"server\" SectionStyle=\"AutoAdjustBottom\"></{0}:TopBottomSectionControl>" ),
	  System.Runtime.InteropServices.Guid("5aa1f0b0-5f28-4340-aef3-025868cfbb51"),
	  ParseChildren( true ), PersistChildren( true ),
	  Obsolete("Use Brareza.DotNetLib.Web.WebControls.SectionLayoutControl")]
    public class TopBottomSectionControl : System.Web.UI.WebControls.CompositeControl , INamingContainer
	{
		protected TopBottomSectionTopControl m_topSection = new TopBottomSectionTopControl() ;
		protected TopBottomSectionBottomControl m_bottomSection = new TopBottomSectionBottomControl() ;
		/// <summary>
		/// Height in em of the fixed or auto-adjusted section, passed to both halves at render
		/// time.
		/// </summary>
		protected double m_fixedHeightEm = 1.0 ;
		protected TopBottomSectionStyle m_sectionStyle ;

		public TopBottomSectionTopControl TopSection
		{
			get { return m_topSection ; }
		}

		public TopBottomSectionBottomControl BottomSection
		{
			get { return m_bottomSection ; }
		}

		public double FixedHeightEm
		{
			get { return m_fixedHeightEm ; }
			set { m_fixedHeightEm = value ; }
		}

		public TopBottomSectionStyle SectionStyle
		{
			get { return m_sectionStyle; }
			set { m_sectionStyle = value; }
		}

		/// <summary>
		/// Summary description for TopBottomSectionControl.
		/// </summary>
		public TopBottomSectionControl()
		{
			m_topSection.ID = "m_topSection" ;
			// Both sections are added in the constructor so their IDs and ClientIDs exist before
			// markup parsing and rendering.
			Controls.Add( m_topSection ) ;

			m_bottomSection.ID = "m_bottomSection" ;
			Controls.Add( m_bottomSection ) ;

			Style.Add( "display", "block" ) ;
			Style.Add( "position", "relative" ) ;
			Style.Add( "overflow", "hidden" ) ;
			Style.Add( "width", "100%" ) ;
			Style.Add( "height", "100%" ) ;
			Style.Add( "#width", "expression( eval( parentElement.clientWidth ) )" ) ;
			// Old-IE fallback so that the 100% height resolves against the parent's real client
			// size.
			Style.Add( "#height", "expression( eval( parentElement.clientHeight ) )" ) ;
			Style.Add( "margin", "0px" ) ;
			Style.Add( "padding", "0px" ) ;

 			PreRender += new EventHandler( TopBottomSectionControl_PreRender ) ;
		}

		protected void TopBottomSectionControl_PreRender( object sender, EventArgs e )
		{
			// The common.js include provides addDocumentReadyHandler and the fixTBSection
			// functions the sections emit; the query string changes the URL so cached copies are
			// not reused.
			Page.ClientScript.RegisterClientScriptInclude( "common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511" ) ;
		}

		/// <summary>
		/// Render this control to the output parameter specified.
		/// 
		/// This may be used for overloaded rendering
		/// </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		protected override void Render( HtmlTextWriter writer )
		{
 			// Combine all to the sections style
 			writer.WriteLine( @"<div id=""{0}"" style=""{1}"">", ClientID, Style.Value );

			// Each section receives the other's ClientID so the client script can size one against
			// the other.
			TopSection.RenderControl( writer, m_fixedHeightEm, SectionStyle, BottomSection.ClientID );
			BottomSection.RenderControl( writer, m_fixedHeightEm, SectionStyle, TopSection.ClientID );

			// End a ourself
			writer.WriteLine( "</div>" );
 		}
	}
}
