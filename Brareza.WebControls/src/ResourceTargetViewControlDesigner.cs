/*
 * Supplies the designer view of a ResourceTargetViewControl: a bordered div sized by the control's
 * Height and Width, with overflow hidden, showing an 800 by 54 image inside an inline-block span.
 * GetDesignTimeHtml assembles that markup, then rewrites the image source to a temporary file
 * created for the image. Errors map to the base error markup, and an empty result maps to the base
 * empty markup.
 */
namespace Brareza.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Web.UI.Design;

    /// <summary>
    /// Class: ResourceTargetViewControlDesigner -- the designer for ResourceTargetViewControl
    /// </summary>
	internal class ResourceTargetViewControlDesigner : BrarezaDesignerBase
	{
		public override string GetDesignTimeHtml()
		{
            string s = "";

            try
			{
                s = GenerateControlDesignHTML();
                TempFile tf = new TempFile( ViewControl, "ResourceTargetViewControlDesign.jpg" );
				// This rewrite depends on GetResourceLink returning the same string that
				// GenerateControlDesignHTML put into the img src.
				s = s.Replace( ResourceDealer.GetResourceLink( "ResourceTargetViewControlDesign.jpg", "ResourceTargetViewControl" ), tf.FileName );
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

			ResourceTargetViewControl c = (ResourceTargetViewControl)this.Component;
			s += "<span style=\"display:inline-block;\">\r\n";
			s += "<div class=\"ResourceTargetViewControlWithBorder\" style=\"height:";
			s += c.Height.ToString();
			s += ";width:";
			s += c.Width.ToString();
			s += ";overflow:hidden;\">\r\n";
			s += "<img src=\"" + ResourceDealer.GetResourceLink( "ResourceTargetViewControlDesign.jpg", "ResourceTargetViewControl" ) + "\" width=\"800\" height=\"54\" />\r\n";
			s += "</div>\r\n</span>\r\n";
			return s;
		}
	}
}
