/*
 * Merges a computer search-select provider and a resource-target search-select provider into one
 * provider. Matches from both are joined, computers first, and once the joined list reaches the
 * requested maximum it is sorted case-insensitively by Text and cut to that size. A single value
 * is looked up by parsing it as a GUID and reading the item's name. The empty-search flag is
 * written to both inner providers together.
 */
using System;
using System.Collections.Generic;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
	[Obsolete("This data provider should no longer be used")]
	public class ComputerAndTargetSearchSelectProvider : ISearchSelectProvider
	{
		ResourceTargetSearchSelectProvider m_rtProvider = new ResourceTargetSearchSelectProvider();
		ComputerSearchSelectProvider m_csProvider = new ComputerSearchSelectProvider();

		public ComputerAndTargetSearchSelectProvider()
		{
			// Both inner providers start with the flag off, which lets the getter read only
			// m_rtProvider.
			m_rtProvider.ShowDataOnEmptySearch = m_csProvider.ShowDataOnEmptySearch = false;
		}

		public bool ShowDataOnEmptySearch
		{
			get { return m_rtProvider.ShowDataOnEmptySearch; }
			set { m_rtProvider.ShowDataOnEmptySearch = m_csProvider.ShowDataOnEmptySearch = value; }
		}

		[CallbackControlPermissible(true)]
		public ISearchSelectItem GetMatchByValue(string value)
		{
			ISearchSelectItem result = null;

			try
			{
				// A malformed GUID throws a FormatException here; it is caught below together with
				// the not-found exception, logged, and null is returned.
				IItem item = Item.GetItem(new Guid(value));
				if (null == item) throw new Exception("Unable to find item with Guid=\"" + value + "\"");

				result = new SearchSelectItem(item.Name, value);
			}
			catch (Exception ex)
			{
				EventLog.ReportException("Unable to get item name from value \"" + value + "\"", ex);
			}

			return result;
		}

		[CallbackControlPermissible(true)]
		public IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
		{
			var csRes = m_csProvider.GetMatches(searchString, maxResults, type);
			var rtRes = m_rtProvider.GetMatches(searchString, maxResults, type);
			// The text maxResults goes unparsed to both inner providers; a non-numeric value
			// throws here, after both queries have already run.
			int maxR = int.Parse(maxResults);

			List<ISearchSelectItem> result = new List<ISearchSelectItem>(csRes.Count + rtRes.Count);
			result.AddRange(csRes);
			result.AddRange(rtRes);

			// Example: with maxR 10, 4 computers and 3 targets give 7 rows, returned unsorted. 6
			// and 6 give 12 rows, which are sorted by Text and cut to the first 10.
			if (result.Count < maxR) return result;
			
			result.Sort(new CaseInsensitiveStringSortComparer<ISearchSelectItem>("Text"));
			return result.GetRange(0, maxR);
		}
	}
}
