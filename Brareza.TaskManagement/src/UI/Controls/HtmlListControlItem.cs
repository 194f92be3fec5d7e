using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// A single selectable item of an HtmlListControl.
	/// </summary>
	public class HtmlListControlItem : Panel, INamingContainer
	{
        #region properties

        /// <summary>
        /// Specifies if this item is selected. If so, this item will use
        /// the selectedItemCss class.
        /// </summary>
        public bool Selected
        {
            set { m_selected = value; }
            get { return m_selected; }
        }

        #endregion


        #region Member Variables
        protected bool m_selected = false;
        #endregion


        public HtmlListControlItem()
		{
			// make sure this element is sizable and resizeable
			Style[ "display" ] = "block";
			Style[ "position" ] = "relative";
            // Stops text being selected when items are clicked or double-clicked.
            Attributes[ "onselectstart" ] = "return false;";
		}

		/// <summary>
		/// Assumes the parent is an HtmlListControl; an item placed anywhere else throws on the
		/// cast.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
            // determine our UI based style
            if( Selected )
                CssClass = ( (HtmlListControl) Parent ).SelectedItemCss;
            else
                CssClass = ( (HtmlListControl) Parent ).NormalItemCss;
            
            // change the selected item when this element is clicked
            Attributes[ "onclick" ] = string.Format( "{0}Selected( {1}, this );",
                Parent.ClientID, ( (HtmlListControl) Parent).GetItemIndex( this ) );

            // The index passed to the client is the item's position in the parent list, matching
            // the client side Items array.
            Attributes[ "ondblclick" ] = string.Format( "{0}DblClick( {1}, this );",
                Parent.ClientID, ( (HtmlListControl)Parent ).GetItemIndex( this ) );

			base.Render (writer);
		}
	}
}
