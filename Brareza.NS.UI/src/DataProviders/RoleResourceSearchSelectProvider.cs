/*
 * Supplies type-ahead matches for a search-select control limited to role resources. GetMatches
 * queries with the search text, UI culture name, row limit and caller membership list, then
 * collapses rows by Guid. It lets the base class filter them when it can and returns items sorted
 * with this provider as the comparer. The constructor turns mid-string matching off, so the query
 * is asked for start-of-string matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Diagnostics.Utility;
using Brareza.NS.ContextManagement;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using Brareza.NS.Utilities;
using Brareza.Resource.AccountManagement;
using Brareza.WebControls;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.WebControls.DataProviders;
using DataAccessLayer = Brareza.NS.DataAccessLayer;

namespace Brareza.NS.UI.DataProviders
{
    using Brareza.Common.Collections.Generic;

    /// <summary>
	/// Search-select data provider for a resource search, restricted to role resources
	/// </summary>
	[Guid("C20C8E99-EACA-4535-B5ED-FECBBF98D30D")]
	public class RoleResourceSearchSelectProvider : ResourceSearchSelectProvider {
		#region Constructor

		public RoleResourceSearchSelectProvider() {
			// The search procedure receives the negation of this flag, so false here requests
			// matches anchored at the start of the string.
			EnableMidStringMatching = false;
		}
		#endregion

		#region Overrides of IDataProviderSearchSelectProvider

		/// <summary>
		/// Gets the matches for use in the search select UI
		/// </summary>
		/// <param name="searchString">The search string.</param>
		/// <param name="maxResults">The max results.</param>
		/// <param name="type"></param>
		/// <returns></returns>
		public override IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type) {
			int rowCount = IntOps.Str2Int(maxResults, 21);

			// A zero or negative limit is logged and returns an empty list without querying.
			if (rowCount <= 0) {
				EventLog.ReportProfile("Search select provider called with invalid result maximum: " + maxResults, "ResourceSearchSelectProvider");
				return new List<ISearchSelectItem>();
			}

			List<ISearchSelectItem> list = null;

			string membershipList = SecurityTrusteeManager.GetMembershipList(true);

			var culLocalize = System.Globalization.CultureInfo.CurrentUICulture;
			string name = culLocalize.Name;

			IList<SearchResult> rows =
				Brareza.NS.DataAccessLayer.DataAccessLayer<DataProviderDataAccessLayer>.Instance.spResourceSearchSelectProviderByResourceType(
						 searchString
					, name
					, rowCount
					, membershipList
					, RoleResource.RoleResourceTypeGuid.ToString()
					, !EnableMidStringMatching
				);
			// Null or empty results fall through to the fresh empty list at the end.
			if (rows != null && rows.Count > 0) {
				// normalize
				IDictionary<Guid, string> dic = new Dictionary<Guid, string>(rows.Count);
				// Rows sharing a Guid collapse into one set entry, and the dictionary keeps the
				// name from the last such row. For example, two rows with Guid G named "A" then
				// "B" give one item named "B".
				Set<Guid> guids = new Set<Guid>(rows.Count);

				foreach (SearchResult row in rows) {
					guids.Add(row.Guid);
					dic[row.Guid] = row.Name;
				}

				if (CanFilter()) {
					// Filtering may drop Guids from the set. The dictionary is not trimmed because
					// lookups below only use the Guids that survive.
					Filter(guids);
				}

				// ... and produce
				if (guids.Count > 0) {
					// Capacity comes from the raw row count, which may exceed the number of
					// surviving Guids.
					list = new List<ISearchSelectItem>(rows.Count);

					foreach (Guid guid in guids) {
						SearchSelectItemPlus item = new SearchSelectItemPlus(dic[guid], guid.ToString());
						// Every match is tagged with the same "resource" type string.
						item.Type = "resource";

						list.Add(item);
					}
				}
			}

			// list stays null when nothing survived filtering, which leads to a new empty list
			// instead.
			if (list != null) {
				list.Sort(this);
				return list;
			}

			return new List<ISearchSelectItem>();
		}
		#endregion
	}
}
