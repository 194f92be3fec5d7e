/*
 * Stores, reads back and queries software product filters. The obsolete methods forward legacy
 * name, company and version filter strings to ProductManagementInternal for storage, or rebuild
 * them from stored filters. GetProductFilterTree parses the rebuilt strings into a DNF facet and
 * then into an IFilterClauses tree. The BuildFilterSqlString methods turn normalized
 * SoftwareProductFilter objects into SQL text. That text ORs one parenthesized group per filter
 * and ANDs the filter's tokens inside it, with each token becoming a LIKE test on component name,
 * company name or version according to its prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS;
using Brareza.SoftwareManagement.Utilities;
using SE = System.Linq.Expressions;
using System.Text;
using Brareza.Common;

namespace Brareza.SoftwareManagement.SDK
{
    public class ProductManagement
    {
        /// <summary>
        /// Wraps the four arguments into one LegacySoftwareProductFilter and stores it through the
        /// internal single-filter path, which converts it into normalized filters and commits them
        /// as data class rows.
        /// </summary>
        [Obsolete(@"CreateProductFilter(Guid guidSoftwareProduct, string nameFilter, string companyFilter, string versionFilter) is added only for legacy reasons. Please avoid to use it")]
        public static void CreateProductFilter(Guid guidSoftwareProduct, string nameFilter, string companyFilter, string versionFilter)
        {
            EventLog.ReportVerbose("Creating product filter: " + nameFilter + " " + companyFilter + " " + versionFilter);
            var legacySoftwareProductFilter =
                new LegacySoftwareProductFilter
                {
                    ProductGuid = guidSoftwareProduct,
                    NameFilter = nameFilter,
                    CompanyFilter = companyFilter,
                    VersionFilter = versionFilter
                };
            ProductManagementInternal.CreateProductFilter(legacySoftwareProductFilter);
        }

        /// <summary>
        /// Nothing is committed when the legacy filters convert to no normalized filters.
        /// </summary>
        [Obsolete(@"CreateProductFilters(IEnumerable<LegacySoftwareProductFilter> legacyFilters) is added only for legacy reasons. Please avoid to use it")]
        public static void CreateProductFilters(IEnumerable<LegacySoftwareProductFilter> legacyFilters)
        {
            ProductManagementInternal.CreateProductFilters(legacyFilters);
        }

        /// <summary>
        /// The internal call returns true whenever it completes, so the result does not show
        /// whether the product had any filters.
        /// </summary>
        [Obsolete(@"GetProductFilter(Guid guidSoftwareProduct, out string nameFilter, out string companyFilter, out string versionFilter) is added only for legacy reasons. Please avoid to use it")]
        public static bool GetProductFilterStrings(Guid guidSoftwareProduct, out string nameFilter, out string companyFilter, out string versionFilter)
        {
            return ProductManagementInternal.GetProductFilterStrings(guidSoftwareProduct, out nameFilter, out companyFilter, out versionFilter, new InventoryDataAccessImp());
        }

        /// <summary>
        /// The internal read reports true whenever it completes, so the facet is always parsed;
        /// Convert returns null only for a null facet or one without a DNF tree.
        /// </summary>
        public static IFilterClauses GetProductFilterTree(Guid guidSoftwareProduct)
        {
            string nameExpression, companyExpression, versionExpression;
            FilterDNFTreeMonoid facet = null;
            if (ProductManagementInternal.GetProductFilterStrings(guidSoftwareProduct, out nameExpression, out companyExpression, out versionExpression, new InventoryDataAccessImp()))
            {
                facet = SoftwareProductFilterHelper.LegacyFilterToDnf(nameExpression, companyExpression, versionExpression);
            }

            return ProductManagementInternal.Convert(facet);
        }

        /// <summary>
        /// Null arguments become empty strings before conversion, so callers may pass only the
        /// parts they need.
        /// </summary>
        public static string BuildFilterSqlString(string softwareName, string company, string version)
        {
            var legacySoftwareProductFilter =
                new LegacySoftwareProductFilter
                {
                    NameFilter = softwareName ?? string.Empty,
                    CompanyFilter = company ?? string.Empty,
                    VersionFilter = version ?? string.Empty
                };

            return BuildFilterSqlString(SoftwareProductFilterHelper.ConvertLegacySoftwareProductFilter(legacySoftwareProductFilter));
        }

        /// <summary>
        /// Example: one filter with tokens %{{%office%}}% and !%{(%abc%)}% gives
        /// (LOWER(component.Name)  like N'%office%' AND LOWER(ISNULL(company.Name, '')) not like
        /// N'%abc%'), and each further filter adds OR (...) after it.
        /// </summary>
        internal static string BuildFilterSqlString(IEnumerable<SoftwareProductFilter> filters)
        {
            string whereClauses = filters.Aggregate(string.Empty,
                (orAcc, filter) => {
                    if (orAcc.Length > 0) { orAcc += " OR "; }
                    // Null tokens are dropped before joining, so they add neither a test nor an
                    // AND separator.
                    string filterWhereClause = SoftwareProductFilterHelper.ToFilterList(filter).Where(filterToken => filterToken != null)
                        .Aggregate(string.Empty,
                            (andAcc, filterToken) =>
                            {
                                if (andAcc.Length > 0) { andAcc += " AND "; }
                                string booleanMarker = "";
                                // A leading ! is removed here and becomes the SQL not keyword
                                // placed before like.
                                if (filterToken.StartsWith("!"))
                                {
                                    filterToken = filterToken.Substring(1);
                                    booleanMarker = "not";
                                }

                                string filterTokenContent = filterToken;
                                // Takes the text between the wrapper and its optional inner %
                                // signs, e.g. %{{%office%}}% gives office; a token that does not
                                // match keeps its full text.
                                var match = System.Text.RegularExpressions.Regex.Match(filterToken, @"!?%{[{\(<]%?(.*[^%])%?[}\)>]}%");
                                if (match.Success) { filterTokenContent = match.Groups[1].Value; }
                                // Single quotes are doubled so the value stays inside the N'...'
                                // literal, e.g. it's becomes it''s.
                                filterTokenContent = filterTokenContent.Replace("'", "''");

                                // The third character picks the column: { for component name, (
                                // for company and < for version. Name and company use a contains
                                // pattern, version a starts-with pattern; company and version are
                                // null-coalesced, so a missing joined row is compared as ''.
                                if (filterToken.StartsWith("%{{")) { andAcc += string.Format("LOWER(component.Name) {1} like N'%{0}%'\n", filterTokenContent, booleanMarker); }
                                else if (filterToken.StartsWith("%{(")) { andAcc += string.Format("LOWER(ISNULL(company.Name, '')) {1} like N'%{0}%'\n", filterTokenContent, booleanMarker); }
                                else if (filterToken.StartsWith("%{<")) { andAcc += string.Format("LOWER(ISNULL(isc.Version, '')) {1} like N'{0}%'\n", filterTokenContent, booleanMarker); }
                                return andAcc;
                            });
                    // Parentheses keep each filter's AND chain grouped under the outer OR.
                    return orAcc + string.Format("({0})", filterWhereClause);
                });

            // Lists matching components with install count (0 when none), company, version,
            // managed state and target platform, leaving out components with attribute bit 1 set
            // or PMImport set.
            string sqlCommandString = 
            @"
select component.Guid
,component.Name
,component.ResourceTypeGuid
,isc.Version
,company.Name As CompanyName 
,company._ResourceGuid AS CompanyGuid
,ISNULL (inst.Installs, 0) as Installs
,swState.IsManaged
,dbo.fnSMF_GetPlatformByComponent(component.Guid) as [Target]
from vRM_Software_Component_Item component
LEFT JOIN (
	select count(*) as Installs, _SoftwareComponentGuid from Inv_InstalledSoftware
	--where InstallFlag = 1
	group by _SoftwareComponentGuid
) as inst 
ON inst._SoftwareComponentGuid = component.Guid
Left Join ResourceAssociation ra On ra.ParentResourceGuid = component.Guid  And ra.ResourceAssociationTypeGuid = '292dbd81-1526-423a-ae6d-f44eb46c5b16' --Software Component To Company
Left Join vCompany company on company._ResourceGuid = ra.ChildResourceGuid
Left Join Inv_Software_Component isc On component.Guid = isc._ResourceGuid
JOIN Inv_Software_Component_State swState ON swState._ResourceGuid = component.Guid
Where (component.Attributes & 1 <> 1)
and (isc.PMImport IS NULL or isc.PMImport=0)
and (" + whereClauses + ")";

            return sqlCommandString;
        }

        /// <summary>
        /// Uses the same WHERE condition but returns each matching component's Guid with the parent
        /// from the product-to-component association, so a component appears once per link, and
        /// with a null parent when it has no link.
        /// </summary>
        internal static string BuildFilterSqlString2(IEnumerable<SoftwareProductFilter> filters)
        {
            string whereClauses = filters.Aggregate(string.Empty,
                (orAcc, filter) => {
                    if (orAcc.Length > 0) { orAcc += " OR "; }
                    string filterWhereClause = SoftwareProductFilterHelper.ToFilterList(filter).Where(filterToken => filterToken != null)
                        .Aggregate(string.Empty,
                            (andAcc, filterToken) =>
                            {
                                if (andAcc.Length > 0) { andAcc += " AND "; }
                                string booleanMarker = "";
                                if (filterToken.StartsWith("!"))
                                {
                                    filterToken = filterToken.Substring(1);
                                    booleanMarker = "not";
                                }

                                string filterTokenContent = filterToken;
                                var match = System.Text.RegularExpressions.Regex.Match(filterToken, @"!?%{[{\(<]%?(.*[^%])%?[}\)>]}%");
                                if (match.Success) { filterTokenContent = match.Groups[1].Value; }
                                filterTokenContent = filterTokenContent.Replace("'", "''");

                                if (filterToken.StartsWith("%{{")) { andAcc += string.Format("LOWER(component.Name) {1} like N'%{0}%'\n", filterTokenContent, booleanMarker); }
                                else if (filterToken.StartsWith("%{(")) { andAcc += string.Format("LOWER(ISNULL(company.Name, '')) {1} like N'%{0}%'\n", filterTokenContent, booleanMarker); }
                                else if (filterToken.StartsWith("%{<")) { andAcc += string.Format("LOWER(ISNULL(isc.Version, '')) {1} like N'{0}%'\n", filterTokenContent, booleanMarker); }
                                return andAcc;
                            });
                    return orAcc + string.Format("({0})", filterWhereClause);
                });

            string sqlCommandString =
            @"
select component.Guid, ra.ParentResourceGuid
from vRM_Software_Component_Item component
Left Join ResourceAssociation ra On ra.ChildResourceGuid = component.Guid  And ra.ResourceAssociationTypeGuid = '9D67B0C6-BEFF-4FCD-86C1-4A40028FE483' --Product to Component
Left Join ResourceAssociation ra2 On ra2.ParentResourceGuid = component.Guid  And ra2.ResourceAssociationTypeGuid = '292dbd81-1526-423a-ae6d-f44eb46c5b16' --Component To Company
Left Join vCompany company on company._ResourceGuid = ra2.ChildResourceGuid
Left Join Inv_Software_Component isc On component.Guid = isc._ResourceGuid
Where (component.Attributes & 1 <> 1)
and (isc.PMImport IS NULL or isc.PMImport=0)
and (" + whereClauses + ")";

            return sqlCommandString;
        }
    }
}
