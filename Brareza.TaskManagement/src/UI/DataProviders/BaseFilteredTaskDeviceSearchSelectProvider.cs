using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Data;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    /// <summary>
    /// Designed to be base class for custom data providers that need to show data for only a filtered subset of tasks in database.
    /// Simplifies code so that the inheriting data provider class only need to implement one method to populate task devices.
    /// </summary>
    public abstract class BaseFilteredTaskDeviceSearchSelectProvider : ISearchSelectProvider, ISearchSelectProviderWithSetings
    {
        protected bool m_bShowDataOnEmptySearch = true;
        protected Set<Guid> m_filters = new Set<Guid>();

        /// <summary>
        /// Override this method in the inheriting custom data provider class 
        /// to return the list of applicable task target devices that will provide 
        /// the source data for user interface
        /// </summary>
        protected abstract IList<TaskTargetDeviceEntry> GetTaskDevices();

        /// <summary>
        /// Gets or sets a value indicating whether data should be shown 
        /// when the search string is empty. Depending on whether you need to show 
        /// the data or expect user to search for it first, setting this value 
        /// can be used to control the behavior of your custom data provider.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if should show data when the search string is empty; otherwise, <c>false</c>.
        /// </value>
        public bool ShowDataOnEmptySearch
        {
            get { return m_bShowDataOnEmptySearch; }
            set { m_bShowDataOnEmptySearch = value; }
        }

        /// <summary>
        /// Gets or sets the filter(s) by collections.
        /// Your data provider sub-class can filter the result using filter
        /// collection. Filtering can be ignored completely by setting
        /// to an empty instance.
        /// </summary>
        /// <value>The filters.</value>
        public Set<Guid> Filters
        {
            get { return m_filters; }
            set { m_filters = value; }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="T:BaseFilteredTaskDeviceSearchSelectProvider"/> class.
        /// </summary>
        public BaseFilteredTaskDeviceSearchSelectProvider() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BaseFilteredTaskDeviceSearchSelectProvider"/> class.
        /// </summary>
        /// <param name="filterCollectionGuids">Collection of filter collection guids.</param>
        public BaseFilteredTaskDeviceSearchSelectProvider(IEnumerable<Guid> filterCollectionGuids)
        {
            // A null filter list becomes an empty set, which means no collection filtering.
            m_filters = filterCollectionGuids != null ? new Set<Guid>(filterCollectionGuids) : new Set<Guid>();
        }

        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// Filters the results further based on OR (union) of all member resource guids of the
        /// collections specified as filters for this provider. Returns the provided collection
        /// unfiltered, if the collection filters are null or empty.
        /// Override this method if you wish to provider your own version of filtering.
        /// </summary>
        protected virtual IList<TaskTargetDeviceEntry> FilterItems(IList<TaskTargetDeviceEntry> items)
        {
            // if nothing to filter or if no filters, return unfiltered
            if (items == null || items.Count <= 0 || this.m_filters == null || m_filters.Count <= 0)
            {
                // Empty filters mean no filtering, so the list comes back unchanged.
                return items;
            }

            using (var cp = CodeProfiler.StartProfiling(this, "FilterItems"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCountOf(cp, "items", items);
                }

                // get the list of resources that need to be displayed - IDs
                var taskDeviceGuids = new Set<Guid>(items.Count);
                foreach (var nextDevice in items)
                {
                    taskDeviceGuids.Add(nextDevice.Guid.Guid);
                }

                // use the cache
                var intersectCount = CollectionMembershipCache.IntersectAll(taskDeviceGuids, this.m_filters);
                // A non-positive intersect count returns an empty list.
                if (intersectCount <= 0)
                {
                    // no intersections: nothing to return
                    return new List<TaskTargetDeviceEntry>();
                }
                if (taskDeviceGuids.Count <= 0)
                {
                    // no intersections: nothing to return
                    return new List<TaskTargetDeviceEntry>();
                }

                var filteredList = new List<TaskTargetDeviceEntry>(taskDeviceGuids.Count);
                // Filtering keeps the original item order, so the earlier sort is preserved.
                filteredList.AddRange(items.Where(nextAdd => taskDeviceGuids.Contains(nextAdd.Guid.Guid)));

                if (cp != null)
                {
                    CodeProfiler.AttachCountOf(cp, "filtered", filteredList);
                }

                return filteredList;
            }
        }

        /// <summary>
        /// Finds matches based on the source list of task target devices and renders the
        /// matches into the list of ready-to-use SearchSelectItem references.
        /// </summary>
        protected virtual IList<ISearchSelectItem> FilterResults(IList<TaskTargetDeviceEntry> items, int maxItems)
        {
            if (items == null || items.Count <= 0)
            {
                return new List<ISearchSelectItem>();
            }

            using (var cp = CodeProfiler.StartProfiling(this, "FilterResults"))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachCountOf(cp, "items", items);
                    CodeProfiler.AttachPositive(cp, "maxItems", maxItems);
                }

                var itemsFiltered = FilterItems(items);
                // Capacity is capped at maxItems when that is positive; zero or a negative value
                // means no limit.
                var results =
                    new List<ISearchSelectItem>(maxItems > 0 ? Math.Min(maxItems, itemsFiltered.Count) : itemsFiltered.Count);
                foreach (var nextResult in itemsFiltered)
                {
                    results.Add(new SearchSelectItem(BuildDisplayName(nextResult), nextResult.Guid.ToString()));

                    // Stops once maxItems results are collected; with maxItems 0 every filtered
                    // item is returned.
                    if (maxItems > 0 && results.Count >= maxItems)
                    {
                        break;
                    }
                }

                if (cp != null)
                {
                    CodeProfiler.AttachCount(cp, "filtered", results);
                }

                return results;
            }
        }

        /// <summary>
        /// Loads the task devices cache, if necessary. Otherwise retrieves the most up-to-date
        /// data from the cached storage.
        /// 
        /// Call this method sparingly; and always use returned values in a read-only manner.
        /// </summary>
        protected virtual IList<TaskTargetDeviceEntry> LoadTaskDevices()
        {
            using (var cp = CodeProfiler.StartProfilingNamedSubOperation("TaskDeviceSearchSelectProvider", "LoadTaskDevices", true))
            {
                // The list is copied and sorted each call, so callers get a private, ordered list
                // and not the cache's dictionary.
                var taskDevices = new List<TaskTargetDeviceEntry>(TaskTargetDeviceCache.GetTargetDevices().Values);
                taskDevices.Sort();
                return taskDevices;
            }
        }

        /// <summary>
        /// Builds the display name.
        /// </summary>
        /// <param name="entry">The entry.</param>
        protected virtual string BuildDisplayName(TaskTargetDeviceEntry entry)
        {
            var domain = entry.Domain;
            var hasDomain = !String.IsNullOrEmpty(domain);
            var ipAddress = entry.IPAddress;
            var hasIPAddress = !String.IsNullOrEmpty(ipAddress);

            if (!hasDomain && !hasIPAddress)
            {
                return entry.Name;
            }

            var builder = (entry.Name + " (" + (hasDomain ? domain : null));
            if (hasIPAddress)
            {
                builder += (hasDomain ? ", " : null) + ipAddress;
            }

            return builder + ")";
        }
        #endregion

        #region ISearchSelectProvider Members

        /// <summary>
        /// Gets the match by value.
        /// </summary>
        /// <param name="value">The value.</param>
        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value)
        {
            try
            {
                Guid resourceGuid;
                // A malformed or empty GUID is treated as a failure; the catch below logs it and
                // returns null.
                if (!Guid.TryParse(value, out resourceGuid) || resourceGuid == Guid.Empty)
                {
                    throw new Exception("Invalid resource guid provided: \"" + value + "\"");
                }

                TaskTargetDeviceEntry taskDevice;
                if (!TaskTargetDeviceCache.GetTargetDevices().TryGetValue(resourceGuid, out taskDevice))
                {
                    throw new Exception("Unable to find resource by guid: " + resourceGuid);
                }

                return new SearchSelectItem(taskDevice.Name, value);
            }
            catch (Exception exc)
            {
                EventLog.ReportException(
                   "Unable to get resource name from value: \"" + value + "\"",
                   exc);
                // Callers must handle a null result for unknown or invalid values.
                return null;
            }
        }

        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(
            ISearchSelectSettings settings,
            string searchString,
            int maxResults,
            string type)
        {
            IList<ISearchSelectItem> results = null;
            using(var cp = CodeProfiler.StartProfiling(this, "GetMatches"))
            {
                try
                {
                    var taskDevices = GetTaskDevices();
                    if (String.IsNullOrEmpty(searchString))
                    {
                        // With an empty search string and ShowDataOnEmptySearch false, nothing is
                        // loaded and an empty list is returned.
                        if (ShowDataOnEmptySearch)
                        {
                            results = FilterResults(taskDevices, maxResults);
                        }
                    }
                    else
                    {
                        // Without settings the match is culture-aware and case-insensitive, and it
                        // is a prefix match unless mid-string matching is enabled.
                        var comparison = (settings != null && settings.EnableCaseSensitivity)
                                      ? StringComparison.Ordinal
                                      : StringComparison.CurrentCultureIgnoreCase;
                        var midmatch   = (settings != null && settings.EnableMidStringMatching);                        
                        var resultsUnfiltered = taskDevices.Where(e => IsMatch(e, searchString, comparison, midmatch)).ToList();

                        results = FilterResults(resultsUnfiltered, maxResults);
                    }

                    if (cp != null)
                    {
                        CodeProfiler.AttachCountOf(cp, "matches", results);
                    }
                }
                catch (Exception exc)
                {
                    EventLog.ReportException("Failed to load search select results", exc);
                }
            }

            // Errors and the empty-search case both come back as an empty list, never null.
            return results ?? new List<ISearchSelectItem>();
        }

        private static bool IsMatch(TaskTargetDeviceEntry e, string searchString, StringComparison comparison, bool midmatch)
        {
            return (midmatch)
                 ? e.Name.IndexOf(searchString, comparison) >= 0
                 : e.Name.StartsWith(searchString, comparison);
        }


        /// <summary>
        /// Gets the matches.
        /// </summary>
        /// <param name="searchString">The search string.</param>
        /// <param name="maxResults">The max results.</param>
        /// <param name="type">The type.</param>
        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            // define maximum number of results
            int max;
            // A non-numeric maxResults parses to 0, which means no limit on results.
            Int32.TryParse(maxResults, out max);

            // use provider with settings method and pass null in there for settings
            return GetMatches(null, searchString, max, type);
        }
        #endregion
    }
}
