namespace Brareza.AssetContractCommon.Summary.DataAccessLayer
{
	using System;
	using System.Data;
	using Brareza.Database;
	using Brareza.NS;
	using Brareza.NS.DataAccessLayer;
    using Brareza.NS.Logging;

	/// <summary>
	/// The DataAccessLayer (DAL) class for AssetOwnershipSummaryCtrl.
	/// </summary>
	public abstract class AssetOwnershipSummaryCtrlDAL : DataAccessLayer<AssetOwnershipSummaryCtrlDAL>
	{
		#region Stored Procedure Calls
		#region CreateChildControls
		/// <summary>
		/// This method is a wrapper for the call to the
		/// spCMDB_Summary_AssetOwnershipSummaryCtrl_CreateChildControls stored procedure in the database,
		/// its purpose is to retrieve the data for asset ownership account.
		/// </summary>
		/// <param name="resourceGuid"> The resource Guid. </param>
		/// <returns>The ownership account data.</returns>
		public abstract DataTable spCMDB_Summary_AssetOwnershipSummaryCtrl_CreateChildControls(Guid resourceGuid);
		#endregion // method CreateChildControls
		#endregion // Stored Procedure Calls
	}
}
