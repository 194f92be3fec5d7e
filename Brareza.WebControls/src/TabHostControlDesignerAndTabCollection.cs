using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design;
using System.ComponentModel.Design;
using System.Drawing;
using System.Resources;

namespace Brareza.WebControls
{
	/// <summary>
	/// Tab host control designer
	/// </summary>
	internal class TabHostControlDesigner : ContainerControlDesigner
	{
		public override string FrameCaption
		{
			get
			{
				// An empty caption hides the frame title at design time.
				return "";
			}
		}
		
		public override Style FrameStyle
		{
			get
			{
				Style style = base.FrameStyle;
				
				style.BackColor = Color.White;
				
				return style;		  
			}
		}
	}

	/// <summary>
	/// A collection of tabs that raises an event whenever a tab is added.
	/// </summary>
	public class TabCollection : CollectionBase, INamingContainer
	{
		/// <summary>
		/// The event that gets fired when a tab is added to the collection.
		/// </summary>
		public event TabCollectionEventHandler ItemAdded;

		/// <summary>
		/// Adds a tab to the collection
		/// </summary>
		/// <param name="item">The tab to add</param>
		/// <returns>The index at which the tab was inserted</returns>
		public int Add(TabControl item)
		{
			// Subscribers are told before the tab is stored, so during the event the tab is not
			// yet in the list.
			if(ItemAdded != null)
			{
				ItemAdded(item);
			}
			return List.Add(item);
		}
	}
}
