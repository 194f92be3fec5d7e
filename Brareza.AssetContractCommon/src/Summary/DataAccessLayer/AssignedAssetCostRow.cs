/*
 * Row for the recordset returned by spCMDB_AssignedAssetCostSummary; each public field is filled
 * from the result column given by its ColumnNumber attribute, so each number must match that
 * column's position in the procedure's output.
 */
using System;
using System.Data.Common;
using Brareza.Database.DataAccessLayer.Attributes;


namespace Brareza.AssetContractCommon.Summary.DataAccessLayer
{
	public class AssignedAssetCostRow
	{
		[ColumnNumber( 0 )]
		public string Name;


		[ColumnNumber( 1 )]
		public Guid ResourceTypeGuid;


		[ColumnNumber( 2 )]
		public Guid _Guid;


		[ColumnNumber( 3 )]
		public string SystemNumber;


		[ColumnNumber( 4 )]
		public string SerialNumber;


		[ColumnNumber( 5 )]
		public int NumOfCount;


		[ColumnNumber( 6 )]
		public double Cost;
		

		//---------------------------------------------------------------------
		//	Constructor
		//---------------------------------------------------------------------
		public AssignedAssetCostRow() {}
	}
}
