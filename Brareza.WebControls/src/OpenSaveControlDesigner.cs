#region Using directives
using System;
using System.Web.UI;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;
#endregion

namespace Brareza.WebControls
{
	/// <summary>
	/// This class provides the actual display within the .aspx page designer.
	/// It controls the UI that is displayed in the designer for this control.
	/// </summary>
	class OpenSaveControlDesigner : BrarezaDesignerBase
	{
		
		/// <summary>
		/// GetDesignTimeHtml.
		/// </summary>
		public override String GetDesignTimeHtml()
		{
			// Starts empty so that a failure or blank output falls through to the designer's empty
			// placeholder below.
			string szGenContainerDesignHTML = String.Empty;
			try
			{
				szGenContainerDesignHTML = GenerateControlDesignHTML();
                // The next two lines of code are required if you intend to create an image for your
				// control simulation.
				TempFile imgTempFile = new TempFile(this.ViewControl, "OpenSaveControlDesign.jpg");
				// The placeholder link written by GenerateControlDesignHTML must match this call's
				// arguments exactly, or Replace finds nothing.
				szGenContainerDesignHTML = szGenContainerDesignHTML.Replace(ResourceDealer.GetResourceLink("OpenSaveControlDesign.jpg", "OpenSaveControl"), imgTempFile.FileName);
			}
			catch (Exception ex)
			{
				szGenContainerDesignHTML = this.GetErrorDesignTimeHtml(ex);
			}
			
			// Reached also when the error HTML is empty, so the designer always shows something.
			if (szGenContainerDesignHTML.Length == 0)
				szGenContainerDesignHTML = this.GetEmptyDesignTimeHtml();
			
			return szGenContainerDesignHTML;
		}

		/// <summary>
		/// Builds the static preview: a bordered box sized to the control that clips a fixed 600 by
		/// 421 image.
		/// </summary>
		private string GenerateControlDesignHTML()
		{
			OpenSaveControl openSaveControl = ((OpenSaveControl)this.Component);
			string szText = "";
			szText += "<span style=\"display:inline-block;\">\r\n";
			szText += "<div class=\"OpenSaveControlWithBorder\" style=\"height:";
			szText += openSaveControl.Height.ToString();
			szText += ";width:";
			szText += openSaveControl.Width.ToString();
			szText += ";overflow:hidden;\">\r\n";
			
			szText += "<img src=\"" + ResourceDealer.GetResourceLink("OpenSaveControlDesign.jpg", "OpenSaveControl") + "\" width=\"600\" height=\"421\" />\r\n";
			
			szText += "</div>\r\n</span>\r\n";
			return szText;
		}
    }
}
