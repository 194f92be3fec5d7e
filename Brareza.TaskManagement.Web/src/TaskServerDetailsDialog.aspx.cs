/*
 * Dialog form of the task server details page. It sets a page title with a localized title,
 * description and server icon, and places a TaskServerDetailsControl with ID "m_d" in a
 * placeholder. The bottom banner is of Cancel type, whose Close button closes the dialog on the
 * client, and the grid is 378 pixels high. The page reloads automatically on session timeout.
 */
using System;
using System.Data;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.NS.UI;
using System.Web.UI.WebControls;
using Brareza.WebControls.DataProviders;
using Brareza.TaskManagement.UI.PortalControls;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.UI;

namespace Brareza.TaskManagement.Web
{
    [Guid("31ad2379-870c-43de-a188-944f5e4bc217")]
    public class TaskServerDetailsDialog : BrarezaPageInstanceCachePage
    {
        protected System.Web.UI.HtmlControls.HtmlTitle title;
        protected System.Web.UI.HtmlControls.HtmlForm mainForm;
        protected Brareza.DotNetLib.UI.WebControls.SectionLayoutControl m_layout;
        protected Brareza.WebControls.PageTitleControl m_pageTitle;
        protected System.Web.UI.WebControls.PlaceHolder m_placeStatusControl;
        protected Brareza.TaskManagement.UI.Controls.DialogBannerBottomControl m_okCancel;
        protected Brareza.TaskManagement.UI.Controls.PageInstanceCache m_cache;
        protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;

        protected override bool AutoReloadOnSessionTimeout { get { return true; } }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // This local variable hides the protected title field; only m_pageTitle receives the
            // provider.
            var title = new SimplePageTitleProvider
            {
                Title = Resources.GetString("taskServers"),
                Description = Resources.GetString("taskServerDetails"),
                IconUrl = "/Brareza/TaskManagement/images/icn20Server.gif"
            };
            
            m_pageTitle.DataProvider = title;

            m_details.ID = "m_d";
            m_placeStatusControl.Controls.Add(m_details);
            m_okCancel.ConfirmationControl.Type = Brareza.WebControls.PageConfirmationType.Cancel;
            // The dialog is closed without a result argument, and no postback is made.
            m_okCancel.ConfirmationControl.ButtonClose.ClientSideOnClick = "return tmCommonCloseDialogWindow();";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Ensure the child controls have been created
            EnsureChildControls();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Set after load so that it is the rendered height, which is taller than the 260
            // pixels used by TaskServerDetails.
            m_details.Grid.Height = Unit.Pixel(378);
        }

        private TaskServerDetailsControl m_details = new TaskServerDetailsControl();
    }
}
