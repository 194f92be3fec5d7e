/*
 * Wraps a ComponentArt TreeView in a web control. The constructor applies default styling,
 * CreateChildControls adds the tree to whichever collection AddTreeCollection returns, and Render
 * writes only the children, so the wrapper emits no tag of its own. A Load handler attached in
 * OnInit calls EnsureChildControls so the tree is in the control hierarchy before later page
 * stages.
 */
using System;
using System.Web.UI;

using ComponentArt.Web.UI;
using Brareza.DotNetLib.UI.Web;

namespace Brareza.TaskManagement.UI.Controls
{
	public class BrarezaBaseTreeView : System.Web.UI.WebControls.WebControl, INamingContainer
	{
		protected TreeView m_innerTree = new TreeView();

		public TreeView InnerTree
		{
			get
			{
				return m_innerTree;
			}
			set
			{
				m_innerTree = value;
			}
		}

        /// <summary>
        /// Subclasses override this to place the tree inside another container, as
        /// BrarezaCallbackItemTree does with its tree panel.
        /// </summary>
        protected virtual ControlCollection AddTreeCollection
        {
            get
            {
                return this.Controls;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            m_innerTree.ID = "m_innerTree";
            AddTreeCollection.Add(m_innerTree);
        }
        
        protected override void OnInit(EventArgs e)
        {
			base.OnInit(e);
			Load += new EventHandler(BrarezaBaseTreeView_Load);
        }

		public BrarezaBaseTreeView()
		{
			// InitializeTreeStyle is virtual and runs from this constructor, so an override
			// executes before the derived class's constructor body.
			InitializeTreeStyle();
		}

		protected virtual void InitializeTreeStyle()
		{
			m_innerTree.NodeCssClass = "TreeNode";

 			m_innerTree.ParentNodeImageUrl = "/Brareza/Console/images/folder.gif";
 			m_innerTree.LeafNodeImageUrl = "/Brareza/Console/images/folder.gif";
 			m_innerTree.CollapseImageUrl = "/Brareza/Console/images/exp.gif";
 			m_innerTree.ExpandImageUrl = "/Brareza/Console/images/col.gif";
			m_innerTree.SelectedNodeCssClass = "SelectedTreeNode";
			m_innerTree.CssClass = "TreeView";
			m_innerTree.CollapseNodeOnSelect=false;
			m_innerTree.ExpandNodeOnSelect=false;
			m_innerTree.Style["display"] = "block";
			m_innerTree.Style["width"] = "100%";
			m_innerTree.Style["height"] = "100%";
			// The "#"-prefixed entries hold expression() values, which only Internet Explorer
			// versions with CSS expressions evaluate; they size the tree to its parent element's
			// client area.
			m_innerTree.Style["#width"] = "expression(eval(this.parentElement.clientWidth))";
			m_innerTree.Style["#height"] = "expression(eval(this.parentElement.clientHeight))";
 		}
		
        protected override void Render(HtmlTextWriter output)
        {
			// No outer element is written, so Width, Height and CSS set on the wrapper itself do
			// not appear in the output.
			RenderChildren(output);
		}

		private void BrarezaBaseTreeView_Load(object sender, EventArgs e)
		{
			EnsureChildControls();
		}
	}
}
