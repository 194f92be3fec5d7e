using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.Xml.Xsl;
using System.Xml.Serialization; 
using System.ComponentModel;

using Brareza.Common;
using Brareza.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Design time support for the hierarchy control.
	/// </summary>
	internal class HierarchyControlDesigner : BrarezaDesignerBase
	{
		/// <summary>
		/// The main function of the designer. Called to return the design time html that will represent
		/// this control when not running.
		/// </summary>
		/// <returns>The design time html string to display on the design surface.</returns>
		public override string GetDesignTimeHtml() 
		{
			string sDesignTimeHtml = "";

			try
			{
				sDesignTimeHtml = this.GenerateControlDesignHTML();
				
				TempFile tempfile = new TempFile(this.ViewControl, "HierarchyControlDesign.jpg");
				// Replace only finds the image link while it matches the src written in
				// GenerateControlDesignHTML exactly, so change both resource and control names
				// together.
				sDesignTimeHtml = sDesignTimeHtml.Replace(ResourceDealer.GetResourceLink("HierarchyControlDesign.jpg", "HierarchyControl"), tempfile.FileName);
			}
			catch( Exception e ) 
			{
				// Any failure, including creating the temp file, shows the error html instead of a
				// half-built result.
				sDesignTimeHtml = GetErrorDesignTimeHtml( e );
			}
			
			if( sDesignTimeHtml.Length == 0 ) 
				sDesignTimeHtml = GetEmptyDesignTimeHtml();
			
			return sDesignTimeHtml;
		}

		
		/// <summary>
		/// This function will extract the data from our control needed to generate the Hierarchy
		/// control html.
		/// </summary>
		/// <returns>The HTML needed to display the control at design time.</returns>
		private string GenerateControlDesignHTML()
		{
			string sDesignTimeHTML = String.Empty;
			
			HierarchyControl theHierarchy = (HierarchyControl)Component;

			//add the opening div tags for the control and border
			sDesignTimeHTML += "<span style=\"display:inline-block;\">\r\n";
			
			sDesignTimeHTML += "<div class=\"HierarchyControlWithBorder\" style=\"";
			
			// Unit.ToString gives CSS text, e.g. Unit.Pixel(200) becomes "200px", while an unset
			// Unit gives an empty string and leaves "height:;".
			sDesignTimeHTML += "height:" + theHierarchy.Height.ToString() + ";";
			sDesignTimeHTML += "width:" + theHierarchy.Width.ToString() + ";";
			// Hidden overflow clips the fixed 150x50 image when the control is sized smaller.
			sDesignTimeHTML += "overflow:hidden;\">\r\n";
			
			sDesignTimeHTML += "<img src=\"" + ResourceDealer.GetResourceLink("HierarchyControlDesign.jpg", "HierarchyControl") + "\" width=\"150\" height=\"50\" />\r\n";
			
			//add the closing div tags for the control
			sDesignTimeHTML += "</div>\r\n</span>\r\n";
							
			return sDesignTimeHTML;
		}
	}
}
