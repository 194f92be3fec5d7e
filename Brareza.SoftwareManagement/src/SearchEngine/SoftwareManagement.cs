/*
 * Defines search engines for software resources: products, companies, components, installation
 * files and types, plus an MSI installation file search with empty settings. Each class overrides
 * the SearchEngineBase fill hooks to declare searchable fields, returned columns, a main table
 * with alias, and a LEFT OUTER JOIN to ScopeMembership as sm. The product and component searches
 * first fill a session temp table in pre-select SQL, query it as their main table, and drop it in
 * post-select SQL, so those three pieces must run in that order within one session. The component
 * search also builds its own WHERE fragments for association, base resource type and
 * installed-on-computer criteria.
 */
namespace Brareza.SoftwareManagement.SearchEngine
{
    public class SearchMsiSoftwareInstallationFile : SearchEngineBase
    {
        #region protected overriden methods

        protected override void FillDefinedSearchFields()
        {
            SearchFields = new System.Collections.Generic.List<DBField>();
        }

        protected override void FillSelectFields()
        {
            SelectFields = new System.Collections.Generic.List<DBField>();
        }

        protected override void FillDataTables()
        {
            MainTable.DatabaseTableName = "";
            MainTable.AliasName = "";
        }

        #endregion
    }

    /// <summary>
    /// Searches software products through a temp table filled by a table-valued function for the
    /// current UI culture. The Guid attribute fixes the value that Type.GUID reports for this
    /// class.
    /// </summary>
    [System.Runtime.InteropServices.Guid("6ca273f5-4333-48a9-9185-29f59e8d90ef")]
    public class SearchSoftwareProduct : SearchEngineBase
    {
        #region protected overriden methods

        /// <summary>
        /// Each DisplayName is the key a search entry uses to pick a field, and DatabaseFieldName
        /// is the aliased column the condition is written against. The alias sprod must match the
        /// alias set in FillDataTables.
        /// </summary>
        protected override void FillDefinedSearchFields()
        {
            SearchFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "sprod.Guid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sprod.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sprod.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sprod.CreatedDate";
            field.DisplayName = "SoftwareProductCreatedDate";
            field.FieldDataType = FieldType.Date;
            SearchFields.Add(field);

            // The software type and company Guids are registered as search fields but are not in
            // FillSelectFields, so they can filter results without being returned.
            field.DatabaseFieldName = "sprod.SoftwareTypeGuid";
            field.DisplayName = "SoftwareTypeGuid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sprod.SoftwareTypeName";
            field.DisplayName = "SoftwareTypeName";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sprod.CompanyGuid";
            field.DisplayName = "CompanyGuid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sprod.CompanyName";
            field.DisplayName = "CompanyName";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);
        }

        /// <summary>
        /// Builds the batch that prepares #SWProductSearch before the main select. The culture name
        /// is inserted into the SQL text, so for a UI culture of "de-DE" the function is called as
        /// fnSoftwareProductSearch('de-DE').
        /// </summary>
        protected override string FillPreSelectSQL()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            // The batch drops any existing #SWProductSearch, recreates it with nine columns, and
            // fills it with SELECT *. The function's result columns must therefore match these
            // nine columns in order and type. ParentFolderGuid is stored here but is not among the
            // search or select fields.
            sql.AppendFormat(@"IF OBJECT_ID ('#SWProductSearch', 'U') IS NOT NULL
	                           DROP TABLE #SWProductSearch
	                           CREATE TABLE #SWProductSearch
                               (
									Guid uniqueidentifier NOT NULL,
									Name NVARCHAR(250) NULL,
									Description NVARCHAR(1000) NULL,
									CreatedDate DATETIME,
									SoftwareTypeGuid uniqueidentifier NULL,
									SoftwareTypeName NVARCHAR(250) NULL,
									CompanyGuid uniqueidentifier NULL,
									CompanyName NVARCHAR(250) NULL,
									ParentFolderGuid uniqueidentifier
                              )
	                           INSERT INTO #SWProductSearch
	                           SELECT * FROM [dbo].[fnSoftwareProductSearch]('{0}')", System.Globalization.CultureInfo.CurrentUICulture.Name);
            return sql.ToString();
        }

