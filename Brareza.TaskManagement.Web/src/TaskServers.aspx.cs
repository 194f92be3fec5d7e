/*
 * Hosts the task servers grid in a placeholder. OnLoad forces CreateChildControls to run, which
 * names the grid, adds it and sets its height to 197 pixels.
 */
using System;
using System.Web.UI.WebControls;
using Brareza.TaskManagement.UI.PortalControls;

namespace Brareza.TaskManagement.Web
{
	[System.Runtime.InteropServices.Guid("327c6d26-e64d-4e38-a92d-815dfaf76350")]
	public class TaskServers : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage
	{
		protected override bool AutoReloadOnSessionTimeout 
		{
			get{return true;}
		}
		
		protected PlaceHolder m_placeGrid;

		/// <summary>
		/// Created when the page is constructed, so it exists before CreateChildControls adds it.
		/// </summary>
		protected TaskServersGrid m_Grid = new TaskServersGrid();

		public TaskServers()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			this.EnsureChildControls();
		}

		/// <summary>
		/// Does not call base.CreateChildControls. It relies on m_placeGrid being bound from the
		/// markup.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.m_Grid.ID = "taskServersGrid";
			m_placeGrid.Controls.Add(this.m_Grid);
			m_Grid.Grid.Height = System.Web.UI.WebControls.Unit.Pixel(197);
		}
	}
}
