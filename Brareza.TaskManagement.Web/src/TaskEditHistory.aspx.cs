/*
 * Shows a task's version history in a dialog. On every load it builds a fixed-size versions grid
 * for the item GUID on the query string and fills the header and description from localized
 * strings. It also turns the bottom buttons into a single Close button that closes the window in
 * the browser without posting back.
 */
namespace Brareza.TaskManagement.Web

{

    using System;

    using Brareza.TaskManagement.Common;


    using Brareza.TaskManagement;


    using Brareza.TaskManagement.UI.Controls;

    using Brareza.TaskManagement.UI;

    using Brareza.WebControls;

    using Brareza.NS.Logging;

    using Brareza.NS.ItemManagement;




    using System.Web.UI.WebControls;

    using System.Web.UI;



    [System.Runtime.InteropServices.Guid("03edf863-b7c7-4f2d-b5df-d3be76d6d023")]

    public class TaskEditHistory : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage

    {

        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected VirtualWindowManagerControl windowManager;

        protected Brareza.TaskManagement.UI.Controls.DialogHeader m_dialogHeader;

        protected PlaceHolder m_placeGrid;

        protected System.Web.UI.HtmlControls.HtmlGenericControl m_selectVersion;

        protected Brareza.TaskManagement.UI.Controls.DialogBannerBottomControl m_okCancel;



        protected Guid TaskItemGuid

        {

            get

            {

                // ItemGuid is required. A missing value passes null to the Guid constructor, which
                // throws ArgumentNullException, and a malformed value throws FormatException.
                return new Guid(Request.QueryString["ItemGuid"]);

            }

        }



        protected void Page_Load(object sender, EventArgs e)

        {

            this.m_selectVersion.InnerText = Resources.GetString("versionHistoryDescription");



            // The grid is a dynamic control, so it is re-created and added on every request,
            // postbacks included.
            VersionsGrid grid = new VersionsGrid(this.TaskItemGuid) { ID = "recentlyUsedGrid" };



            grid.Grid.Height = Unit.Pixel(260);

            grid.Grid.Width = Unit.Percentage(98);

            this.m_placeGrid.Controls.Add(grid);

            // Close-only confirmation with postback off, so the click is handled entirely by the
            // client close function.
            this.m_okCancel.ConfirmationControl.Type = PageConfirmationType.Close;

            this.m_okCancel.ConfirmationControl.EnablePostbackOnButtonClick = false;

            this.m_okCancel.ConfirmationControl.ButtonClose.ClientSideOnClick = "return tmCommonCloseDialogWindow();";



            this.m_dialogHeader.Text = Resources.GetString("versionHistoryTitle");

            this.m_dialogHeader.DescriptionText = Resources.GetString("versionHistoryDescription");

        }

    }

}
