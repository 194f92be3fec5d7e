using System;
using System.Xml.Xsl;
using System.Xml.Serialization; 
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Resources;

using Brareza.Common;
using Brareza.WebControls;

namespace Brareza.WebControls
{
	/// <summary>
	/// Design time support for the control.
	/// </summary>
	internal class SelectorControlBaseDesigner : BrarezaDesignerBase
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
				// No temp file or image is used here, because the base class shows only a text
				// note.
				sDesignTimeHtml = this.GenerateControlDesignHTML();
			}
			catch(Exception e)
			{
				sDesignTimeHtml = this.GetErrorDesignTimeHtml(e);
			}
			
			if (sDesignTimeHtml.Length == 0)
			{
				sDesignTimeHtml = this.GetEmptyDesignTimeHtml();
			}
			
			return sDesignTimeHtml;
		}


		/// <summary>
		/// Generates the design time html telling which derived controls to use instead.
		/// </summary>
		/// <returns>the full string of design time html to return</returns>
		private string GenerateControlDesignHTML()
		{
			string sDesignTimeHTML = String.Empty;

			
			// This list is kept by hand, so a renamed or added derived control must be updated
			// here too.
			sDesignTimeHTML = "Note: Do not used this control. It's a base class. Use the following instead:" +
				"<BR>ComputerSelectControl" +
				"<BR>DataSelectorControl" +
				"<BR>ResourceTargetBuilderControl" +
				"<BR>SoftwareSelectorControl" +
				"<BR>UserSelectorControl" +
				"<BR>";
							
			return sDesignTimeHTML;
		}
	}
}
