/*
 * A page that shows a GenericTaskStatusGrid inside the m_placeGrid placeholder and asks for a
 * reload when the session times out.
 */
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;

using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;

using Brareza.WebControls;

using System;

namespace Brareza.TaskManagement.Web
{
	[Guid( "364064b6-70b7-4b53-9543-5957acf003a6")]
	public class LastNumDays : BrarezaPageInstanceCachePage
	{
		protected PlaceHolder m_placeGrid;

		protected override bool AutoReloadOnSessionTimeout
		{
			get { return true; }
		}

		/// <summary>
		/// Created with the page instance; it is added to the placeholder only when child controls
		/// are built.
		/// </summary>
		protected GenericTaskStatusGrid m_statusGrid = new GenericTaskStatusGrid();

		public LastNumDays(): base()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Builds the grid on every load, postbacks included.
			this.EnsureChildControls();
		}

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
           
            m_statusGrid.ID = "statusGrid";
            m_placeGrid.Controls.Add(m_statusGrid);

            // Fixed at 260 pixels each time the controls are built.
            m_statusGrid.Grid.Height = Unit.Pixel(260);
        }
	}
}
