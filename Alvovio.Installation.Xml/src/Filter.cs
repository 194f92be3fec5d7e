using System;
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// Singleton marker filter bound to the stub listing, so it is never registered in a real
    /// listing's filter collection.
    /// </summary>
    public class DefaultFilter:Filter
    {
        DefaultFilter()
            : base(DefaultFilterCategory.Instance, FilterDefinitions.DefaultFilterName, ProductListing.EmptyStubInstance)
        {
            var ls = new LocalizedString(FilterDefinitions.DefaultFilterName, ProductListing.EmptyStubInstance);
            SetProperty("Name", ls);
            _isdefault = true;
        }

        /// <summary>
        /// Built once at type load; DefaultFilterCategory.Instance must already exist since the
        /// base constructor uses it.
        /// </summary>
        public static Filter Instance = new DefaultFilter();
    }

    /// <summary>
    /// Every filter is defined with a category and follows XML schema 1.0.
    /// The Filter XSD is defined in the resource "ProductIndex.xsd" that
    /// is embedded in the ProductIndex.dll.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [Serializable]
    public class Filter : LocalizedEntity<Filter>, ICloneable
    {
        private readonly FilterCategory _category;
        private readonly string _filtername;
        protected bool _isdefault;

        /// <summary>
        /// Registers itself in the listing under Key; Dictionary.Add throws if a filter with the
        /// same category and definition name is already there.
        /// </summary>
        public Filter(FilterCategory category, String definitionName, ProductListing pl)
            : base(pl)
        {
            _filtername = definitionName;
            _category = category;
            pl.Filters.Filters.Add(Key, this);
        }

        // Gets the name of the filter.
        public String Key
        {
            // Composite key "category:filter", e.g. category "OS" and filter "Win" give "OS:Win".
            // FilterDefinitions.GetFilter builds the same form.
            get { return Category.DefinitionName + ":" + DefinitionName; }
        }

        /// <summary>
        /// Returns a Filter instance for the default filter. This filter is not in
        /// any ProductIndex.xml collection and is a marker for products that want
        /// to be associated with no category, i.e. they don't want to be filtered
        /// on this category.
        /// </summary>
        /// <returns>
        /// A new Filter instance
        /// </returns>
        public static Filter Default
        {
            get
            {
                return DefaultFilter.Instance;
            }
        }

        public bool IsDefaultFilter
        {
            get { return _isdefault; }
        }

        public FilterCategory Category
        {
            get
            {
                return _category;
            }
        }

        public String DefinitionName
        {
            get
            {
                return _filtername;
            }
        }

        public String Name
        {
            get { return GetProperty("Name").CurrentCultureString; }
        }

        /// <summary>
        /// Hash and equality both use Key only, so filters from different listings with the same
        /// names compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override bool Equals(object other)
        {
            if (other is Filter)
            {
                return Equals((Filter)other);
            }
            else
            {
                return base.Equals(other);
            }
        }

        /// <summary>
        /// Throws NullReferenceException for a null argument.
        /// </summary>
        public bool Equals(Filter filter)
        {
            return Key == filter.Key;
        }

        public override string ToString()
        {
            return "(Filter: (" + Category.DefinitionName + ") " + DefinitionName + ")";
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone(PL);
        }

        /// <summary>
        /// Clones the category into the target listing first (reusing one already there), then
        /// constructs the filter, which registers it; cloning twice into one listing throws on the
        /// duplicate key.
        /// </summary>
        public override Filter Clone(ProductListing pl)
        {
            Filter ret = new Filter(_category.Clone(pl), _filtername, pl) { _isdefault = _isdefault };
            // Shares the same LocalizedString instances with the source rather than copying them.
            ret.CopyStrings(this);
            return ret;
        }

        #endregion
    }
}
