/*
 * Base page for CMDB pages that gates each request on read access and, on first load, on a
 * concurrent product license. OnLoad checks the GUIDs from the overridable GetPageGuidsToVerify
 * plus the item GUID taken from the query string or posted data. It runs base.OnLoad and the
 * license check only if the current user has read access to that set. PageItem resolves the item
 * through the same request lookup, and DisableControlsIfReadOnly lets derived pages enable or hide
 * form controls by access.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Globalization;
using System.Security;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.UI;
using Brareza.AssetContractCommon;
using Brareza.AssetContractCommon.Utilities;
using Brareza.AssetContractCommon.ResourceTypeDefinition;
using Brareza.AssetContractCommon.Controls;
using Brareza.NS.Logging;


namespace Brareza.AssetContractCommon
{
	public class CMDBItemPage : BrarezaPage
	{
		#region Member variables
		private const string sItemGuid = "ItemGuid";
		private const string sResourceGuid = "resourceGuid";
		private IItem m_Item;//The Item for this CMDB solution
		#endregion

		#region Events
		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
			//correct this thread because we have no control over this.  We can not do this in Page_Load because
			//it is too late
			if (Thread.CurrentThread.CurrentUICulture.IsNeutralCulture)
			{
				// A neutral culture such as "fr" becomes a specific one such as "fr-FR".
				Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentUICulture.Name);
			}
		}
		
		protected override void OnLoad( EventArgs e)
		{
			// Copied so that adding the requested GUID leaves the overridable method's collection
			// unchanged.
			GuidCollection verifiedGuids = GetPageGuidsToVerify();
			GuidCollection pageGuids = new GuidCollection();
			for (int i = 0; i < verifiedGuids.Count; i++)
			{
				pageGuids.Add( verifiedGuids[i] );
			}
			string requestedItemGuid = getRequestedItemGuid();
			if ( requestedItemGuid != null && requestedItemGuid.Length > 0 )
			{
				// A requested GUID that does not parse is left out of the check.
				try
				{
					pageGuids.Add( new Guid(requestedItemGuid) );
				}
				catch (FormatException)
				{
				}
			}
			// Runs before base.OnLoad, so on denial the return below skips the base load entirely.
			if ( ! SecurityAssistant.CurrentUserHasReadAccess( pageGuids ) )
			{
				/***************
				 * Keep this in here for tracking any denied access because it is a good idea.
				 **************/
				
				string[] strAccessDeniedList = new string[ pageGuids.Count ] ;
				for (int i = 0; i < pageGuids.Count ;i++)
				{
					strAccessDeniedList[i] = String.Format( "'{0}'",	pageGuids[i] );
				}
				EventLog.ReportError(String.Format("Page: '{0}' does not have access to the following items: {1}", Page.Request.Url, String.Join( ", ", strAccessDeniedList) ) );
				SecurityAssistant.DisplayAccessDenied( this );
				return;
			}

			base.OnLoad (e);

			// Runs only on the first request; any exception below is logged and swallowed so the
			// page still loads.
			if(!IsPostBack)
			{
				//when product license license count  is exceeded; redirect the current  page to warning page
				try
				{
					string userName = SecurityContextManager.GetAuthenticationNameFromContext();
					string clientName = SecurityContextManager.GetClientMachineNameFromContext();
					IItem item = PageItem as IItem;
					bool saveGenerallLicenseStatus = false;
					Guid productGuid = Guid.Empty;
					string currentUrl = Request.RawUrl.ToLower();
					// Lowercasing both sides makes the match ignore case; the summary page skips
					// the license check.
					bool isAdminPage = currentUrl.IndexOf("GenericSummaryPage.aspx".ToLower()) > 0? true : false;

					if (item != null && !isAdminPage)//for normal user only
					{
						saveGenerallLicenseStatus = GeneralConcurrentLicenseHelp.HaveValidProductLicense(item.Guid, userName, clientName, out productGuid);

						if(!saveGenerallLicenseStatus && (productGuid == AssetConstants.AssetProductGuid || productGuid == AssetContractCommonConstants.CMDBProductGuid))
						{
							string warningPageUrl = GeneralConstants.constUrlLicenseExceededPage;
							// Passing false lets the request finish rather than ending the
							// response at once.
							Response.Redirect(string.Format("{0}?solutionGuid={1}&nolicense=true", warningPageUrl, productGuid), false);
						}
					}
					else
					{
						// Reached when no item was found and also on the summary page.
						EventLog.ReportVerbose(string.Format("Can not find item object for the CMDB page {0}", Request.RawUrl));
					}
				}
				catch(Exception exp)
				{
					EventLog.ReportException(string.Format("Exception occured when loading page, reason: {0}.", exp.Message), exp);
				}
			}
		}
		#endregion

		//Due to the complexity of getting the item from different pages
		//We will have to add this for page specific to get the item to the CMDB Admin Page Class
		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IItem PageItem
		{
			// Looked up from the request on first read and cached; a null result is retried on
			// each read.
			get
			{
				if(m_Item==null)
				{
					m_Item = getParamItem();
				}
				return m_Item;
			}
			set
			{
				m_Item = value;
			}
		}

		private IItem getParamItem()
		{
			string strItemGuid = getRequestedItemGuid();
			if( strItemGuid==null || strItemGuid.Length==0)
			{
				return null;
			}

			Guid itemGuid = new Guid(strItemGuid);
			return Item.GetItem(itemGuid);
		}

		private string getRequestedItemGuid()
		{
			// Precedence is the first comma-separated entry of ItemGuid, else resourceGuid, else
			// the first comma-separated entry of the PostData form field; ItemGuid=a,b gives "a".
			string requestedGuid = Request.QueryString[sItemGuid];
			string strItemGuid = null;
			if(requestedGuid==null || requestedGuid.Length==0)
			{
				strItemGuid = Request.QueryString[sResourceGuid];
			}
			else
			{
				strItemGuid = requestedGuid.Split(new Char[]{','})[0];
			}

			if( strItemGuid==null || strItemGuid.Length==0)
			{
				if(Request.Form["PostData"]!=null)
				{
					string[] strParams = Request.Form["PostData"].Split(new Char[]{','});
					if(strParams!=null&&strParams.Length>0)
					{
						strItemGuid = strParams[0];
					}
				}
			}
			return strItemGuid;
		}

		protected virtual GuidCollection GetPageGuidsToVerify()
		{

			string[] values;
			GuidCollection ret = new GuidCollection();

			if ( Request.QueryString["itemGuid"] != null )
			{
				// Every comma-separated part of every itemGuid value is collected, so
				// itemGuid=a,b&itemGuid=c yields three GUIDs.
				values = Request.QueryString.GetValues("itemGuid");
				foreach(string value in values)
				{
					foreach(string part in value.Split(new Char[]{','}))
					{
						ret.Add( new Guid(part) );
					}
				}
			}

			return ret;

		}

 		protected virtual void DisableControlsIfReadOnly()
		{
			// Only these GUIDs are checked here, not the requested item GUID that OnLoad adds.
			GuidCollection pageGuids = GetPageGuidsToVerify();
			bool serverHasReadAccess = SecurityAssistant.CurrentUserHasReadAccess( pageGuids );
			bool serverHasWriteAccess = SecurityAssistant.CurrentUserHasWriteAccess( pageGuids );

			ControlCollection controlCollection = Form.Controls;
			if(controlCollection != null)
			{
				// Only direct children of the form are visited.
				foreach(System.Web.UI.Control control in controlCollection)
				{
                    if (control is WebControl)
                    {
                        WebControl webControl = control as WebControl;
                        // Labels and schedule-execute controls stay enabled whatever the access.
                        if (webControl is Label || webControl is ScheduleExecuteControl)
                        {
                            webControl.Enabled = true; //this is to keep the label looking right
                        }
                        else if (webControl is CMDBSchedulingControl)
                        {
                            ((CMDBSchedulingControl)webControl).EnableCMDBSchedule = serverHasWriteAccess;
                        }
                        else
                        {
                            webControl.Enabled = serverHasWriteAccess;
                        }
                    }
					// Applies to every top-level control, WebControl or not.
					control.Visible = serverHasReadAccess;
				}
			}
		}
	}
}
