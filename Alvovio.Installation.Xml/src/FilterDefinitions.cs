using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// Filters keyed by "category:filter" and categories keyed by definition name for one listing.
    /// </summary>
    [Serializable]
    public class FilterDefinitions : ICollection<Filter>
    {
        Dictionary<string, Filter> _filters = new Dictionary<string, Filter>();
        Dictionary<string, FilterCategory> _categories = new Dictionary<string, FilterCategory>();
        /// <summary>
        /// Shared across all instances and listings; changing DefaultFilterName affects every
        /// default filter and category created afterwards.
        /// </summary>
        static string _default = "All";

        #region ISupportFilters Members

        // Provide an indexed accessor to the filter category collection
        public Dictionary<string, FilterCategory> FilterCategories
        {
            get { return _categories; }
        }

        // Provide an indexed accessor to the filter collection

        public Dictionary<string, Filter> Filters
        {
            get { return _filters; }
        }

        /// <summary>
        /// Gets and sets the default filter name used when none is supplied.
        /// </summary>
        public static string DefaultFilterName
        {
            get { return _default; }
            set { _default = value; }
        }

        #endregion ISupportFilters Members

        public override string ToString()
        {
            return "(FilterDefinitions: Filters: " + _filters.Count + " in " + _categories.Count + " categories DefaultFilterName: " + _default + ")";
        }

        // Return all filters in the category named by name.
        public IList<Filter> GetFiltersByName(string localCategoryName)
        {
            var ret = new List<Filter>();
            foreach (Filter filter in _filters.Values)
            {
                if (filter.Category.Name == localCategoryName)
                {
                    ret.Add(filter);
                }
            }
            return ret;
        }

        // Return all filters in the category defined by categoryDefinitionName.
        public IList<Filter> GetFilters(string categoryDefinitionName)
        {
            var ret = new List<Filter>();
            foreach (Filter filter in _filters.Values)
            {
                if (filter.Category.DefinitionName == categoryDefinitionName)
                {
                    ret.Add(filter);
                }
            }
            return ret;
        }

        /// <summary>
        /// Obtains the Filter object for the filer with the given name. If the 
        /// two parameters are an empty string the "All" filter is returned.
        /// If a matching Filter instance cannot be found the default filter is
        ///  always returned.
        /// </summary>
        /// <param name="localCategoryName">
        /// The localized filter category name
        /// </param>
        /// <param name="localFilterName">
        /// The localized filter name.
        /// </param>
        /// <returns>
        /// A new filter instance or Filter.Default if a matching filter cannot
        /// be found in the collection.
        /// </returns>
        public Filter GetFilterByName(string localCategoryName, string localFilterName)
        {
            // First match in dictionary order wins if two filters share localized names; no match
            // returns the default filter, never null.
            return _filters.Values.FirstOrDefault(f => f.Category.Name == localCategoryName && f.Name == localFilterName) ?? DefaultFilter.Instance;
        }

        /// <summary>
        /// Obtains the Filter object for the filter with the given category
        /// definition name and filter definition name. If the two parameters 
        /// are an empty string the "All" filter is returned.
        /// If a matching Filter instance cannot be found the default filter is
        ///  always returned.
        /// </summary>
        /// <param name="categoryDefinitionName">
        /// The filter category definition name
        /// </param>
        /// <param name="filterDefinitionName">
        /// The filter definition name.
        /// </param>
        /// <returns>
        /// A new filter instance or Filter.Default if a matching filter cannot
        /// be found in the collection.
        /// </returns>
        public Filter GetFilter(string categoryDefinitionName, string filterDefinitionName)
        {
            // Must build the key the same way as Filter.Key.
            string key = categoryDefinitionName + ":" + filterDefinitionName;
            Filter filter;
            if (!_filters.TryGetValue(key, out filter))
            {
                filter = DefaultFilter.Instance;
            }
            return filter;
        }

        #region ICollection<Filter> Members

        /// <summary>
        /// Adds the filter's category too if absent; duplicates by key are silently ignored, unlike
        /// the Filter constructor's direct Add.
        /// </summary>
        public void Add(Filter f)
        {
            if (!_categories.ContainsKey(f.Category.DefinitionName))
            {
                _categories.Add(f.Category.DefinitionName, f.Category);
            }
            if (!_filters.ContainsKey(f.Key))
            {
                _filters.Add(f.Key, f);
            }
        }

        /// <summary>
        /// Clears both maps together so no filter is left pointing at a removed category.
        /// </summary>
        public void Clear()
        {
            _categories.Clear();
            _filters.Clear();
        }

        /// <summary>
        /// Linear scan by Key, equivalent to a key lookup in the dictionary.
        /// </summary>
        public bool Contains(Filter item)
        {
            foreach(var filter in _filters.Values)
            {
                if(filter.Key == item.Key) return true;
            }
            return false;
        }

        public void CopyTo(Filter[] array, int arrayIndex)
        {
            _filters.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _filters.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removal is unsupported and always throws.
        /// </summary>
        public bool Remove(Filter item)
        {
            throw new Exception("The filters collection does not allow removal of individual filters");
        }

        #endregion

        #region IEnumerable<Filter> Members

        public IEnumerator<Filter> GetEnumerator()
        {
            return _filters.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _filters.Values.GetEnumerator();
        }

        #endregion
    }
}
