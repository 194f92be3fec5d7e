using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.TaskManagement.UI.Controls
{
	/// <summary>
	/// A panel that renders its child items as a client side selectable list.
	/// </summary>
	public class HtmlListControl : Panel, INamingContainer
	{
        #region properties

        /// <summary>
        /// CSS class assigned to the currently selected item
        /// </summary>
        public string SelectedItemCss
        {
            set { m_selectedItemCss = value; }
            get { return m_selectedItemCss; }
        }

        /// <summary>
        /// CSS class assigned to all other normal items
        /// </summary>
        public string NormalItemCss
        {
            set { m_normalItemCss = value; }
            get { return m_normalItemCss; }
        }

        /// <summary>
        /// This client side function will be executed whenever the selected item
        /// changes. The arguments passed to this function will be, in order, the
        /// index of the selected item, and the DOM object representing the selected item.
        /// </summary>
        public string ClientSideSelectedFunction
        {
            set { m_clientSideSelectedFunction = value; }
            get { return m_clientSideSelectedFunction; }
        }

        /// <summary>
        /// This client side function will be executed whenever the selected item
        /// is clicked twice. The arguments passed to this function will be, in order, the
        /// index of the selected item, and the DOM object representing the selected item.
        /// </summary>
        public string ClientSideDblClickFunction
        {
            set { m_clientSideDblClickFunction = value; }
            get { return m_clientSideDblClickFunction; }
        }

        #endregion

        #region Member Variables

        protected string m_selectedItemCss = "BrarezaHtmlListControlItemSelected";
        protected List<HtmlListControlItem> m_items = new List<HtmlListControlItem>();
        protected string m_normalItemCss = "BrarezaHtmlListControlItem";
        protected string m_clientSideSelectedFunction = string.Empty;
        protected string m_clientSideDblClickFunction = string.Empty;
			
		#endregion

		/// <summary>
		/// Default ctor.
		/// </summary>
		public HtmlListControl()
		{
			// make sure this element is sizable and resizeable
			Style[ "display" ] = "block";
			Style[ "position" ] = "relative";
		}

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public void AddItem( HtmlListControlItem item )
        {
            // automagically set the ID, ownership and parenting
            item.ID = m_items.Count.ToString();
            m_items.Add( item );
            Controls.Add( item );
        }

        /// <summary>
        /// Gets an item from the list control.
        /// </summary>
        public HtmlListControlItem GetItem( int index )
        {
            return m_items[ index ];
        }

        /// <summary>
        /// Gets the index of a specific item
        /// </summary>
        public int GetItemIndex( HtmlListControlItem item )
        {
            return m_items.IndexOf( item );
        }

		/// <summary>
		/// Emits a client script with the item client IDs, a count and the Update, Selected and
		/// DblClick functions, then renders the panel and its items.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
            // setup our JS array of IDs
            string itemNames = string.Empty;
            // Builds a comma separated list of quoted client IDs, e.g. three items give "'a', 'b',
            // 'c'"; no items give an empty array.
            for( int x = 0; x < m_items.Count; x++ )
            {
                HtmlListControlItem item = m_items[ x ];

                if( x != 0 )
                    itemNames += ", ";
                
                itemNames += string.Format( "'{0}'", item.ClientID );
            }

            // start of script block
            writer.WriteLine( "<script language=\"javascript\" type=\"text/javascript\">" );

            writer.WriteLine( "   var {0}Items = [ {1} ];", ClientID, itemNames );
            // The client loop uses this count, so it must match the array length written above.
            writer.WriteLine( "   var {0}Count = {1};", ClientID, m_items.Count );
            writer.WriteLine( "   " );

            // a function to update the UI based on the selected item

			writer.WriteLine( 
				"\t\t\t\tfunction {0}Update( selectedIndex )\r\n"
				+ "\t\t\t\t{{\r\n"
				+ "\t\t\t\t\t// go through each item and deselect except the selected \r\n"
				+ "\t\t\t\t\tfor( var x = 0; x < {0}Count; x++ )\r\n"
				+ "\t\t\t\t\t{{\r\n"
				+ "\t\t\t\t\t\tvar element = document.getElementById( {0}Items[ x ] );\r\n"
				+ "\t\t\t\t\t\tif( x == selectedIndex )\r\n"
				+ "\t\t\t\t\t\t\telement.className = '{1}';\r\n"
				+ "\t\t\t\t\t\telse\r\n"
				+ "\t\t\t\t\t\t\telement.className = '{2}';\t\t\t\t\t\t\t\r\n"
				+ "\t\t\t\t\t}}\r\n"
				+ "\t\t\t\t}}", ClientID
				, m_selectedItemCss
				, m_normalItemCss );

            // output the client side selected change function
            string clientSideSelectedFunction = string.Empty;
            // With no callback set the generated function body only updates the selection.
            if( string.Empty != m_clientSideSelectedFunction )
                clientSideSelectedFunction = string.Format( "{0}( selectedIndex, obj )", m_clientSideSelectedFunction );

			writer.WriteLine( 
				"\r\n"
				+ "\t\t\t\tfunction {0}Selected( selectedIndex, obj )\r\n"
				+ "\t\t\t\t{{\r\n"
				+ "\t\t\t\t\t// update the selection\r\n"
				+ "\t\t\t\t\t{0}Update( selectedIndex );\r\n"
				+ "\t\t\t\t\t{1}\r\n"
				+ "\t\t\t\t}}", 
				ClientID, 
				clientSideSelectedFunction );

            // output the client side dbl-click function
            string clientSideDblClickFunction = string.Empty;
            // The double-click callback is optional in the same way; the selection is updated
            // first either way.
            if( string.Empty != m_clientSideDblClickFunction )
                clientSideDblClickFunction = string.Format( "{0}( selectedIndex, obj )", m_clientSideDblClickFunction );

			writer.WriteLine( 
				"\r\n"
				+ "\t\t\t\tfunction {0}DblClick( selectedIndex, obj )\r\n"
				+ "\t\t\t\t{{\r\n"
				+ "\t\t\t\t\t// update the selection\r\n"
				+ "\t\t\t\t\t{0}Update( selectedIndex );\r\n"
				+ "\t\t\t\t\t{1}\r\n"
				+ "\t\t\t\t}}", 
				ClientID,
				clientSideDblClickFunction );

            // close the script block
			writer.WriteLine("</script>");

            // allow the default renderer to render the panel part
            base.Render (writer);
		}
	}
}
