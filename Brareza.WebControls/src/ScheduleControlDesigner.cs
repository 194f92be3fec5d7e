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
	/// Design time support for the schedule control.
	/// </summary>
	internal class ScheduleControlDesigner : BrarezaDesignerBase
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
				
				TempFile tempfile = new TempFile(this.ViewControl, "ScheduleControlDesign.jpg");
				// Replace only finds the image link while it matches the src written in
				// GenerateControlDesignHTML exactly, so change both resource and control names
				// together.
				sDesignTimeHtml = sDesignTimeHtml.Replace(ResourceDealer.GetResourceLink("ScheduleControlDesign.jpg", "ScheduleControl"), tempfile.FileName);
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
		/// This function will extract the data from our control needed to generate the schedule
		/// control html.
		/// </summary>
		/// <returns>The HTML needed to display the control at design time.</returns>
		private string GenerateControlDesignHTML()
		{
			string sDesignTimeHTML = String.Empty;
			
			ScheduleControl theScheduler = (ScheduleControl)Component;

			//add the opening div tags for the control and border
			sDesignTimeHTML += "<span style=\"display:inline-block;\">\r\n";
			
			sDesignTimeHTML += "<div class=\"ScheduleControlWithBorder\" style=\"";
			
			// Unit.ToString gives CSS text, e.g. Unit.Pixel(300) becomes "300px", while an unset
			// Unit gives an empty string and leaves "height:;".
			sDesignTimeHTML += "height:" + theScheduler.Height.ToString() + ";";
			sDesignTimeHTML += "width:" + theScheduler.Width.ToString() + ";";
			// Hidden overflow clips the fixed 444x245 image when the control is sized smaller.
			sDesignTimeHTML += "overflow:hidden;\">\r\n";
			
			sDesignTimeHTML += "<img src=\"" + ResourceDealer.GetResourceLink("ScheduleControlDesign.jpg", "ScheduleControl") + "\" width=\"444\" height=\"245\" />\r\n";
			
			//add the closing div tags for the control
			sDesignTimeHTML += "</div>\r\n</span>\r\n";
							
			return sDesignTimeHTML;
		}
	}
}
