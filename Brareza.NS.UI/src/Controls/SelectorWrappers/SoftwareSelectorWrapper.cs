/*
 * A server control that differs from SelectorWrapperBase only in the stand-alone page it points
 * at, the one found by the SoftwareSelector container control's type.
 */
#region Using
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls;

using Brareza.NS;
using Brareza.NS.Exceptions;
using System.Configuration;
#endregion

namespace Brareza.NS.UI.Controls.SelectorWrappers
{
	/// <summary>
	/// Summary description for SoftwareSelectorWrapper.
	/// </summary>
	[ToolboxData( "<{0}:SoftwareSelectorWrapper runat=\"server\"></{0}:SoftwareSelectorWrapper>" )]

	public class SoftwareSelectorWrapper : SelectorWrapperBase
	{
		#region Methods (1) 

		protected override string StandAloneControlPageAbsolutePath
		{
			get
			{
				// The path is computed on each read rather than stored, so it depends on the Page
				// the control belongs to at that moment.
				return VirtualControlHandler.GetVirtualWindowPath( this.Page, typeof( Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls.SoftwareSelector ).GUID );
			}
		}

		#endregion Methods 
	}
}
