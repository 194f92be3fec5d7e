using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;

namespace Brareza.WebControls
{
	/// <summary>
	/// This is the designer class for the Search Select Control.
	/// </summary>
	internal class SearchSelectControlDesigner : ControlDesigner
	{
		/// <summary>
		/// This function generates the search select control design.
		/// </summary>
		/// <returns>A string of html that represents the design time state of the control.</returns>
		public override string GetDesignTimeHtml() 
		{
			string retVal = "";
			
			try
			{
				retVal = GenerateControlDesignHTML();

				// The design image is written to a temp file and its local path replaces the
				// resource link, since the designer cannot load the runtime resource URL.
				TempFile jpegFile = new TempFile( ViewControl, "SearchSelectControlDesign.jpg" );

				retVal = retVal.Replace(ResourceDealer.GetResourceLink( "SearchSelectControlDesign.jpg", "SearchSelectControl"), jpegFile.FileName );
			}
			catch( Exception ex )
			{
				retVal = GetErrorDesignTimeHtml( ex );
			}

			// An empty result falls back to the designer's placeholder instead of showing nothing.
			if( retVal.Length == 0 )
			{
				retVal = GetEmptyDesignTimeHtml();
			}

			return retVal;
		}

		private string GenerateControlDesignHTML()
		{
			string content = "";

			SearchSelectControl control = (SearchSelectControl) Component;

			content += "<span style=\"display:inline-block;\">\r\n";
			content += "<div class=\"SearchSelectControlWithBorder\" style=\"height:";
			
			content += control.Height.ToString();
			
			content += ";width:";
			
			content += control.Width.ToString();
			
			content += ";overflow:hidden;\">\r\n";

			// The fixed 327x21 image sits in a div clipped by the control's size, so a smaller
			// control shows only part of it.
			content += "<img src=\"" + ResourceDealer.GetResourceLink( "SearchSelectControlDesign.jpg", "SearchSelectControl") + "\" width=\"327\" height=\"21\" />\r\n"; 

			content += "</div>\r\n</span>\r\n";

			return content;
		}

	}
}
