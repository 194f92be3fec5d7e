/*
 * A server control that adds nothing to SelectorWrapperBase except the path of its stand-alone
 * page, which is tied to the ComputerSelector container control.
 */
#region Using

using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS;
using Brareza.NS.Exceptions;
using System.Configuration;
#endregion

namespace Brareza.NS.UI.Controls.SelectorWrappers
{
	/// <summary>
	/// This control allows you to select Computer.
	/// </summary>
	[ToolboxData( "<{0}:ComputerSelectorWrapper runat=\"server\"></{0}:ComputerSelectorWrapper>" )]

	public class ComputerSelectorWrapper : SelectorWrapperBase
	{
		#region Methods (1) 

		protected override string StandAloneControlPageAbsolutePath
		{
			get
			{
				// The window path is looked up by the GUID of the ComputerSelector type, so it
				// follows that type's Guid attribute when one is set.
				return VirtualControlHandler.GetVirtualWindowPath( this.Page, typeof( Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls.ComputerSelector ).GUID );
			}
		}

		#endregion Methods 
	}
}
