/*
 * Builds the design-time HTML shown for a ButtonListControl: a bordered div sized to the control's
 * Height and Width, clipped with overflow hidden, holding a fixed 118 by 18 preview image.
 * GetDesignTimeHtml builds that markup, then points the image at a temporary file created under
 * the same image name. If anything throws it returns the base class's error markup, and if the
 * result is empty it returns the base class's empty-control markup.
 */
namespace Brareza.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Web.UI.Design;

    /// <summary>
    /// Class: ButtonListControlDesigner -- the designer for ButtonListControl
    /// </summary>
	internal class ButtonListControlDesigner : ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
            string s = "";

            try
			{
                s = GenerateControlDesignHTML();
                TempFile tf = new TempFile( ViewControl, "ButtonListControlDesign.jpg" );
				// This works only if GetResourceLink returns the same text here as it did when the
				// img tag was built, because Replace must match that exact src value to swap it
				// for the temp file path.
				s = s.Replace( ResourceDealer.GetResourceLink( "ButtonListControlDesign.jpg", "ButtonListControl" ), tf.FileName );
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

			ButtonListControl c = (ButtonListControl)this.Component;
			s += "<span style=\"display:inline-block;\">\r\n";
			s += "<div class=\"ButtonListControlWithBorder\" style=\"height:";
			s += c.Height.ToString();
			s += ";width:";
			s += c.Width.ToString();
			s += ";overflow:hidden;\">\r\n";
			s += "<img src=\"" + ResourceDealer.GetResourceLink( "ButtonListControlDesign.jpg", "ButtonListControl" ) + "\" width=\"118\" height=\"18\" />\r\n";
			s += "</div>\r\n</span>\r\n";
			return s;
		}
	}
}
