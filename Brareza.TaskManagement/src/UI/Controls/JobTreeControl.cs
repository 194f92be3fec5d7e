/*
 * A job-editing panel that shows a job's node tree on the left of a splitter and its
 * input-parameter panel on the right. The job root is held in m_sessionItem, so it carries over
 * between requests. Child controls are built lazily through EnsureChildControls. Hidden inputs
 * carry the selected node guid, delete requests and edit-window results from client script back to
 * the server. On PreRender the parameter map is refreshed, the parameter panel updated and the
 * tree rebuilt; Render then writes a client JobDocument script wired to those inputs' client IDs.
 * ModalDialogCloser only registers a startup script that passes ReturnValue to a client close
 * function.
 */
using System;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.DotNetLib.UI.Web;
using Brareza.DotNetLib.Xml;
using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.UI;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;
using Brareza.TaskManagement.Common.Jobs.Exceptions;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.WebControls;
using ComponentArt.Web.UI;

namespace Brareza.TaskManagement.UI.Controls
{
	[Guid("5381d2af-fa1c-4dd5-8123-8dc2f4fc5aa8")]
	public class JobTreeControl : Panel, INamingContainer
	{
		/// <summary>
		/// Static, so every instance shares it; it supplies the delete-error message and the page
		/// script template.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof(JobTreeControl) );
		protected BrarezaBaseTreeView m_jobTree = new BrarezaBaseTreeView();
		protected string m_clientSideOnNodeDoubleClick;
		protected string m_clientSideOnNodeClick;
        /// <summary>
        /// Its postback, raised by client script after an edit window closes, is handled by
        /// OnModifyCondition.
        /// </summary>
        protected HiddenInputCtrl m_taskEditInput = new HiddenInputCtrl();
        protected SimpleVerticalSplitter m_layout = new SimpleVerticalSplitter();
        /// <summary>
        /// Holds the BaseJobRoot; its SessionGuid also forms the session key for dialog return
        /// values.
        /// </summary>
        protected ClientServerSessionItem m_sessionItem = new ClientServerSessionItem();
		/// <summary>
		/// Holds the selected node's guid as text; an empty string means nothing is selected.
		/// </summary>
		protected HiddenInputCtrl m_inputSelectedNode = new HiddenInputCtrl();
		protected HiddenInputCtrl m_inputDeleteNode = new HiddenInputCtrl();
        protected InitializedViewControl m_initialized = new InitializedViewControl();
        /// <summary>
        /// Only created in CreateTreeTable, so it is null until child controls exist.
        /// </summary>
        protected InputParameterPanelCollection m_inputParamPanel;
		protected bool m_filterInternalParameters;
        /// <summary>
        /// Raised from ProcessDialogReturn when the newly selected node is an if-then-else node.
        /// </summary>
        protected event EventHandler m_onConditionAdded;
        public event EventHandler OnConditionAdded
        {
            add
            {
                m_onConditionAdded += value;
            }

            remove
            {
                m_onConditionAdded -= value;
            }
        }

        public JobTreeControl( bool filterInternalParameters )
		{
			m_filterInternalParameters = filterInternalParameters;

			m_clientSideOnNodeClick = "";
			m_clientSideOnNodeDoubleClick = "";

			Style["display"] = "block";
			Style["position"] = "relative";
			Style["overflow"] = "hidden"; 
			Style["height"] = "220px";
			Style["border"] = "solid 1px #696885";
			// Width follows the parent's clientWidth minus 2, which leaves room for the 1px border
			// on each side.
			Style["_width"] = "expression(eval( this.parentElement.clientWidth-2))";
		}

        public BaseJobRoot JobRootNode
        {
            get
            {
                // Ensures m_sessionItem has been added with its ID before its value is read; a
                // value that is not a BaseJobRoot reads as null.
                EnsureChildControls();

                return m_sessionItem.Value as BaseJobRoot;
            }
            set
            {
                EnsureChildControls();

                m_sessionItem.Value = value;
            }
        }
        public string SessionItemName
        {
            get
            {
                EnsureChildControls();

                return m_sessionItem.SessionGuid;
            }
        }
        public void UpdateJobDefaultInputParameters()
        {
            EnsureChildControls();

            // Copies the parameter panel's current map into the job; needs a job root to be set.
            JobRootNode.UpdateInputParameterMap( m_inputParamPanel.InputParameterMap );
        }

