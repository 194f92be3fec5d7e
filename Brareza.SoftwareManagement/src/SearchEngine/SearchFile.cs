/*
 * Search engine for file resources: the vFile view aliased "fi" is the main table, with file
 * details and scope membership left-joined, and the file Guid and Name are both selected and
 * searchable.
 */
using System;
using System.Collections.Generic;

using Brareza.NS;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;

namespace Brareza.SoftwareManagement.SearchEngine
{
	[System.Runtime.InteropServices.GuidAttribute("a669e6db-023f-4926-bef3-d7dd495c3a53")]
	public class SearchFile : SearchEngineBase
	{
		/// <summary>
		/// SearchOn must be "ItemGuid" or "Name", in any case; any other name fails the search.
		/// </summary>
		protected override void FillDefinedSearchFields()
		{
			SearchFields = new List<DBField>();
			DBField df;
			// DBField is a value type, so Add stores a copy and the same local can be reused for
			// the next field.
			df.DatabaseFieldName = "fi.Guid";
			df.DisplayName = "ItemGuid";
			df.FieldDataType = FieldType.Guid;
			SearchFields.Add(df);

			df.DatabaseFieldName = "fi.Name";
			df.DisplayName = "Name";
			df.FieldDataType = FieldType.String;
			SearchFields.Add(df);

		}

		protected override void FillSelectFields()
		{
			SelectFields = new List<DBField>();
			DBField df;

			df.DatabaseFieldName = "fi.Guid";
			df.DisplayName = "ItemGuid";
			df.FieldDataType = FieldType.Guid;
			// "fi" matches MainTable's alias, so each field passes the table check.
			CheckAndAppendSelectList(df);

			df.DatabaseFieldName = "fi.Name";
			df.DisplayName = "Name";
			df.FieldDataType = FieldType.String;
			CheckAndAppendSelectList(df);

		}
		protected override void FillDataTables()
		{
			MainTable.DatabaseTableName = "vFile";
			MainTable.AliasName = "fi";

			FromTables = new List<DBTable>();
			DBTable dbt;
			dbt.DatabaseTableName = "Inv_File_Details";
			dbt.AliasName = "fd";
			dbt.JoinType = "LEFT OUTER JOIN";
			// Joined here under alias "sm", because the base WHERE clause filters on
			// sm.ScopeCollectionGuid.
			dbt.JoinCondition = "fi.Guid = fd._ResourceGuid";
			FromTables.Add(dbt);

			dbt.DatabaseTableName = "ScopeMembership";
			dbt.AliasName = "sm";
			dbt.JoinType = "LEFT OUTER JOIN";
			dbt.JoinCondition = "sm.ResourceGuid =  fi.Guid";
			FromTables.Add(dbt);


		}
	}
}
