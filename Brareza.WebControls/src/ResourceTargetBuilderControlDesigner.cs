namespace Brareza.WebControls
{
	using System;
	using System.ComponentModel;
	using System.Web.UI.Design;

    /// <summary>
    /// Class: ResourceTargetBuilderControlDesigner -- the designer for ResourceTargetBuilderControl
    /// </summary>
	internal class ResourceTargetBuilderControlDesigner : BrarezaDesignerBase
	{
		public override string GetDesignTimeHtml()
		{
            string s = "";

            try
			{
                s = GenerateControlDesignHTML();
                TempFile tf = new TempFile( ViewControl, "ResourceTargetBuilderControlDesign.jpg" );
				// The resource link text must match the one embedded in the img tag exactly, which
				// is why both calls pass identical file and control names.
				s = s.Replace( ResourceDealer.GetResourceLink( "ResourceTargetBuilderControlDesign.jpg", "ResourceTargetBuilderControl" ), tf.FileName );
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

			ResourceTargetBuilderControl c = (ResourceTargetBuilderControl)this.Component;
			s += "<span style=\"display:inline-block;\">\r\n";
			s += "<div class=\"ResourceTargetBuilderControlWithBorder\" style=\"height:";
			s += c.Height.ToString();
			s += ";width:";
			s += c.Width.ToString();
			s += ";overflow:hidden;\">\r\n";
			s += "<img src=\"" + ResourceDealer.GetResourceLink( "ResourceTargetBuilderControlDesign.jpg", "ResourceTargetBuilderControl" ) + "\" width=\"908\" height=\"563\" />\r\n";
			s += "</div>\r\n</span>\r\n";
			return s;
		}
	}
}
