/*
 * Builds a software component search on top of SearchEngineBase by supplying its tables, joins,
 * searchable and selected fields, ordering and fixed where conditions. The main table
 * vRM_Software_Component_Item is aliased sci, and the sm, sc and prod joins all key on sci.Guid,
 * so every field and condition here refers to those aliases. SearchOption picks which resource
 * association filter ConfigureDefaults adds, and its value when that method runs decides the
 * filter. SearchEntry is a plain holder for one search term.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.InventoryRuleManagement;
using Brareza.SoftwareManagement.Constants;

namespace Brareza.SoftwareManagement.SearchEngine
{
    [Guid("E63544A6-060A-43df-9514-C51FDE889EBE")]
    public class SimpleSearchSoftwareComponent : SearchEngineBase
    {
        public SearchOptions SearchOption
        {
            get
            {
                return searchOption;
            }
            set
            {
                searchOption = value;
            }
        }
        /// <summary>
        /// Defaults to requiring a package or a program association, so an instance filters on
        /// HasPkgOrCmd unless the option is changed before ConfigureDefaults runs.
        /// </summary>
        private SearchOptions searchOption = SearchOptions.HasPkgOrCmd;

        public enum SearchOptions
        {
            HasDetectRule, HasCmdLine, HasPackage, HasPkgAndCmd, HasPkgOrCmd
        }


        protected override void ConfigureDefaults()
        {
            // A value outside the five named options matches no case, so only the two attribute
            // filters below are added.
            switch ( SearchOption )
            {
                case SearchOptions.HasDetectRule:
                    // HasDetectRule is the only option that matches on the parent side, so
                    // sci.Guid must be the ParentResourceGuid of a link of the given type.
                    this.UserWhereConditions.Add( string.Format( "({0})", ConstructAssosiation( false, Brareza.InventoryRuleManagement.Constants.ResourceAssociations.ResourceIsInstalled ) ) );
                    break;
                case SearchOptions.HasCmdLine:
                    this.UserWhereConditions.Add( string.Format( "({0})", ConstructAssosiation( true, ResourceAssociations.ProgramInstallsSoftwareComponent ) ) );
                    break;
                case SearchOptions.HasPackage:
                    this.UserWhereConditions.Add( string.Format( "({0})", ConstructAssosiation( true, ResourceAssociations.PackageInstallsSoftwareComponent ) ) );
                    break;
                case SearchOptions.HasPkgAndCmd:
                    // Both subqueries must match, so the component needs a package link and a
                    // program link, while HasPkgOrCmd below accepts either.
                    this.UserWhereConditions.Add( string.Format( "({0} AND {1})", ConstructAssosiation( true, ResourceAssociations.PackageInstallsSoftwareComponent ), ConstructAssosiation( true, ResourceAssociations.ProgramInstallsSoftwareComponent ) ) );
                    break;
                case SearchOptions.HasPkgOrCmd:
                    this.UserWhereConditions.Add( string.Format( "({0} OR {1})", ConstructAssosiation( true, ResourceAssociations.PackageInstallsSoftwareComponent ), ConstructAssosiation( true, ResourceAssociations.ProgramInstallsSoftwareComponent ) ) );
                    break;
            }

            // T-SQL binds & tighter than <>, so this keeps rows whose lowest Attributes bit is
            // clear: Attributes 2 gives 2 & 1 = 0 and stays, Attributes 3 gives 1 and is dropped.
            this.UserWhereConditions.Add( "sci.Attributes & 1 <> 1" );
            this.UserWhereConditions.Add( "sci.ProductUninstalled <> 1" );
        }

        /// <summary>
        /// Builds an IN subquery over ResourceAssociation for one association type: with
        /// isChieldAssosiation true and type g it yields (sci.Guid IN ( (SELECT ChildResourceGuid
        /// FROM ResourceAssociation WHERE ResourceAssociationTypeGuid = 'g'))), and false swaps in
        /// ParentResourceGuid.
        /// </summary>
        private static string ConstructAssosiation( bool isChieldAssosiation, Guid type )
        {
            return string.Format( "(sci.Guid IN ( (SELECT {0} FROM ResourceAssociation WHERE ResourceAssociationTypeGuid = '{1}')))",
                                    isChieldAssosiation ? "ChildResourceGuid" : "ParentResourceGuid", type.ToString() );
        }


        protected override void FillDefinedSearchFields()
        {
            // DBField must be a struct, since its fields are set on an unassigned local, so each
            // Add stores a copy and reusing the variable leaves earlier entries unchanged.
            DBField field;

            // These searchable columns come from the sc and prod joins, so their aliases must
            // match those set in FillDataTables.
            field.DatabaseFieldName = "sc.Guid";
            field.DisplayName = "ItemGuid";
            field.FieldDataType = FieldType.Guid;  
            SearchFields.Add( field );

            field.DatabaseFieldName = "sc.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;            
            SearchFields.Add( field );

            field.DatabaseFieldName = "sc.Description";
            field.DisplayName = "Description";
            field.FieldDataType = FieldType.String;            
            SearchFields.Add( field );

            field.DatabaseFieldName = "sc.Version";
            field.DisplayName = "Version";
            field.FieldDataType = FieldType.String;            
            SearchFields.Add( field );

            field.DatabaseFieldName = "prod.SoftwareProductName";
            field.DisplayName = "SoftwareProductName";
            field.FieldDataType = FieldType.String;            
            SearchFields.Add( field );
        }

        protected override void FillSelectFields()
        {
            // The list is replaced on every call, so repeated calls do not pile up select fields.
            SelectFields = new List<DBField>();

            DBField field;
            // Unlike the search fields, ItemGuid and Name are selected from sci, the main table,
            // rather than from sc.
            field.DatabaseFieldName = "sci.Guid";
            field.DisplayName = "ItemGuid";
            field.FieldDataType = FieldType.Guid;            
            CheckAndAppendSelectList( field );

            field.DatabaseFieldName = "sci.Name";
            field.DisplayName = "Name";
            field.FieldDataType = FieldType.String;            
            CheckAndAppendSelectList( field );

            field.DatabaseFieldName = "sc.Version";
            field.DisplayName = "Version";
            field.FieldDataType = FieldType.String;            
            CheckAndAppendSelectList( field );
            
            field.DatabaseFieldName = "prod.SoftwareProductName";
            field.DisplayName = "SoftwareProductName";
            field.FieldDataType = FieldType.String;
            CheckAndAppendSelectList( field );
        }

        protected override void FillDataTables()
        {
            MainTable.DatabaseTableName = "vRM_Software_Component_Item";
            MainTable.AliasName = "sci";

            OrderByFields.Add( "'Name'" );

            DBTable table = new DBTable();

            table.DatabaseTableName = "ScopeMembership";
            table.AliasName = "sm";
            // LEFT JOIN keeps components that have no scope membership row.
            table.JoinType = "LEFT JOIN";
            table.JoinCondition = "sm.ResourceGuid = sci.Guid";
            FromTables.Add( table );

            table.DatabaseTableName = "Inv_Software_Component";
            table.AliasName = "sc";
            table.JoinType = "LEFT JOIN";
            table.JoinCondition = "sci.Guid = sc._ResourceGuid";
            FromTables.Add( table );

            // Pairs each software product item with its child resources through associations of
            // one fixed type; because the join is LEFT, a component with no such parent gets a
            // null SoftwareProductName, and one with several parents appears once per parent.
            table.DatabaseTableName = "(SELECT ra.ChildResourceGuid AS ComponentGuid, spi.Guid, spi.Name AS SoftwareProductName FROM vRM_Software_Product_Item spi JOIN ResourceAssociation ra ON ra.ParentResourceGuid = spi.Guid AND ra.ResourceAssociationTypeGuid = '9D67B0C6-BEFF-4FCD-86C1-4A40028FE483')";
            table.AliasName = "prod";
            table.JoinType = "LEFT JOIN";
            table.JoinCondition = "prod.ComponentGuid = sci.Guid";
            FromTables.Add( table );
        }
    }

    /// <summary>
    /// Holds one search term; Condition starts as AND and the other members keep their default
    /// values until set.
    /// </summary>
    public class SearchEntry
    {
        public string Condition = "AND";
        public string SearchOn;
        public string Criteria;
        public string Value;
        public int Level;
        public int CaseSensitive;
    }

}
