using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.ItemManagement;


using Brareza.TaskManagement.Common;

using Brareza.WebControls;

using Brareza.TaskManagement.UI.PortalControls;

namespace Brareza.TaskManagement.Web
{
    /// <summary>
    /// Portal page showing the most recently used items.
    /// </summary>
    [Guid("15353ab1-8996-431b-86c3-e02a2eb20401")]
    public class MostRecentlyUsed : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage
    {
        /// <summary>
        /// The portal page reloads on its own when the session times out.
        /// </summary>
        protected override bool AutoReloadOnSessionTimeout
        {
            get { return true; }
        }

        protected PlaceHolder m_placeGrid;

        protected Brareza.TaskManagement.UI.PortalControls.MostRecentlyUsedGrid m_Grid = new MostRecentlyUsedGrid();




        #region Event Handlers...

        #endregion

        
        #region Class overrides...

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.EnsureChildControls();

        }

        /// <summary>
        /// Does not call the base method. The grid ID and its placement in m_placeGrid are what the
        /// portal base class uses to find the grid. Both the outer and the nested grid are set to
        /// 140px, since the nested one is what actually renders.
        /// </summary>
        protected override void CreateChildControls()
        {
            //
            // child control for portal setup
            //

            ((Control)m_Grid).ID = "recentlyUsedGrid";
            ((Control)this.m_placeGrid).Controls.Add(m_Grid); //used by portal page base class to find the grid control
            ((WebControl)m_Grid).Height = Unit.Pixel(140);
            ((WebControl)m_Grid.Grid).Height = Unit.Pixel(140); //nested grid is the one that is actually used
        }

        #endregion
    }
}
