using System.Windows.Forms;

namespace Brareza.Diagnostics.UI.Controls
{
	/// <summary>
	/// Summary description for CreateContextMenuEventArgs.
	/// </summary>
	public class CreateContextMenuEventArgs
	{
		private ContextMenu contextMenu;

		/// <summary>
		/// This constructor takes only a ContextMenu creation which gives the end user the most flexibility
		/// and maintaining of responsibility.
		/// </summary>
		/// <param name="contextMenu"></param>
		public CreateContextMenuEventArgs(ContextMenu contextMenu)
		{
			// The raiser supplies the menu. Handlers change this same instance, because the
			// property has no setter to swap it.
			this.contextMenu = contextMenu;
		}
		
		public ContextMenu ContextMenu
		{
			get { return this.contextMenu; }
		}		
	}
}
