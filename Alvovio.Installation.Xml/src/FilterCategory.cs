using System;
using System.Diagnostics.CodeAnalysis;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// Singleton marker category bound to the stub listing, used by DefaultFilter.
    /// </summary>
    public class DefaultFilterCategory : FilterCategory
    {
        DefaultFilterCategory()
            : base(FilterDefinitions.DefaultFilterName, ProductListing.EmptyStubInstance)
        {
            var ls = new LocalizedString(FilterDefinitions.DefaultFilterName, ProductListing.EmptyStubInstance);
            SetProperty("Name", ls);
            _isdefault = true;
        }

        public static FilterCategory Instance = new DefaultFilterCategory();
    }

    /// <summary>
    /// Every filter is defined with a category and follows XML schema 1.0.
    /// The Filter XSD is defined in the resource "ProductIndex.xsd" that
    /// is embedded in the ProductIndex.dll.
    /// </summary>

    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class FilterCategory : LocalizedEntity<FilterCategory>, ICloneable
    {
        private string _definitionName;
        protected bool _isdefault;
        private string[] _names = new string[Enum.GetValues(typeof(Language)).Length];

        /// <summary>
        /// Registers itself in the listing by definition name; a duplicate name throws from
        /// Dictionary.Add.
        /// </summary>
        public FilterCategory(string definitionName, ProductListing pl)
            : base(pl)
        {
            _definitionName = definitionName;
            pl.Filters.FilterCategories.Add(_definitionName, this);
        }

        public String DefinitionName
        {
            get
            {
                return _definitionName;
            }
        }

        public String Name
        {
            get { return GetProperty("Name").CurrentCultureString; }
        }

        /// <summary>
        /// Returns a FilterCategory instance for the default category. This 
        /// category is not in any ProductIndex.xml collection and is a marker 
        /// for products that want to be associated with no category, i.e. they
        /// don't want to be filtered on this category.
        /// </summary>
        /// <returns>
        /// A new FilterCategory instance
        /// </returns>
        public static FilterCategory Default
        {
            get
            {
                return DefaultFilterCategory.Instance;
            }
        }

        public bool IsDefaultFilter
        {
            get { return _isdefault; }
        }

        public override string ToString()
        {
            return "(FilterCategory: " + DefinitionName + ")";
        }

        #region ICloneable Members
        object ICloneable.Clone()
        {
            return Clone(PL);
        }

        /// <summary>
        /// Reuses a category of the same name already in the target listing, so many filters of one
        /// category cloned together share a single cloned category and the constructor's Add never
        /// sees a duplicate.
        /// </summary>
        public override FilterCategory Clone(ProductListing pl)
        {
            FilterCategory filterCategory;
            if (!pl.Filters.FilterCategories.TryGetValue(_definitionName, out filterCategory))
            {
                // The constructor already registers the new category in pl.
                filterCategory = new FilterCategory(_definitionName, pl) {_definitionName = _definitionName, _isdefault = _isdefault, _names = new String[_names.Length]};
                Array.Copy(_names, filterCategory._names, _names.Length);
                filterCategory.CopyStrings(this);
            }
            return filterCategory;
        }

        #endregion
    }
}
