/*
 * Produces the design-surface preview for the persistence control as a fixed, bordered HTML panel
 * whose size follows the control's Width and Height.
 */
using System;
using System.Web.UI; 
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;

namespace Brareza.NS.UI.Controls.Utilities.Persister
{
	/// <summary>
	/// Shows how the persistence control will look in the designer
	/// </summary>
	public class PersistanceControlDesigner : ControlDesigner 
	{
		/// <summary>
		/// Placeholder {0} receives the width and {1} the height; the CSS holds no other braces, so
		/// String.Format fills only these two.
		/// </summary>
		private const string m_strDesignTimeHtml = 
			"<DIV style=\"BORDER-RIGHT: 2px outset; BORDER-TOP: 2px outset; FONT-SIZE: x-small; BORDER-LEFT: 2px outset; WIDTH: {0}; BORDER-BOTTOM: 2px outset; FONT-FAMILY: Tahoma, Arial; HEIGHT: {1}; BACKGROUND-COLOR: buttonface; OVERFLOW: auto\" ms_positioning=\"FlowLayout\"><P><STRONG>Persistence Control</STRONG><br>Add the attribute [Persist] to the properties of the page that you want to get persisted</P></DIV>";
	
		public override string GetDesignTimeHtml() 
		{
			PersistenceControl pc = (PersistenceControl) Component;
			pc.EnsureSingleInstance();
			
			// Width and Height are formatted through their string form, so a width of 100 pixels
			// becomes "100px" in the style.
			return String.Format(m_strDesignTimeHtml, pc.Width, pc.Height);
		}
	}
}
