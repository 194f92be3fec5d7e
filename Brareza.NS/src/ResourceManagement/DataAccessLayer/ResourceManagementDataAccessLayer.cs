using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ResourceManagement.DataAccessLayer
{
	// A merge key of a resource type: a key name, or the Guid of a resource type key.
	public class ResourceTypeMergeKeyRow
	{
		[ColumnNumber(0)]
		public string KeyName;
		[ColumnNumber(1)]
		public Guid? KeyGuid;
	}

	// A promotion key of a resource type: a key name, or the Guid of a resource type key.
	public class ResourceTypePromoteKeyRow
	{
		[ColumnNumber(0)]
		public string KeyName;
		[ColumnNumber(1)]
		public Guid? KeyGuid;
	}

	public class ResourceTypeBaseRow
	{
		[ColumnNumber(0)]
		public Guid ResourceTypeGuid;
	}

	public class ResourceGuidRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
	}

	public class ResourceTypeKeyRow
	{
		[ColumnNumber(0)]
		public Guid ResourceTypeKeyGuid;
		[ColumnNumber(1)]
		public string ResourceTypeKeyName;
	}

	// One statement of the SQL that creates a resource view; "GO" separates the batches.
	public class ResourceViewSqlRow
	{
		[ColumnNumber(0)]
		public string SqlStatement;
	}

	// Resource types: hierarchy, keys, views and the resources of a type.
	public abstract class ResourceManagementDataAccessLayer : DataAccessLayer<ResourceManagementDataAccessLayer>
	{
		public abstract void spResourceTypeMergeKeyInsert3(Guid ResourceTypeGuid, string KeyName, Guid? KeyGuid);

		public abstract List<ResourceTypeMergeKeyRow> spResourceTypeMergeKeyGet1(Guid ResourceTypeGuid);

		public abstract List<ResourceTypePromoteKeyRow> spResourceTypePromoteKeyGet1(Guid ResourceTypeGuid);

		public abstract List<ResourceTypeKeyRow> spResourceTypeKeysGet(Guid ResourceTypeGuid, Guid KeyInterfaceGuid, string Culture);

		public abstract void spResourceUpdateResourcesClassGuid(Guid ResourceTypeGuid, Guid ResourceTypeClassGuid);

		public abstract void spResourcePartitionResourceData(Guid ResourceTypeGuid);

		// The base types of the resource type, whose data the type's change affects.
		public abstract List<ResourceTypeBaseRow> spResourceTypeGetBaseTypes(Guid ResourceTypeGuid);

		public abstract List<ResourceGuidRow> spResourceGetResourcesByType(Guid ResourceTypeGuid);

		// Calls the load-all procedure of a partitioned resource type, named by the first parameter.
		[UseFirstParameterAsProcedureName]
		public abstract List<ResourceGuidRow> spPartitionedResourceLoadAll(string LoadAllProcedureName);

		public abstract DataTable spGetResourceTypeFromBaseType(Guid BaseResourceTypeGuid, string Culture, bool IncludeHidden);

		public abstract DataTable spGetResourceTypeHierarchy(string Culture, bool IncludeHidden);

		public abstract List<ResourceViewSqlRow> spResourceTypeGetCreateResourceItemViewSql(Guid ResourceTypeGuid, bool DropOnly, string ViewName, ResourceViewType ViewType);
	}
}
