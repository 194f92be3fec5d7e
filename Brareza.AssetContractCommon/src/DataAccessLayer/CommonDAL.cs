/*
 * Declares shared abstract data-access calls for counting rows in a named table, finding the base
 * resource type Guids and localised item names for a resource type, and reading an item's state or
 * product Guid, renaming, and producing a new user-defined type name. Results come back in three
 * shapes: typed recordsets of the small row classes, plain lists, and out parameters.
 */
using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.Database;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.AssetContractCommon.DataAccessLayer
{	
	public class BaseResourceTypeGuidRow
	{
		[ColumnNumber(0)]
		public Guid BaseResourceTypeGuid;
	}

	public class ResourceItemRow
	{
		[ColumnNumber(0)]
		public string Name;
		[ColumnNumber(1)]
		public Guid Guid;
	}

	public abstract class CommonDAL : DataAccessLayer<CommonDAL>
	{
		public abstract int spCMDB_CountNWithCondition(string tableName, string condition);
		/// <summary>
		/// Same call as the one above, but with no condition argument.
		/// </summary>
		public abstract int spCMDB_CountNWithCondition(string tableName);
		public abstract TypedRecordset<BaseResourceTypeGuidRow> spCMDB_GetBaseResourceTypeGuid(Guid ResourceItemGuid);
		public abstract TypedRecordset<ResourceItemRow> spCMDB_GetLocalisedResourceItemNamesByType(Guid ResourceTypeGuid, string Culture);
		public abstract List<Guid> spCMDB_GetBaseResourceTypeGuidsForType(Guid ResourceTypeGuid);
		/// <summary>
		/// Returns nothing directly; the item's state comes back only through the out parameter, as
		/// do the results of the name and product Guid calls below.
		/// </summary>
		public abstract void spCMDB_GetItemState(Guid Guid, out string State);
		public abstract void spCMDB_GetNewUserDefinedResourceTypeName(string resTypeName, string culture, out string newName);
		public abstract void spCMDB_Rename(string oldName, string newName, string objtype);
		public abstract void spCMDB_GetItemProductGuid(Guid itemGuid, out Guid productGuid);
	}
}
