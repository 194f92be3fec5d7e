/*
 * Policy action UI for the resource delete handler. It shows one label whose localized text
 * depends on whether the current user passes ResourceDeleteSubscriber.CurrentUserCanCreate, and
 * the label gets the error style when the user does not. Its configuration is the fixed element
 * <ResourceDeleteHandler/>, and assignments to ConfigurationXml are ignored.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Policies;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;

namespace Brareza.AssetContractCommon.NPSubscribers
{
	[Guid("f7ad8f06-5f47-36b3-9a79-0c6836b7627d")]
    public class ResourceDeleteEditCtrl : System.Web.UI.Control, IPolicyActionUIControl
	{
        protected Label lblWarning;

        /// <summary>
        /// Typed accessors over the resources keyed by the control's type, returning the "admin"
        /// and "not_admin" strings.
        /// </summary>
        [Guid("d2bb3dbd-f98d-4ee8-a898-de60a33de49f")]
        protected class ResourceDeleteEditCtrlStrings : BrarezaResourceManager
        {
            public string ADMIN
            {
                get 
                {
                    return GetString("admin");
                }
            } // ADMIN
            
            public string NOT_ADMIN 
            {
                get 
                {
                    return GetString("not_admin");
                }
            } // NOT_ADMIN
            
            public ResourceDeleteEditCtrlStrings() : base(typeof(ResourceDeleteEditCtrl))
            {
            }
        } // ResourceDeleteEditCtrlStrings

        protected ResourceDeleteEditCtrlStrings resMgr = new ResourceDeleteEditCtrlStrings();
        #region UI
        override protected void CreateChildControls()
        {
            base.CreateChildControls();
            
            lblWarning = new Label();
            this.Controls.Add(lblWarning);

            // A user who fails the check sees the not-admin text in the error CSS class. The label
            // is added before the check, so it renders in either case.
            if(!ResourceDeleteSubscriber.CurrentUserCanCreate())
            {
                // show a warning and return
                lblWarning.Text = resMgr.NOT_ADMIN;
                lblWarning.CssClass = "ErrorMessageText";
                return;
            }
            lblWarning.Text = resMgr.ADMIN;
        }
		#endregion

		private void Page_Load( object sender, System.EventArgs e )
		{

		}
		
		/////////////////////////////////////////////////////////////
		#region IPolicyActionUIControl Members
		public string ConfigurationXml
		{
			get 
            {
                // Always the same element, because the setter discards any value.
                return @"<ResourceDeleteHandler/>";
            }
			set 
            {
            }
		}
		#endregion
        /////////////////////////////////////////////////////////////
	}
}
