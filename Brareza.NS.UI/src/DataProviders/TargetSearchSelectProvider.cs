/*
 * Looks up resource targets for a search-select control. GetMatches runs a quick-apply search
 * through the data access layer, using the current culture and the IResourceTarget interface Guid.
 * It then keeps only the rows the current user may read and tags each one "target".
 * GetMatchByValue turns one Guid string back into an item. It returns null when the value is
 * empty, malformed or unreadable, and sets Type to "target" only when the item implements
 * IResourceTarget.
 */
using System;
using Brareza.WebControls;
using Brareza.NS.StandardItems;
using System.Reflection;
using Brareza.NS.Utilities;
using System.Collections.Generic;
using Brareza.NS.Targeting;
using Brareza.NS.Security;
using Brareza.NS.Presentation;
using Brareza.NS.ItemManagement;
using System.Globalization;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using Brareza.NS.UI.Controls.DataAccessLayer;
using Brareza.NS.DataAccessLayer;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.UI.DataProviders
{
    [System.Runtime.InteropServices.Guid("a4454d56-2661-4355-bda6-9840ecee6a17")]
    public class TargetSearchSelectProvider : ISearchSelectProvider
    {
        /// <summary>
        /// Resources are looked up by the declaring type of this method, which is this class.
        /// </summary>
        private BrarezaResourceManager rm = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        [CallbackControlPermissible(true)]
        public virtual IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type)
        {
            List<ISearchSelectItem> results = new List<ISearchSelectItem>();

            if (searchString == null)
            {
                // A null search string is sent to the query as empty rather than null.
                searchString = string.Empty;
            }

            // Defaults to 100 when maxResults is null, empty or not an integer. A parsed zero or a
            // negative value is passed on unchanged.
            int maxResultsValue = 100;

            if (!string.IsNullOrEmpty(maxResults))
            {
                int tempMaxResultsValue = 0;
                if (Int32.TryParse(maxResults, out tempMaxResultsValue))
                {
                    maxResultsValue = tempMaxResultsValue;
                }
            }

            // The full current culture name is sent, so "en-US" stays "en-US". The type filter is
            // the Guid string of the IResourceTarget interface.
            IList<QuickApplyResult> queryResult = DataAccessLayer.DataProviderDataAccessLayer.Instance.spResourceTargetViewQuickApplySearch(searchString, maxResultsValue, CultureInfo.CurrentCulture.Name, typeof(IResourceTarget).GUID.ToString());

            foreach (QuickApplyResult item in queryResult)
            {
                // Null rows and rows with an empty Guid are skipped.
                if (item == null || item.Guid == Guid.Empty)
                {
                    continue;
                }
                // Filtering happens after the query limit, so fewer than maxResultsValue items may
                // come back.
                if (SecurityCache.Demand(item.Guid, SecurityPermissionConstant.Read))
                {
                    // The value is the Guid's default "D" string, which GetMatchByValue can parse
                    // back with new Guid.
                    SearchSelectItemPlus searchSelectItem = new SearchSelectItemPlus(item.Name, item.Guid.ToString());
                    searchSelectItem.Type = "target";
                    results.Add(searchSelectItem);
                }
            }

            return results;
        }

        [CallbackControlPermissible(true)]
        public virtual ISearchSelectItem GetMatchByValue(string value)
	    {
		    if(string.IsNullOrEmpty(value))
		    {
			    return null;
		    }

		    // Any exception in this block returns null, including the FormatException thrown for a
		    // malformed Guid string.
		    try
		    {
			    Guid itemGuid = new Guid(value);

			    // The read check runs before any name lookup, so no name is loaded for items the
			    // user cannot read.
			    if(!SecurityCache.Demand(itemGuid, SecurityPermissionConstant.Read))
			    {
				    return null;
			    }

			    Brareza.Common.Collections.Generic.ISet<Guid> guids = ItemHelper.GetItemInterfaceGuids(itemGuid);

			    // A null or empty interface set gives a plain item with no Type, the same result
			    // as an item that does not implement IResourceTarget.
			    if(guids == null || guids.Count == 0)
			    {
				    return new SearchSelectItem(Item.GetName(itemGuid), itemGuid.ToString());
			    }
			    else
			    {
				    if(!guids.Contains(typeof(IResourceTarget).GUID))
				    {
					    return new SearchSelectItem(Item.GetName(itemGuid), itemGuid.ToString());
				    }
				    else
				    {
					    return new SearchSelectItemPlus(Item.GetName(itemGuid), itemGuid.ToString()){Type = "target"};
				    }
			    }
		    }
		    catch(Exception)
		    {
			    return null;
		    }
	    }
    }
}
