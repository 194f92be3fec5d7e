/*
 * Builds the designer preview for a ReadOnlyControl: a bordered, overflow-hidden div sized from
 * the control's Height and Width that wraps a fixed 150 by 50 image. After building the markup,
 * GetDesignTimeHtml swaps the image link for the path of a temporary file made for that image.
 * Exceptions become the base error markup, and an empty result becomes the base empty markup.
 */
namespace Brareza.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Web.UI.Design;

    /// <summary>
    /// Class: ReadOnlyControlDesigner -- the designer for ReadOnlyControl
    /// </summary>
	internal class ReadOnlyControlDesigner : BrarezaDesignerBase
	{
		public override string GetDesignTimeHtml()
		{
            string s = "";

            try
			{
                s = GenerateControlDesignHTML();
                TempFile tf = new TempFile( ViewControl, "ReadOnlyControlDesign.jpg" );
				// Replace finds the img src only because GetResourceLink is called with the same
				// two arguments used when the markup was built.
				s = s.Replace( ResourceDealer.GetResourceLink( "ReadOnlyControlDesign.jpg", "ReadOnlyControl" ), tf.FileName );
			}
			catch( Exception e )
			{
				s = GetErrorDesignTimeHtml( e );
			}
			if ( s.Length == 0 )
			{
				s = GetEmptyDesignTimeHtml();
			}

			return s;
		}

		private string GenerateControlDesignHTML()
		{
			string s = "";

			ReadOnlyControl c = (ReadOnlyControl)this.Component;
			s += "<span style=\"display:inline-block;\">\r\n";
			s += "<div class=\"ReadOnlyControlWithBorder\" style=\"height:";
			s += c.Height.ToString();
			s += ";width:";
			s += c.Width.ToString();
			s += ";overflow:hidden;\">\r\n";
			s += "<img src=\"" + ResourceDealer.GetResourceLink( "ReadOnlyControlDesign.jpg", "ReadOnlyControl" ) + "\" width=\"150\" height=\"50\" />\r\n";
			s += "</div>\r\n</span>\r\n";
			return s;
		}
	}
}
