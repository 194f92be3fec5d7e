/*
 * Answers search-as-you-type requests from a select control with name/GUID items, and turns a
 * chosen GUID back into its name. GetMatches picks one of three searches from the type argument:
 * items implementing the resource collection interfaces (typed "filter"), scope collections (typed
 * "group"), or resources of the kind set by Mode (typed "resource"). Each search passes the
 * current user's trustee memberships and UI culture to the data access layer. The combined list is
 * sorted by text with this class's own Compare before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.WebControls;
using Brareza.NS.UI.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Utilities;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using Brareza.Common.Collections.Generic;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;

namespace Brareza.NS.UI.DataProviders
{
    // The namespace Brareza.Resource would hide the Resource class from code under Brareza.
    using Resource = Brareza.NS.ResourceManagement.Resource;
    /// <summary>
    /// Type.GUID for this class returns this value.
    /// </summary>
    [Guid("98cf1526-cb2a-4bba-bad6-4894b580b8c8")]
	public class ResourceSearchSelectProvider : ScopeConsumerProviderBase, ISearchSelectProvider, IComparer<ISearchSelectItem>
    {
        public ResourceSearchSelectProvider()
        {
        }
        public ResourceSearchSelectProvider(Guid itemGuid):base(itemGuid)
        {
        }

		/// <summary>
		/// Chooses which resources a plain resource search returns; it is read only when type names
		/// neither collection kind.
		/// </summary>
		private ResourceTargetBuilderMode _mode;
		public virtual ResourceTargetBuilderMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		private BrarezaResourceManager rm = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();

		[CallbackControlPermissible(true)]
        public virtual IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type )
        {
            // Delegates to the full overload, passing the Resource class GUID as classGuid.
            return GetMatches( searchString, maxResults, type, typeof(Resource).GUID );
        }

        /// <summary>
        /// Gets a matching string agains based on the search string, and the maximum number of returned values allowed
        /// </summary>
        /// <param name="searchString">A client sent search string to match resources name agains</param>
        /// <param name="type">
        /// If type equals "ResourceCollection", search is performed on ResourceCollection Items
        /// If type equals "ScopeCollection", search is performed on Scope collection Items
        /// If type equals any other values or it's empty string, search performed on the resources only
        /// </param>
        /// <returns></returns>
        [CallbackControlPermissible(true)]
        public virtual IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type, Guid classGuid)
        {
            List<ISearchSelectItem> ret = new List<ISearchSelectItem>();

            IList<SearchResult> list = null;

            // A null or empty maxResults keeps 21, and text that int.Parse rejects, such as "abc",
            // is swallowed by the empty catch so 21 also stands; "50" gives 50.
            int maxRecords = 21;
            try
            {
                if (!string.IsNullOrEmpty(maxResults))
                    maxRecords = int.Parse(maxResults);
            }
            catch { }

            // The current user's memberships, comma-joined, and the UI culture name go to the
            // query whichever branch runs.
            string trusteeString = string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships(true));
            string uiLocale = System.Globalization.CultureInfo.CurrentUICulture.Name;

			//RBAC item Filtering
            if (type.ToLower() == "resourcecollection")
            {
                //We need to search for resource collection classes and any class that implements resource collection interface                
                Guid resourceCollectionInterfaceGuid = typeof(IResourceCollection).GUID;
                // Both interface GUIDs are sent together as one comma-separated string in a single
                // call.
                string classGuids = resourceCollectionInterfaceGuid.ToString() + "," + typeof(INSResourceCollection).GUID.ToString();
                list = DataAccessLayer<DataProviderDataAccessLayer>.Instance.spItemSearchSelectProviderByInterface(searchString, uiLocale, maxRecords, trusteeString, classGuids);
                if (list != null && list.Count > 0)
                {
                    foreach (SearchResult si in list)
                    {
                        SearchSelectItemPlus item = new SearchSelectItemPlus(si.Name, si.Guid.ToString());
                        item.Type = "filter";
                        ret.Add(item);
                    }
                }
            }
            else if (type.ToLower() == "scopecollection")
			{
				string guids = typeof(ScopeCollection).GUID.ToString();
				list = DataAccessLayer<DataProviderDataAccessLayer>.Instance.spItemSearchSelectProviderByInterface( searchString, uiLocale, maxRecords, trusteeString, guids);
				if (list != null && list.Count > 0)
				{
					foreach (SearchResult si in list)
					{
						SearchSelectItemPlus item = new SearchSelectItemPlus(si.Name, si.Guid.ToString());
						item.Type = "group";
						ret.Add(item);
					}
				}

			}
			else
			{
				// A Mode other than these three leaves list null, so no resource items are added.
				if (Mode == ResourceTargetBuilderMode.All)
				{
					list = DataAccessLayer<DataProviderDataAccessLayer>.Instance.spResourceSearchSelectProviderByResourceType(searchString, uiLocale, maxRecords, trusteeString, null);
				}
				else if (Mode == ResourceTargetBuilderMode.Computers)
				{
					list = DataAccessLayer<DataProviderDataAccessLayer>.Instance.spResourceSearchSelectProviderByResourceType(searchString, uiLocale, maxRecords, trusteeString, "493435F7-3B17-4C4C-B07F-C23E7AB7781F");
				}
				else if (Mode == ResourceTargetBuilderMode.Users)
				{
					list = DataAccessLayer<DataProviderDataAccessLayer>.Instance.spResourceSearchSelectProviderByResourceType(searchString, uiLocale, maxRecords, trusteeString, "FD864F19-4437-4A4F-8709-58EB5E3AE0A4");
				}

				if (list != null && list.Count > 0)
				{
					// Names are kept by GUID because Filter receives only the GUID set; a GUID
					// returned twice appears once, with the later name.
					Dictionary<Guid, string> guids = new Dictionary<Guid, string>();
					Set<Guid> returnedGuids = new Set<Guid>();
					foreach (SearchResult sr in list)
					{
						returnedGuids.Add(sr.Guid);
						guids[sr.Guid] = sr.Name;
					}

					// CanFilter and Filter come from the base class; whatever GUIDs remain in the
					// set afterwards are the ones turned into items, with their names taken from
					// the dictionary.
					if (CanFilter())
						Filter(returnedGuids);

					if(returnedGuids!= null && returnedGuids.Count > 0)
						foreach (Guid guid in returnedGuids)
						{
							SearchSelectItemPlus item = new SearchSelectItemPlus(guids[guid], guid.ToString());
							item.Type = "resource";
							ret.Add(item);
						}
				}
			}

            // Sorting here means neither the set's iteration order nor the query's order reaches
            // the caller.
            ret.Sort(this);
            return ret;
        }

        /// <summary>
        /// Finds the match based on the given value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [CallbackControlPermissible(true)]
        public virtual ISearchSelectItem GetMatchByValue(string value)
        {
            try
            {
                // A value that isn't a GUID, or any exception from the name lookup, yields null
                // instead of an item; the value string is kept exactly as given.
                return new SearchSelectItemClass(Item.GetName(new Guid(value)), value);
            }
            catch (Exception)
            {
                return null;
            }
        }

		#region IComparer<ISearchSelectItem> Members

		/// <summary>
		/// Orders null items first, then items with null Text, then by string.CompareTo on Text,
		/// which uses the current culture; for example texts "b", null and "a" sort as null, "a",
		/// "b".
		/// </summary>
		public int Compare(ISearchSelectItem x, ISearchSelectItem y)
		{
			if (x == null && y == null)
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;
			if (x.Text == null && y.Text == null)
				return 0;
			if (x.Text == null)
				return -1;
			if (y.Text == null)
				return 1;
			return x.Text.CompareTo(y.Text);
		}

		#endregion
    }
}
