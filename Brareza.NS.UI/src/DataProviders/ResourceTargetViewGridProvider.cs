/*
 * Builds a one-table DataSet for a grid of resource targets and the resources they resolve to, in
 * one of five layouts chosen by ViewType. GetGridData creates the localized string source on first
 * use, loads target items from ResourceTargets and hands off to one table builder. Those builders
 * read strings from that source, so they must be reached through GetGridData. Each builder gathers
 * resource guids from targets, passes them to Filter when CanFilter allows, loads and sorts the
 * resources by name through this class's own Compare, and fills rows, getting applied-on dates
 * from GetAppliedOnDate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Scoping;
using Brareza.NS.Security;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.UI.DataProviders
{
	// The namespace Brareza.Resource would hide the Resource class from code under Brareza.
	using Resource = Brareza.NS.ResourceManagement.Resource;
	using ResourceType = Brareza.NS.ResourceManagement.ResourceType;
	using Brareza.Common.Collections.Generic;

	/// <summary>
	/// Provides IGridData based on ResourceTargetView
	/// </summary>
	[Guid( "a6fe9d18-bc35-4a62-a923-2e8c72eead3f" )]
	public class ResourceTargetViewGridProvider : ScopeConsumerProviderBase, IGridProvider, IComparer<DelayLoadIItem<Resource>>
	{
        /// <summary>
        /// Reserved filter guids checked against each target's filters in GetResourceTargetsTable
        /// to pick the Mode column value; a target carrying neither filter is reported as
        /// Aggregate.
        /// </summary>
        protected static readonly Guid ReservedComputerFilterGuid = new Guid("EDB9C0CF-1EE9-4ba2-BC47-5BDF23AD5B05");
        protected static readonly Guid ReservedUserFilterGuid = new Guid("25BB095F-9C12-460f-AC6D-C34E33EBB344");
        
        /// <summary>
		/// The ResourceTargetViewType is initialized with "Targets".
		/// </summary>
		public ResourceTargetViewGridProvider() {}

		/// <summary>
		/// Passes the item guid to the base class. GetAppliedOnDate returns an empty string
		/// whenever m_itemGuid is empty, so no applied-on dates appear without an item identity.
		/// </summary>
		public ResourceTargetViewGridProvider( Guid itemGuid ) : base( itemGuid ) {}

		#region Constants and fields

		/// <summary>
		/// Selects which table GetGridData builds; Targets is the default layout.
		/// </summary>
		protected ResourceTargetViewType m_viewType = ResourceTargetViewType.Targets;

		/// <summary>
		/// Takes part in the ResourceTargets getter's permission test: when false, an Item scope
		/// consumer's own targets are returned instead of the stored list.
		/// </summary>
		protected bool m_editable = true;

        /// <summary>
        /// Created on the first GetGridData call and reused afterwards; every table builder reads
        /// localized strings from it.
        /// </summary>
        private BrarezaResourceManager _rm;
        /// <summary>
        /// The guid list last assigned through ResourceTargets; the getter may return the
        /// consumer's targets instead.
        /// </summary>
        private IEnumerable<Guid> _resourceTargetGuids;
        private XmlDocument _filterXml;
		#endregion

		#region Public properties

		public virtual ResourceTargetViewType ViewType
		{
			get { return m_viewType; }
			set { m_viewType = value; }
		}

		public virtual bool Editable
		{
			get { return m_editable; }
			set { m_editable = value; }
		}

		public virtual IEnumerable<Guid> ResourceTargets
		{
			set
			{

				// Every path through the setter stores the value, including the one taken after an
				// exception from the permission checks.
				try
				{
					// I could have done a check on null but I feel it is more accurate to do this check, to see if the object is of type item.

					if ( ! ( ScopeConsumer is Item ) )  //Otherwise we are going to be asking for permission aginst the ScopeConsumer which we want (and this way is proven to work)
					{
						_resourceTargetGuids = value;
						return;
					}

					Item consumerItem = ScopeConsumer as Item;
					if ( consumerItem.CanModify() && consumerItem.CheckPermission( SecurityPermissionConstant.ApplyToResourceTargets ) && Editable)
					{
						_resourceTargetGuids = value;
						return;
					}
				}
				catch ( Exception ) {}

				_resourceTargetGuids = value;
			}
			get
			{
				// The getter returns the stored list when the scope consumer is not an Item. It
				// returns ScopeConsumer.ResourceTargets.Keys when the Item cannot be modified,
				// lacks ApplyToResourceTargets permission, or Editable is false. Any exception
				// from those checks falls through to the stored list.
				try
				{
					// I could have done a check on null but I feel it is more accurate to do this check, to see if the object is of type item.

					if ( ! ( ScopeConsumer is Item ) )  //Otherwise we are going to be asking for permission against the ScopeConsumer which we want (and this way is proven to work)
						return _resourceTargetGuids;
						
					Item consumerItem = ScopeConsumer as Item;
					// Checks short-circuit left to right. For example, if CanModify is false,
					// CheckPermission is never called and the consumer's own target keys are
					// returned.
					if ( ! consumerItem.CanModify() || ! consumerItem.CheckPermission( SecurityPermissionConstant.ApplyToResourceTargets ) || ! Editable )
						return ScopeConsumer.ResourceTargets.Keys;
				}
				catch ( Exception ) {}

				return _resourceTargetGuids;
			}
		}

		/// <summary>
		/// Specifies whether or not the loaded data is truncated.
		/// Always returns true.
		/// </summary>
		public virtual bool IsGridDataComplete
		{
			get
			{
				// The grid is always reported as complete; no builder truncates its rows.
				return true;
			}
		}

		#endregion

		#region Retrieving and setting grid data

		/// <summary>
		/// Returns a DataSet object containing a table of the grid data.
		/// </summary>
		/// <returns> a DataSet object containing a table of the grid data </returns>
		public virtual DataSet GetGridData()
		{
            // The profiling scope is disposed when the using block ends, so it covers table
            // building and also ends if a builder throws.
            using( CodeProfiler.StartProfiling("GetResourceTargetViewGridData", "GetResourceTargetViewGridData") )
            {
                // The resource manager is keyed to the type reflected from this method and built
                // once. It must exist before any builder runs, because every builder calls
                // _rm.GetString.
                if ( _rm == null )
                    _rm = new BrarezaResourceManager( MethodInfo.GetCurrentMethod().ReflectedType );

                // Target items are loaded here on every call. Only the Targets layout receives
                // them; the other builders read ResourceTargets again themselves.
                IList<ResourceTarget> targets = Item.GetItems<ResourceTarget>( ResourceTargets );
                
                DataTable table;
                switch ( ViewType )
                {
                case ResourceTargetViewType.AppliedBy: table = GetAppliedByTable(); break;
                case ResourceTargetViewType.Resources: table = GetResourcesTable(); break;
                case ResourceTargetViewType.Targets: table = GetResourceTargetsTable( targets ); break;
                case ResourceTargetViewType.Computers: table = GetTypeSpecificTable(ResourceTargetViewType.Computers); break;
                case ResourceTargetViewType.Users: table = GetTypeSpecificTable(ResourceTargetViewType.Users); break;
                // Any ViewType value outside the five handled cases throws instead of returning an
                // empty table.
                default: throw new InvalidOperationException( "Unknown ViewType: " + ViewType);
                }
                
                // The collection initializer adds the one built table to the new DataSet's Tables.
                DataSet data = new DataSet
                {
                    Tables = { table }
                };
                
                return data;
            }
		}

        public virtual DataSet GetGridData(string id)
        {
            // Only the parameterless overload is supported; this one always throws.
            throw new NotImplementedException("This method is only applicable to grid providers being used in Selector controls.");
        }

		/// <summary>
		/// Returns the context menu provider; always null.
		/// </summary>
		public virtual IMenuProvider ContextMenuDataProvider
		{
			get
			{ 
				// No context menu is offered for this grid.
				return null;
			}
		}

    	///<summary>
		/// Returns the SelectedId -- currently not supported.
        ///This method is only applicable to grid providers being used
        /// in Selector controls.
		///</summary>
		virtual public string SelectedId
        {
            get
            {
                // Both accessors throw, so callers must not read or assign SelectedId on this
                // provider.
                throw new NotSupportedException("This method is only applicable to grid providers being used in Selector controls.");
            }
            set
            {
                throw new NotSupportedException("This method is only applicable to grid providers being used in Selector controls.");
            }
        }

		/// <summary>
		/// Gets and sets the filter XML.
		/// </summary>
		public virtual XmlDocument FilterXml
		{
			get
			{
				return _filterXml;
			}
			set
			{
				// Stored and returned as given; the table builders do not read this value.
				_filterXml = value;
			}
		}
		#endregion

		#region Private methods

	    /// <summary>
	    /// Matches the signature of ScopeHelper.FilterResources, which GetAppliedByTable calls
	    /// through this delegate.
	    /// </summary>
	    private delegate IResourceList FilterDelegate(ISet<Guid> resourceGuids);
        private delegate IDictionary<Guid, string> DomainDelegate(ISet<Guid> resourceGuids);

		/// <summary>
		/// Creates a table of the resources per target with the owner and the applied date.
		/// </summary>
		private DataTable GetAppliedByTable()
		{
			// Set strings
			string unnamedString = _rm.GetString("unnamed");
			_rm.GetString("unknown");
			string unKnownUserStringString = _rm.GetString("UnKnownAccount");
		    
            // Maps each target to its own evaluation result so that rows can later be emitted per
            // target with that target's owner and date.
            Dictionary<ResourceTarget, IResourceList> resources = new Dictionary<ResourceTarget, IResourceList>();
            DataTable targetTable = new DataTable();
            DataColumn targetIdColumn, userColumn, resourcesColumn, appliedOnColumn;
			
			// Create the target table
            targetIdColumn = targetTable.Columns.Add("ItemGuid");
			userColumn = targetTable.Columns.Add("User");
			resourcesColumn = targetTable.Columns.Add("Resource");
			appliedOnColumn = targetTable.Columns.Add("AppliedOn");

			// Union of the resource guids from every target. The Set keeps a resource that appears
			// in several targets only once for loading.
			Set<Guid> negAndAndGuids = new Set<Guid>();

		    IList<IResourceTarget> targets = Item.GetItems<IResourceTarget>( ResourceTargets );

			foreach (IResourceTarget target in targets)
			{
				// Each target is evaluated separately. The cast to ResourceTarget when storing
				// needs the item to be a concrete ResourceTarget.
				IResourceList resourceResult = target.Evaluate();
				negAndAndGuids.AddRange(resourceResult.Keys);
				resources[(ResourceTarget)target] = resourceResult;
			}
			if (CanFilter())
			{
				// Filter receives the union set itself, so any change it makes to the set is seen
				// by the FilterResources call below.
				Filter((ISet<Guid>)negAndAndGuids);
			}

			//Perform the filter options (if exist) 
			FilterDelegate myFilterDelegate = ScopeHelper.FilterResources;
			// Only guids that survive this call are loaded, so a resource that is filtered out
			// here yields no row even though its target still lists it.
			IResourceList resourceAfterTrustFilter = myFilterDelegate((ISet<Guid>)negAndAndGuids);

			// Resort the items because when they are constant - we need to re-sort them
            bool forceFullLoad = true;
            bool dontUseExtensionMode = true;
            // Items are loaded with a forced full load, so Name is available for sorting and for
            // the Resource column.
            IList<DelayLoadIItem<Resource>> sortedItems1 = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Resource>( resourceAfterTrustFilter.Keys, forceFullLoad, ItemLoadFlags.Default, dontUseExtensionMode, true);
			// When items are constant - they are wrapped in a sorted list. We cannot sort such a list - so we convert it to normal one
			List<DelayLoadIItem<Resource>> sortedItems = sortedItems1 as List<DelayLoadIItem<Resource>>;

			// Set dictionary that will contain the constant results
            Dictionary<Guid, DelayLoadIItem<Resource>> negAndAndResources = new Dictionary<Guid, DelayLoadIItem<Resource>>();

			// The lookup is filled from the loaded list. A guid missing here is skipped when rows
			// are written.
			foreach( DelayLoadIItem<Resource> item in sortedItems1 )
			{
                negAndAndResources[ item.Guid ] = item;
			}
			
			//convert from sortedList to normal list even if the items werent constant
			if( sortedItems == null )
				sortedItems = new List<DelayLoadIItem<Resource>>( sortedItems1 );

			//Finally, sort and create the target table
			sortedItems.Sort( this );

			// Rows are written target by target. A resource found in two targets gives two rows,
			// each with that target's owner and applied-on date.
			foreach (ResourceTarget target in resources.Keys)
			{
				if( target != null)
				{
					string ownerSid = string.Empty;
					try
					{
						// Owner lookup failures of type BrireRenException are logged as a warning,
						// and the localized unknown-account text is shown instead. Any other
						// exception type propagates out of GetGridData.
						ownerSid = SecurityTrusteeProvider.LookupNameFromSid(string.Empty,target.OwnerSID);
					}
					catch( BrireRenException brireren )
					{
						EventLog.ReportWarning(String.Format("Failed to get Owner Trustee account name for Resource target '{0}' with OwnerSID '{1}'. Reason: {2}. ",
							target.Guid,target.OwnerSID,brireren.Message));
						ownerSid = unKnownUserStringString;
					}
	
					// Fetched once per target and reused for all of that target's resource rows.
					string appliedOnDate = GetAppliedOnDate( target.Guid );
	
					foreach( Guid guid in resources[target].Keys )
					{
						DelayLoadIItem<Resource> resource = null;
						if (negAndAndResources.TryGetValue(guid, out resource))
						{
							DataRow newRow = targetTable.NewRow();
							newRow[targetIdColumn.Ordinal] = guid;
							newRow[userColumn.Ordinal] = ownerSid;
							// A null or empty resource name is shown as the localized "unnamed"
							// text.
							newRow[resourcesColumn.Ordinal] = (string.IsNullOrEmpty(resource.Name)) ? _rm.GetString("unnamed") : resource.Name;
							newRow[appliedOnColumn.Ordinal] = appliedOnDate;
                            targetTable.Rows.Add(newRow);
						}
					}
				}
			}
			return targetTable;
		}

		/// <summary>
		/// Creates a table of the resources with their type and the applied date.
		/// </summary>
		private DataTable GetResourcesTable()
		{		
			DataTable targetTable = new DataTable();
			DataColumn targetIdColumn, nameColumn, typeColumn, appliedColumn;
			
			targetIdColumn = targetTable.Columns.Add("ItemGuid");
			nameColumn = targetTable.Columns.Add("Name");
			typeColumn = targetTable.Columns.Add("Type");
			appliedColumn = targetTable.Columns.Add("AppliedOn");

			Set<Guid> negAndAndGuids = new Set<Guid>();

			// Maps each target guid to its scoped members, each member carrying a resource type
			// guid. The current user's memberships are joined with commas into one argument.
			IDictionary<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> resourcesPerResourceTargetAndResourceType = ResourceTargetHelper.GetTargetsMembersScopedWithType( ResourceTargets, string.Join( ",", SecurityTrusteeManager.GetCurrentUserMemberships() ) );

			foreach ( KeyValuePair<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> kvp in resourcesPerResourceTargetAndResourceType )
			{
				negAndAndGuids.AddRange( kvp.Value.Keys );
			}

			// The count is tested before and after filtering. If no members exist, or Filter
			// removes them all, the table keeps its columns but has no rows.
			if ( negAndAndGuids.Count > 0 )
			{
				if (CanFilter())
				{
					Filter((ISet<Guid>)negAndAndGuids);
				}
				if ( negAndAndGuids.Count > 0 )
				{
					bool forceFullLoad = true;
                    bool dontUseExtensionMode = true;
                    // Items are loaded from the filtered union. Their order in the table comes
                    // from the Sort below, which uses Compare (null items first, then names under
                    // the current culture).
                    IList<DelayLoadIItem<Resource>> sortedItems1 = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Resource>( negAndAndGuids, forceFullLoad, ItemLoadFlags.Default, dontUseExtensionMode, true);
					// When items are constant - they are wrapped in a sorted list. We cannot sort such a list - so we convert it to normal one
					List<DelayLoadIItem<Resource>> sortedItems = sortedItems1 as List<DelayLoadIItem<Resource>>;

					if( sortedItems == null )
						sortedItems = new List<DelayLoadIItem<Resource>>( sortedItems1 );

					//Re-sort the items because when they are constant - we need to re-sort them
					sortedItems.Sort( this );

					// Per-call caches. Type names are cached per type guid and applied-on dates
					// per target guid. For example, ten resources sharing one type and one target
					// cost one name lookup and one database query.
					Dictionary<Guid, string> guidToAppliedOnDate = new Dictionary<Guid, string>();
					Dictionary<Guid, string> guidToResourceType = new Dictionary<Guid, string>();
					string unnamed = _rm.GetString( "unnamed" );
					foreach ( DelayLoadIItem<Resource> resource in sortedItems )
					{
						DataRow newRow = targetTable.NewRow();
						newRow[targetIdColumn.Ordinal] = resource.Guid;
						newRow[nameColumn.Ordinal] = ( string.IsNullOrEmpty( resource.Name ) ) ? unnamed : resource.Name;

						String typeName = string.Empty;
						ResourceTargetResourceInfo info = null;
						Guid currentResourceTargetGuid = Guid.Empty;
						
						// The first target whose member map contains the resource supplies both
						// the type info and the applied-on target. Other targets holding the same
						// resource are not consulted.
						foreach ( KeyValuePair<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> kvp in resourcesPerResourceTargetAndResourceType )
						{
							if ( kvp.Value.TryGetValue( resource.Guid, out info ) )
							{
								currentResourceTargetGuid = kvp.Key;
								break;
							}
						}
						// When no target holds the resource, or its type guid is empty, the Type
						// cell stays an empty string.
						if ( info != null && info.ResourceTypeGuid != Guid.Empty )
						{
							if ( !guidToResourceType.TryGetValue( info.ResourceTypeGuid, out typeName ) )
							{
								typeName = Item.GetName( info.ResourceTypeGuid );
								guidToResourceType[info.ResourceTypeGuid] = typeName;
							}
						}

						newRow[typeColumn.Ordinal] = typeName;

						string appliedOnDate = string.Empty;
						
						// If no target was found, the key is Guid.Empty. GetAppliedOnDate then
						// returns an empty string, which is cached under that key as well.
						if ( !guidToAppliedOnDate.TryGetValue( currentResourceTargetGuid, out appliedOnDate ) )
						{
							appliedOnDate = GetAppliedOnDate( currentResourceTargetGuid );
							guidToAppliedOnDate[currentResourceTargetGuid] = appliedOnDate;
						}
						newRow[appliedColumn] = appliedOnDate;
						targetTable.Rows.Add( newRow );
					}
				}
			}

			return targetTable;
		}

		/// <summary>
		/// Creates a table of the target guids and names.
		/// </summary>
		/// <param name="targets"> a List of ResourceTarget objects </param>
		private DataTable GetResourceTargetsTable(IList<ResourceTarget> targets)
		{
			// Set strings
			string unnamedString = _rm.GetString("unnamed");
			
			DataTable targetTable = new DataTable();
			DataColumn targetIdColumn, nameColumn, userColumn, countColumn, appliedOnColumn, modeColumn, rowEnabledColumn;
			
			targetIdColumn = targetTable.Columns.Add("ItemGuid");
			nameColumn = targetTable.Columns.Add("Name");
			userColumn = targetTable.Columns.Add("User");
			countColumn = targetTable.Columns.Add("Count");
			appliedOnColumn = targetTable.Columns.Add("AppliedOn");
			modeColumn = targetTable.Columns.Add("Mode");
			rowEnabledColumn = targetTable.Columns.Add("RowEnabled", typeof ( bool ) );
			
			// Two permission passes over the same guids. Targets absent from the Read result get
			// no row, and RowEnabled is true only for targets present in the Write result.
			IEnumerable<Guid> editableTargets = TargetHelper.FilterTargets(ResourceTargets, FilterMode.Read);
			IEnumerable<Guid> readOnlyTargets = TargetHelper.FilterTargets(ResourceTargets, FilterMode.Write);

			ISet<Guid> editableTargetsSet = new Set<Guid>( editableTargets );
			ISet<Guid> readOnlyTargetsSet = new Set<Guid>( readOnlyTargets );

			IDictionary<Guid, ISet<Guid>> targetsCountMap;
			// Scoped member sets are computed in one call for all targets that passed the Read
			// filter. A target whose set is missing or empty falls back to its own evaluation
			// below.
			targetsCountMap = ResourceTargetHelper.GetTargetsMembersScoped( editableTargets, string.Join( ",", SecurityTrusteeManager.GetCurrentUserMemberships(true) ) );
			
			foreach (ResourceTarget target in targets)
			{
                // Null entries from the item load, for example a guid with no matching item, are
                // skipped.
                if (target != null)
                {
                    if (editableTargetsSet.Contains(target.Guid))
                    {
                        DataRow newRow = targetTable.NewRow();
                        newRow[targetIdColumn.Ordinal] = target.Guid;

                        String user = String.Empty;
                        try
                        {
                            user = SecurityTrusteeProvider.LookupNameFromSid(String.Empty, target.OwnerSID);
                        }
                        catch (BrireRenException brireren)
                        {
                            EventLog.ReportWarning(String.Format("Failed to get Owner Trustee account name for Resource target '{0}' with OwnerSID '{1}'. Reason: {2}. ",
                                target.Guid, target.OwnerSID, brireren.Message));
                            user = _rm.GetString("UnKnownAccount");
                        }
                        newRow[userColumn.Ordinal] = user;

                        //Determining compound mode related to resource targets' filtering options
                        ResourceTargetBuilderMode builderMode = ResourceTargetBuilderMode.Aggregate;
                        // The first reserved filter found wins and stops the scan. For example,
                        // filters [other, computer, user] give ComputerBasedAggregation, even
                        // though the user filter is also present.
                        foreach (TargetFilter filter in target.Filters)
                        {
                            if (filter.FilterGuid == ReservedUserFilterGuid)
                            {
                                builderMode = ResourceTargetBuilderMode.UserBasedAggregation;
                                break;
                            }
                            else if (filter.FilterGuid == ReservedComputerFilterGuid)
                            {
                                builderMode = ResourceTargetBuilderMode.ComputerBasedAggregation;
                                break;
                            }
                        }
                        newRow[modeColumn.Ordinal] = builderMode.ToString();

                        string appliedOnDate = GetAppliedOnDate(target.Guid);
                        newRow[appliedOnColumn.Ordinal] = appliedOnDate;
                        int resultCount = 0;
                        ISet<Guid> resultSet = null;

                        // An empty map skips the lookup entirely, which leaves resultSet null and
                        // forces the evaluation fallback.
                        if (targetsCountMap != null && targetsCountMap.Count > 0)
                        {
                            resultSet = targetsCountMap[target.Guid];

                        }
                        // Fallback: the target is evaluated directly and then trust-filtered. If
                        // nothing survives, the count stays 0 and resultSet becomes an empty set,
                        // so Filter below never gets null.
                        if (resultSet == null || resultSet.Count == 0)
                        {
                            resultSet = new Set<Guid>(target.Evaluate().Keys);
                            IResourceList resourceAfterTrust = ScopeHelper.FilterResources(resultSet);
                            if (resourceAfterTrust != null && resourceAfterTrust.Count > 0)
                            {
                                resultSet = new Set<Guid>(resourceAfterTrust.Keys);
                                resultCount = resultSet.Count;
                            }
                            else
                            {
                                resultSet = new Set<Guid>();
                            }
                        }
                        else
                        {
                            resultCount = resultSet.Count;
                        }

                        // Filter receives the set itself and the count is read again afterwards.
                        // For example, a target with 12 members becomes 9 if Filter removes three
                        // of them.
                        if (CanFilter())
                        {
                            //Perform the filter options (if exist) 
                            Filter(resultSet);
                            resultCount = resultSet.Count;
                        }
                        newRow[countColumn.Ordinal] = resultCount.ToString(); ;

                        // This reads membership in the Write-filtered set, not the set that
                        // decided whether the row exists.
                        newRow[rowEnabledColumn.Ordinal] = readOnlyTargetsSet.Contains(target.Guid);

                        // Only an exact empty string is replaced by the localized "unnamed" text.
                        if (target.Name != String.Empty)
                        {
                            newRow[nameColumn.Ordinal] = target.Name;
                        }
                        else
                        {
                            newRow[nameColumn.Ordinal] = unnamedString;
                        }
                        targetTable.Rows.Add(newRow);
                    }
                }
			}

			return targetTable;
		}

        /// <summary>
        /// Builds the Computers or Users layout. The view type picks the resource type guid that
        /// restricts the scoped member lookup; Targets or any other value queries without a type
        /// restriction. Each row shows a resource's name, its domain and when its first matching
        /// target was applied.
        /// </summary>
        private DataTable GetTypeSpecificTable(ResourceTargetViewType viewType)
        {
			// Create the target table
			DataTable targetTable = new DataTable();
            DataColumn nameColumn, domainColumn, appliedOnColumn;
			DataColumn targetIdColumn = targetTable.Columns.Add("ItemGuid");
			nameColumn = targetTable.Columns.Add("Name");
			domainColumn = targetTable.Columns.Add("Domain");
			appliedOnColumn = targetTable.Columns.Add("AppliedOn");

            Set<Guid> negAndAndGuids = new Set<Guid>();

            IDictionary<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> resourcesPerResourceTargetAndResourceType = null;

            switch (viewType)
            {
                case ResourceTargetViewType.Computers:
                    resourcesPerResourceTargetAndResourceType = ResourceTargetHelper.GetTargetsMembersScopedWithType(ResourceTargets, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()), ResourceType.ComputerTypeGuid);
                    break;
                case ResourceTargetViewType.Users:
                    resourcesPerResourceTargetAndResourceType = ResourceTargetHelper.GetTargetsMembersScopedWithType(ResourceTargets, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()), ResourceType.UserTypeGuid);
                    break;
                case ResourceTargetViewType.Targets:
                default:
                    resourcesPerResourceTargetAndResourceType = ResourceTargetHelper.GetTargetsMembersScopedWithType(ResourceTargets, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships()));
                    break;
            }

            foreach (KeyValuePair<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> kvp in resourcesPerResourceTargetAndResourceType)
            {
                negAndAndGuids.AddRange(kvp.Value.Keys);
            }

            // As in GetResourcesTable, the set is checked again after Filter. An emptied set
            // returns a table with columns but no rows.
            if (negAndAndGuids.Count > 0)
            {
                if (CanFilter())
                {
                    Filter((ISet<Guid>)negAndAndGuids);
                }
                if (negAndAndGuids.Count > 0)
                {
					bool forceFullLoad = true;
                    bool dontUseExtensionMode = true;
                    IList<DelayLoadIItem<Resource>> sortedItems1 = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<Resource>( negAndAndGuids, forceFullLoad, ItemLoadFlags.Default, dontUseExtensionMode, true);
					// When items are constant - they are wrapped in a sorted list. We cannot sort such a list - so we convert it to normal one
					List<DelayLoadIItem<Resource>> sortedItems = sortedItems1 as List<DelayLoadIItem<Resource>>;

					if( sortedItems == null )
						sortedItems = new List<DelayLoadIItem<Resource>>( sortedItems1 );

					//Re-sort the items because when they are constant - we need to re-sort them
					sortedItems.Sort( this );

                    // Applied-on dates are cached per target guid, so many resources from one
                    // target cost a single database query.
                    Dictionary<Guid, string> guidToAppliedOnDate = new Dictionary<Guid, string>();
                    string unnamed = _rm.GetString("unnamed");
                    foreach (DelayLoadIItem<Resource> constantItem in sortedItems)
                    {
                        DataRow newRow = targetTable.NewRow();
						newRow[targetIdColumn.Ordinal] = constantItem.Guid;
						newRow[nameColumn.Ordinal] = (string.IsNullOrEmpty(constantItem.Name)) ? unnamed : constantItem.Name;

                        Guid currentResourceTargetGuid = Guid.Empty;
                        ResourceTargetResourceInfo info = null;

                        //To find the resourcetargetguid data and get the appliesto date
                        foreach (KeyValuePair<Guid, IDictionary<Guid, ResourceTargetResourceInfo>> kvp in resourcesPerResourceTargetAndResourceType)
                        {
                            if (kvp.Value.TryGetValue(constantItem.Guid, out info))
                            {
                                currentResourceTargetGuid = kvp.Key;
                                break;
                            }
                        }

                        // A resource found in no target's map gets an empty Domain cell.
                        if (info != null)
                        {
                            newRow[domainColumn] = info.Domain;
                        }
                        else
                        {
                            newRow[domainColumn] = string.Empty;
                        }
                        
						string appliedOnDate = string.Empty;
                        // The lookup is skipped when no target was found, so the cell keeps its
                        // empty string.
                        if (currentResourceTargetGuid != Guid.Empty && !guidToAppliedOnDate.TryGetValue(currentResourceTargetGuid, out appliedOnDate))
						{
							appliedOnDate = GetAppliedOnDate( currentResourceTargetGuid );
							guidToAppliedOnDate[currentResourceTargetGuid] = appliedOnDate;
						}

						newRow[appliedOnColumn] = appliedOnDate;

						targetTable.Rows.Add(newRow);
                    }
                }
            }

            return targetTable;
        }

		/// <summary>
		/// IComparer interface implementation (class can be used for list sorting)
		/// </summary>
		/// <param name="x"> an IDelayLoadIItem object </param>
		/// <param name="y"> an IDelayLoadIItem object</param>
		public virtual int Compare( DelayLoadIItem<Resource> x, DelayLoadIItem<Resource> y )
		{
			if ( x == null && y == null )
			{
				return 0;
			}
			if ( x == null && y != null )
			{
				return -1;
			}
			if ( x != null && y == null )
			{
				return 1;
			}

			string xName = ( x.Name == null ) ? string.Empty : x.Name;
			string yName = ( y.Name == null ) ? string.Empty : y.Name;

			return xName.CompareTo( yName );
		}
		/// <summary>
		/// Get the date the target was applied
		/// </summary>
		/// <param name="resourceTargetGuid"> an Item Guid </param>
		private string GetAppliedOnDate( Guid resourceTargetGuid )
		{
			// Without both an item guid and a target guid there is nothing to look up, so no query
			// runs.
			if ( m_itemGuid == Guid.Empty || resourceTargetGuid == Guid.Empty )
			{
				return string.Empty;
			}
			try
			{
				// Looks up when this provider's item was applied to the given target. The context
				// is disposed at the end of the block.
				using ( DatabaseContext dbContext = DatabaseContext.GetContext() )
				{
					// Both values are passed as SQL parameters, not concatenated into the command
					// text.
					SqlCommand appliedOnCommand = dbContext.CreateCommand( "SELECT [CreatedDate] FROM [ItemAppliesTo] WHERE [ItemGuid] = @itemGuid AND [ResourceTargetGuid] = @resourceTargetGuid" ) as SqlCommand;
					appliedOnCommand.Parameters.AddWithValue( "@itemGuid", m_itemGuid );
					appliedOnCommand.Parameters.AddWithValue( "@resourceTargetGuid", resourceTargetGuid );

					// ExecuteScalar returns the first column of the first row. No matching row
					// gives null, and a NULL CreatedDate gives DBNull; both yield an empty string.
					object date = appliedOnCommand.ExecuteScalar();
					if ( date == null || date == DBNull.Value )
						return string.Empty;

					// The value is turned into text with its own ToString, so the format follows
					// the runtime type and the current culture.
					return date.ToString();
				}
			}
			catch( Exception ) 
			{
				return string.Empty;
			}
		}

		#endregion
	}
}
