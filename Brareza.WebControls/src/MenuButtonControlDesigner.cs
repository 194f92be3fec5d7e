/*
 * Produces the HTML a visual designer shows for a MenuButtonControl. GetDesignTimeHtml calls
 * GenerateControlDesignHTML, which builds a one-row table whose stylesheet and images point at
 * resource links. It then swaps each of those four links for the FileName of a TempFile built from
 * ViewControl and the same resource name. Any exception yields the base class's error HTML, and an
 * empty result yields its empty HTML.
 */
using System;
using System.Web.UI.Design;

namespace Brareza.WebControls
{
	internal class MenuButtonControlDesigner : BrarezaDesignerBase
	{
		#region Methods

		public override string GetDesignTimeHtml()
		{
			string returnStr = "";
			try
			{
				MenuButtonControl mbControl = (MenuButtonControl) this.Component;

				returnStr = GenerateControlDesignHTML();

				// replace the background img
				TempFile cssFile = new TempFile(ViewControl,"ButtonBackground.gif");
				// The Replace only matches because GenerateControlDesignHTML emits exactly this
				// GetResourceLink call; changing the resource name or control argument on one side
				// alone leaves the link unreplaced.
				returnStr = returnStr.Replace(ResourceDealer.GetResourceLink("ButtonBackground.gif", "MenuButtonControl"), cssFile.FileName);

				// replace the Add img
				cssFile = new TempFile(ViewControl,"Add.gif");
				returnStr = returnStr.Replace(ResourceDealer.GetResourceLink("Add.gif", "MenuButtonControl"), cssFile.FileName);

				// replace the DownArrow img
				cssFile = new TempFile(ViewControl,"DownArrow.gif");
				returnStr = returnStr.Replace(ResourceDealer.GetResourceLink("DownArrow.gif", "MenuButtonControl"), cssFile.FileName);

				// replace the CSS file
				cssFile = new TempFile(ViewControl,"MenuButtonControl.css");
				returnStr = returnStr.Replace(ResourceDealer.GetResourceLink("MenuButtonControl.css", "MenuButtonControl"), cssFile.FileName);
			}
			catch(Exception exc)
			{
				// Any failure, including the Component cast or a TempFile creation, discards
				// whatever HTML was built so far.
				returnStr = GetErrorDesignTimeHtml(exc);
			}
			if(returnStr.Length==0)
				returnStr = GetEmptyDesignTimeHtml();

			return returnStr;
		}

		private string GenerateControlDesignHTML()
		{
			string returnStr = "";
			MenuButtonControl mControl = (MenuButtonControl) this.Component;

			returnStr += "<link rel=\"stylesheet\" href=\"" + ResourceDealer.GetResourceLink("MenuButtonControl.css", "MenuButtonControl") + "\" type=\"text/css\" media=\"screen\" />\r\n";
			// A height of 24 with cellpadding 1 leaves room for the 16-pixel-high icons below.
			returnStr += "<table border=\"0\" background=\"" + ResourceDealer.GetResourceLink("ButtonBackground.gif", "MenuButtonControl") + "\" class=\"MenuButton\" cellpadding=\"1\" height=\"24\">\r\n";
			returnStr += "<tr>\r\n";
			returnStr += "<td>\r\n";
			returnStr += "<img src=\"" + ResourceDealer.GetResourceLink("Add.gif", "MenuButtonControl") + "\" border=\"0\" width=\"16\" height=\"16\" /></td>\r\n";
			// The button text sits between the Add icon and the down arrow, whose cell is set
			// apart by a white left border.
			returnStr += "<td style=\"padding-right:3px;\">" + mControl.Text + "</td>\r\n";
			returnStr += "<td style=\"border-left: 1px solid white\"><img src=\"" + ResourceDealer.GetResourceLink("DownArrow.gif", "MenuButtonControl") + "\" border=\"0\" width=\"15\" height=\"16\" /></td>\r\n";
			returnStr += "</tr>\r\n";
			returnStr += "</table>\r\n";
				
			return returnStr;
		}
		#endregion
 
	}
}
