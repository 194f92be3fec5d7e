/*
 * Collects menu items built from plain strings into one collection. MenuItems and every
 * IMenuProvider.GetMenu overload hand back that same collection, whatever ids are asked for.
 */
using System.Collections.Generic;
using Brareza.Reporting.DataSource;
using System.Data.SqlClient;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.ContextManagement;
using Brareza.NS.ResourceManagement;
using Brareza.WebControls;
using Brareza.Diagnostics;
using System.Data.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Xml;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.Controls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    #region BaseGridMenuProvider
    public class BaseGridMenuProvider : IMenuProvider
    {
        MenuItemControlCollection items;

        public MenuItemControlCollection MenuItems
        {
            get { return items; }
        }

        public BaseGridMenuProvider()
        {
            items = new MenuItemControlCollection();
        }

        /// <summary>
        /// Every item gets the fixed look DefaultItemLook and stores iD as its value; nothing stops
        /// two items from sharing an id.
        /// </summary>
        public void AddMenuItem( string iD, string text, string leftIconUrl, string hoverLeftIconUrl, string clientSideCommand )
        {
            MenuItemControl menu = new MenuItemControl();
            menu.LookID = "DefaultItemLook";
            menu.Value = iD;
            menu.Text = text;
            menu.LeftIconUrl = leftIconUrl;
            menu.LeftIconHoverUrl = hoverLeftIconUrl;
            menu.ClientSideOnClick = clientSideCommand;

            items.Add( menu );
        }

        #region IMenuProvider Members

        /// <summary>
        /// The id is ignored and the live collection is returned, so items added later also appear
        /// to anyone holding an earlier result.
        /// </summary>
        MenuItemControlCollection IMenuProvider.GetMenu( string id )
        {
            return items;
        }

        MenuItemControlCollection IMenuProvider.GetMenu()
        {
            //Sends back all items in the collection
            return items;
        }

        /// <summary>
        /// The ids list is never consulted; a caller filtering by id still gets every item.
        /// </summary>
        MenuItemControlCollection IMenuProvider.GetMenu( List<string> ids )
        {
            //Sends back all items in the collection
            return items;
        }
        #endregion
    }
    #endregion
}