        public void AddNodeToJob( IBaseJobNode node )
        {
            EnsureChildControls();

            // With a selection the node is added relative to the selected node; otherwise it is
            // appended at the root.
            if ( SelectedNodeGuid.IsNotEmpty() )
            {
                JobRootNode.AddNodeToJob( node, SelectedNodeGuid );
            }
            else
            {
                JobRootNode.AddNode( node );
            }

            SetDirtyFlag();
        }
        
        /// <summary>
        /// A null return value is ignored. A supplied root replaces the job, and a non-empty guid
        /// moves the selection. OnConditionAdded fires only when it has subscribers and the
        /// selected node is an IBaseIfThenElseJobNode. Each change marks the page dirty.
        /// </summary>
        public void ProcessDialogReturn( AddJobScriptActionReturnValue dialogReturnValue )
		{
			if ( dialogReturnValue != null )
			{
                if (dialogReturnValue.JobRootNode != null)
                {
                    JobRootNode = dialogReturnValue.JobRootNode;

                    SetDirtyFlag();
                }

                if ( Guid.Empty != dialogReturnValue.SelectedNodeGuid.Guid )
                {
                    SelectedNodeGuid = dialogReturnValue.SelectedNodeGuid;

                    if (m_onConditionAdded != null && JobRootNode.FindNode(dialogReturnValue.SelectedNodeGuid) is IBaseIfThenElseJobNode)
                    {
                        m_onConditionAdded(this, null);
                    }

                    SetDirtyFlag();
                }
			}
		}
        
        private string ReturnValueSessionName
        {
            get 
            {
                // For a SessionGuid "abc" the key is "abc.returnValue"; OnModifyCondition reads
                // and removes it.
                return SessionItemName + ".returnValue"; 
            }
        }

        /// <summary>
        /// post back on the delete node input
        /// </summary>
        private void m_inputDeleteNode_PostBack(object sender, EventArgs e)
        {
            try
            {
                // A null or empty value means no delete was requested, so nothing happens.
                if ( m_inputDeleteNode.Value != null &&
                    m_inputDeleteNode.Value.Length != 0 )
                {
                    JobNodeGuid nodeGuid = new JobNodeGuid(m_inputDeleteNode.Value);

                    JobRootNode.DeleteNode(nodeGuid);

                    SetDirtyFlag();
                }
            }
            catch ( JobNodeReferenceException )
            {
                AddStatusPanelMessage(Page.Controls, _rm.GetString("deleteNodeReferenced"), StatusType.Error);
            }
                        
            catch (Exception ex)
            {
                EventLog.ReportWarning(SellarixLog.ExceptionMessage("Error processing delete post-back",ex));
            }
        }

        public string ClientSideOnDeleteFunction
        {
            get
            {
                EnsureChildControls();
                // For a ClientID of "jobs" this yields "jobsDeleteNode".
                return string.Format ( "{0}DeleteNode", ClientID );
            }
        }

        public string ClientSideOnEditFunction
        {
            get
            {
                EnsureChildControls();
                // Like the move and drag-drop names below, this names a method on the per-control
                // client document variable.
                return string.Format( "{0}.onEditSelectedNode", ClientSideJobDocumentVar );
            }
        }

        public string ClientSideOnMoveUpFunction
        {
            get
            {
                EnsureChildControls();
                return string.Format( "{0}.onMoveSelectedNodeUp", ClientSideJobDocumentVar );
            }
        }
        public string ClientSideOnMoveDownFunction
        {
            get
            {
                EnsureChildControls();
                return string.Format("{0}.onMoveSelectedNodeDown", ClientSideJobDocumentVar);
            }
        }
        public string ClientSideDragDropFunction
        {
            get
            {
                EnsureChildControls();
                return string.Format( "{0}.onDragDropNode", ClientSideJobDocumentVar );
            }
        }

