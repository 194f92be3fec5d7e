/*
 * An empty web control whose only member is a parameterless constructor, so it adds nothing to
 * WebControl. It carries a fixed type GUID and an Obsolete attribute that points users to a
 * different personalization control.
 */
using System;

namespace Brareza.NS.UI.Controls
{
	[ System.Web.UI.ToolboxData ( "<{0}:PagePersonalizationCtrl runat=\"server\" ></{0}:PagePersonalizationCtrl>" ) ]
	[ System.Obsolete( "Do not use this calss, it is OBSELETE. Use Brareza.WebControls.PersonalizationControl" ) ]
	[ System.Runtime.InteropServices.Guid( "331f5828-2845-4498-84c5-765efeddae81" ) ]
	public class PagePersonalizationCtrl : System.Web.UI.WebControls.WebControl
	{
		#region " Constructor "
		/// <summary>
		/// Constructor
		/// </summary>
		public PagePersonalizationCtrl()
		{
		}
		#endregion
	}
}
