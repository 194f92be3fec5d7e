using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using Brareza.AssetContractCommon.Controls.EditControls.AssociationControls;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.DataAccessLayer;

using Brareza.AssetContractCommon.Controls.DataAccessLayer;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Association edit control for the user assigned to a contract.
	/// </summary>
	[Guid("05A14585-0358-4f2c-A716-E6F03878BFDD")]
	public class ContractAssignedUserAssocEditControl : AssetSevenResourceAssociationPicker, IAssociationTypeEditControl
	{
		#region Translated Text Constants

		/// <summary>
		/// Private class to store cached pseudo-static values for localizable type things
		/// </summary>
		[Guid("3cd92dd3-4f9a-470a-b4f0-edafd79b6bca")]
		protected class ContractAssignedUserAssocEditControlStrings : BrarezaResourceManager
		{
			public string TEXT_DISPLAY_NAME
			{
				get
				{
					return GetString("text_display_name");
				}
			}

			public ContractAssignedUserAssocEditControlStrings() : base(typeof(ContractAssignedUserAssocEditControl)) {}
		}

		protected ContractAssignedUserAssocEditControlStrings resMgr = new ContractAssignedUserAssocEditControlStrings();

		#endregion

		/// <summary>
		/// This is the resource item, for which we are creating the association.
		/// Note that this particular control differs from the one associated 
		/// with assets, in that it assumes that the ContractResourceItem will 
		/// really be a ContractResourceItem, and we will create an association to a user.
		/// </summary>
		Brareza.Resource.ResourceItem m_oResItem;
		public Brareza.Resource.ResourceItem ResourceItem
		{
			set
			{
				m_oResItem = value;
				base.ResourceItem = m_oResItem;
			}
		}


		#region IAssociationTypeEditControl Members

		public override string DisplayName
		{
			get
			{
				return (resMgr.TEXT_DISPLAY_NAME );	// "Assigned User";
			}
		}
		#endregion	// IAssociationTypeEditControl Members

		public override void DataBind()
		{
			// The signed-in user is filled in only when no resource item has been given, that is
			// for a new contract; an existing contract keeps its stored association.
			if( m_oResItem == null )
			{
				// No resource item yet, so default the association to the user of the current security context
				Guid myGuid = Guid.Empty;
				string myCoreUserName = SecurityContextManager.GetAuthenticationNameFromContext();
				
				// No authenticated name, no matching user row, or a row with an empty Guid leaves
				// AssociationsList untouched.
				if( myCoreUserName != null && myCoreUserName != String.Empty)
				{
					UserRow dr = DataAccessLayer<ControlsDAL>.Instance.spContract_Inv_Global_Windows_Users_GetGuid( myCoreUserName );
					if(dr != null)
						myGuid = dr._ResourceGuid;
				}
				if(myGuid != Guid.Empty)
				{
					GuidCollection myAssociationsList = new GuidCollection();
					myAssociationsList.Add(myGuid);
					AssociationsList = myAssociationsList;
				}
			}	

			// The base bind runs last so it sees the defaulted association list.
			base.DataBind (); 
		}
	}
}