        /// <summary>
        /// Global function name given to the tree's ClientSideOnNodeMove in CreateTreeTable.
        /// </summary>
        protected string ClientSideIntermediateDragDropFunctionName
        {
            get
            {
                return string.Format( "onDragDrop_{0}", ClientID );
            }
        }
        
        protected string ClientSideIntermediateDragDropFunction
        {
            get
            {
                // Doubled braces are literal braces in string.Format; the wrapper forwards (node,
                // parent) to the document's onDragDropNode.
                return string.Format( "function {0}( node, parent ) {{ {1}( node, parent ); }}", ClientSideIntermediateDragDropFunctionName, ClientSideDragDropFunction );
            }
        }

        protected string ClientSideJobDocumentVar
        {
            get
            {
                // Prefixing the ClientID gives each control instance its own client document
                // variable, e.g. "g_jobs".
                return  string.Format( "g_{0}", ClientID );
            }
        }

        public JobNodeGuid SelectedNodeGuid
        {
            get
            {
                EnsureChildControls();

                JobNodeGuid returnMe = JobNodeGuid.EmptyNode;

                // An empty input yields JobNodeGuid.EmptyNode instead of parsing.
                if ( m_inputSelectedNode.Value.Length > 0 )
                {
                    returnMe = new JobNodeGuid( m_inputSelectedNode.Value );
                }

                return returnMe;
            }
            set
            {
                EnsureChildControls();

                m_inputSelectedNode.Value = value.ToString();
            }
        }

        public string SelectedNodeInputID
        {
            get
            {
                EnsureChildControls();

                return m_inputSelectedNode.ClientID;
            }
        }

        public BrarezaBaseTreeView JobTree
        {
            get
            {
                return m_jobTree;
            }
        }

        public IBaseJobNode SelectedNode
        {
            get
            {
                IBaseJobNode node = null;

                JobNodeGuid nodeGuid = SelectedNodeGuid;
                // Returns null without a lookup when no node is selected.
                if ( Guid.Empty != nodeGuid.Guid )
                {
                    node = JobRootNode.FindNode( nodeGuid );
                }

                return node;
            }
        }
        public string ClientSideOnNodeClick
        {
            get 
            {
                return m_clientSideOnNodeClick;
            }
            set 
            {
                m_clientSideOnNodeClick = value;
            }
        }
        public string ClientSideOnNodeDoubleClick
        {
            get
            {
                return m_clientSideOnNodeDoubleClick;
            }
            set
            {
                m_clientSideOnNodeDoubleClick = value;
            }
        }

        protected void SetDirtyFlag()
        {
            // Only direct children of the form are checked, so a PageDirtyControl nested deeper is
            // not flagged; Page.Form must exist.
            foreach ( Control ctrl in Page.Form.Controls )
            {
                if ( ctrl is PageDirtyControl )
                {
                    ( ( PageDirtyControl ) ctrl ).Dirty = true;
                }
            }
        }

        protected void RenderJavascript( HtmlTextWriter writer )
        {
            // Defaults double-click to opening the edit window when enabled and no handler was
            // set; the property keeps this value afterwards.
            if ( "" == ClientSideOnNodeDoubleClick && Enabled )
            {
                ClientSideOnNodeDoubleClick = string.Format( "{0}.launchEditWindow", ClientSideJobDocumentVar );
            }

            PostBackOptions options = new PostBackOptions( m_taskEditInput );

            // The template's placeholders are filled by position, {0} to {13}, so this argument
            // order must match the template.
            writer.Write(_rm.GetString("pagescript_nonlocalized"),
                            ClientSideJobDocumentVar,
                            ClientID,
                            m_jobTree.InnerTree.ClientID,
                            m_sessionItem.SessionGuid,
                            m_inputSelectedNode.ClientID,
                            ClientSideOnNodeClick, 
                            m_inputParamPanel.ClientSideNodeClick,
                            ClientSideOnNodeDoubleClick,
                            JavascriptHelper.EscapeScriptString( Page.ClientScript.GetPostBackEventReference( m_taskEditInput, string.Empty ) ),
                            m_taskEditInput.ClientID,
                            m_inputParamPanel.ClientID,
                            m_inputDeleteNode.ClientID,
                            Page.ClientScript.GetPostBackEventReference( m_inputDeleteNode, string.Empty ),
                            CsrfToken.FullToken );

            writer.WriteLine( "<script language='javascript'>" );
            writer.WriteLine( "{0}", ClientSideIntermediateDragDropFunction );
            writer.WriteLine( "JobDocument.prototype.editJobNodeWinClose = function(result)" );
            writer.WriteLine( "{" );
            // A non-null result that does not contain 'canceled' marks the page dirty on the
            // client and posts back through m_taskEditInput, which reaches OnModifyCondition.
            writer.WriteLine( "if(result != null)" );
            writer.WriteLine( "{" );
            writer.WriteLine( "if(result.indexOf('canceled') == -1)" );
            writer.WriteLine( "{" );
            writer.WriteLine( "m_basePageDirtyCtrl.setDirty();" );
            // The postback reference is escaped because it is embedded in a single-quoted string
            // passed to eval.
            writer.WriteLine( "eval( '{0}' );" , JavascriptHelper.EscapeScriptString ( Page.ClientScript.GetPostBackEventReference( m_taskEditInput, string.Empty ) ));
            writer.WriteLine( "}" );
            writer.WriteLine( "}" );
            writer.WriteLine( "}" );
            writer.WriteLine( "</script>" );
        }

