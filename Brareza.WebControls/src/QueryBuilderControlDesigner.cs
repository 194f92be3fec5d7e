using System.Web.UI;
using System;

namespace Brareza.WebControls
{
	/// <summary>
	/// Designer preview for QueryBuilderControl: a fixed screenshot clipped to the control's size.
	/// </summary>
	internal class QueryBuilderControlDesigner : BrarezaDesignerBase
	{
        #region Public
		public override string GetDesignTimeHtml()
		{
            string designTimeHtml = "";

			try
			{
                // Generate the html for designer view..
                designTimeHtml = GenerateControlDesignHTML();

                // Output the resources needed to render design HTML into a temporary folder that is readable by the brownser.
                TempFile tempFile = new TempFile(ViewControl, "QueryBuilderControlDesign.jpg");

                // Replace image links in the design with the temporary file.
                designTimeHtml = designTimeHtml.Replace(ResourceDealer.GetResourceLink("QueryBuilderControlDesign.jpg", "QueryBuilderControl"), tempFile.FileName);
			}
			catch (Exception exception)
			{
				//Error creating the design HTML, show an error.
				designTimeHtml = this.GetErrorDesignTimeHtml(exception);
			}

            // Retrun empty if the design HTML is empty
            if (designTimeHtml.Length == 0)
            {
                // Only an empty result gets here; the error path already returned non-empty text.
                designTimeHtml = this.GetEmptyDesignTimeHtml();
            }

            return designTimeHtml;
		}
        #endregion

        #region Private
        /// <summary>
        /// The div clips the 736x303 image to the control's Height and Width through
        /// overflow:hidden.
        /// </summary>
        private string GenerateControlDesignHTML()
        {
            string strHtml = "";
            QueryBuilderControl ctlControl = (QueryBuilderControl)Component;

            strHtml += "<span style=\"display:inline-block;\">\r\n";
            strHtml += "<div class=\"QueryBuilderWithBorder\" style=\"height:";
            strHtml += ctlControl.Height.ToString();
            strHtml += ";width:";
            strHtml += ctlControl.Width.ToString();
            strHtml += ";overflow:hidden;\">\r\n";
            strHtml += "<img src=\"" + ResourceDealer.GetResourceLink("QueryBuilderControlDesign.jpg", "QueryBuilderControl") + "\" width=\"736\" height=\"303\" />\r\n";
            strHtml += "</div>\r\n</span>\r\n";

            return strHtml;
        }
        #endregion
	}
}
