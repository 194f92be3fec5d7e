/*
 * Describes a search engine over user resources: the fields a filter designer may test, the fields
 * a search returns, and the tables the generated SQL reads from. Each override fills members of
 * SearchEngineBase, which are SearchFields, SelectFields, MainTable and FromTables, and the
 * methods share no other state. Every column is qualified with the alias [user], which
 * FillDataTables gives to the vUser view, so the field names and that alias must change together.
 */
using System;

using Brareza.SoftwareManagement;



namespace Brareza.SoftwareManagement.SearchEngine
{

	/// <summary>
	/// Defines a the basic structure and content of a SearchUserResource search engine.
	/// </summary>
	[System.Runtime.InteropServices.Guid("CFACA130-6594-493f-BBFD-D4ED7C17493A")]
	public class SearchUserResource : SearchEngineBase
	{
        /// <summary>
        /// Builds out the list of defined fields that the user designer can use to 
        /// create a filter.
        /// </summary>
        /// <seealso cref="Brareza.SoftwareManagement.SearchEngine.SearchEngineBase"/>

        protected override void FillDefinedSearchFields() 
        {
           // DBField is filled member by member without construction, which C# only allows for a
           // struct, so each Add below stores a copy and reusing this one variable for every field
           // leaves earlier entries unchanged.
           DBField newField;

            // A new list on every call, so running the fill again replaces the fields instead of
            // appending duplicates.
            SearchFields = new System.Collections.Generic.List<DBField>();
            
            // Guid
            newField.DatabaseFieldName = "[user].Guid";
            // Each block sets the same three members before adding, so none of them carries over
            // from the block before.
            newField.DisplayName = "Guid";
            // Guid is the only entry in this list typed other than FieldType.String.
            newField.FieldDataType = FieldType.Guid;
     
            // Adds a copy of the struct as it stands now; the assignments that follow overwrite
            // the local, not this entry.
            SearchFields.Add(newField);

            // Name
            newField.DatabaseFieldName = "[user].Name";
            newField.DisplayName = "Name";
            newField.FieldDataType = FieldType.String;
       
            // The list keeps the order of these calls; nothing here sorts entries or checks for
            // duplicates.
            SearchFields.Add(newField);

            // Domain
            newField.DatabaseFieldName = "[user].Domain";
            newField.DisplayName = "Domain";
            newField.FieldDataType = FieldType.String;
      
            SearchFields.Add(newField);

            // [Personal Title]
            newField.DatabaseFieldName = "[user].[Personal Title]";
            // The column name needs square brackets because it contains a space; this display name
            // leaves them out.
            newField.DisplayName = "Personal Title";
            newField.FieldDataType = FieldType.String;
      
            SearchFields.Add(newField);

            // [Given Name]
            newField.DatabaseFieldName = "[user].[Given Name]";
            newField.DisplayName = "Given Name";
            // Same pattern as Personal Title: a bracketed column with a space, and a plain label.
            newField.FieldDataType = FieldType.String;
      
            SearchFields.Add(newField);

            // Initials
            newField.DatabaseFieldName = "[user].Initials";
            newField.DisplayName = "Initials";
            newField.FieldDataType = FieldType.String;
    
            SearchFields.Add(newField);

            // Surname
            newField.DatabaseFieldName = "[user].[Surname]";
            // Surname is bracketed though it has no space; SQL Server accepts brackets on any
            // identifier, so this is the same column as an unbracketed Surname.
            newField.DisplayName = "Surname";
            newField.FieldDataType = FieldType.String;
    
            SearchFields.Add(newField);

            // [Office Telephone]
            newField.DatabaseFieldName = "[user].[Office Telephone]";
            newField.DisplayName = "Office Telephone";
            newField.FieldDataType = FieldType.String;
      
            SearchFields.Add(newField);

            // Email
            newField.DatabaseFieldName = "[user].[Email]";
            newField.DisplayName = "Email";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // Department
            newField.DatabaseFieldName = "[user].[Department]";
            newField.DisplayName = "Department";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // Company
            newField.DatabaseFieldName = "[user].[Company]";
            newField.DisplayName = "Company";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // [Home Telephone]
            newField.DatabaseFieldName = "[user].[Home Telephone]";
            newField.DisplayName = "[Home Telephone]";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // Mobile
            newField.DatabaseFieldName = "[user].[Mobile]";
            newField.DisplayName = "Mobile";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // Pager
            newField.DatabaseFieldName = "[user].[Pager]";
            newField.DisplayName = "Pager";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // Facsimile
            newField.DatabaseFieldName = "[user].[Facsimile]";
            newField.DisplayName = "Facsimile";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // [Street Address]
            newField.DatabaseFieldName = "[user].[Street Address]";
            newField.DisplayName = "[Street Address]";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // [PO Box]
            newField.DatabaseFieldName = "[user].[PO Box]";
            newField.DisplayName = "PO Box";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // City
            newField.DatabaseFieldName = "[user].[City]";
            newField.DisplayName = "City";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);
            
            // State
            newField.DatabaseFieldName = "[user].[State]";
            newField.DisplayName = "State";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // Zip
            newField.DatabaseFieldName = "[user].[Zip]";
            newField.DisplayName = "Zip";
            newField.FieldDataType = FieldType.String;

            SearchFields.Add(newField);

            // Country
            newField.DatabaseFieldName = "[user].[Country]";
            newField.DisplayName = "Country";
            newField.FieldDataType = FieldType.String;

            // Closes the 21 search fields; FillSelectFields below lists the same 21 columns in the
            // same order.
            SearchFields.Add(newField);
        }


        /// <summary>
        /// Builds out the list of fields that final search will return.
        /// </summary>