		protected void CreateTreeTable()
        {
			// Built here, not in the field initialiser, because it needs
			// m_filterInternalParameters from the constructor.
			m_inputParamPanel = new InputParameterPanelCollection( m_filterInternalParameters );

			m_jobTree.ID = "m_jobTree";
            m_inputParamPanel.ID = "m_inputParamPanel";
			m_inputParamPanel.Enabled = Enabled;

            m_layout.ID = "m_layout";
            Controls.Add( m_layout );

            // The left section, which holds the tree, starts 300 wide.
            m_layout.SplitterPosition = 300;

            Panel border1 = new Panel();
            border1.ID = "border1";
            border1.Style["display"] = "block";
            border1.Style["position"] = "absolute";
            border1.Style["overflow"] = "hidden";
            border1.Style["left"] = "0px";
            border1.Style["top"] = "0px";
            border1.Style["right"] = "0px";
            border1.Style["bottom"] = "0px";
            border1.Style["border-right"] = "solid 1px #696885";
            // Each border panel has a single 1px side border, so its width expression subtracts 1
            // from the parent's clientWidth.
            border1.Style["#width"] = "expression(eval( this.parentElement.clientWidth-1))";
            border1.Style["#height"] = "expression(eval( this.parentElement.clientHeight))";

            Panel border2 = new Panel();
            border2.ID = "border2";
            border2.Style["display"] = "block";
            border2.Style["position"] = "absolute";
            border2.Style["overflow-x"] = "hidden";
            // Only the parameter side scrolls, and only vertically.
            border2.Style["overflow-y"] = "auto";
            border2.Style["left"] = "0px";
            border2.Style["top"] = "0px";
            border2.Style["right"] = "0px";
            border2.Style["bottom"] = "0px";
            border2.Style["border-left"] = "solid 1px #696885";
            border2.Style["#width"] = "expression(eval( this.parentElement.clientWidth-1))";
            border2.Style["#height"] = "expression(eval( this.parentElement.clientHeight))";
            
            m_layout.LeftSection.Controls.Add( border1 );
            m_layout.RightSection.Controls.Add( border2 );

            border1.Controls.Add( m_jobTree );
            border2.Controls.Add( m_inputParamPanel );

			// enable drag and drop and set the callback function for javascript
            m_jobTree.InnerTree.DragAndDropEnabled = true;
            // Node moves in the tree call the intermediate wrapper by name.
            m_jobTree.InnerTree.ClientSideOnNodeMove = ClientSideIntermediateDragDropFunctionName;
        }

        protected override void Render( HtmlTextWriter writer)
		{
			// The script goes out before the child markup.
			RenderJavascript( writer );
			base.Render( writer );
		}

		public void SetupJobInput()
		{
		}

		public void SetJobRootNode( string jobXmlDocument )
		{
            // The cast throws InvalidCastException if the loaded node is not a BaseJobRoot.
            BaseJobRoot tempRoot = ( BaseJobRoot ) BaseJobNode.Load( jobXmlDocument );

            JobRootNode = tempRoot;
		}

