using System;
using System.Collections.Generic;
using System.Data;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ResourceManagement.Database.DataAccessLayer
{
	// A column of a table that has a default value.
	public class DefaultColumnValue
	{
		[ColumnNumber(0)]
		public string ColumnName;
		[ColumnNumber(1)]
		public string DefaultValue;
	}

	// The SQL type of a table column.
	public class ColumnType
	{
		[ColumnNumber(0)]
		public string ColumnName;
		[ColumnNumber(1), StringIntern]
		public string TypeName;
	}

	// Table and data class metadata the resource management cache loads.
	public abstract class DatabaseHelper : DataAccessLayer<DatabaseHelper>
	{
		public abstract DataTable spGetResourceDataClasses(Guid ResourceGuid, Guid ResourceTypeGuid);

		public abstract List<DefaultColumnValue> spGetDefaultColumnValuesForTable(string TableName);

		public abstract List<ColumnType> spColumnTypesGet(string TableName);
	}
}
