/*
 * Declares three row types whose public fields are bound to result columns by ordinal through
 * ColumnNumber. It also declares three abstract data-access classes, for products, software
 * components and companies, that share one shape: a key-mapping list filtered by resource type and
 * trustees, plus list, get, insert, update and delete of lookup entries keyed by a lookup string.
 * Each abstract class passes itself as the type argument of DataAccessLayer<T> and gives none of
 * its members a body. All three carry Obsolete, so using them produces a compiler warning that
 * names the replacement type.
 */
using System;
using System.Collections.Generic;
using Brareza.Database.DataAccessLayer;
using Brareza.Database.DataAccessLayer.Attributes;
using Brareza.NS.DataAccessLayer;

namespace Brareza.SoftwareManagement {
    /// <summary>
    /// One lookup entry: the resource GUID it resolves to, the lookup text and the resource name,
    /// read from columns 0, 1 and 2.
    /// </summary>
    public class KnownAsLookup {
        [ColumnNumber(0)]
        public Guid KnownAsResourceGuid;
        [ColumnNumber(1)]
        public string Lookup;
        [ColumnNumber(2)]
        public string ResourceName;
    }

    /// <summary>
    /// One key mapping row: a resource GUID, a key name and value, and a known-as name, read from
    /// columns 0 to 3 in that order.
    /// </summary>
    public class KnownAsKeyMapping {
        [ColumnNumber(0)]
        public Guid ResourceGuid;
        [ColumnNumber(1)]
        public string KeyName;
        [ColumnNumber(2)]
        public string KeyValue;
        [ColumnNumber(3)]
        public string KnownAsName;
    }

    /// <summary>
    /// Holds the resource GUID as a string in column 0, whereas KnownAsLookup binds the same name
    /// as a Guid.
    /// </summary>
    public class KnownAsValue {
        [ColumnNumber(0)]
        public string KnownAsResourceGuid;
    }

    [Obsolete("Usage of this class is deprecated. Use KnownAs.ProductKnownAs instead.")]
    public abstract class ProductKnownAsDataAccessLayer : DataAccessLayer<ProductKnownAsDataAccessLayer> {

        /// <summary>
        /// Both the resource type GUID and the trustees are passed as strings, not as Guid values.
        /// </summary>
        public abstract List<KnownAsKeyMapping> spSMS_KnownAsGetList(string sResourceTypeGuid, string Trustees);

        public abstract List<KnownAsLookup> spSMS_ProductKnownAsRegExGetList();

        public abstract KnownAsLookup spSMS_ProductKnownAsRegExGet(string sLookupVal);

        public abstract void spSMS_ProductKnownAsRegExInsert(string sLookup, Guid sKnownAsResourceGuid);

        public abstract void spSMS_ProductKnownAsRegExUpdate(string sLookup, Guid sKnownAsResourceGuid);

        /// <summary>
        /// Deletion is keyed by the lookup text alone; no resource GUID is passed.
        /// </summary>
        public abstract void spSMS_ProductKnownAsRegExDelete(string sLookup);
    }

    [Obsolete("Usage of this class is deprecated. Use KnownAs.ComponentKnownAs instead.")]
    public abstract class SoftwareComponentKnownAsDataAccessLayer : DataAccessLayer<SoftwareComponentKnownAsDataAccessLayer> {

        public abstract List<KnownAsKeyMapping> spSMS_KnownAsGetList(string sResourceTypeGuid, string Trustees);
        
        public abstract List<KnownAsLookup> spSMS_SoftwareComponentKnownAsRegExGetList();

        public abstract KnownAsLookup spSMS_SoftwareComponentKnownAsRegExGet(string sLookupVal);

        public abstract void spSMS_SoftwareComponentKnownAsRegExInsert(string sLookup, Guid sKnownAsResourceGuid);

        public abstract void spSMS_SoftwareComponentKnownAsRegExUpdate(string sLookup, Guid sKnownAsResourceGuid);

        public abstract void spSMS_SoftwareComponentKnownAsRegExDelete(string sLookup);
    }

    [Obsolete("Usage of this class is deprecated. Use KnownAs.CompanyKnownAs instead.")]
    public abstract class CompanyKnownAsDataAccessLayer : DataAccessLayer<CompanyKnownAsDataAccessLayer> {

        public abstract List<KnownAsKeyMapping> spSMS_KnownAsGetList(string sResourceTypeGuid, string Trustees);

        public abstract List<KnownAsLookup> spSMS_CompanyKnownAsRegExGetList();

        public abstract KnownAsLookup spSMS_CompanyKnownAsRegExGet(string sLookupVal);

        public abstract void spSMS_CompanyKnownAsRegExInsert(string sLookup, Guid sKnownAsResourceGuid);

        public abstract void spSMS_CompanyKnownAsRegExUpdate(string sLookup, Guid sKnownAsResourceGuid);

        public abstract void spSMS_CompanyKnownAsRegExDelete(string sLookup);
    }
}
