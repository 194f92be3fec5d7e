/*
 * Web picker control that reuses the base resource selector but switches its inner picker to the
 * report data provider and turns off the folder dropdown. ProcessBinding names the client click
 * handler, and OnPreRender registers a script function with that same name that shows the inner
 * picker.
 */
using System;
using System.Web.UI;
using Brareza.NS.UI.DataProviders;

namespace Brareza.NS.UI.Controls
{
    [
    ToolboxData("<{0}:HardCodedReportPickerCtrl runat=server></{0}:HardCodedReportPickerCtrl>"),
    System.Runtime.InteropServices.Guid("E7CCE843-48EB-4535-948A-9F4C91EECE7E"),
    Obsolete("Use the DataSelectorWrapper in combination with the GenericItemPicker.")
    ]
    public class HardCodedReportPickerCtrl : BaseResourceSelectorControl, INamingContainer
    {
        #region Methods

        protected override void ProcessBinding()
        {
            base.ProcessBinding();
            // The handler text has to match the function name that cScript emits; for example, a
            // ClientID of "ctl1" gives "ctl1_showVW();".
            ClientSideLinkBtnClickAlreadyPopulated = String.Format("{0}_showVW();", ClientID);
            resPicker.DataProviderType = typeof(ReportSelectorProvider);
            resPicker.EnableFolderDropDown = false;
        }
    
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // The key is ClientID plus "_showVW", so each instance registers its function only
            // once per page.
            Page.ClientScript.RegisterClientScriptBlock(typeof(Page), ClientID + "_showVW", string.Format(cScript, ClientID), true);
        }

        #endregion  

        #region Fields

        /// <summary>
        /// The braces are doubled so String.Format outputs them literally, and {0} becomes the
        /// ClientID.
        /// </summary>
        string cScript = @"
                function {0}_showVW()
                {{                    
                    var rPicker = {0}_getInternalSelectorControl();
                    rPicker.show();
                }}
            ";
        
        #endregion
    }
}
