namespace Brareza.AssetContractCommon.DataAccessLayer
{
	using System;
    using System.Collections.Generic;

	using Brareza.NS.DataAccessLayer;
	using Brareza.Database.DataAccessLayer.Attributes;

	/// <summary>
	/// One row per existing owner, with the name read from the first result column.
	/// </summary>
	public class OwnerRow
	{
		/// <summary>
		/// Maps this field to result column 0 by position rather than by name, so the column order
		/// in the query must not change.
		/// </summary>
		[ColumnNumberAttribute(0)]
		public string Name;
		
	}
	//Setup this Data Access Layer, we are using a SQL database, yours could very well be different.
	[RequiredResourceProvider(ResourceProviders.SQL, typeof(AssignAssetsOwnerDAL))]
	public abstract class AssignAssetsOwnerDAL : Brareza.NS.DataAccessLayer.DataAccessLayer<AssignAssetsOwnerDAL>
	{
		// This method is used to execute the given text from the database
		[ExecuteReaderMethod()]
        public abstract List<OwnerRow> spCMDB_AssignAssetsOwner_GetExistingOwnersList(int MaxRow, string IncludeGuids, Guid ResourceType);
 	}
}
