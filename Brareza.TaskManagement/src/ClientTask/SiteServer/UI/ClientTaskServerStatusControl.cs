/*
 * Web control that shows one task server as a summary panel placed above a
 * TaskServiceComputerGridControl. The constructor builds both children from the same computer
 * GUID. CreateChildControls adds them to the control tree with fixed IDs, and Render writes them
 * one after the other without any tag of this control's own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.WebControls;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.NS;


using Brareza.TaskManagement.Common;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.ClientTask.SiteServer;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.ClientTask.SiteServer.UI
{
	[Guid("97d966fc-5441-4d7e-9dee-13d3834f6c42")]
	public class ClientTaskServerStatusControl : WebControl, INamingContainer	
	{	
		#region protected-members

		protected ClientTaskServerSummaryControl m_summary;
		protected TaskServiceComputerGridControl m_grid;
		protected Guid m_taskServerComputerGuid;

		#endregion protected-members

		#region public-members

		public ClientTaskServerSummaryControl SummaryControl
		{
			get	{ EnsureChildControls();
				return m_summary; }
		}

		/// <summary>
		/// EnsureChildControls runs first so the grid is already in the control tree;
		/// TaskServiceComputerGrid below returns the same object without that step.
		/// </summary>
		public virtual BrarezaGridControl Grid
		{
			get { EnsureChildControls();
					return m_grid.Grid; }
		}

		public TaskServiceComputerGridControl TaskServiceComputerGrid
		{
			get
			{
				return m_grid;
			}
		}
		#endregion public-members

		#region ctor
		public ClientTaskServerStatusControl( Guid taskServerComputerGuid )	
		{	
			m_taskServerComputerGuid = taskServerComputerGuid;
			m_summary = new ClientTaskServerSummaryControl( m_taskServerComputerGuid );
			m_grid = new TaskServiceComputerGridControl( m_taskServerComputerGuid );
		}
		#endregion ctor

		#region overriden functions

		protected override void CreateChildControls()
		{
			m_summary.ID = "m_summary";
			Controls.Add( m_summary );
			m_grid.ID= "m_grid";
			Controls.Add(m_grid );
			// This padding becomes part of the summary's own style, which
			// BaseCallbackControl.Render writes into the wrapping div on a full page render.
			m_summary.Style["padding-left"] = "6px";
			m_summary.Style["padding-right"] = "6px";
			m_summary.Style["padding-top"] = "2px";
			m_summary.Style["padding-bottom"] = "2px";					
		}

		/// <summary>
		/// Only the children are written, so no outer span and no attributes of this control reach
		/// the page.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			RenderChildren(writer);
		}

		#endregion overriden functions
	}
}
