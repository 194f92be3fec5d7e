using System;
using System.Resources;
using System.Web.UI;
using System.Drawing.Design;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.NS.UI.Security;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Represents the tree control ( a.k.a. Navigation Tree ) on the left side of the console page
    /// </summary>
    [ToolboxData( "<{0}:TreeNavigationCtrl runat=server></{0}:TreeNavigationCtrl>" )]
    public class TreeNavigationCtrl : WebControl
    {
        #region Methods

        #region Page_Load event handler
        /// <summary>
        /// Occurs when a page is loaded by HTTP, this is where the messaging control
        /// used to talk to the tree is added.
        /// </summary>
        /// <param name="e">The EventArgs that contains the event data</param>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // The messaging control is added during load so it is part of the page before
                // rendering. A failure is logged and the page continues without it.
                MessagingCtrl messagingCtrl = new MessagingCtrl();
                Controls.Add( messagingCtrl );
            }
            catch( Exception ex )
            {
                Brareza.NS.Logging.EventLog.ReportError( "Error constructing messaging control: " + ex.ToString(), this.GetType().FullName );
            }

            base.OnLoad( e );
        }
        #endregion

        /// <summary>
        /// Occurs just before a page is rendered, this is the place where controls should paste
        /// the scripts needed to make them work
        /// </summary>
        /// <param name="e">The EventArgs that contains the event data</param>
        protected override void OnPreRender( EventArgs e )
        {
            // GetCurrentMethod here reports TreeNavigationCtrl, so the script key is the same for
            // this class and any subclass.
            MethodBase method = MethodInfo.GetCurrentMethod();
            Type reflectedType = method.ReflectedType;

            BrarezaResourceManager resourceManager = ( BrarezaResourceManager ) BrarezaResourceManager.GetResourceManager();

            // Nothing is registered when no command was queued during this request.
            if( ( ( m_clientScriptBlock != null ) && ( m_clientScriptBlock.Length > 0 ) ) )
            {
                string scriptId = reflectedType.FullName + "_StartupScript";
                // Only one startup block is registered per page under this key. A second tree
                // control on the same page has its block skipped. Commands from one control are
                // emitted in the order they were queued.
                if( !Page.ClientScript.IsStartupScriptRegistered( typeof( TreeNavigationCtrl ), scriptId ) )
                {
                    Page.ClientScript.RegisterStartupScript( typeof( TreeNavigationCtrl ), scriptId, m_clientScriptBlock.ToString() );
                }
            }

            // Call the base
            base.OnPreRender( e );
        }
        #endregion

        #region Properties
        #region ClientScriptBlock
        /// <summary>
        /// Represents the collection of script tags to be dumped into the page
        /// </summary>
        private StringBuilder ClientScriptBlock
        {
            // The builder is created lazily, so a null field means no command has been queued.
            get
            {
                // If this the first parameter, lets create a new blob
                if( m_clientScriptBlock == null )
                {
                    m_clientScriptBlock = new StringBuilder();
                }

                return ( m_clientScriptBlock );
            }
        }
        #endregion
        #endregion

        #region Updating UI

        /// <summary>
        /// Triggers a refresh of the current item's node. Does not cause any expanding or collapsing
        /// of the node and does not force a new selection.
        /// </summary>
        public void RefreshItemNode()
        {
            RefreshItemNode( false );
        }

        /// <summary>
        /// Triggers a refresh of the current item's node. Does not cause any expanding or collapsing
        /// of the node and does not force a new selection.
        /// </summary>
        /// <param name="ensureChildren">Ensures that the children of the item node have loaded. 
        /// If the item node is in a collapsed state, nodes will not be loaded until the node is expanded.
        /// If set to true, the node will be temporarily expanded in order to load its' items, after which
        /// it will be collapsed if it originally started out that way.
        /// </param>
        public void RefreshItemNode( bool ensureChildren )
        {
            // Guid.Empty is sent as an empty string in the message, with no item guid.
            RefreshItemNode( Guid.Empty, false, ensureChildren );
        }

        /// <summary>
        /// Triggers a refresh of an item's node and expands to the item.
        /// </summary>
        /// <param name="itemGuid">The guid of the item to refresh</param>
        /// <param name="selectNode">true to select the node after the refresh is complete</param>
        public void RefreshItemNode( Guid itemGuid, bool selectNode )
        {
            RefreshItemNode( itemGuid, selectNode, false );
        }

        /// <summary>
        /// Triggers a refresh of an item's node
        /// </summary>
        /// <param name="itemGuid">The guid of the item to refresh</param>
        /// <param name="selectNode">true to select the node after the refresh is complete</param>
        /// <param name="ensureChildren">Ensures that the children of the item node have loaded. 
        /// If the item node is in a collapsed state, nodes will not be loaded until the node is expanded.
        /// If set to true, the node will be temporarily expanded in order to load its' items, after which
        /// it will be collapsed if it originally started out that way.
        /// </param>
        public void RefreshItemNode( Guid itemGuid, bool selectNode, bool ensureChildren )
        {
            // Defaults to simulating a left-click.
            RefreshItemNode( itemGuid, selectNode, ensureChildren, true );
        }

        /// <summary>
        /// Triggers a refresh of an item's node
        /// </summary>
        /// <param name="itemGuid">The guid of the item to refresh</param>
        /// <param name="selectNode">true to select the node after the refresh is complete</param>
        /// <param name="ensureChildren">Ensures that the children of the item node have loaded. 
        /// If the item node is in a collapsed state, nodes will not be loaded until the node is expanded.
        /// If set to true, the node will be temporarily expanded in order to load its' items, after which
        /// it will be collapsed if it originally started out that way.
        /// </param>
        /// <param name="simulateLeftClick">true to simulate a left-click on the node in order to force
        /// a selection and focus of the item, false to not simulate the left-click. There are some cases
        /// when this would not be desired. For instance, if the item was expanded beyond the view of 
        /// the page and a left-click was simulated, the page would scroll. This is, however, the most
        /// effective way we have found for selecting nodes.</param>
        public void RefreshItemNode( Guid itemGuid, bool selectNode, bool ensureChildren, bool simulateLeftClick )
        {
            // Defaults to refreshing the whole tree when the item is not found.
            RefreshItemNode( itemGuid, selectNode, ensureChildren, simulateLeftClick, true );
        }

        /// <summary>
        /// Triggers a refresh of an item's node
        /// </summary>
        /// <param name="itemGuid">The guid of the item to refresh</param>
        /// <param name="selectNode">true to select the node after the refresh is complete</param>
        /// <param name="ensureChildren">Ensures that the children of the item node have loaded. 
        /// If the item node is in a collapsed state, nodes will not be loaded until the node is expanded.
        /// If set to true, the node will be temporarily expanded in order to load its' items, after which
        /// it will be collapsed if it originally started out that way.
        /// </param>
        /// <param name="simulateLeftClick">true to simulate a left-click on the node in order to force
        /// a selection and focus of the item, false to not simulate the left-click. There are some cases
        /// when this would not be desired. For instance, if the item was expanded beyond the view of 
        /// the page and a left-click was simulated, the page would scroll. This is, however, the most
        /// effective way we have found for selecting nodes.</param>
        /// <param name="refreshIfNotFound">Indicates whether to refresh the entire tree if the item is not found</param>
        public void RefreshItemNode( Guid itemGuid, bool selectNode, bool ensureChildren, bool simulateLeftClick, bool refreshIfNotFound )
        {
            // Arguments go comma-separated in a fixed order: guid, select, ensureChildren,
            // simulateLeftClick, refreshIfNotFound. Example: RefreshItemNode(g, true, false, true,
            // true) sends "g,true,false,true,true".
            ClientScriptBlock.AppendFormat( m_script, "refreshnode",
                String.Format( "{0},{1},{2},{3},{4}",
                itemGuid == Guid.Empty ? "" : itemGuid.ToString(),
                selectNode ? "true" : "false",
                ensureChildren ? "true" : "false",
                simulateLeftClick ? "true" : "false",
                refreshIfNotFound ? "true" : "false"
                ) );
        }

        /// <summary>
        /// Selects an item and navigates to it in the navigation tree
        /// </summary>
        /// <param name="itemGuid">The guid of the item to select</param>
        public void SelectItemNode( Guid itemGuid )
        {
            // The guid is formatted by AppendFormat in its default hyphenated form.
            ClientScriptBlock.AppendFormat( m_script, "selectnode", itemGuid );
        }

        /// <summary>
        /// Deletes an item node, but selects its' parent in the process. If the item is not visible
        /// or is an unknown guid, no action is performed on the navigation tree.
        /// </summary>
        /// <param name="itemGuid">The guid to delete</param>
        public void DeleteItemNode( Guid itemGuid )
        {
            DeleteItemNode( itemGuid, true );
        }

        /// <summary>
        /// Deletes an item node. If the item is not visible or is an unknown guid, no
        /// action is performed on the navigation tree.
        /// </summary>
        /// <param name="itemGuid">The guid to delete</param>
        /// <param name="selectDeletedNodesParent">true to force a selection of the deleted node's parent in the
        /// source tree, false to leave the tree as it exists without changing the selection. Defaults to true.</param>
        public void DeleteItemNode( Guid itemGuid, bool selectDeletedNodesParent )
        {
            // Boolean.ToString gives "True" or "False", so it is lower-cased to match the
            // "true"/"false" used by the other commands.
            ClientScriptBlock.AppendFormat( m_script, "deletenode",
                String.Format( "{0},{1}", itemGuid.ToString(),
                selectDeletedNodesParent.ToString().ToLower() ) );
        }

        /// <summary>
        /// Triggers a refresh of the entire navigation tree, while maintaining
        /// the previous selection and expanded views (if possible)
        /// </summary>
        public void RefreshTree()
        {
            // The whole-tree refresh carries an empty argument.
            ClientScriptBlock.AppendFormat( m_script, "refreshtree", "" );
        }

        #region Private Data
        private StringBuilder m_clientScriptBlock = null;
        /// <summary>
        /// Command and argument are placed inside single-quoted script strings. Only guids,
        /// booleans and commas are ever inserted here.
        /// </summary>
        private const string m_script = "<script language='javascript'>MessagingCtrl_SendMessage( '{0}', '{1}' );</script>";
        #endregion

        #endregion
    }
}
