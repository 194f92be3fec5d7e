/*
 * Edit control for a single-row contract data class. It hides the Approved check box from users
 * who lack a specific privilege, and it rejects an end date earlier than the start date. The
 * privilege result and its check flag are carried through view state alongside the base state, and
 * the privilege is read during pre-render. Validate is the IDataClassEditValidateCtrl check on the
 * two date attributes.
 */
namespace Brareza.AssetContractCommon.Controls
{
	using System;
	using System.Runtime.InteropServices;
	using System.Web.UI;
	using Brareza.AssetContractCommon.Controls.EditControls;
	using Brareza.AssetContractCommon.Controls.EditControls.AttributeControls;
	using Brareza.NS;
	using Brareza.NS.ContextManagement;
	using Brareza.ResourcePlatform.UI.Controls.Exceptions;
	using Brareza.Resource;
	using Brareza.NS.Utilities;
	using Brareza.DotNetLib.Collections;
	using Brareza.NS.Security;

	/// <summary>
	/// Summary description for StdContractInfoDataClassEditCtrl.
	/// </summary>
	[Guid( "ACB3D448-FE5D-4b51-A676-6CA1700E7274" )]
	public class StdContractInfoDataClassEditCtrl : SingleRowDataClassControl, IDataClassEditValidateCtrl 
	{
		#region Viewstate functions

		/// <summary>
		/// Restores the three-slot array built by SaveViewState. The slot order (base state,
		/// privilege result, check flag) must stay in step with SaveViewState, or values land in
		/// the wrong fields. A null slot is skipped and leaves that field at its default.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			// Check to see if there is any state to really load
			if ( savedState != null )
			{
				object[] savedObj = (object[])savedState;
				if ( savedObj[0] != null)
				 base.LoadViewState (savedObj[0]);

				if ( savedObj[1] != null)
				m_canApproveContract = (bool)savedObj[1];

				if ( savedObj[2] != null)
				m_firstCheck = (bool)savedObj[2];
			}
		}
		
		protected override object SaveViewState()
		{
			return new object[] { base.SaveViewState(), m_canApproveContract, m_firstCheck };
		}
		#endregion

		private bool m_canApproveContract;
		private bool m_firstCheck = true;
		/// <summary>
		/// While m_firstCheck is true, each read queries the current user's effective privileges
		/// and stores whether the approve-contract privilege is among them. When the flag restored
		/// from view state is false, the stored value is returned without a query.
		/// </summary>
		private bool canApproveContract
		{
			get 
			{
				if (m_firstCheck)
				{
					//this is created via structured sql
					Guid approveContractPriv = new Guid("F7B00394-ECB6-46D2-9A47-3AC073A675B9");

					//now get the list of privileges for the member of the role
					PrivilegeCollection ownedPrivs = PrivilegePermission.GetEffectivePrivileges();
					m_canApproveContract = ownedPrivs.Contains(approveContractPriv);
				}
				return m_canApproveContract; 
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			
			if(!canApproveContract)
			{
				// Without the privilege the Approved attribute control is hidden. If that control
				// is missing or is not a CheckBoxAttributeControl, the casts yield null and
				// nothing is hidden.
				IDataClassAttributeCtrl approvedCtrl = this.DataClassAttributeControls[ "Approved" ] as IDataClassAttributeCtrl;

				CheckBoxAttributeControl cbCtrl = approvedCtrl as CheckBoxAttributeControl;
				if (cbCtrl != null)
				{
					cbCtrl.Visible = false;
				}
			}
		}

		///<summary>
		/// Implementation of the IDataClassEditValidateCtrl::Validate member function
		/// </summary>
		public void Validate()
		{
			
			IDataClassAttributeCtrl startDateCtrl = this.DataClassAttributeControls[ "Start Date" ] as IDataClassAttributeCtrl;
			IDataClassAttributeCtrl endDateCtrl = this.DataClassAttributeControls[ "End Date" ] as IDataClassAttributeCtrl;
			
			// Both dates must be present, and if either is null the check is skipped. Equal dates
			// pass. Only an end strictly earlier than the start throws, and the error is reported
			// against the Start Date attribute.
			if ((startDateCtrl.AttribValue !=null) & (endDateCtrl.AttribValue != null))
			{
				DateTime start = (DateTime)startDateCtrl.AttribValue;
				DateTime end = (DateTime)endDateCtrl.AttribValue;
				if (end < start)
				{
					throw new DataClassValidationException( "Start Date", "Start date must be after end date." );
				}
			}
		}
		
	}
}
