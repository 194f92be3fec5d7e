/*
 * Row for the spCMDB_AssignedContractSummary recordset: name, GUID and count, each filled from the
 * result column given by its ColumnNumber attribute.
 */
using System;
using System.Data.Common;
using Brareza.Database.DataAccessLayer.Attributes;


namespace Brareza.AssetContractCommon.Summary.DataAccessLayer
{
	public class AssignedContractRow
	{
		[ColumnNumber( 0 )]
		public string Name;


		[ColumnNumber( 1 )]
		public Guid Guid;


		[ColumnNumber( 2 )]
		public int Count;
		

		//---------------------------------------------------------------------
		//	Constructor
		//---------------------------------------------------------------------
		public AssignedContractRow() {}
	}
}
