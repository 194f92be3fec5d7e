/*
 * Declares two abstract queries over a group of resource items. One returns data class Guids and
 * the other resource association type Guids, each paired with a count, and the second also filters
 * by a role string.
 */
using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.Database;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.AssetContractCommon.DataAccessLayer
{
	public class DataClassCountsRow
	{
		[ColumnNumber(0)]
		public Guid DataClassGuid;
		[ColumnNumber(1)]
		public int Count;
	}

	public class ResourceAssociationTypeRow
	{
		[ColumnNumber(0)]
		public Guid ResourceAssociationTypeGuid;
		[ColumnNumber(1)]
		public int Count;
	}

	public abstract class CustomResourceItemEditorDAL : DataAccessLayer<CustomResourceItemEditorDAL>
	{
		/// <summary>
		/// The item Guids are passed as one string rather than as a collection, so callers must
		/// join them into it before the call.
		/// </summary>
		public abstract List<DataClassCountsRow> spGetCommonDataClassesFromResourceItems(string ResourceItemGuids);
		public abstract List<ResourceAssociationTypeRow> spGetCommonResourceAssociationsFromResourceItems(string ResourceItemGuids, string Role);
	}
}
