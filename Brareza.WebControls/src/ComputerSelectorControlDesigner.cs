/*
 * Shows the computer selector control at design time as a fixed screenshot clipped to the
 * control's size. GetDesignTimeHtml asks GenerateControlDesignHTML for markup that points at the
 * image's resource link. It then writes the image to a temporary file and swaps that link for the
 * file's name, so the designer can load the picture from disk. Any exception, including a
 * Component that is not a ComputerSelectorControl, yields the designer's error markup instead.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.Common;

namespace Brareza.WebControls
{
	/// <summary>
	/// Summary description for ComputerSelectorControlDesigner.
	/// </summary>
	class ComputerSelectorControlDesigner: BrarezaDesignerBase
	{
		/// <summary>
		///  Returns HTML representation of self.
		/// </summary>
		/// <returns>A string of HTML.</returns>
		public override string GetDesignTimeHtml()
		{
			string strGetDesignTimeHtml = "";
			try
			{
				strGetDesignTimeHtml = GenerateControlDesignHTML();
				TempFile file = new TempFile( this.ViewControl, "ComputerSelectorControlDesign.jpg" );
				// Replace only matches if this link is the same string GenerateControlDesignHTML
				// wrote, so both calls must keep the same file and control names.
				strGetDesignTimeHtml = strGetDesignTimeHtml.Replace(ResourceDealer.GetResourceLink("ComputerSelectorControlDesign.jpg", "ComputerSelectorControl"),  file.FileName);
			}
			catch (Exception e)
			{
				strGetDesignTimeHtml = GetErrorDesignTimeHtml(e);
			}

			if(strGetDesignTimeHtml.Length == 0)
				strGetDesignTimeHtml = GetEmptyDesignTimeHtml();

			return strGetDesignTimeHtml;
		}


		/// <summary>
		/// Pieces together the design time HTML.
		/// </summary>
		/// <returns>A string of HTML.</returns>
		private string GenerateControlDesignHTML()
		{
			string strReturn = "";
			ComputerSelectorControl root = (ComputerSelectorControl)Component;


			strReturn += "<span style=\"display:inline-block;\">\r\n";
			strReturn += "<div class=\"ComputerSelectorControlWithBorder\" style=\"height:";
			strReturn += root.Height.ToString();
			strReturn += ";width:";
			strReturn += root.Width.ToString();
			strReturn += ";overflow:hidden;\">\r\n";

			strReturn += "<img src=\""+ResourceDealer.GetResourceLink("ComputerSelectorControlDesign.jpg", "ComputerSelectorControl")+"\" width=\"895\" height=\"164\" />\r\n";
			
			strReturn += "</div>\r\n</span>\r\n";


			return strReturn;
		}
	}
}
