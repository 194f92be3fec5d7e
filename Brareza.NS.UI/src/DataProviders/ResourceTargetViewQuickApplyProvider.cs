using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.UI.DataProviders.DataAccessLayer;
using Brareza.WebControls;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// A data provider for the resource target search select.  Derived from ScopeConsumerProviderBase
	/// because we need to apply Collection filtering on the results.
	/// 
	/// Implements ISearchSelectProviderPlus which is the provider interface required by 
	/// IResourceTargetSearchSelect.  This interface adds the required Type property and the
	/// GetMemberCount method.  The Type property is used to communicate to the client control 
	/// embedded JavaScript that permits overriding the count dialog behavior, since that behavior
	/// assumes the selected item is a collection and can also assume which type it is.  GetMemberCount
	/// is called when the client wants to display the count dialog which reports back the number of
	/// members in a collection.
	/// 
	/// This class was cloned and derived from the companion ResourceTargetSearchSelectDataProvider.
	/// </summary>
	[Guid("8ee98acc-1703-4b8c-b306-569e5745d907")]
	public class ResourceTargetViewQuickApplyProvider : ScopeConsumerProviderBase,
		ISearchSelectProviderPlus
	{
		/// <summary>
		/// When false, GetMemberCount always adds the unmanaged filter to the applied filter list.
		/// </summary>
		bool _quickApplyUnmanagedComputers;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ResourceTargetViewQuickApplyProvider()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="itemGuid">The guid of the ScopeConsumer item from which
		/// the applied scope guids are disovered.</param>
		public ResourceTargetViewQuickApplyProvider( Guid itemGuid )
			: base( itemGuid )
		{
		}

		public bool QuickApplyUnmanagedComputers
		{
			get
			{
				return _quickApplyUnmanagedComputers;
			}
			set
			{
				_quickApplyUnmanagedComputers = value;
			}
		}
       
		#region ISearchSelectProvider Members

		/// <summary>
		/// Gets the item with the given value from the datastore. Used by
		/// the web control to convert id's to name for persistence. The value
		/// passed may not be a legitimate string value. If null, or unable to parse,
		/// should return null.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		/// <remarks>ISearchSelectProvider Implementation</remarks>
		public ISearchSelectItem GetMatchByValue( string value )
		{
			// the value must be a guid.
			if ( string.IsNullOrEmpty( value ) )
			{
				return null;
			}

			try
			{
				// read the item
				Guid guid = new Guid( value );
				if ( !SecurityCache.Demand( guid, Brareza.NS.Security.SecurityPermissionConstant.Read ) )
				{
					return null;
				}
				// A null type means the guid names no known item type; its name is still returned
				// so a stored value keeps displaying.
				Type type = ItemHelper.GetItemType( guid );

				// in this case, the item isn't an item.
				if ( type == null )
				{
					return new SearchSelectItem( Item.GetName( guid ), guid.ToString() );
				}

				// next, determine what type of item we're reading.
				string resourceType = string.Empty;

				if ( typeof( IResourceTarget ).IsAssignableFrom( type ) )
				{
					resourceType = "target";
				}
				else if ( typeof( Brareza.NS.ItemManagement.IResourceCollection ).IsAssignableFrom( type ) )
				{
					resourceType = "filter";
				}
				else if ( typeof( IScopeCollection ).IsAssignableFrom( type ) )
				{
					resourceType = "group";
				}
				else if ( typeof( IScopeSet ).IsAssignableFrom( type ) )
				{
					resourceType = "group";
				}
				else
				{
					// there are no matches, so this must be a selected item
					return new SearchSelectItem( Item.GetName( guid ), guid.ToString() );
				}

				// build the return object
				SearchSelectItemPlus item = new SearchSelectItemPlus( Item.GetName( guid ), guid.ToString() );
				item.Type = resourceType;
			    // Paths are only found for scope collections, so for targets and filters the
			    // tooltip stays unset.
			    IDictionary<Guid, string> paths = ScopeHelper.GetScopeCollectionPaths(new Guid[] {guid});
			    
                string path = string.Empty;

                if (paths.TryGetValue(guid, out path))
                {
                    item.Tooltip = path;
                }

                // Any failure, including a value that does not parse as a guid, ends in the catch
                // below and yields null, as the summary requires.
                return item;
			}
			catch ( Exception )
			{
				// just return null, this is okay
				return null;
			}
		}

		/// <summary>
		/// This method gets a list of matches that contain the string searchString. The parameter
		///  maxResults is optional.
		///  
		///  Only resource targets, collections and groups are included in the search.
		///  
		///  MaxResults constrains the number of results that we return.  If it is missing, we
		///  return 100 by default.  If the number of results found is greater than or equal to maxResults,
		///  we stop the search and return the found results.
		/// </summary>
		/// <param name="searchString"></param>
		/// <param name="maxResults"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public IList<ISearchSelectItem> GetMatches( string searchString, string maxResults, string type )
		{
			// create the list
			List<ISearchSelectItem> matches = new List<ISearchSelectItem>();

			if ( searchString == null )
			{
				searchString = string.Empty;
			}

			// check max results
			int maxResultsLimit = 100;
			if ( !String.IsNullOrEmpty( maxResults ) )
			{
				int max = 0;
				// A non-numeric maxResults keeps the default of 100; zero or a negative number
				// still stops after the first match.
				if ( Int32.TryParse( maxResults, out max ) )
				{
					maxResultsLimit = max;
				}
			}

			/* 
			 * This part of the implementation returns only matches that are
			 * resource targets, collections, or groups
			 */
			string[] interfaceFilters =
				new string[]
					{
						typeof( IResourceTarget ).GUID.ToString(),
						typeof( Brareza.NS.ItemManagement.IResourceCollection ).GUID.ToString(),
						typeof( IScopeCollection ).GUID.ToString(),
						typeof( IScopeSet ).GUID.ToString()
					};

			/* 
			 * The set of resource targets that are not auto-generated,
			 * loaded on first use
			 */
			Set<Guid> notSortable = null;

			// Counts only items that pass the read check and the target filters, so rows that are
			// skipped do not use up the limit.
			int matchesFound = 0;
			Dictionary<Guid, SearchSelectItemPlus> scopeCollections =
				new Dictionary<Guid, SearchSelectItemPlus>();
			using ( DatabaseContext dbContext = DatabaseContext.GetContext() )
			{
				// get the initial matches - get all elements that contain the search string 
				// primary and secondary matches will touch all name metadata
				IList<QuickApplyResult> results =
					DataAccessLayer<DataProviderDataAccessLayer>.Instance.spResourceTargetViewQuickApplySearch(
						searchString,
						maxResultsLimit * 4,
						System.Globalization.CultureInfo.CurrentCulture.Name,
						string.Join( ",", interfaceFilters ) );

				/*
				 * Process the returned results host side we need to 
				 * clear the "autogenerated" results.  0.
				 */
				// 0a. First we build a set of resource target guids.  These are candidates
				// for removal.
				List<Guid> targets = new List<Guid>();
				foreach ( QuickApplyResult t in results )
				{
					if ( t.InterfaceGuid == typeof( IResourceTarget ).GUID )
					{
						targets.Add( t.Guid );
					}
				}
				// 0b.	Then we can ask TargetHelper.FilterTargets which targets
				//		are auto-gen resource targets (read mode drops the targets no trustee owns).
				Set<Guid> authoritativeTargets = new Set<Guid>(
					TargetHelper.FilterTargets( targets, FilterMode.Read ) );


				// For each match,                
				foreach ( QuickApplyResult result in results )
				{
					// Null rows, empty guids and nameless rows are skipped before the security
					// check and do not count toward the limit.
					if ( result == null || result.Guid == Guid.Empty || string.IsNullOrEmpty( result.Name ) )
					{
						continue;
					}

					// Verify that the current user has read permission on the object. Return this
					// object as a match if so.
					if ( SecurityCache.Demand( result.Guid, Brareza.NS.Security.SecurityPermissionConstant.Read ) )
					{
						// Build the search result around the name from the metadata and the guid.
						SearchSelectItemPlus item = new SearchSelectItemPlus( result.Name, result.Guid.ToString() );

						// The interface guid returned with each match tells us whether the object
						// is a target, a collection or a scope collection.

						// However, we only check for Targets as not-autogenerated
						if ( result.InterfaceGuid == typeof( IResourceTarget ).GUID )
						{
							// If we are filtering out targets, see if it is a target.
							if ( !authoritativeTargets.Contains( result.Guid ) )
							{
								// this was determined to be an auto-gen target, so filter
								continue;
							}

							/* Load the resource targets that are not auto-generated
							 */
							if ( notSortable == null )
							{
								notSortable = new Set<Guid>();
								// Runs at most once per call, and only when a target survives the
								// auto-gen filter, so searches that return no targets skip this
								// query.
								using ( SqlCommand command = (SqlCommand)dbContext.CreateCommand("SELECT DISTINCT Guid FROM ResourceTarget WHERE ISNULL( AutoGenerated, 0 ) = 0") )
								using ( SqlDataReader reader = command.ExecuteReader() )
								{
									while ( reader.Read() )
									{
										notSortable.Add( reader.GetGuid( 0 ) );
									}
								}
							}
							if ( !notSortable.Contains( result.Guid ) )
							{
								// this was determined to be a sortby target, so filter
								continue;
							}

							item.Type = "target";
						}
						else if ( result.InterfaceGuid == typeof( Brareza.NS.ItemManagement.IResourceCollection ).GUID )
						{
							item.Type = "filter";
						}
						else
						{
							/* we don't have a way to distinguish these two states yet, so we
							 * wait until we have marked all the others, and find the remainder 
							 * of the matches at the end.
							 */
							scopeCollections.Add( result.Guid, item );

							// We indiscriminately default this to scope collection
							item.Type = "group";
						}

						// finish setting the item
						matches.Add( item );
						matchesFound++;

						// check to see if we've found the maximum number of matches
						if ( matchesFound >= maxResultsLimit )
						{
							// Stops after maxResultsLimit kept items; the query fetched four times
							// that many rows to allow for ones removed by security and filtering.
							break;
						}
					}
				}

				// now go get the remainder of the scopecollection tooltips
				if ( scopeCollections.Count > 0 )
				{
					try
					{
						// A single batched path lookup for all groups found; only entries returned
						// in the dictionary get a tooltip.
						IDictionary<Guid, string> paths = ScopeHelper.GetScopeCollectionPaths( scopeCollections.Keys );

						foreach ( Guid guid in paths.Keys )
						{
							SearchSelectItemPlus item = null;
							if ( scopeCollections.TryGetValue( guid, out item ) )
							{
								item.Tooltip = paths[guid];
							}
						}
					}
					catch
					{
						// just don't set the tooltip if it failed.
					}
				}

			}

			// return the list of matches
			return matches;
		}

		#endregion

		#region ISearchSelectProviderPlus Members

		/// <summary>
		/// Gets the count of items in a scope collection items.  This result is used to override
		/// the parent control behavior that assumes a selected collection is a scope collection.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public int GetMemberCount( ISearchSelectItemPlus item )
		{
			if ( item == null )
			{
				return 0;
			}
			/* The count is requested from the database according to the type of the
			 * selected item, restricted by the currently applied filter collections.
			 */
			List<ContainerMemberCount> counts = null;

			StringBuilder currentlyApplied = new StringBuilder();
			bool unmanagedFilterFound = false;
			// The unmanaged filter guid: it is added to the applied filters unless
			// QuickApplyUnmanagedComputers is set or the guid is already applied.
			Guid unmanagedGuid = new Guid("EB3A1A12-E1C7-4431-B060-F0333E4E488C");

			if ( CanFilter() )
			{
				foreach ( Guid filter in ScopeConsumer.FilterCollectionGuids )
				{
					// If UnmanagedMember is in the currently applied filter guids,
					// then we should not automatically add it below
					if (!this.QuickApplyUnmanagedComputers)
					{
						if (filter == unmanagedGuid)
							unmanagedFilterFound = true;
					}

					// Builds a comma-separated list with no leading comma, for example "a,b".
					if ( currentlyApplied.Length == 0 )
					{
						currentlyApplied.Append( filter.ToString() );
					}
					else
					{
						currentlyApplied.AppendFormat( ",{0}", filter.ToString() );
					}
				}
			}

			// Makes sure the unmanaged filter is applied exactly once when unmanaged computers are
			// not being quick-applied.
			if ( !unmanagedFilterFound && !this.QuickApplyUnmanagedComputers )
			{
				if ( currentlyApplied.Length == 0 )
				{
					currentlyApplied.Append( unmanagedGuid.ToString() );
				}
				else
				{
					currentlyApplied.AppendFormat( ",{0}", unmanagedGuid.ToString() );
				}
			}

			switch ( item.Type )
			{
				case "target":
					// Container kind 0 is a target, 1 is a filter and 2 is a group; only groups
					// also pass the token user.
					counts =
						DataAccessLayer<DataProviderDataAccessLayer>.Instance.spGetContainerMemberCounts(
							item.Value,
							0,
							string.Join( ",", SecurityTrusteeManager.GetCurrentUserMemberships( false ) ),
							null,
							currentlyApplied.Length != 0 ? currentlyApplied.ToString() : null,
							QuickApplyUnmanagedComputers );
					break;

				case "filter":
					counts =
						DataAccessLayer<DataProviderDataAccessLayer>.Instance.spGetContainerMemberCounts(
							item.Value,
							1,
							string.Join( ",", SecurityTrusteeManager.GetCurrentUserMemberships( false ) ),
							null,
							currentlyApplied.Length != 0 ? currentlyApplied.ToString() : null,
							QuickApplyUnmanagedComputers );
					break;

				case "group":
					counts =
						DataAccessLayer<DataProviderDataAccessLayer>.Instance.spGetContainerMemberCounts(
							item.Value,
							2,
							string.Join( ",", SecurityTrusteeManager.GetCurrentUserMemberships( false ) ),
							SecurityContextManager.GetTokenUserFromContext(),
							currentlyApplied.Length != 0 ? currentlyApplied.ToString() : null,
							QuickApplyUnmanagedComputers );
					break;

				default:
					return 0;
			}

			/* 
			 * check the return value from this call.  The stored procedure
			 * may return multiple rows, so only the first result is used,
			 * and only if it belongs to the requested container.
			 */
			if ( counts == null || counts.Count == 0 )
			{
				return 0;
			}

			// new Guid throws FormatException when item.Value is not a guid; a first row for
			// another container yields 0.
			if ( counts[0].ContainerGuid == new Guid( item.Value ) )
			{
				return counts[0].Count;
			}

			return 0;

		}

		#endregion
	}
}
