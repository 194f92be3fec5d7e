/*
 * Defines the row types that procedure results are mapped into, each field bound to a result
 * column by its position, and two equality comparers for SoftwareProductAssociation rows.
 * AssociationComparer treats rows as equal when both product and component match, while
 * AsociationByComponentComparer matches on component alone, so the same list deduplicated with
 * each can give different counts.
 */
using System;
using System.Collections.Generic;

using Brareza.Common;

using Brareza.Database.DataAccessLayer.Attributes;

using Brareza.NS;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;



using Brareza.Resource;


namespace Brareza.SoftwareManagement
{
    /// <summary>
    /// Example: rows (P1,C1) and (P2,C1) differ here; IsManaged is ignored, so (P1,C1,0) and
    /// (P1,C1,1) are equal.
    /// </summary>
    internal class AssociationComparer : IEqualityComparer<SoftwareProductAssociation>
    {
        public bool Equals(SoftwareProductAssociation x, SoftwareProductAssociation y)
        {
            return x.ComponentGuid == y.ComponentGuid && x.ProductGuid == y.ProductGuid;
        }

        public int GetHashCode(SoftwareProductAssociation obj)
        {
            // Seeds with 17 and multiplies by 23 before adding each field, so swapping the product
            // and component Guids usually changes the hash.
            int hash = 17;
            hash = hash*23 + obj.ProductGuid.GetHashCode();
            hash = hash * 23 + obj.ComponentGuid.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// Rows (P1,C1) and (P2,C1) are equal here and share a hash, so a distinct pass keeps one row
    /// per component.
    /// </summary>
    internal class AsociationByComponentComparer: IEqualityComparer<SoftwareProductAssociation>
    {
        public bool Equals(SoftwareProductAssociation x, SoftwareProductAssociation y)
        {
            return x.ComponentGuid == y.ComponentGuid;
        }

        public int GetHashCode(SoftwareProductAssociation obj)
        {
            return obj.ComponentGuid.GetHashCode();
        }
    }

    #region LegacySoftwareProductFilter

    /// <summary>
    /// Column 0 is the product Guid, followed by the name, company and version filter strings in
    /// that order.
    /// </summary>
    public class LegacySoftwareProductFilter {
        [ColumnNumber( 0 )] public Guid ProductGuid;
        [ColumnNumber( 1 )] public string NameFilter;
        [ColumnNumber( 2 )] public string CompanyFilter;
        [ColumnNumber( 3 )] public string VersionFilter;
    }

    #endregion

    #region SoftwareProductFilter

    /// <summary>
    /// Ten string columns follow the product Guid, in positions 1 through 10.
    /// </summary>
    public class SoftwareProductFilter {
        [ColumnNumber( 0 )] public Guid ProductGuid;
        [ColumnNumber( 1 )] public string Filter1;
        [ColumnNumber( 2 )] public string Filter2;
        [ColumnNumber( 3 )] public string Filter3;
        [ColumnNumber( 4 )] public string Filter4;
        [ColumnNumber( 5 )] public string Filter5;
        [ColumnNumber( 6 )] public string Filter6;
        [ColumnNumber( 7 )] public string Filter7;
        [ColumnNumber( 8 )] public string Filter8;
        [ColumnNumber( 9 )] public string Filter9;
        [ColumnNumber( 10 )] public string Filter10;
    }

    #endregion

    #region SoftwareProductAssociation

    public class SoftwareProductAssociation
    {
        [ColumnNumber( 0 )] public Guid ProductGuid;
        [ColumnNumber( 1 )] public Guid ComponentGuid; // FileResource, WindowsInstallerResource, etc.
        [ColumnNumber( 2 )] public int IsManaged;
    }

    #endregion

    #region SoftwareComponentState

    public class SoftwareComponentState
    {
        [ColumnNumber(0)] public Guid ComponentGuid; // SoftwareProduct, FileResource, WindowsInstallerResource, etc.
        [ColumnNumber(1)] public int IsManaged;
    }

    #endregion

    #region KeyExecutable

    public class KeyExecutable {
        [ColumnNumber( 0 )] public Guid FileResourceGuid;
        [ColumnNumber( 1 )] public int IsMetered;
    }

    #endregion

    #region PostProcessResourceRow

    /// <summary>
    /// Field order must match the procedure's column order: guid, resource name, discovered name,
    /// resource type.
    /// </summary>
    public class PostProcessResourceRow
    {

        [ColumnNumber( 0 )] public Guid guid;
        [ColumnNumber( 1 )] public string resourceName;
        [ColumnNumber( 2 )] public string discoveredName;
        [ColumnNumber( 3 )] public Guid resourceType;
    }

    #endregion
}
