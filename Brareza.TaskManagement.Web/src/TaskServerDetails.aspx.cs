/*
 * Hosts one TaskServerDetailsControl in a placeholder and reloads automatically on session
 * timeout. The control is created with the page, gets a fixed ID when child controls are built,
 * and its grid is set to 260 pixels high just before rendering.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.TaskManagement;
using Brareza.NS.UI;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.WebControls;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.PortalControls;
using Brareza.Common;

namespace Brareza.TaskManagement.Web
{
    [Guid("bb865b23-fe61-46b1-a2e9-0981205f24bc")]
	public class TaskServerDetails : BrarezaPageInstanceCachePage
	{
        protected System.Web.UI.HtmlControls.HtmlTitle title;
        protected System.Web.UI.HtmlControls.HtmlForm mainForm;
        protected System.Web.UI.WebControls.PlaceHolder m_placeStatusControl;
        protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;

        protected override bool AutoReloadOnSessionTimeout { get { return true; } }

		protected override void CreateChildControls()
		{
            base.CreateChildControls();

            // A fixed ID keeps the control's client IDs and posted state the same from one request
            // to the next.
            _details.ID = "m_d";
            m_placeStatusControl.Controls.Add(_details);
		}

		protected override void OnLoad( EventArgs e )
		{
            base.OnLoad(e);  
			
			// Ensure the child controls have been created
			EnsureChildControls();  
		}
		
		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );
            // Set in OnPreRender, after load and event handling, so this height is the one that is
            // rendered.
            _details.Grid.Height = Unit.Pixel(260); 
        }

        private readonly TaskServerDetailsControl _details = new TaskServerDetailsControl();
    }
}
