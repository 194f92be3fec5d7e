/*
 * Supplies design-time markup for WizardControl: a span and a bordered div sized to the control's
 * Width and Height, which clip a fixed 828x569 preview image. The image's resource link is then
 * swapped for the file name of a TempFile made for ViewControl. Any exception yields error markup,
 * and empty output yields the empty-state markup.
 */
namespace Brareza.WebControls
{
	using System;

	using System.ComponentModel;

	/// <summary>
	/// Internal class
	/// </summary>
	internal class WizardControlDesigner : BrarezaDesignerBase 
	{
		public override string GetDesignTimeHtml() 
		{
			string designTimeHtml = "";

			try 
			{
				designTimeHtml = GenerateControlDesignHTML();
				TempFile wizardControlDesignFile = new TempFile(ViewControl, "WizardControlDesign.jpg");
				// Replace targets the exact link string written by GenerateControlDesignHTML, so
				// both calls must use the same resource and control names.
				designTimeHtml = designTimeHtml.Replace(ResourceDealer.GetResourceLink("WizardControlDesign.jpg", "WizardControl"), wizardControlDesignFile.FileName);
			}
			catch (Exception ex) 
			{
				designTimeHtml = GetErrorDesignTimeHtml(ex);
			}

			if (designTimeHtml.Length == 0) 
			{
				designTimeHtml = GetEmptyDesignTimeHtml();
			}

			return designTimeHtml;
		}

		private string GenerateControlDesignHTML() 
		{
			string html = "";
			WizardControl wiz = (WizardControl)(Component);

			html += "<span style=\"display:inline-block;\">\r\n";
			html += "<div class=\"WizardControlWithBorder\" style=\"height:";
			html += wiz.Height.ToString();
			html += ";width:";
			html += wiz.Width.ToString();
			html += ";overflow:hidden;\">\r\n";

			html += "<img src=\"" + ResourceDealer.GetResourceLink("WizardControlDesign.jpg", "WizardControl") + "\" width=\"828\" height=\"569\" />\r\n";
			
			html += "</div>\r\n</span>\r\n";

			return html;
		}
	}
}
