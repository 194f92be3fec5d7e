using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Web;
using Brareza.DotNetLib ;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// Summary description for TopBottomSectionBaseControl.
	/// </summary>
	[ParseChildren( false )]
	public class TopBottomSectionBaseControl : System.Web.UI.WebControls.CompositeControl, INamingContainer
	{
		protected string m_otherSectionId ;
		/// <summary>
		/// A default of 15em, replaced by the value passed to the RenderControl overload.
		/// </summary>
		protected double m_emHeight = 15 ;
		protected TopBottomSectionStyle m_sectionStyle ;

		public string OverflowX
		{
			get { return Style[ "overflow-x" ] ; }
			set { Style[ "overflow-x" ] = value ; }
		}

		public string OverflowY
		{
			get { return Style[ "overflow-y" ] ; }
			set { Style[ "overflow-y" ] = value ; }
		}


		public TopBottomSectionBaseControl()
		{
 			// Absolutely positioned for IE .. doesn't really work for other browsers (block display works better)
 			Style[ "position" ]   = "absolute" ;
			// Block display keeps the layout working in browsers where absolute positioning alone
			// does not.
			Style[ "display"  ]   = "block" ;

			// Default scrolling to 'no' so that first section is clipped
			Style[ "overflow-x" ] = "hidden" ;
			// Hidden overflow clips a section that is taller than its space; the OverflowX/Y
			// properties can change this.
			Style[ "overflow-y" ] = "hidden" ;

			// Length is the entire page
			Style[ "left" ]       = "0px" ;
			Style[ "right" ]      = "0px" ;
			Style[ "width" ]      = "100%" ;
			// The "#" prefix yields a property only some older IE versions read, sizing the
			// section to the parent's width.
			Style[ "#width" ]     = "expression( eval( parentElement.clientWidth ) )" ;
 		}

		/// <summary>
		/// Must be used instead of plain RenderControl, because Render reads the height, style and
		/// partner ID stored here.
		/// </summary>
		public void RenderControl( HtmlTextWriter writer, double emHeight, TopBottomSectionStyle sectionStyle, string otherSectionId )
		{
			m_emHeight = emHeight ;
			m_sectionStyle = sectionStyle ;
			m_otherSectionId = otherSectionId ;

			RenderControl( writer ) ;
		}
	}


	/// <summary>
	/// Summary description for TopBottomSectionTopControl.
	/// </summary>
	public class TopBottomSectionTopControl : TopBottomSectionBaseControl
	{
		public TopBottomSectionTopControl()
		{
		}

		/// <summary>
		/// Render this control to the output parameter specified.
		/// 
		/// This may be used for overloaded rendering
		/// </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		protected override void Render( HtmlTextWriter writer )
		{
			StringWriter scripts = new StringWriter();

			// Use either auto-adjustment or fixed-sized settings
			if ( TopBottomSectionStyle.FixedBottom == m_sectionStyle || TopBottomSectionStyle.AutoAdjustBottom == m_sectionStyle )
			{
 				// Text value in bottom is to the correct map
 				Style[ "top" ]     = "0px" ;
 				// The invariant culture keeps the decimal point, e.g. 2.5 gives "2.5em", not
 				// "2,5em".
 				Style[ "bottom" ]  = string.Format("{0}em", m_emHeight.ToString("G", CultureInfo.InvariantCulture));
				// The "_" prefix is read only by older IE, which cannot size a box from top plus
				// bottom alone.
				Style[ "_height" ] = "expression( eval( evalIEHeightBottom( this ) ) )" ;
			}
			else
			{
				// Set top to a specified height
				Style[ "top" ]    = "0px" ;
				Style[ "height" ] =  string.Format("{0}em", m_emHeight.ToString("G", CultureInfo.InvariantCulture));

				// Script to readjust window placement
				// See "GuiSectionLayout_DonotReference.js"
				if ( TopBottomSectionStyle.AutoAdjustTop == m_sectionStyle )
				{
					scripts.WriteLine( @"<script type=""text/javascript"" language=""javascript"">" ) ;

					scripts.WriteLine( @"
					var {0}TBTopLastResize = null;
					function {0}_init()
					{{
						fixTBSectionTop( '{0}_inner', '{0}', '{1}' );
					}}
					", ClientID, m_otherSectionId ) ;

					// Sizing runs only once the document is ready, because the partner section
					// must exist first.
					scripts.WriteLine( @"  addDocumentReadyHandler( ""{0}_init()"" ); ", ClientID ) ;
					scripts.WriteLine( @"</script>" ) ;

					// The inner div is closed after the children, below, only when this script
					// markup was written.
					scripts.WriteLine( @"<div id=""{0}_inner"" " +
						@"style=""display: block; position: relative; #width: expression( eval( parentElement.clientWidth ) );"" " + 
						@"onresize=""javascript:fixTBSectionTop( '{0}_inner', '{0}', '{1}', '{0}TBTopLastResize' )"">",
						ClientID, m_otherSectionId ) ;
				}
			}

			// Combine all to the sections style
			writer.WriteLine( @"<div id=""{0}"" style=""{1}"">", ClientID, this.Style.Value );
				string scriptMarkup = scripts.ToString() ;
				if ( scriptMarkup.Length > 0 )
					writer.WriteLine( scriptMarkup );

				RenderChildren( writer );

				if ( scriptMarkup.Length > 0 )
					writer.WriteLine( "</div>" );
			writer.WriteLine( "</div>" );
 		}
	}


	/// <summary>
	/// Summary description for TopBottomSectionBottomControl.
	/// </summary>
	public class TopBottomSectionBottomControl : TopBottomSectionBaseControl
	{
		public TopBottomSectionBottomControl()
		{
		}

		/// <summary>
		/// Render this control to the output parameter specified.
		/// 
		/// This may be used for overloaded rendering
		/// </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		protected override void Render( HtmlTextWriter writer )
		{
			StringWriter scripts = new StringWriter();

			// Use either fixed height or auto-height
			if ( TopBottomSectionStyle.FixedTop == m_sectionStyle || TopBottomSectionStyle.AutoAdjustTop == m_sectionStyle )
			{
				// The top section holds the first m_emHeight ems; the bottom section starts there
				// and stretches to 14px above the bottom.
				Style[ "top" ]     = string.Format("{0}em", m_emHeight.ToString("G", CultureInfo.InvariantCulture));
 				Style[ "bottom" ]  = "14px";
				Style[ "_height" ] = "expression( eval( evalIEHeightTop( this ) ) )" ;
			}
			else
			{
				Style[ "bottom" ] = "0px" ;
				Style[ "height" ] =  string.Format("{0}em", m_emHeight.ToString("G", CultureInfo.InvariantCulture));

				// Script to readjust window placement
				// See "GuiSectionLayout_DonotReference.js"
				if ( TopBottomSectionStyle.AutoAdjustBottom == m_sectionStyle )
				{
					scripts.WriteLine( @"<script type=""text/javascript"" language=""javascript"">" ) ;

					scripts.WriteLine( @"
						var {0}TBBottomLastResize = null;
						function {0}_init()
						{{
							fixTBSectionBottom( '{0}_inner', '{1}', '{0}' );
						}}
						", ClientID, m_otherSectionId ) ;

					// Same ready-handler pattern as the top section, with the partner ID swapped
					// into the second argument.
					scripts.WriteLine( @"  addDocumentReadyHandler( ""{0}_init()"" ); ", ClientID ) ;
					scripts.WriteLine( @"</script>" ) ;

					scripts.WriteLine( @"<div id=""{0}_inner"" " +
						@"style=""display: block; position: relative; #width: expression( eval( parentElement.clientWidth ) );"" " + 
						@"onresize=""javascript:fixTBSectionBottom( '{0}_inner', '{1}', '{0}', '{0}TBBottomLastResize' )"">",
						ClientID, m_otherSectionId ) ;
				}
			}

			// Combine all to the sections style
			writer.WriteLine( @"<div id=""{0}"" style=""{1}"">", ClientID, this.Style.Value );
			string scriptMarkup = scripts.ToString() ;
			if ( scriptMarkup.Length > 0 )
				writer.WriteLine( scriptMarkup );

			RenderChildren( writer );

			if ( scriptMarkup.Length > 0 )
				writer.WriteLine( "</div>" );
			writer.WriteLine( "</div>" );
		}
	}
}
