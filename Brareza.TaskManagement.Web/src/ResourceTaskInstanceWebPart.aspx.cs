/*
 * Shows a grid of task instances for one resource. The resource comes from the ResourceGuid query
 * value, or from the NS core resource GUID in configuration when that value is absent.
 * CreateChildControls gives the grid a fixed ID, hands the resource to its data provider and
 * places the grid in the status placeholder. OnLoad forces that build to happen, and OnPreRender
 * sets the grid height to 260 pixels.
 */
using System;


using System.Configuration;


using System.Web;

using System.Web.Security;

using System.Web.UI;

using System.Web.UI.WebControls;

using System.Web.UI.WebControls.WebParts;

using System.Web.UI.HtmlControls;



using Brareza.NS.Logging;

using Brareza.TaskManagement.UI.PortalControls;

using Brareza.NS;

using Brareza.NS.UI;

using Brareza.NS.Configuration;



using Brareza.TaskManagement;

using Brareza.TaskManagement.Common;

using Brareza.TaskManagement.UI.Exceptions;

using Brareza.TaskManagement.UI.Controls;

using Brareza.TaskManagement.UI;

using Brareza.TaskManagement.TaskTypes;



using Brareza.NS.ItemManagement;

using Brareza.WebControls;



namespace Brareza.TaskManagement.Web {
    [System.Runtime.InteropServices.Guid("a6856d1f-d54d-427e-a715-b3939b5d2189")]

    public class ResourceTaskInstanceWebPart : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage {

        protected HtmlTitle title;

        protected HtmlForm          mainForm;

        protected VirtualWindowManagerControl windowManager;

        protected System.Web.UI.WebControls.PlaceHolder m_placeStatusControl;

        protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;

        /// <summary>
        /// Created with the page instance, so it already exists when CreateChildControls configures
        /// it.
        /// </summary>
        ResourceTaskInstanceGrid m_details = new ResourceTaskInstanceGrid();



        /// <summary>
        /// Only null counts as absent; an empty ResourceGuid value is still passed to the
        /// BrarezaResourceGuid constructor.
        /// </summary>
        private BrarezaResourceGuid ResourceGuid {

            get {

                BrarezaResourceGuid resourceGuid = Request.QueryString["ResourceGuid"] != null ? 

                                            new BrarezaResourceGuid(Request.QueryString["ResourceGuid"]) : 

                                            new BrarezaResourceGuid(Brareza.NS.Configuration.Core.NSResourceGuid);

                return resourceGuid;

            }            

        }        

      

        protected override void CreateChildControls() {

            base.CreateChildControls();

            //Add resource details

            m_details.ID = "m_d";

            // The resource is given to the data provider before the grid joins the page's control
            // tree.
            m_details.DataProvider.ResourceGuid = ResourceGuid;

            this.m_placeStatusControl.Controls.Add(m_details);

        }



        protected override void OnLoad(EventArgs e) {

            base.OnLoad(e);

            // Builds the grid during load even when nothing has yet requested the child controls.
            this.EnsureChildControls();

        }

        protected override void OnPreRender(EventArgs e) {

            base.OnPreRender(e);

            // Applied at PreRender, after load and postback events, so the height set here is what
            // renders.
            m_details.Grid.Height = Unit.Pixel(260);

        }

    }

}
