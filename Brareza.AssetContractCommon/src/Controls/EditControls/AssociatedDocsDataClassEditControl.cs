/*
 * Multi-row data class edit control for associated documents that adds View and Browse toolbar
 * buttons wired to browser-side JavaScript. AddToolBarButtons creates the buttons, whose click
 * scripts call ADDCEC_ViewDoc and ADDCEC_BrowseDoc with the grid's client IDs. OnPreRender then
 * registers, once per page, the external script file and a block defining those two functions. The
 * wrappers forward to the shared *_Common functions, passing localized, JavaScript-encoded
 * messages and the file column index, so the buttons only work once both blocks are on the page.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Controls.EditControls;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Reporting;
using Brareza.WebControls;

namespace Brareza.AssetContractCommon.Controls.EditControls
{
    /// <summary>
    /// Gives the class a fixed GUID that Type.GUID returns.
    /// </summary>
    [Guid("8F972C1D-D232-4594-B631-A387326CF6FA")]
	public class AssociatedDocsDataClassEditControl : MultiRowDataClassControl, INamingContainer
	{
		/// <summary>
		/// Index of the grid column that holds the file; it is inserted unquoted into the browse
		/// script, so the browser receives it as the number 0.
		/// </summary>
		private const int FILE_COL_ID = 0;

		[Guid("17fc042f-6b56-4331-9998-08ec8b5057d0")]
		protected class AssociatedDocsDataClassEditControlStrings : BrarezaResourceManager
		{
			public AssociatedDocsDataClassEditControlStrings() : base(typeof(AssociatedDocsDataClassEditControl)) {}
			
            public string VIEWCURRENTLYSELECTED
            {
			    get{ return GetString("viewcurrentlyselected");}
            }
			
            public string BROWSETEXT
			{
                get{return GetString("browsetext");}
			}
			
            public string BROWSEDOCUMENT
			{
			    get{ return GetString("browsedocument");}
            }
			
            public string SELECTFILE
            {
			    get{ return GetString("selectfile");}
            }
			
            public string NOFILENAME
		    {
		        get{ return GetString("nofilename");}
		    }
			
            public string SELECTROW
			{
		        get{ return GetString("selectrow");}
		    }
			
            public string SELECTDOC
            {
		        get{ return GetString("selectdoc");}
		    }
			
            public string VIEWDOCTEXT
			{
		        get{ return GetString("viewdoctext");}
			}
			
            public string ONLYUNCERROR
			{
		        get{ return GetString("onlyuncerror");}
		    }
			
            public string ALLFILES
            {
				get{ return GetString("allfiles");}
			}
		}

		protected AssociatedDocsDataClassEditControlStrings resMgr = new AssociatedDocsDataClassEditControlStrings();

		#region GetControls 

		private ToolbarButtonWithPostback m_viewDocBtn;
		
		private ToolbarButtonWithPostback m_browseDocBtn;

		protected override void AddToolBarButtons()
		{
			// The base buttons are added before these two; m_browseDocBtn stays null when ReadOnly
			// is set, so only the View button exists in read-only mode.
			base.AddToolBarButtons();

			// The click handler returns whatever ADDCEC_ViewDoc returns. View needs only the inner
			// grid's client ID, while Browse also receives the wrapper control's ClientID.
			m_viewDocBtn = AddToolBarScriptButton(
				"ViewDocBtn"
				, resMgr.VIEWDOCTEXT
				, resMgr.VIEWCURRENTLYSELECTED
				, GridToolBarIconPath + "/view_doc16.png"
				, String.Format("return ADDCEC_ViewDoc('{0}')", GridControl.GridClientID));

			if (!ReadOnly)
			{
				m_browseDocBtn = AddToolBarScriptButton(
					"BrowseDocBtn"
					, resMgr.BROWSETEXT
					, resMgr.BROWSEDOCUMENT
					, GridToolBarIconPath + "/browse_doc16.png"
					, String.Format("return ADDCEC_BrowseDoc('{0}', '{1}')", GridControl.ClientID, GridControl.GridClientID));
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
            string SCRIPT_DIR_NAME = "/Brareza/AssetContractCommon";

            // Registration is keyed by name, so with several instances on one page only the first
            // registers the include and the wrapper block; later instances share the same
            // functions and are told apart by the client IDs their buttons pass.
            if (!Page.IsClientScriptBlockRegistered("ADDCEC_ClientScript"))
            {
                Page.RegisterClientScriptBlock("ADDCEC_ClientScript", String.Format
                    (
                    @"
					<script src='{0}/BrowserScript/ADDCEC_ClientScript.js' type='text/javascript'></script>", SCRIPT_DIR_NAME)
                                                                        );
            }
            if (!Page.IsClientScriptBlockRegistered("ADDCEC_ClientScriptCall"))
            {
                // Doubled braces are literal braces in String.Format. Placeholders map as {0}
                // SELECTFILE, {1} NOFILENAME and {4} ONLYUNCERROR for viewing, and {2} SELECTROW,
                // {3} SELECTDOC, {5} FILE_COL_ID and {6} ALLFILES for browsing; reordering the
                // arguments would pass the wrong messages.
                Page.RegisterClientScriptBlock("ADDCEC_ClientScriptCall"
                    , string.Format(
                        @"
					<script language=""javascript"">
						function ADDCEC_ViewDoc(gridCtlId)
						{{
							return ADDCEC_ViewDoc_Common(gridCtlId, ""{0}"", ""{1}"", ""{4}"");
						}}

						
						function ADDCEC_BrowseDoc(wrapGridCtlId, gridCtlId)
						{{
							return ADDCEC_BrowseDoc_Common(wrapGridCtlId, gridCtlId, ""{2}"", ""{3}"", {5}, ""{6}"");
						}}

					</script>"
                        , JavaUtil.EncodeJavaString(resMgr.SELECTFILE)
                        , JavaUtil.EncodeJavaString(resMgr.NOFILENAME)
                        , JavaUtil.EncodeJavaString(resMgr.SELECTROW)
                        , JavaUtil.EncodeJavaString(resMgr.SELECTDOC)
                        , JavaUtil.EncodeJavaString(resMgr.ONLYUNCERROR)
                        , FILE_COL_ID.ToString()
                        , JavaUtil.EncodeJavaString(resMgr.ALLFILES)
                        )
                    );
            }

			EditControlHelper.RegisterConsoleUtilityObject(this.Page);

			base.OnPreRender(e);
		}
		
		#endregion
	}
}