		public void SetJobRootNode( XmlTextReader r )
		{
            JobRootNode = ( BaseJobRoot ) BaseJobNode.Load( r );
		}

		/// <summary>
		/// dynamically create controls
		/// </summary>
        protected override void CreateChildControls()
		{
			base.CreateChildControls ();

			// IDs are set before each Add so the client IDs used in the scripts stay the same
			// across postbacks.
			m_initialized.ID = "m_initialized";
            Controls.Add( m_initialized );

            m_sessionItem.ID = "m_sessionItem";
            Controls.Add( m_sessionItem );

			m_inputDeleteNode.ID = "m_inputDeleteNode";
			Controls.Add( m_inputDeleteNode );
			m_inputDeleteNode.ClearBeforeRender = true;
			// Delete requests posted by client script arrive through this handler.
			m_inputDeleteNode.PostBack += new EventHandler( m_inputDeleteNode_PostBack );

			m_inputSelectedNode.ID = "m_inputSelectedNode";
			Controls.Add( m_inputSelectedNode );

			m_taskEditInput.ID = "m_taskEditInput";
			Controls.Add( m_taskEditInput );
			m_taskEditInput.ClearBeforeRender = true;

            // we want to handle selecting a node differently from
            //  selecting the chevron for expanding and collapsing the node
            //  so turn off the automatic behavior of ComponentArt treeview.
            m_jobTree.InnerTree.ExpandNodeOnSelect = false;

            // make this full width by filling the cell.
            m_jobTree.InnerTree.Width = Unit.Percentage( 100 );

			// need to make the height 100% (this goes in the parent ctrl which has real height set in pixels)
			m_jobTree.InnerTree.Height = Unit.Percentage( 100 );

			// Runs after the hidden inputs are added, so the splitter follows them in the control
			// tree.
			CreateTreeTable(); 
			
			m_taskEditInput.PostBack += new EventHandler( OnModifyCondition );
        }
        
        private void OnModifyCondition( object sender, EventArgs e )
        {
            AddJobScriptActionReturnValue dialogReturnValue = Page.Session[ReturnValueSessionName] as AddJobScriptActionReturnValue;

            // Does nothing when no dialog result is stored or the result is marked IsNew.
            if ( dialogReturnValue != null && !dialogReturnValue.IsNew )
            {
                ProcessDialogReturn( dialogReturnValue );

                // don't save this again
                Page.Session.Remove(ReturnValueSessionName);
            }
        }

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
			// Builds the child controls and their PostBack handlers before postback events are
			// raised, which happens after Load.
			EnsureChildControls();
		}

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

            // Refreshes the job's own map first, so the panel and tree are built from current
            // data. This needs a job root to be set.
            JobRootNode.UpdateInputParameterMap();
			// The last argument makes the panel read-only when this control is disabled.
			m_inputParamPanel.UpdateFromJob( JobRootNode, JobRootNode.InputParameterMap, SelectedNodeGuid, !Enabled );
			UpdateJobDisplay ();

			m_inputParamPanel.Enabled = Enabled;
			// These names match the functions in the script below, which forward to the client
			// document.
			m_jobTree.InnerTree.ClientSideOnNodeSelect = string.Format( "{0}_onNodeSelected", ClientID );
            m_jobTree.InnerTree.ClientSideOnNodeMouseDoubleClick = string.Format("{0}_onNodeDoubleClick", ClientID);

			string script = string.Format( @"
            <script language='javascript'>
			   function {1}_onNodeSelected( node )
			   {{ 
					{0}.onNodeSelected( node );
			   }}

               function {1}_onNodeDoubleClick( node )
               {{
                    {0}.onNodeDoubleClick( node ); 
               }}
			</script>" ,
			ClientSideJobDocumentVar,
			ClientID );

