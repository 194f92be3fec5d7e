/*
 * Defines a positional row type for product version records and an abstract data access contract.
 * The contract reads those rows, lists data class guids for a product, records a version and
 * prepares a history table, each keyed by a guid.
 */
using System;
using System.Data.SqlTypes;

using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;


namespace Brareza.AssetContractCommon.DataAccessLayer
{
	public class AssetVersionRow
	{
		[ColumnNumber(0)]
		public Guid ProductGuid;
		[ColumnNumber(1)]
		public string SolutionName;
		[ColumnNumber(2)]
		public int  MajorVersion;
		[ColumnNumber(3)]
		public int MinorVersion;
		/// <summary>
		/// Build and Installdate are nullable, so a row can carry no value for them.
		/// </summary>
		[ColumnNumber(4)]
		public int? Build;
		[ColumnNumber(5)]
		public int ServicePack;
		[ColumnNumber(6)]
		public DateTime? Installdate;
	}

	public abstract class ProductInstallationDAL : DataAccessLayer<ProductInstallationDAL>
	{
		public abstract TypedRecordset<AssetVersionRow> spCMDB_AssetVersionGet(Guid ProductGuid);
		public abstract GuidCollection spCMDB_DataClassGetByProductGuid(Guid ProductGuid);
		public abstract void spAssetEnsureHistoryTableForTable(Guid tableGuid);
		/// <summary>
		/// Build is a plain int here, unlike the nullable Build read back in AssetVersionRow.
		/// </summary>
		public abstract void spCMDB_RecordProductVersion(Guid ProductGuid,
			string ProductName,
			int VersionMajor,
			int VersionMinor,
			int SP,
			int Build
			);	
}
}