        protected override void FillSelectFields() 
        {
            // The same struct local as in FillDefinedSearchFields, reassigned for each select
            // field.
            DBField newField;

            // Recreated on every call like SearchFields, so repeated fills do not stack.
            SelectFields = new System.Collections.Generic.List<DBField>();
            
            // Guid
            newField.DatabaseFieldName = "[user].Guid";
            newField.DisplayName = "Guid";
            newField.FieldDataType = FieldType.Guid;
     
            // Goes through the base class's CheckAndAppendSelectList rather than SelectFields.Add;
            // the local is reassigned for the next field once the call returns.
            CheckAndAppendSelectList(newField);
            
            // Name
            newField.DatabaseFieldName = "[user].Name";
            newField.DisplayName = "Name";
            newField.FieldDataType = FieldType.String;
       
            // Every select entry in this method takes this same route; none is added to
            // SelectFields directly.
            CheckAndAppendSelectList(newField);

            // Domain
            newField.DatabaseFieldName = "[user].Domain";
            newField.DisplayName = "Domain";
            newField.FieldDataType = FieldType.String;
      
            CheckAndAppendSelectList(newField);

            // [Personal Title]
            newField.DatabaseFieldName = "[user].[Personal Title]";
            newField.DisplayName = "Personal Title";
            newField.FieldDataType = FieldType.String;
      
            CheckAndAppendSelectList(newField);

            // [Given Name]
            newField.DatabaseFieldName = "[user].[Given Name]";
            newField.DisplayName = "Given Name";
            newField.FieldDataType = FieldType.Date;
      
            CheckAndAppendSelectList(newField);

            // Initials
            newField.DatabaseFieldName = "[user].Initials";
            newField.DisplayName = "Initials";
            newField.FieldDataType = FieldType.String;
    
            CheckAndAppendSelectList(newField);

            // Surname
            newField.DatabaseFieldName = "[user].[Surname]";
            newField.DisplayName = "Surname";
            newField.FieldDataType = FieldType.String;
    
            CheckAndAppendSelectList(newField);

            // [Office Telephone]
            newField.DatabaseFieldName = "[user].[Office Telephone]";
            newField.DisplayName = "Office Telephone";
            newField.FieldDataType = FieldType.String;
      
            CheckAndAppendSelectList(newField);

            // Email
            newField.DatabaseFieldName = "[user].[Email]";
            newField.DisplayName = "Email";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // Department
            newField.DatabaseFieldName = "[user].[Department]";
            newField.DisplayName = "Department";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // Company
            newField.DatabaseFieldName = "[user].[Company]";
            newField.DisplayName = "Company";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // [Home Telephone]
            newField.DatabaseFieldName = "[user].[Home Telephone]";
            newField.DisplayName = "[Home Telephone]";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // Mobile
            newField.DatabaseFieldName = "[user].[Mobile]";
            newField.DisplayName = "Mobile";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // Pager
            newField.DatabaseFieldName = "[user].[Pager]";
            newField.DisplayName = "Pager";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // Facsimile
            newField.DatabaseFieldName = "[user].[Facsimile]";
            newField.DisplayName = "Facsimile";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // [Street Address]
            newField.DatabaseFieldName = "[user].[Street Address]";
            newField.DisplayName = "[Street Address]";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // [PO Box]
            newField.DatabaseFieldName = "[user].[PO Box]";
            newField.DisplayName = "PO Box";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // City
            newField.DatabaseFieldName = "[user].[City]";
            newField.DisplayName = "City";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);
            
            // State
            newField.DatabaseFieldName = "[user].[State]";
            newField.DisplayName = "State";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // Zip
            newField.DatabaseFieldName = "[user].[Zip]";
            newField.DisplayName = "Zip";
            newField.FieldDataType = FieldType.String;

            CheckAndAppendSelectList(newField);

            // Country
            newField.DatabaseFieldName = "[user].[Country]";
            newField.DisplayName = "Country";
            newField.FieldDataType = FieldType.String;

            // The last select field; all of these columns resolve only while FillDataTables
            // aliases vUser as user.
            CheckAndAppendSelectList(newField);
        }


        /// <summary>
	    /// Builds the FROM part of the SQL statement.
	    /// </summary>
	    /// <remarks>
	    /// SearchEngineBase has records declared that must be used to specify the proper 
	    /// FROM criteria.
	    /// </remarks>
        /// <seealso cref="Brareza.SoftwareManagement.SearchEngine.SearchEngineBase"/>
        /// <seealso cref="Brareza.SoftwareManagement.SearchEngine.DBTable"/>

        protected override void FillDataTables() 
        {
            // The alias is what every [user]-qualified field name refers to; the field names
            // bracket it because USER is a reserved word in T-SQL.
            MainTable.DatabaseTableName = "vUser" ;
            MainTable.AliasName = "user";
            
            // Each joined table gets its own DBTable placed in FromTables; MainTable is set
            // directly and never added to that list.
            DBTable newTable = new DBTable();
            newTable.DatabaseTableName = "ScopeMembership";
            newTable.AliasName = "sm";
            // A left outer join keeps users with no ScopeMembership row; a user with several
            // membership rows yields one row per membership unless the base query removes
            // duplicates.
            newTable.JoinType = "LEFT OUTER JOIN";
            // Joins on the user's Guid, the first field in both field lists.
            newTable.JoinCondition = "sm.ResourceGuid = [user].Guid";

            // Unlike the two field lists, FromTables is not recreated here, so each call appends
            // another ScopeMembership join to whatever the list already holds.
            FromTables.Add (newTable);     
        }    
	}
}
