/*
 * Declares stored-procedure calls as abstract methods on a DataAccessLayer base. SidRow is the
 * single-column row shape returned by the user-settings lookup by setting id.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
	/// <summary>
	/// Column 0 of each result row fills Sid.
	/// </summary>
	public class SidRow
	{
		[ColumnNumber(0)]
		public string Sid;
	};

	public abstract class CMDBInstallationDAL : DataAccessLayer<CMDBInstallationDAL>
	{
		public abstract void spCMDB_RemoveAssetTagDataClass ();

		public abstract int spCMDB_CostItemUpgrade ();

		public abstract void spCMDB_RestoreUserDefinedData ();

		[CallingConventionByDelimitedList( 20 )]
		public abstract void spCMDB_MarkItemUninstalled (Guid ProductGuid, List<string> ItemGuidList);

		public abstract void spCMDB_SetItemState (Guid Guid, string State);

		/// <summary>
		/// Returns a typed recordset of SidRow rows for the given setting id.
		/// </summary>
		public abstract TypedRecordset<SidRow> spCMDB_UserSettings_GetSidById (string SettingId);
	}
}
