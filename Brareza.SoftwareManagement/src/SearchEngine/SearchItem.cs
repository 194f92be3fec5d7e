/*
 * Search engine for generic items: the Item table aliased "it" is the main table, with
 * ScopeMembership joined as "sm" for the base scope filter. Guid, class, name, description and
 * creation date are searchable, and creator is also selected.
 */
using System;
using System.Collections.Generic;

namespace Brareza.SoftwareManagement.SearchEngine
{
	public class SearchItem : SearchEngineBase
	{
		protected override void FillDefinedSearchFields()
		{
			// Search display names include spaces ("Class Guid", "Created Date"), so SearchOn must
			// use them as written, though case is ignored.
			this.SearchFields = new List<DBField>();

			DBField f;
			f.DatabaseFieldName = "it.Guid";
			f.DisplayName = "Guid";
			f.FieldDataType = FieldType.Guid;
			this.SearchFields.Add(f);

			f.DatabaseFieldName = "it.ClassGuid";
			f.DisplayName = "Class Guid";
			f.FieldDataType = FieldType.Guid;
			this.SearchFields.Add(f);

			f.DatabaseFieldName = "it.Name";
			f.DisplayName = "Name";
			f.FieldDataType = FieldType.String;
			this.SearchFields.Add(f);

			f.DatabaseFieldName = "it.Description";
			f.DisplayName = "Description";
			f.FieldDataType = FieldType.String;
			this.SearchFields.Add(f);


			f.DatabaseFieldName = "it.CreatedDate";
			f.DisplayName = "Created Date";
			f.FieldDataType = FieldType.Date;
			this.SearchFields.Add(f);

		}


		/// <summary>
		/// The select aliases differ from the search names in places ("ClassGuid" here against
		/// "Class Guid"), so DataSet columns and SearchOn values do not always match.
		/// </summary>
		protected override void FillSelectFields()
		{
			SelectFields = new List<DBField>();

			DBField f;
			f.DatabaseFieldName = "it.Guid";
			f.DisplayName = "Guid";
			f.FieldDataType = FieldType.Guid;
			CheckAndAppendSelectList(f);

			f.DatabaseFieldName = "it.ClassGuid";
			f.DisplayName = "ClassGuid";
			f.FieldDataType = FieldType.Guid;
			CheckAndAppendSelectList(f);

			f.DatabaseFieldName = "it.Name";
			f.DisplayName = "Name";
			f.FieldDataType = FieldType.String;
			CheckAndAppendSelectList(f);

			f.DatabaseFieldName = "it.Description";
			f.DisplayName = "Description";
			f.FieldDataType = FieldType.String;
			CheckAndAppendSelectList(f);

			f.DatabaseFieldName = "it.CreatedBy";
			f.DisplayName = "Created By";
			f.FieldDataType = FieldType.String;
			CheckAndAppendSelectList(f);

			f.DatabaseFieldName = "it.CreatedDate";
			f.DisplayName = "Created Date";
			f.FieldDataType = FieldType.Date;
			CheckAndAppendSelectList(f);

		}
		/// <summary>
		/// Appends to the list LoadDefaults has just recreated, rather than replacing it as
		/// SearchFile does.
		/// </summary>
		protected override void FillDataTables()
		{
			MainTable.DatabaseTableName = "Item";
			MainTable.AliasName = "it";

			DBTable t = new DBTable();
			t.DatabaseTableName = "ScopeMembership";
			t.AliasName = "sm";
			t.JoinType = "LEFT OUTER JOIN";
			t.JoinCondition = "sm.ResourceGuid = it.Guid";
			FromTables.Add(t);
		}
		
	}
}