        /// <summary>
        /// Drops the temp table created in FillPreSelectSQL after the select has run. The two
        /// methods must stay paired on the table name.
        /// </summary>
        protected override string FillPostSelectSQL()
        {
            return @"
DROP TABLE #SWProductSearch";
        }

        /// <summary>
        /// Returns six of the eight searchable columns, leaving out the type and company Guids. The
        /// display names must match those in FillDefinedSearchFields where a column is both
        /// searchable and returned.
        /// </summary>
        protected override void FillSelectFields()
        {
            SelectFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "sprod.Guid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sprod.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sprod.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sprod.CreatedDate";
            field.DisplayName = "SoftwareProductCreatedDate";
            field.FieldDataType = FieldType.Date;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sprod.SoftwareTypeName";
            field.DisplayName = "SoftwareTypeName";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sprod.CompanyName";
            field.DisplayName = "CompanyName";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);
        }

        /// <summary>
        /// The main table is the session temp table, so the query built from these tables only
        /// works after the pre-select SQL has created and filled it.
        /// </summary>
        protected override void FillDataTables()
        {
            MainTable.DatabaseTableName = "#SWProductSearch";
            MainTable.AliasName = "sprod";

            // The outer join keeps products that have no ScopeMembership row, and it lets other
            // conditions refer to alias sm. A product with several memberships can appear once per
            // matching sm row.
            DBTable table = new DBTable();
            table.DatabaseTableName = "ScopeMembership";
            table.AliasName = "sm";
            table.JoinType = "LEFT OUTER JOIN";
            table.JoinCondition = "sm.ResourceGuid =  sprod.Guid";
            FromTables.Add(table);
        }

        #endregion

    }

    /// <summary>
    /// Searches software companies directly in the vCompany view, with no temp table and no pre- or
    /// post-select SQL.
    /// </summary>
    [System.Runtime.InteropServices.Guid("88a50b6f-3983-42d7-bb66-eab8ed7bdb1a")]
    public class SearchSoftwareCompany : SearchEngineBase
    {
        #region protected overriden methods

        protected override void FillDefinedSearchFields()
        {
            SearchFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            // The company key column is _ResourceGuid in the view, but it is exposed under the
            // display name "Guid" like the other engines' keys.
            field.DatabaseFieldName = "comp._ResourceGuid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "comp.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "comp.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);
        }

        protected override void FillSelectFields()
        {
            SelectFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "comp._ResourceGuid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "comp.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "comp.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);
        }

        protected override void FillDataTables()
        {
            // The ScopeMembership join condition below uses comp._ResourceGuid, so it depends on
            // this alias and the view's key column.
            MainTable.DatabaseTableName = "vCompany";
            MainTable.AliasName = "comp";

            DBTable table = new DBTable();
            table.DatabaseTableName = "ScopeMembership";
            table.AliasName = "sm";
            table.JoinType = "LEFT OUTER JOIN";
            table.JoinCondition = "sm.ResourceGuid = comp._ResourceGuid";
            FromTables.Add(table);
        }
        #endregion
    }

    /// <summary>
    /// Searches software components through the #SWSearch temp table, which a stored procedure
    /// fills for the current UI culture. It adds association, base resource type and
    /// installed-on-computer criteria through FillDerivedClassWhereCondition.
    /// </summary>
    [System.Runtime.InteropServices.Guid("1652c769-eecc-4b78-a9fe-87bd3cfb8658")]
    public class SearchSoftwareComponent : SearchEngineBase
    {
        #region protected overriden methods

        protected override string FillPreSelectSQL()
        {
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            // INSERT ... EXEC requires the procedure's result set to match these fifteen columns
            // in order and type. IconType is the only column declared NOT NULL after Guid, so any
            // row with a null IconType makes the insert fail.
            sql.AppendFormat(
                      @"IF OBJECT_ID ('#SWSearch', 'U') IS NOT NULL
	                           DROP TABLE #SWSearch
	                           CREATE TABLE #SWSearch
                              (
		                           Guid uniqueidentifier NOT NULL,
		                           Name NVARCHAR(250) NULL,
		                           Description NVARCHAR(1000) NULL,
		                           Version NVARCHAR(128) NULL,
		                           SoftwareComponentTypeGuid uniqueidentifier NULL,
		                           SoftwareComponentTypeName NVARCHAR(250) NULL,
		                           IconType VARCHAR(18) NOT NULL,
                                   InvariantTypeName NVARCHAR(250) NULL,
		                           SoftwareComponentCreatedDate DATETIME NULL,
		                           SoftwareProductGuid uniqueidentifier NULL,
		                           SoftwareProductName NVARCHAR(250) NULL,
		                           SoftwareTypeGuid uniqueidentifier NULL,
		                           SoftwareTypeName NVARCHAR(250) NULL,
		                           CompanyGuid uniqueidentifier NULL,
		                           CompanyName NVARCHAR(250) NULL
                              )
	                           INSERT INTO #SWSearch
	                           EXEC [dbo].[spSWResourceSearch] 
	                           @LocaleString = N'{0}'",
                      System.Globalization.CultureInfo.CurrentUICulture.Name);
            return sql.ToString();
        }
        /// <summary>
        /// Drops #SWSearch once the main select has finished. It must keep the table name used in
        /// FillPreSelectSQL.
        /// </summary>
        protected override string FillPostSelectSQL()
        {
            return @"
DROP TABLE #SWSearch";
        }

        /// <summary>
        /// Registers thirteen column-backed fields plus three fields with no database column. Those
        /// three are built into SQL by FillDerivedClassWhereCondition instead of by a plain column
        /// comparison.
        /// </summary>
        protected override void FillDefinedSearchFields()
        {
            DBField field = new DBField();
            field.DatabaseFieldName = "sc.Guid";
            field.DisplayName = "ItemGuid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.Version";
            field.DisplayName = "Version";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.SoftwareComponentTypeGuid";
            field.DisplayName = "SoftwareComponentTypeGuid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            // Filtering on the display name "SoftwareComponentTypeName" compares against the
            // InvariantTypeName column. The returned column with that display name is
            // sc.SoftwareComponentTypeName.
            field.DatabaseFieldName = "sc.InvariantTypeName";
            field.DisplayName = "SoftwareComponentTypeName";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.IconType";
            field.DisplayName = "IconType";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.SoftwareComponentCreatedDate";
            field.DisplayName = "SoftwareComponentCreatedDate";
            field.FieldDataType = FieldType.Date;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.SoftwareProductGuid";
            field.DisplayName = "SoftwareProductGuid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.SoftwareProductName";
            field.DisplayName = "SoftwareProductName";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.SoftwareTypeGuid";
            field.DisplayName = "SoftwareTypeGuid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.SoftwareTypeName";
            field.DisplayName = "SoftwareTypeName";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.CompanyGuid";
            field.DisplayName = "CompanyGuid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sc.CompanyName";
            field.DisplayName = "CompanyName";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            // Association, BaseResourceType and InstalledOnComputer have empty column names and
            // the Association or Custom type. FillDerivedClassWhereCondition switches on these
            // types and on these exact display names.
            field.DatabaseFieldName = "";
            field.DisplayName = "Association";
            field.FieldDataType = FieldType.Association;
            SearchFields.Add(field);

            field.DatabaseFieldName = "";
            field.DisplayName = "BaseResourceType";
            field.FieldDataType = FieldType.Custom;
            SearchFields.Add(field);

            field.DatabaseFieldName = "";
            field.DisplayName = "InstalledOnComputer";
            field.FieldDataType = FieldType.Custom;
            SearchFields.Add(field);
        }

        /// <summary>
        /// Returns ten columns. The Guid columns for component type, product, software type and
        /// company are searchable but not returned, and ItemGuid carries the component's own Guid.
        /// </summary>
        protected override void FillSelectFields()
        {
            SelectFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "sc.Guid";
            field.DisplayName = "ItemGuid";
            field.FieldDataType = FieldType.Guid;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.Version";
            field.DisplayName = "Version";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.SoftwareComponentTypeName";
            field.DisplayName = "SoftwareComponentTypeName";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.IconType";
            field.DisplayName = "IconType";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.SoftwareComponentCreatedDate";
            field.DisplayName = "SoftwareComponentCreatedDate";
            field.FieldDataType = FieldType.Date;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.SoftwareProductName";
            field.DisplayName = "SoftwareProductName";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.SoftwareTypeName";
            field.DisplayName = "SoftwareTypeName";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sc.CompanyName";
            field.DisplayName = "CompanyName";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

        }

        /// <summary>
        /// Sets the temp table as the main table, with alias sc. Every condition in
        /// FillDerivedClassWhereCondition starts with "sc.Guid IN", so it relies on this alias.
        /// </summary>
        protected override void FillDataTables()
        {
            MainTable.DatabaseTableName = "#SWSearch";
            MainTable.AliasName = "sc";
            // The entry is appended with its single quotes exactly as written.
            OrderByFields.Add("'Name'");

            DBTable table = new DBTable();
            table.DatabaseTableName = "ScopeMembership";
            table.AliasName = "sm";
            table.JoinType = "LEFT OUTER JOIN";
            table.JoinCondition = "sm.ResourceGuid = sc.Guid";
            FromTables.Add(table);
        }

        /// <summary>
        /// Builds a WHERE fragment for the three non-column fields, and returns an empty string for
        /// every other field. For an Association field, se.Criteria chooses the association type
        /// and which end of ResourceAssociation the component must be on. se.Value, when given,
        /// filters on the resource at the other end by Guid or name. Every result has the form
        /// sc.Guid IN (subquery), so extra rows from the outer joins inside the subquery never
        /// duplicate component rows.
        /// </summary>
        protected override string FillDerivedClassWhereCondition(SearchEntry se)
        {
            DBField field = GetDefinedSearchField(se.SearchOn);
            if (field.FieldDataType == FieldType.Association)
            {
                System.Guid AssociationTypeGuid = System.Guid.Empty;
                AssociationTypeResource associationTypeResource = AssociationTypeResource.IsChild;
                // Criteria are matched after lowercasing, so "Depends" and "DEPENDS" pick the same
                // case. For example, "i depend on" selects IsChild with the depends-on
                // association, so the component is taken from ParentResourceGuid. "depends"
                // selects IsParent with the same association, so the component is taken from
                // ChildResourceGuid.
                switch (se.Criteria.ToLower())
                {
                    case "depends":
                        associationTypeResource = AssociationTypeResource.IsParent;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentDependsonSoftwareComponent;
                        break;

                    case "i depend on":
                        associationTypeResource = AssociationTypeResource.IsChild;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentDependsonSoftwareComponent;
                        break;

                    case "supersede":
                        associationTypeResource = AssociationTypeResource.IsChild;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentSupercedesSoftwareComponent;
                        break;

                    case "supersede me":
                        associationTypeResource = AssociationTypeResource.IsParent;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentSupercedesSoftwareComponent;
                        break;

                    case "i contain":
                        associationTypeResource = AssociationTypeResource.IsChild;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentContainsSoftwareComponent;
                        break;

                    case "contains":
                        associationTypeResource = AssociationTypeResource.IsParent;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentContainsSoftwareComponent;
                        break;

                    // Conflicts are the only criterion that uses IsBoth, so a component matches on
                    // either end of the association.
                    case "has conflicts":
                        associationTypeResource = AssociationTypeResource.IsBoth;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.SoftwareComponentConflictsWithSoftwareComponent;
                        break;

                    case "with command line":
                        associationTypeResource = AssociationTypeResource.IsParent;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.ProgramInstallsSoftwareComponent;
                        break;

                    case "installed by package":
                        associationTypeResource = AssociationTypeResource.IsParent;
                        AssociationTypeGuid = Brareza.SoftwareManagement.Constants.ResourceAssociations.PackageInstallsSoftwareComponent;
                        break;

                    // The two rule criteria use association Guids from InventoryRuleManagement
                    // constants rather than SoftwareManagement constants. Both put the component
                    // on the parent side.
                    case "has applicability rule":
                        associationTypeResource = AssociationTypeResource.IsChild;
                        AssociationTypeGuid = Brareza.InventoryRuleManagement.Constants.ResourceAssociations.ResourceIsApplicable;
                        break;

                    case "has detection rule":
                        associationTypeResource = AssociationTypeResource.IsChild;
                        AssociationTypeGuid = Brareza.InventoryRuleManagement.Constants.ResourceAssociations.ResourceIsInstalled;
                        break;

                    // Any criteria text outside the cases above stops the search with an
                    // exception. The original casing of the criteria is kept in the message.
                    default:
                        throw new Brareza.NS.Exceptions.BrireRenException(string.Format("Invalid criteria - {0}", se.Criteria));
                }

                string whereByComponentGuid = string.Empty;
                string whereByComponentName = string.Empty;
                // An empty value or a lone "%" (compared ignoring case) means no value filter. The
                // subquery then matches any association of the chosen type, and both condition
                // strings stay empty.
                if (se != null && !string.IsNullOrEmpty(se.Value) && string.Compare(se.Value, "%", true) != 0)
                {
                    DBField d = new DBField();
                    d.DatabaseFieldName = "ri.Guid";
                    d.FieldDataType = FieldType.Guid;
                    // Both conditions are built from the same search entry against vResourceItem
                    // alias ri, one on Guid and one on Name. They are later joined with OR, so a
                    // value that matches either the related resource's Guid or its name is enough.
                    whereByComponentGuid = GetConditionString(se, d, "LIKE", "%", "%", "OR");

                    d.DatabaseFieldName = "ri.Name";
                    d.FieldDataType = FieldType.String;
                    whereByComponentName = GetConditionString(se, d, "LIKE", "%", "%", "OR");
                }

                // These defaults serve IsParent and, where used, IsBoth. The component is the
                // child of the association and ri is joined on the parent. For "installed by
                // package", the component Guid is taken from ChildResourceGuid and the value is
                // matched against the package through ParentResourceGuid.
                var selectGuid = "ra.ChildResourceGuid";
                var thisResourceGuid = "ra.ChildResourceGuid";
                var relatedResourceGuid = "ra.ParentResourceGuid";
                // IsChild reverses every column, so the component is the parent and the related
                // resource is the child.
                if (associationTypeResource == AssociationTypeResource.IsChild)
                {
                    selectGuid = "ra.ParentResourceGuid";
                    thisResourceGuid = "ra.ParentResourceGuid";
                    relatedResourceGuid = "ra.ChildResourceGuid";
                }
                // IsParent and IsBoth both reach this check, but only IsParent and IsChild take
                // this branch. The three column names feed the format placeholders {0}, {1} and
                // {5}.
                if (associationTypeResource != AssociationTypeResource.IsBoth)
                {
                    // With no value filter, the subquery selects every component on the chosen end
                    // of an association of this type, and ri is not joined.
                    if (string.IsNullOrEmpty(whereByComponentGuid) && string.IsNullOrEmpty(whereByComponentName))
                    {
                        return string.Format(@" sc.Guid IN (SELECT {0} FROM ResourceAssociation ra
                                                    LEFT OUTER JOIN vSoftwareComponentSearch it ON {1} = it.Guid
                                                    WHERE ra.ResourceAssociationTypeGuid = '{2}')",
                                                    selectGuid, thisResourceGuid, AssociationTypeGuid.ToString()
                                        );
                    }
                    // The value filter is applied through ri, which is joined on
                    // the end of the association opposite the component. The Guid and Name
                    // conditions are ORed, so a match on either one keeps the row.
                    return string.Format(@" sc.Guid IN (SELECT {0} FROM ResourceAssociation ra 
                                                    LEFT OUTER JOIN vSoftwareComponentSearch it ON {1} = it.Guid
                                                    LEFT OUTER JOIN vResourceItem ri ON {5} = ri.Guid
                                                    WHERE ra.ResourceAssociationTypeGuid = '{2}' AND ({3} OR {4}))",
                                                    selectGuid, thisResourceGuid, AssociationTypeGuid.ToString(), whereByComponentGuid, whereByComponentName, relatedResourceGuid);
                }

                // if association type is "is both"
                string firstPartCondition = string.Empty;
                // With no value filter, a component matches if it is the parent in any association
                // of this type OR the child in any association of this type.
                if (string.IsNullOrEmpty(whereByComponentGuid) && string.IsNullOrEmpty(whereByComponentName))
                {
                    firstPartCondition = string.Format(" sc.Guid IN (SELECT ra.ParentResourceGuid FROM ResourceAssociation ra LEFT OUTER JOIN vSoftwareComponentSearch it ON ra.ParentResourceGuid = it.Guid " +
                                            "WHERE ra.ResourceAssociationTypeGuid = '{0}')", AssociationTypeGuid.ToString());
                    return string.Format("({0} OR sc.Guid IN (SELECT rc.ChildResourceGuid FROM ResourceAssociation rc LEFT OUTER JOIN vSoftwareComponentSearch it ON rc.ChildResourceGuid = it.Guid " +
                                            "WHERE rc.ResourceAssociationTypeGuid = '{1}' ))", firstPartCondition, AssociationTypeGuid.ToString());
                }

                // Here each side joins ri to the other end of the association. The Guid and
                // Name conditions are ORed on each side.
                firstPartCondition = string.Format(" sc.Guid IN (SELECT ra.ParentResourceGuid FROM ResourceAssociation ra LEFT OUTER JOIN vSoftwareComponentSearch it ON ra.ParentResourceGuid = it.Guid " +
                                          "LEFT OUTER JOIN vResourceItem ri ON ra.ChildResourceGuid = ri.Guid WHERE ra.ResourceAssociationTypeGuid = '{0}' AND ({1} OR {2}))", AssociationTypeGuid.ToString(), whereByComponentGuid, whereByComponentName);
                return string.Format("({0} OR sc.Guid IN (SELECT rc.ChildResourceGuid FROM ResourceAssociation rc LEFT OUTER JOIN vSoftwareComponentSearch it ON rc.ChildResourceGuid = it.Guid " + "LEFT OUTER JOIN vResourceItem ri ON rc.ParentResourceGuid = ri.Guid WHERE rc.ResourceAssociationTypeGuid = '{1}' AND ({2} OR {3}) ))",
                                 firstPartCondition, AssociationTypeGuid.ToString(), whereByComponentGuid, whereByComponentName);
            }
            else if (field.FieldDataType == FieldType.Custom)
            {
                // Custom fields are dispatched by display name, so these labels must stay
                // identical to the ones registered in FillDefinedSearchFields. A Custom field with
                // any other name falls through to the empty string at the end.
                switch (se.SearchOn)
                {
                    #region BaseResourceType
                    case "BaseResourceType":
                        {
                            // Matches components whose type has the searched base type in
                            // ResourceTypeHierarchy. The search entry is turned into a Guid
                            // condition on BaseResourceTypeGuid, so a component qualifies through
                            // any of its hierarchy rows.
                            DBField baseResourceTypeGuidField = new DBField();
                            baseResourceTypeGuidField.DatabaseFieldName = "ResourceTypeHierarchy.BaseResourceTypeGuid";
                            baseResourceTypeGuidField.FieldDataType = FieldType.Guid;
                            string condition = PrepareWhereConditionString(se, baseResourceTypeGuidField);

                            return string.Format(
                                @" sc.Guid IN (SELECT [vSoftwareComponentSearch].[Guid] FROM [vSoftwareComponentSearch] INNER JOIN ResourceTypeHierarchy ON vSoftwareComponentSearch.SoftwareComponentTypeGuid = ResourceTypeHierarchy.ResourceTypeGuid WHERE  {0})",
                                condition);
                        }
                    #endregion

                    #region InstalledOnComputer
                    case "InstalledOnComputer":
                        {
                            // An empty value or a lone "%" returns every component that has an
                            // install record with InstallFlag '1', whatever the computer.
                            if(string.IsNullOrEmpty(se.Value) || string.Compare(se.Value, "%") == 0)
                            {
                                return @" sc.Guid IN (SELECT DISTINCT [Inv_InstalledSoftware].[_SoftwareComponentGuid] FROM [Inv_InstalledSoftware] WHERE [Inv_InstalledSoftware].[InstallFlag] = '1')";
                            }

                            // Otherwise the value is matched against computer names in vComputer,
                            // joined to install records by resource Guid. Records that are not
                            // flagged as installed still stay excluded.
                            DBField computerField = new DBField();
                            computerField.DatabaseFieldName = "[vComputer].Name";
                            computerField.FieldDataType = FieldType.String;
                            string installedOnComputerCondition = PrepareWhereConditionString(se, computerField);
                            return string.Format(
                                @" sc.Guid IN (SELECT DISTINCT [Inv_InstalledSoftware].[_SoftwareComponentGuid] FROM [Inv_InstalledSoftware] INNER JOIN [vComputer] ON [vComputer].[Guid] = [Inv_InstalledSoftware].[_ResourceGuid] WHERE  {0} AND [Inv_InstalledSoftware].[InstallFlag] = '1')",
                                installedOnComputerCondition);
                        }
                    #endregion
                }
            }
            // Reached for ordinary column fields and for any unrecognised Custom name.
            return string.Empty;
        }

        #endregion

        #region Private enums
        /// <summary>
        /// Tells which end of ResourceAssociation the searched component is on. IsParent takes
        /// ChildResourceGuid, IsChild takes ParentResourceGuid, and IsBoth takes either end.
        /// </summary>
        enum AssociationTypeResource
        {
            IsParent,
            IsChild,
            IsBoth
        };
        #endregion
    }

    /// <summary>
    /// Searches software installation files directly in a view, joined to ScopeMembership like the
    /// other direct searches.
    /// </summary>
    [System.Runtime.InteropServices.Guid("ddcc7041-f784-4e75-a956-d0c7ef5f47b5")]
    public class SearchSoftwareInstallationFile : SearchEngineBase
    {
        #region protected overriden methods

        protected override void FillDefinedSearchFields()
        {
            SearchFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "sif.Guid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sif.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "sif.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);
        }

        protected override void FillSelectFields()
        {
            SelectFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "sif.Guid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sif.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "sif.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);
        }

        protected override void FillDataTables()
        {
            // The alias sif must match the prefix used in the field definitions and in the join
            // condition below.
            MainTable.DatabaseTableName = "vSoftwareInstallationFile";
            MainTable.AliasName = "sif";
            DBTable table = new DBTable();
            table.DatabaseTableName = "ScopeMembership";
            table.AliasName = "sm";
            table.JoinType = "LEFT OUTER JOIN";
            table.JoinCondition = "sm.ResourceGuid =  sif.Guid";
            FromTables.Add(table);
        }
        #endregion
    }

    /// <summary>
    /// Searches software types directly in the vSoftwareType view, exposing only Guid, Name and
    /// Description.
    /// </summary>
    [System.Runtime.InteropServices.Guid("75295d89-fffd-4419-919e-1f4ef20fac4a")]
    public class SearchSoftwareType : SearchEngineBase
    {
        #region protected overriden methods

        protected override void FillDefinedSearchFields()
        {
            SearchFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "stype.Guid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            SearchFields.Add(field);

            field.DatabaseFieldName = "stype.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);

            field.DatabaseFieldName = "stype.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            SearchFields.Add(field);
        }

        protected override void FillSelectFields()
        {
            SelectFields = new System.Collections.Generic.List<DBField>();
            DBField field = new DBField();
            field.DatabaseFieldName = "stype.Guid";
            field.DisplayName = "Guid";
            field.FieldDataType = FieldType.Guid;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "stype.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);

            field.DatabaseFieldName = "stype.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList(field);
        }

        protected override void FillDataTables()
        {
            // The ScopeMembership join condition uses stype.Guid, so it depends on this alias.
            MainTable.DatabaseTableName = "vSoftwareType";
            MainTable.AliasName = "stype";

            DBTable table = new DBTable();
            table.DatabaseTableName = "ScopeMembership";
            table.AliasName = "sm";
            table.JoinType = "LEFT OUTER JOIN";
            table.JoinCondition = "sm.ResourceGuid = stype.Guid";
            FromTables.Add(table);
        }
        #endregion
    }
}
