/*
 * Builds a one-line contract summary inside a label. It loads the contract named by ResourceGuid,
 * writes its status text, then writes either a link to the assigned user or an unassigned notice.
 * ResourceGuid must be set before the child controls are built. A BrireRenException raised while
 * the text is built replaces the text with the encoded error message in red.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.Exceptions;
using ContractItem = Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract;
using Brareza.NS;
using Brareza.Common;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Resource.StandardResources;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Summary
{
	[Guid("f260649b-b511-40f7-9ffa-cd930f555ffc")]
	public class ContractGeneralSummaryCtrl : Control, INamingContainer, IResourceSummaryCtrl
	{
		#region Private Properties
		private Guid m_resGuid;
		#endregion

		#region IResourceSummaryCtrl Members
		public Guid ResourceGuid
		{
			get
			{
				return m_resGuid;
			}
			set
			{
				m_resGuid = value;
			}
		}
		#endregion

		#region Page_Features
		protected override void CreateChildControls()
		{
			// Clearing first keeps a rebuild from leaving a second label behind.
			Controls.Clear();
			base.CreateChildControls();

            ContractItem ci = Item.GetItem(m_resGuid) as ContractItem;
			// A GUID that does not resolve to a contract throws here, outside the try block, so it
			// is not caught by the BrireRenException handler below.
			if (ci == null) throw new Brareza.Resource.Exceptions.InvalidResourceGuidException();

			Label ctrl = new Label();
			Controls.Add( ctrl );

			string strDisplay = string.Empty;
			
			ResourceItem ri; //To hold Assigned to user item if any

			try
			{
                // Display status information
                switch (ci.Status)
                {
                    case Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract.STATUS_ENUM.ACTIVE:
                        // An active contract whose DaysToExpire is Int32.MaxValue gets no status
                        // text, so its output starts with the assignment part. With 30 days, the
                        // output begins with the active text formatted with 30.
                        if(ci.DaysToExpire!=Int32.MaxValue)
						    strDisplay +=  string.Format(resMgr.TEXT_CONTRACT_ACTIVE, ci.DaysToExpire);
                        break;
                    case Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract.STATUS_ENUM.PRECOMMENCED:
                        strDisplay += resMgr.TEXT_CONTRACT_INACTIVE;
                        break;
                    case Brareza.AssetContractCommon.ResourceTypeDefinition.Contract.BasicContract.STATUS_ENUM.EXPIRED:
                        strDisplay += resMgr.TEXT_CONTRACT_EXPIRED;
                        break;
                }

                // A space separates status from assignment only when some status text was written.
                if (!(string.IsNullOrEmpty(strDisplay)))
                    strDisplay += " ";

				// Display Assigned to Info

				ri = Item.GetItem(ci.AssignedTo) as UserResource;

				// Because of the cast to UserResource, an assignee that is missing or is not a
				// user shows as unassigned. Otherwise only the name is HTML-encoded, because the
				// label text carries the link markup as raw HTML.
				if (ri == null)
					strDisplay += resMgr.TEXT_CONTRACT_UNASSIGNED;
				else
                    strDisplay +=  string.Format(resMgr.TEXT_CONTRACT_ASSIGNED, string.Format(@"<a href=""{0}"" target=""_DataEdit"">{1}</a>", GeneralHelpers.GetEditURL(ri), Page.Server.HtmlEncode(ri.Name) ));

				ctrl.Text = strDisplay;
				ctrl.ForeColor = System.Drawing.Color.DimGray;
			}

			catch(BrireRenException rmex)
			{
				// The message is encoded because the label writes its text out as HTML.
				ctrl.Text = Page.Server.HtmlEncode(rmex.Message);
				ctrl.ForeColor = System.Drawing.Color.Red;
			}

			ctrl.Text += "<br>";

			// Marking the children as created stops a later EnsureChildControls call from building
			// the label again.
			ChildControlsCreated = true;
		}
		#endregion

		#region PlatformStrings
		protected ContractGeneralSummaryCtrlStrings resMgr = new ContractGeneralSummaryCtrlStrings();
		/// <summary>
		/// Each string is looked up by key through the base manager, which is tied to this
		/// control's type. The active text is formatted with the day count and the assigned text
		/// with the user link.
		/// </summary>
		protected class ContractGeneralSummaryCtrlStrings : Brareza.NS.Utilities.BrarezaResourceManager
		{
			public string TEXT_CONTRACT_ASSIGNED { get { return GetString("text_contract_assigned"); } }
			public string TEXT_CONTRACT_UNASSIGNED { get { return GetString("text_contract_unassigned"); } }
			public string TEXT_CONTRACT_ACTIVE { get { return GetString("text_contract_active"); } }
			public string TEXT_CONTRACT_INACTIVE { get { return GetString("text_contract_inactive"); } }
			public string TEXT_CONTRACT_EXPIRED { get { return GetString("text_contract_expired"); } }

			public ContractGeneralSummaryCtrlStrings() 
				: base (typeof(ContractGeneralSummaryCtrl))
			{
			}
		}
		#endregion

	}
}
