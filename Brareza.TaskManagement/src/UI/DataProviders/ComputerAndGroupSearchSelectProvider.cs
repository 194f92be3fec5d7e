/*
 * Merges computer matches and resource-group matches into one search-select list. Both inner
 * providers get the same search string, limit and type. When the merged list reaches the limit, it
 * is sorted case-insensitively by Text and cut to that limit. A lookup by value resolves any item
 * guid to its name.
 */
using System;
using System.Collections.Generic;

using Brareza.DotNetLib.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    public class ComputerAndGroupSearchSelectProvider : ISearchSelectProvider
    {
        /// <summary>
        /// Only reaches the computer provider; the group provider treats an empty search as a
        /// prefix of every name and so returns groups up to the limit.
        /// </summary>
        public bool ShowDataOnEmptySearch
        {
            get { return m_csProvider.ShowDataOnEmptySearch; }
            set { m_csProvider.ShowDataOnEmptySearch = value; }
        }

        ResourceGroupSearchSelectProvider m_rtProvider = new ResourceGroupSearchSelectProvider();
        ComputerSearchSelectProvider m_csProvider = new ComputerSearchSelectProvider();

        public ComputerAndGroupSearchSelectProvider()
        {
            m_csProvider.ShowDataOnEmptySearch = false;
        }

        public ComputerAndGroupSearchSelectProvider(bool showDataOnEmptySearch)
        {
            m_csProvider.ShowDataOnEmptySearch = showDataOnEmptySearch;
        }

        [CallbackControlPermissible(true)]
        public ISearchSelectItem GetMatchByValue(string value)
        {
            ISearchSelectItem item = null;
            try
            {
                IItem i = Item.GetItem(new Guid(value));
                if (i == null)
                {
                    // Both a malformed guid string (FormatException from the Guid constructor) and
                    // a missing item end up in the catch below, so the method logs and returns
                    // null.
                    throw new Exception("Unable to find item with Guid=\"" + value + "\"");
                }

                item = new SearchSelectItem(i.Name, value);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Unable to get item name from value \"" + value + "\"", ex);
            }

            return item;
        }

        [CallbackControlPermissible(true)]
        public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            IList<ISearchSelectItem> computers = m_csProvider.GetMatches(searchString, maxResults, type);
            IList<ISearchSelectItem> resourceTargets = m_rtProvider.GetMatches(searchString, maxResults, type);

            // Unlike the group provider, a non-numeric maxResults is not defaulted here; int.Parse
            // throws FormatException and nothing in this method catches it.
            int max = int.Parse(maxResults);
            
            List<ISearchSelectItem> list = new List<ISearchSelectItem>();
            list.AddRange(computers);
            list.AddRange(resourceTargets);

            // Below the limit the list is returned unsorted, computers first. For example, with
            // max 10, 4 computers and 3 groups give 7 items returned as they are, while 8 and 6
            // give 14 items, which are sorted and cut to the first 10.
            if (list.Count < max)
            {
                return list;
            }

            list.Sort(new CaseInsensitiveStringSortComparer<ISearchSelectItem>("Text"));
            return list.GetRange(0, max);
        }
    }
}
