/*
 * Row for spDepartmentAssetRolledUpCosts: a GUID, name and level plus direct and rolled-up user
 * counts, asset costs and asset counts, each field bound to the result column numbered in its
 * attribute.
 */
using System;
using System.Data.Common;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;


namespace Brareza.AssetContractCommon.Summary.DataAccessLayer
{
	public class DepartmentAssignedUsersSummaryRow
	{
		[ColumnNumber( 0 )]
		public Guid Guid;


		[ColumnNumber( 1 )]
		public string Name;


		[ColumnNumber( 2 )]
		public int Level;


		[ColumnNumber( 3 )]
		public int UserCount;


		[ColumnNumber( 4 )]
		public int UserRollupCount;


		[ColumnNumber( 5 )]
		public double AssetDirectCost;


		[ColumnNumber( 6 )]
		public double AssetRollupCost;


		[ColumnNumber( 7 )]
		public int AssetCount;


		[ColumnNumber( 8 )]
		public int AssetRollupCount;
	}
}