			// Keyed by ClientID, so each instance registers its script once, even if PreRender
			// runs again.
			Page.ClientScript.RegisterClientScriptBlock( typeof( string ), ClientID + "_onSelectedFunctions", script );
		}

		
		/// <summary>
		/// Searches depth-first and gives the message only to the first StatusPanelControl found.
		/// Returns false if there is none.
		/// </summary>
		protected virtual bool AddStatusPanelMessage( ControlCollection controls, string message, StatusType type ) 
		 {
			bool foundControl = false;
			
			foreach ( Control ctrl in controls )
			{
				if ( ctrl is StatusPanelControl ) 
				{
					((StatusPanelControl) ctrl).AddMessage( message, type);
					foundControl = true;
					break;
				} 
				else 
				{
					foundControl = AddStatusPanelMessage( ctrl.Controls, message, type );
					if ( foundControl ) 
					{
						break;
					}
				}
			}

			return foundControl;
		 }


		protected void AddNodeToJobTree(  JobDisplayNode node, TreeViewNodeCollection baseTreeLocation, JobNodeGuid currentSelection )
		{
			ComponentArt.Web.UI.TreeViewNode newNode = new ComponentArt.Web.UI.TreeViewNode();
			newNode.Text = node.Text;
			newNode.ImageUrl = node.IconUrl;
			newNode.ToolTip = node.ToolTip;
			// Source or SourceAndDestination allows dragging; Destination or SourceAndDestination
			// allows dropping. So a Source node can be dragged but not dropped onto.
			newNode.DraggingEnabled = (node.Drop == DisplayNodeDragDrop.SourceAndDestination || node.Drop == DisplayNodeDragDrop.Source);
			newNode.DroppingEnabled = (node.Drop == DisplayNodeDragDrop.SourceAndDestination || node.Drop == DisplayNodeDragDrop.Destination);
            // The node's value is its display XML, escaped and marked with an "XML:" prefix.
            newNode.Value = "XML:" + XmlWriterHelper.EscapeXmlText( node.ValueXml );

			baseTreeLocation.Add( newNode );

			// set the selected node
			if ( node.NodeID == currentSelection )
			{
				// Restores the selection that was in effect before the tree was rebuilt.
				m_jobTree.InnerTree.SelectedNode = newNode;
			}

			// walk through array recursively and add nodes into tree
			foreach ( JobDisplayNode subnode in node.SubNodes )
			{
				AddNodeToJobTree( subnode, newNode.Nodes, currentSelection );
			}
		}

		protected void UpdateJobDisplay ()
		{
			JobNodeGuid currentSelection = SelectedNodeGuid;

			// clear the job node tree
			m_jobTree.InnerTree.Nodes.Clear();
			
			// update the tree with nodes from job
			JobDisplayNode dn = new JobDisplayNode();

			// The temporary display root is not shown; its sub-nodes become the top-level tree
			// nodes.
			JobRootNode.AddDisplayNodes( dn );
			foreach ( JobDisplayNode node in dn.SubNodes )
			{
				AddNodeToJobTree( node, m_jobTree.InnerTree.Nodes, currentSelection );
			}

			// Every node starts expanded, since selecting a node does not expand it.
			m_jobTree.InnerTree.ExpandAll();
		}
    }

    /// <summary>
    /// NOTE: OBSOLETED! -> Will be removed in a future release.
    /// </summary>
    [Obsolete("Obsoleted in 7.7. Will be removed in a future release.")]
    public class ModalDialogCloser : WebControl
    {
		public ModalDialogCloser()
		{
		}

		protected string m_returnValue;

		public string ReturnValue
		{
			get 
			{
				return m_returnValue;
			}
			set 
			{
				m_returnValue = value;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// The handler is hooked in OnInit, so it runs at this control's PreRender.
			PreRender += new EventHandler( OnPreRender );
			base.OnInit (e);
		}

		protected void OnPreRender( object sender, EventArgs e )
		{
			// With no ReturnValue set, no close script is registered.
			if ( ReturnValue == null )
			{
				return;
			}

			string script = "<script type=\"text/javascript\">tmCommonCloseDialogWindow( '" + ReturnValue + "' );</script>";

			// Keyed by ClientID, so each instance registers one startup script.
			Page.ClientScript.RegisterStartupScript( typeof( string ), ClientID, script ); 
		}

		/// <summary>
		/// The control writes no markup of its own; only the registered script reaches the page.
		/// </summary>
		protected override void Render( HtmlTextWriter writer ) 
		{

		}
	}
}
