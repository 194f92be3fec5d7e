/*
 * Implements a toolbar button tied to a grid view. It adds a context menu child control during
 * OnInit. During OnLoad it points its client script at a function named after the grid's id, or
 * hides itself when no grid view was set. BaseViewCtrl must therefore be assigned before the load
 * phase.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Brareza.NS.UI.Controls
{
	[
	DefaultProperty("ImageUrl"),
	ToolboxData("<{0}:GridToolBarButton runat=server></{0}:GridToolBarButton>")
	]
	[Obsolete("6.0 reporting will be removed at some future point.")]
	public class GridToolBarButton : ToolBarButton
	{
		private ContextMenuCtrl m_contextMenuCtrl = null;

		private Brareza.NS.UI.Controls.ViewControls.GridViewCtrl m_gridViewCtrl = null;
		public Brareza.NS.UI.Controls.ViewControls.BaseViewCtrl BaseViewCtrl
		{
			set
			{
				// The 'as' cast turns any other BaseViewCtrl type into null, which later hides the
				// button.
				m_gridViewCtrl = value as Brareza.NS.UI.Controls.ViewControls.GridViewCtrl;
			}
		}

	 
		#region initialize/load controls

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			m_contextMenuCtrl = new ContextMenuCtrl();
			Controls.Add(m_contextMenuCtrl);
		}

		#endregion

		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			RegisterGridToolBarButtonClientScript();

		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
		}

		protected override object SaveViewState()   
		{
			return base.SaveViewState();
		} 


		#region Javascript methods

		protected void RegisterGridToolBarButtonClientScript()
		{
			if( m_gridViewCtrl != null )
			{
				// The function name is prefixed with the grid id, so id "g1" calls
				// g1_FlexGridCtrl_MouseUp. The trailing 'return false' stops the default click
				// action.
				ClientScript = "javascript:" + m_gridViewCtrl.Grid.flexGrid.gridId + "_FlexGridCtrl_MouseUp( 2, 1, -1, -1 ); return false;";
			}
			else
			{
				Visible = false;
			}
		}

		#endregion
	}
}
