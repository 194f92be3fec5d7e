using System.Collections.Generic;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer;
using Brareza.NS.Scoping;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.Resource;
using System.Collections;
using Brareza.NS.ContextManagement;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using System.Xml;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	/// <summary>
	/// Provides a standard implementation of the IScopeSet interface.
	/// </summary>
	[Serializable]
	[Guid("2A20DBEB-F827-4b02-BDCB-815B1ED6A706")]
	public class ScopeSet : PresentationFolder, IScopeSet, IItemPresentation
	{
		#region ContextMenuGuids
		/// <summary>
		/// Defined guid for the create scope option on the context menu for this object.
		/// </summary>
		public static readonly Guid ScopeCreateContextMenuGuid =
			new Guid( "64398774-FFD1-41e3-BB1D-BEC220BE00A5" );

		/// <summary>
		/// Defined guid for the manage security option on the context menu for this object.
		/// </summary>
		public static readonly Guid ManageSecurityContextMenuGuid =
			new Guid( "DAB15CD5-C14F-4e3d-97FF-735E73D901F1" );

		/// <summary>
		/// Defined guid for the manage option on the context menu for this object.
		/// </summary>
		public static readonly Guid ManageContextMenuGuid =
			new Guid( "6EABBDCF-862F-4115-9452-300E10C74BCE" );

		/// <summary>
		/// Defined guid for the read option on the context menu for this object.
		/// </summary>
		public static readonly Guid ReadContextMenuGuid =
			new Guid( "1358D47B-464D-4cdf-B700-82856AA8E2E8" );

		/// <summary>
		/// Defined guid for the custom option on the context menu for this object.
		/// </summary>
		public static readonly Guid CustomContextMenuGuid =
			new Guid( "62ADE09E-E210-4ea4-AEE3-085B127C8460" );
		#endregion ContextMenuGuids

		/// <summary>
		/// Notification that a scope collection has been added to the scope set
		/// </summary>
		public event ScopeCollectionAddEvent ScopeCollectionAdded;

		/// <summary>
		/// Notification that a scope collection has been removed from the scope set
		/// </summary>
		public event ScopeCollectionRemoveEvent ScopeCollectionRemoved;

		/// <summary>
		/// Notification that a scope collection has been moved from one parent to another
		/// </summary>
		public event ScopeCollectionMoveEvent ScopeCollectionMoved;

		/// <summary>
		/// The scope collections at the root level of the scope set
		/// </summary>
		private DelayLoadCollection<IScopeCollection> m_children = new DelayLoadCollection<IScopeCollection>();

		/// <summary>
		/// Indicates whether the scope collection cache has been loaded
		/// </summary>
		private bool m_scopeCollectionsLoaded = false;

		/// <summary>
		/// All scope collections contained within the scope set
		/// </summary>
		private DelayLoadCollection<IScopeCollection> m_scopeCollectionCache = new DelayLoadCollection<IScopeCollection>();

		/// <summary>
		/// The resource type guids handled by this scope set
		/// </summary>
		private IList<Guid> m_resourceTypes = null;

		/// <summary>
		/// The members of the scope set
		/// </summary>
		private DelayLoadCollection<IResource> m_members = null;

		/// <summary>
		/// Tracks pending moves and removals of scope collections
		/// </summary>
		private ChangeTracker<Guid, Guid> m_changeTracker = new ChangeTracker<Guid, Guid>();

		/// <summary>
		/// Indicates whether the resources should be further filtered by trustee
		/// </summary>
		private bool m_filtered = false;

		/// <summary>
		/// Synchronization object for loading the scope collections
		/// </summary>
		private object m_syncObject = new object();

		/// <summary>
		/// Creates a new instance of ScopeSet.
		/// </summary>
		public ScopeSet()
		{
		}

		#region Public Properties

		/// <summary>
		/// Gets the resource type guids handled by this scope set.
		/// </summary>
		public IList<Guid> ResourceTypeGuids
		{
			get
			{
				if ( m_resourceTypes == null )
				{
					m_resourceTypes = new List<Guid>();
				}
				return m_resourceTypes;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the scope set membership is out of date.
		/// </summary>
		public bool MembershipOutOfDate
		{
			get
			{
				return m_changeTracker.ContainsChanges;
			}
		}

		/// <summary>
		/// Gets the ScopeCollection mapped to the provided guid.
		/// </summary>
		/// <returns>The scope collection, or null if it is not found</returns>
		public IScopeCollection this[ Guid scopeCollectionGuid ]
		{
			get
			{
			    using(CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Indexer_Get" ))
			    {
					CodeProfiler.AttachFunctionParameter( codeProfiling, "scopeCollectionGuid", scopeCollectionGuid );
					IScopeCollection scopeCollectionToReturn = null;
					lock ( ScopeCollectionCache )
					{
						ScopeCollectionCache.TryGetValue( scopeCollectionGuid, out scopeCollectionToReturn );
					}

					if ( scopeCollectionToReturn == null )
					{
						return null;
					}

					// The cached instance may still carry its saved parent and children, so
					// pending moves are laid over it here; a move whose target is this set's own
					// guid means the collection now sits at the root.
					lock ( m_changeTracker )
					{
						foreach ( KeyValuePair<Guid, Guid> move in m_changeTracker.Moves )
						{
							if ( scopeCollectionGuid == move.Key )
							{
								ScopeCollection sc = scopeCollectionToReturn as ScopeCollection;
								if ( sc != null )
								{
									if ( move.Value == Guid )
									{
										sc.Parent = null;
									}
									else
									{
										lock (ScopeCollectionCache)
										{
											// The target parent is looked up in the cache, which
											// holds every collection the set contains, including
											// ones added since the last load.
											sc.Parent = ScopeCollectionCache[move.Value];
										}
									}
								}
							}
							else if ( scopeCollectionGuid == move.Value )
							{
								// A pending move into this collection adds the moved key to its
								// child list only when it is missing, so calling the indexer
								// repeatedly does not duplicate children.
								if ( scopeCollectionToReturn.Children.ContainsKey( move.Key ) == false )
								{
									ScopeCollection sc = scopeCollectionToReturn as ScopeCollection;
									if ( sc != null )
									{
										sc.Children = AddToScopeCollectionList( move.Key, scopeCollectionToReturn.Children );
									}
								}
							}
						}
					}
					return scopeCollectionToReturn;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating if the resources in this scope set should be
		/// further filtered by trustee.
		/// </summary>
		public virtual bool Filtered
		{
			get
			{
				return m_filtered;
			}

			set
			{
				m_filtered = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not the scope collections are currently loaded
		/// </summary>
		protected virtual bool ScopeCollectionsLoaded
		{
			get
			{
				return m_scopeCollectionsLoaded;
			}
		}

		/// <summary>
		/// Gets the scope collection in the scope set that corresponds to the specified guid
		/// </summary>
		/// <param name="scopeCollectionGuid">The guid of the scope collection</param>
		/// <returns>The scope collection indicated, null if the scope collection isn't found</returns>
		public IScopeCollection GetScopeCollection( Guid scopeCollectionGuid )
		{
		    using(CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "GetScopeCollection" ))
		    {
				CodeProfiler.AttachFunctionParameter( codeProfiling, "scopeCollectionGuid", scopeCollectionGuid );
				return this[scopeCollectionGuid];
			}
		}

		/// <summary>
		/// Returns a value indicating whether or not the scope set can contain the scope collection indicated
		/// </summary>
		/// <param name="itemType">The item type in question</param>
		/// <returns>True, if the scope set can contain this, false otherwise</returns>
		public override bool CanContain( Type itemType )
		{
			//scope sets are only able to contain scopes
			return typeof( IScopeCollection ).IsAssignableFrom( itemType );
		}

		/// <summary>
		/// Handles the case where a scope set is being moved.
		/// </summary>
		/// <param name="newParentFolderGuid">The guid of the folder where the scope set is being moved to</param>
		/// <param name="existingParentFolderGuid">The guid of the folder where the scope set currently resides</param>
		protected override void OnPreMoveToFolder( Guid newParentFolderGuid, Guid existingParentFolderGuid )
		{
			base.OnPreMoveToFolder( newParentFolderGuid, existingParentFolderGuid );

			// Check to make sure we're moving to a folder
			// we can use, or we've to throw an exception
			if ( newParentFolderGuid == Guid.Empty )
			{
				return;
			}

			// if we're moving the scope set to its default folder, that's where it belongs
			if ( newParentFolderGuid == ItemMappingManager.GetDefaultFolderGuidForItem( this ) )
			{
				return;
			}

			// if we're moving the scope set to the resource views folder, that's ok
			if ( newParentFolderGuid == ScopeHelper.ResourceViewsFolderGuid )
			{
				return;
			}

			// if we've gotten this far, throw the exception
			throw new FolderContentException( "Organizational Views must reside in the 'Organizational Views' folder." );
		}

		/// <summary>
		/// Creates a new scope collection.
		/// </summary>
		/// <returns>Returns a new instance of a scope collection</returns>
		public virtual IScopeCollection CreateScopeCollection()
		{
			using ( CodeProfiler.StartProfiling( "ScopeSet", "CreateScopeCollection" ) )
			{
				return CreateScopeCollection( ProductGuid );
			}
		}

		/// <summary>
		/// Creates a new scope collection
		/// </summary>
		/// <param name="productGuid">The product guid of the new scope collection</param>
		/// <returns>Returns a new instance of a scope collection</returns>
		public virtual IScopeCollection CreateScopeCollection( Guid productGuid )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "CreateScopeCollection" ) )
			{
				CodeProfiler.AttachFunctionParameter( codeProfiling, "productGuid", productGuid );
				IScopeCollection newScopeCollection = 
				    ( IScopeCollection ) CreateInstance( typeof(ScopeCollection).GUID, new object[] { this } );

				if ( null != newScopeCollection )
				{
					newScopeCollection.Create( productGuid );
				}

				return newScopeCollection;
			}
		}

		/// <summary>
		/// Ensures that the members are loaded from the database
		/// </summary>
		protected virtual void EnsureMembersLoaded()
		{
			if ( m_members == null )
			{
				LoadMembers();
			}
		}

		/// <summary>
		/// Ensures that the scopeCollections are loaded from the database
		/// </summary>
		protected virtual void EnsureScopeCollectionsLoaded()
		{
			if ( !ScopeCollectionsLoaded )
			{
				LoadScopeCollections();
			}
		}

		/// <summary>
		/// Loads the scope collection cache
		/// </summary>
		protected virtual void LoadScopeCollections()
		{
		    using (CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "LoadScopeCollections" ))
		    {
				try
				{
					// The load lock is separate from the cache's own lock, so readers that lock
					// the cache are not blocked while another thread rebuilds it.
					lock ( m_syncObject )
					{
						if ( m_scopeCollectionCache == null )
						{
							m_scopeCollectionCache = new DelayLoadCollection<IScopeCollection>();
						}

						lock ( m_scopeCollectionCache )
						{
							// The cache is cleared before reloading, so any collections added
							// since the last load that have not been saved are lost from it.
							m_scopeCollectionCache.Clear();
							List<Guid> scopeCollectionGuids = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetFolderDescendants( Guid, true );
							if ( scopeCollectionGuids != null )
							{
								m_scopeCollectionCache.AddRange( scopeCollectionGuids );
							}
						}

						// The loaded flag is set only after a successful fetch; on failure it
						// stays false and the next access to ScopeCollectionCache tries again.
						m_scopeCollectionsLoaded = true;
					}
				}
				catch ( Exception e )
				{
					// The failure is logged rather than thrown, so callers see an empty or partly
					// filled cache instead of an exception.
					EventLog.ReportException( "Failed to Load the scope collections contained within the scope set.", e );
					m_scopeCollectionsLoaded = false;
				}
			}
		}

		/// <summary>
		/// Loads the members collection
		/// </summary>
		private void LoadMembers()
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "LoadMembers" ))
		    {
				m_members = new DelayLoadCollection<IResource>();

				// Membership is filtered by the current user's trustee memberships, joined as a
				// comma-separated list; the result is cached in m_members and is not refreshed
				// when the user or the memberships change.
				List<Guid> members =
				    DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetTrusteeScopeCollectionMembers(
				        Guid, string.Join( ",", SecurityTrusteeManager.GetCurrentUserMemberships() ) );
				lock (m_members)
				{
					if ( members != null )
					{
						m_members.AddRange( members );
					}
				}
			}
		}

		/// <summary>
		/// Adds the provided key to the existing scope collection list ( if it does not already exist )
		/// </summary>
		private IScopeCollectionList AddToScopeCollectionList( Guid key, IScopeCollectionList existingList )
		{
			if ( existingList == null )
			{
				return null;
			}

			if ( existingList.ContainsKey( key ) )
			{
				//no need to update the list, the key already exists
				return existingList;
			}

			// create a new list, since list's are delay load, we only need to add the keys
			// but pick up instances if they already exist
			DelayLoadCollection<IScopeCollection> newList = new DelayLoadCollection<IScopeCollection>();
			foreach ( Guid existingKey in existingList.Keys )
			{
				// Instances that are already loaded are carried over so they are not fetched
				// again; keys without a loaded instance stay delay-loaded.
				if ( existingList.ContainsInstance( existingKey ) )
				{
					newList.Add( existingList[existingKey] );
				}
				else
				{
					newList.Add( existingKey );
				}
			}

			// add the new key to the list
			newList.Add( key );

			// return a new, updated collection list
			return new ScopeCollectionList( newList );
		}

		/// <summary>
		/// Adds the provided key/value to the existing scope collection list ( if it does not already exist )
		/// </summary>
		private IScopeCollectionList AddToScopeCollectionList( IScopeCollection value, IScopeCollectionList existingList )
		{
			if ( existingList == null || value == null )
			{
				return null;
			}

			if ( existingList.ContainsKey( value.Guid ) )
			{
				//no need to update the list, the key already exists
				return existingList;
			}

			// create a new list, since list's are delay load, we only need to add the keys
			// but pick up instances if they already exist
			DelayLoadCollection<IScopeCollection> newList = new DelayLoadCollection<IScopeCollection>();
			foreach ( Guid existingKey in existingList.Keys )
			{
				if ( existingList.ContainsInstance( existingKey ) )
				{
					newList.Add( existingList[existingKey] );
				}
				else
				{
					newList.Add( existingKey );
				}
			}

			// add the key/instance to the list
			newList[value.Guid] = value;

			// return a new, updated collection list
			return new ScopeCollectionList( newList );
		}

		/// <summary>
		/// Removes the provided key from the existing scope collection list ( if it is exists )
		/// </summary>
		private IScopeCollectionList RemoveFromScopeCollectionList( Guid key, IScopeCollectionList existingList )
		{
			if ( existingList == null )
			{
				return null;
			}

			if ( existingList.ContainsKey( key ) == false )
			{
				//no need to update the list, the key already doesn't exist
				return existingList;
			}

			// create a new list, since list's are delay load, we only need to add the keys
			DelayLoadCollection<IScopeCollection> newList = new DelayLoadCollection<IScopeCollection>();
			foreach ( Guid existingKey in existingList.Keys )
			{
				if ( existingKey != key )
				{
					newList.Add( existingKey );
				}
			}

			// return a new, updated collection list
			return new ScopeCollectionList( newList );
		}
		#endregion Public Properties


		/// <summary>
		/// Gets the scope collection cache.  This method is required to ensure scope collections are loaded before accessing
		/// the collection
		/// </summary>
		protected virtual DelayLoadCollection<IScopeCollection> ScopeCollectionCache
		{
			get
			{
				EnsureScopeCollectionsLoaded();

				return m_scopeCollectionCache;
			}
		}

		/// <summary>
		/// Adds a scope collection to this scope set
		/// </summary>
		/// <param name="scope">The scope to be added</param>
		/// <returns>The number of scope collections contained within this scope set</returns>
		/// <remarks>This method will only place the scope collection into the root level of the tree.</remarks>
		public override int Add( IItem scope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Add" ) )
			{
				if ( scope == null )
				{
					throw new ArgumentNullException( "scope", "Invalid scope. Scope cannot be null. Add operation failed." );
				}

				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope.Guid );

				IScopeCollection v = scope as IScopeCollection;

				if ( v == null )
				{
					throw new ArgumentException( "Only IScopeCollection objects can be added to a scope set", "scope" );
				}

				// The item is cached and recorded as a pending move to this set's guid, which
				// means the root; the tree changes only in memory until OnSave.
				lock ( ScopeCollectionCache )
				{
					ScopeCollectionCache[v.Guid] = v;
				}
				m_changeTracker.Move( scope.Guid, Guid );

				m_children.Add( v );

				if ( ScopeCollectionAdded != null )
				{
					// Guid.Empty as the parent tells listeners the collection was added at the
					// root.
					ScopeCollectionAdded( scope.Guid, Guid.Empty );
				}

				return Count;
			}
		}

		/// <summary>
		/// Adds a scope collection to this scope set
		/// </summary>
		/// <param name="scope">The scope collection indicating what you are going to add to the scope set</param>
		/// <param name="parentScope">
		/// The parent scope collection of the newly added scope collection, or null to indicate no parent.</param>
		/// <exception cref="T:System.ArgumentNullException">The scope is null</exception>
		public void Add( IScopeCollection scope, IScopeCollection parentScope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Add" ) )
			{
				if ( scope == null )
				{
					throw new ArgumentNullException( "scope", "Invalid scope. Scope cannot be null. Add operation failed." );
				}

				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope.Guid );

				if ( parentScope == null )
				{
					CodeProfiler.AttachFunctionParameter( codeProfiling, "parentScope", "null" );
					ScopeCollection sc = scope as ScopeCollection;
					if ( sc != null )
					{
						sc.Parent = null;
					}
					m_children.Add( scope );
					m_changeTracker.Move( scope.Guid, Guid );
				}
				else
				{
					CodeProfiler.AttachFunctionParameter( codeProfiling, "parentScope", parentScope.Guid );
					ScopeCollection sc = scope as ScopeCollection;
					ScopeCollection spc = parentScope as ScopeCollection;

					if ( sc != null )
					{
						sc.Parent = parentScope;
					}
					if ( spc != null )
					{
						spc.Children = AddToScopeCollectionList( scope, parentScope.Children );
					}

					m_changeTracker.Move( scope.Guid, parentScope.Guid );

					lock ( ScopeCollectionCache )
					{
						ScopeCollectionCache[parentScope.Guid] = parentScope;
					}
				}

				lock ( ScopeCollectionCache )
				{
					ScopeCollectionCache[scope.Guid] = scope;
				}

				if ( ScopeCollectionAdded != null )
				{
					if ( parentScope == null )
					{
						ScopeCollectionAdded( scope.Guid, Guid.Empty );
					}
					else
					{
						ScopeCollectionAdded( scope.Guid, parentScope.Guid );
					}
				}
			}
		}

		/// <summary>
		/// Adds a scope collection to the scope by guid
		/// </summary>
		/// <param name="scope">The guid of the scope colleciton to be added</param>
		/// <param name="parentScope">The guid of the scope collection's parent, if no parent, use Guid.Empty</param>
		/// <exception cref="T:System.ArgumentException">The scope or parentScope are not valid scope collections</exception>
		public void Add( Guid scope, Guid parentScope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Add" ) )
			{
				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope );
				CodeProfiler.AttachFunctionParameter( codeProfiling, "parentScope", parentScope );

				if ( scope == Guid.Empty )
				{
					throw new ArgumentException( "Add must be called with a valid scope guid.", "scope" );
				}

				// Reading the cache property may trigger a load, so the lock is taken on the
				// loaded instance.
				lock ( ScopeCollectionCache )
				{
					// A guid that is not already cached must resolve to an item implementing
					// IScopeCollection; it is then added by key only and loaded lazily.
					if ( !ScopeCollectionCache.ContainsKey( scope ) )
					{
						if ( !ItemHelper.ItemGuidImplementsInterfaceGuid( scope, typeof( IScopeCollection ).GUID ) )
						{
							throw new ArgumentException( "The specified scope does not implement the IScopeCollection interface", "scope" );
						}
						ScopeCollectionCache.Add( scope );
					}

					if ( parentScope != Guid.Empty )
					{
						// The parent is validated by interface only when no instance of it is
						// loaded; the in-memory parent and child links are wired only when both
						// instances are already loaded.
						if ( !ScopeCollectionCache.ContainsInstance( parentScope ) )
						{
							if ( !ItemHelper.ItemGuidImplementsInterfaceGuid( parentScope, typeof( IScopeCollection ).GUID ) )
							{
								throw new ArgumentException( "The specified scope does not implement the IScopeCollection interface", "parentScope" );
							}
						}
						else
						{
							if ( ScopeCollectionCache.ContainsInstance( scope ) )
							{
								IScopeCollection sc = ScopeCollectionCache[scope];
								IScopeCollection par = ScopeCollectionCache[parentScope];

								ScopeCollection t = sc as ScopeCollection;
								if ( t != null )
								{
									t.Parent = par;
								}

								ScopeCollection u = par as ScopeCollection;
								if ( u != null )
								{
									u.Children = AddToScopeCollectionList( sc, par.Children );
								}

							}
						}

						m_changeTracker.Move( scope, parentScope );
					}
					else
					{
						// A root-level add records a move to this set's own guid, the same marker
						// the indexer and OnSave use for the root.
						m_children.Add( scope );
						m_changeTracker.Move( scope, Guid );
					}
				}

				if ( ScopeCollectionAdded != null )
				{
					ScopeCollectionAdded( scope, parentScope );
				}
			}
		}

		/// <summary>
		/// Removes a scope collection from this scope set
		/// </summary>
		/// <param name="scope">The scope collection to be removed from the scope set</param>
		/// <exception cref="T:System.ArgumentNullException">The scope provided is null</exception>
		public void Remove( IScopeCollection scope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Remove" ) )
			{
				if ( scope == null )
				{
					throw new ArgumentNullException( "scope", "Invalid scope (null) has been chosen for removal. Remove operation failed" );
				}

				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope.Guid );

				//remove from cache and tree, set collection to root
				lock ( ScopeCollectionCache )
				{
					ScopeCollectionCache.Remove( scope.Guid );
				}
				// A collection with no parent lives in the root list; otherwise it is removed from
				// its parent's child list, which is rebuilt as a new list.
				if ( scope.Parent == null )
				{
					m_children.Remove( scope.Guid );
				}
				else
				{
					ScopeCollection spc = scope.Parent as ScopeCollection;
					if ( spc != null )
					{
						spc.Children = RemoveFromScopeCollectionList( scope.Guid, scope.Parent.Children );
					}
				}
				ScopeCollection sc = scope as ScopeCollection;
				if ( sc != null )
				{
					sc.Parent = null;
				}
				// Queuing the guid for removal makes OnSave delete the item.
				m_changeTracker.Remove( scope.Guid );

				if ( ScopeCollectionRemoved != null )
				{
					ScopeCollectionRemoved( scope.Guid );
				}
			}
		}

		/// <summary>
		/// Removes a scope collection from this scope set
		/// </summary>
		/// <param name="scope">The guid of the scope you wish to remove from the scope set</param>
		/// <exception cref="T:System.ArgumentException">The scope provided is empty</exception>
		public override void Remove( Guid scope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Remove" ) )
			{
				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope );

				if ( scope == Guid.Empty )
				{
					throw new ArgumentException( "Only IScopeCollection objects can be removed from a scope set.", "scope" );
				}

				lock ( ScopeCollectionCache )
				{
					// When an instance is loaded, the overload taking the instance does the work,
					// including unlinking it from its parent, and raises the event itself, hence
					// the early return.
					if ( ScopeCollectionCache.ContainsInstance( scope ) )
					{
						IScopeCollection sc = ScopeCollectionCache[scope];
						Remove( sc );
						return;
					}
					else
					{
						// When only the key is cached there is no parent to unlink, so the guid is
						// dropped from the cache and the root list and queued for deletion.
						ScopeCollectionCache.Remove( scope );
						m_children.Remove( scope );
					}
					m_changeTracker.Remove( scope );
					if ( ScopeCollectionRemoved != null )
					{
						ScopeCollectionRemoved( scope );
					}
				}
			}
		}

		/// <summary>
		/// Removes a scope collection from this scope set
		/// </summary>
		/// <param name="scope">The scope to be removed from the scope set</param>
		/// <exception cref="T:System.ArgumentNullException">The scope provided is null</exception>
		/// <exception cref="T:System.ArgumentException">The scope item provided does not implement IScopeCollection</exception>
		public override void Remove( IItem scope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Remove" ) )
			{
				if ( scope == null )
				{
					throw new ArgumentNullException( "scope", "Invalid scope (null) has been chosen for removal. Remove operation failed" );
				}

				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope.Guid );

				IScopeCollection sc = scope as IScopeCollection;

				if ( sc == null )
				{
					throw new ArgumentException( "Only IScopeCollection objects can be removed from a scope set.", "scope" );
				}

				Remove( sc );
			}
		}

		/// <summary>
		/// Moves a scope collection from a parent scope to a new parent scope
		/// </summary>
		/// <param name="scope">The scope collection to be moved</param>
		/// <param name="newParentScope">The new parent for the scope collection, or null to indicate no parent</param>
		/// <exception cref="T:System.ArgumentNullException">The scope provided is null</exception>
		/// <exception cref="T:System.Exception">The scope or parent scope collection do not actually exist within the scope set</exception>
		public void Move( IScopeCollection scope, IScopeCollection newParentScope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Move" ) )
			{
				Guid oldparentGuid = Guid.Empty;
				if ( scope == null )
				{
					throw new ArgumentNullException( "scope", "Invalid scope collection for moving. (null) cannot be moved. Move operation failed" );
				}

				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope.Guid );

				lock ( ScopeCollectionCache )
				{
					// Both the moved collection and its new parent must already be in this set;
					// otherwise InvalidScopeSetStructureException is thrown before anything
					// changes.
					if ( !ScopeCollectionCache.ContainsKey( scope.Guid ) )
					{
						throw new InvalidScopeSetStructureException( "The scope collection must exist within the scope set prior to moving it" );
					}
				}
				if ( newParentScope != null )
				{
					CodeProfiler.AttachFunctionParameter( codeProfiling, "newParentScope", newParentScope.Guid );

					lock ( ScopeCollectionCache )
					{
						if ( !ScopeCollectionCache.ContainsKey( newParentScope.Guid ) )
						{
							throw new InvalidScopeSetStructureException( "The parent scope collection must exist within the scope set prior to moving it" );
						}
					}

					//check to see if the new parent is a child of the scope...that would be a major issue
					IScopeCollection tp = newParentScope;
					while ( tp != null )
					{
						if ( tp.Guid == scope.Guid )
						{
							throw new InvalidOperationException( "Unable to move a node into its own subtree" );
						}
						tp = tp.Parent;
					}
				}

				// The old parent guid is taken before any links change so the move event can
				// report where the collection came from.
				if ( scope.Parent == null )
				{
					oldparentGuid = Guid.Empty;
				}
				else
				{
					oldparentGuid = scope.Parent.Guid;
				}
				if ( newParentScope != null )
				{
					//check "can scope be moved" - scope moving to a scope with the same folder - bail
					if ( scope.Parent != null )
					{
						// Moving under the current parent changes nothing, so no change is tracked
						// and no event is raised.
						if ( newParentScope.Guid == scope.Parent.Guid )
						{
							return;
						}
					}
				}
					//check "can scope be moved" - attempting to move a root level scope to the root - bail
				else
				{
					// A root-level collection moved to the root is a no-op and returns early in
					// the same way.
					if ( scope.Parent == null && Children.ContainsKey( scope.Guid ) )
					{
						return;
					}
				}

				//handle the old parent, remove from either old parent's children or otherwise
				//the reference collection of the root
				if ( scope.Parent != null )
				{
					ScopeCollection son = scope.Parent as ScopeCollection;
					if ( son != null )
					{
						son.Children = RemoveFromScopeCollectionList( scope.Guid, son.Children );
					}
				}
				else
				{
					if ( m_children.ContainsKey( scope.Guid ) )
					{
						m_children.Remove( scope.Guid );
					}
				}

				//handle the new stuff! get it in order
				if ( newParentScope == null )
				{
					// Moving to the root puts the collection in the root list and tracks a move to
					// this set's own guid.
					m_children.Add( scope );
					ScopeCollection sc = scope as ScopeCollection;
					if ( sc != null )
					{
						sc.Parent = null;
					}
					m_changeTracker.Move( scope.Guid, Guid );
				}
				else
				{
					ScopeCollection spc = newParentScope as ScopeCollection;

					if ( spc != null )
					{
						spc.Children = AddToScopeCollectionList( scope, newParentScope.Children );
					}

					ScopeCollection sc = scope as ScopeCollection;

					if ( sc != null )
					{
						sc.Parent = newParentScope;
					}

					m_changeTracker.Move( scope.Guid, newParentScope.Guid );
				}

				if ( ScopeCollectionMoved != null )
				{
					if ( newParentScope != null )
					{
						ScopeCollectionMoved( scope.Guid, oldparentGuid, newParentScope.Guid );
					}
					else
					{
						ScopeCollectionMoved( scope.Guid, oldparentGuid, Guid.Empty );
					}
				}
			}
		}

		/// <summary>
		/// Moves a scope collection within this scope set
		/// </summary>
		/// <param name="scope">The guid of the scope you wish to move</param>
		/// <param name="newParentScope">The new parent scope collection of the scope collection.</param>
		/// <exception cref="T:System.ArgumentException">The scope provided is empty</exception>
		public void Move( Guid scope, Guid newParentScope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Move" ) )
			{
				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope );
				CodeProfiler.AttachFunctionParameter( codeProfiling, "newParentScope", newParentScope );

				if ( scope == Guid.Empty )
				{
					throw new ArgumentException( "Invalid scope collection for moving. (null) cannot be moved. Move operation failed", "scope" );
				}

				lock ( ScopeCollectionCache )
				{
					if ( !ScopeCollectionCache.ContainsKey( scope ) )
					{
						throw new InvalidScopeSetStructureException( "The scope collection must exist within the scope set prior to moving it" );
					}
				}
				// Existence is checked for both guids before either one is read from the cache, so
				// the lookups below are expected to find them.
				if ( newParentScope != Guid.Empty )
				{
					lock ( ScopeCollectionCache )
					{
						if ( !ScopeCollectionCache.ContainsKey( newParentScope ) )
						{
							throw new InvalidScopeSetStructureException( "The parent scope collection must exist within the scope set prior to using it in a move operation" );
						}
					}
				}
				IScopeCollection scopeCollection = null;
				lock ( ScopeCollectionCache )
				{
					scopeCollection = ScopeCollectionCache[scope];
				}

				IScopeCollection newParent = null;
				if ( newParentScope != Guid.Empty )
				{
					lock ( ScopeCollectionCache )
					{
						newParent = ScopeCollectionCache[newParentScope];
					}
				}

				Move( scopeCollection, newParent );
			}
		}

		/// <summary>
		/// Determines if the scope collection provided is contained within this scope set
		/// </summary>
		/// <param name="scope">The scope collection to use to determine if it is contained within this scope set</param>
		/// <returns>True, if the scope collection is contained within this scope set, false otherwise</returns>
		public override bool Contains( IItem scope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Contains" ) )
			{
				if ( scope == null )
				{
					return false;
				}

				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope.Guid );

				IScopeCollection sc = scope as IScopeCollection;

				if ( sc == null )
				{
					return false;
				}

				lock ( ScopeCollectionCache )
				{
					return ScopeCollectionCache.Contains( sc );
				}
			}
		}

		/// <summary>
		/// Determines if the scope collection provided is contained within this scope set
		/// </summary>
		/// <param name="scope">The scope collection guid</param>
		/// <returns>True, if the scope collection is contained within this scope set, false otherwise</returns>
		public override bool Contains( Guid scope )
		{
		    using ( CodeProfiler codeProfiling = CodeProfiler.StartProfiling( "ScopeSet", "Contains" ) )
			{
				CodeProfiler.AttachFunctionParameter( codeProfiling, "scope", scope );

				if ( scope == Guid.Empty )
				{
					return false;
				}

				lock ( ScopeCollectionCache )
				{
					return ScopeCollectionCache.ContainsKey( scope );
				}
			}
		}

		#region IScopeSet Members

		/// <summary>
		/// Gets all of the scopes which have no parent
		/// </summary>
		/// <returns>List of scopes</returns>
		public IScopeCollectionList Children
		{
			get
			{
				if ( m_children == null )
				{
					m_children = new DelayLoadCollection<IScopeCollection>();
				}

				// Each call wraps the same backing collection in a new list object.
				return new ScopeCollectionList( m_children );
			}
		}

		/// <summary>
		/// Gets the number of scope collections contained within the scope set
		/// </summary>
		public int Count
		{
			get
			{
				// Count covers every collection in the set at every depth, not just the root
				// level, and reading it loads the cache.
				return ScopeCollectionCache.Count;
			}
		}

		/// <summary>
		/// Gets the members of the scope set
		/// </summary>
		public IResourceList Members
		{
			get
			{
				EnsureMembersLoaded();
				// Only member keys are passed along, so resources stay delay-loaded until they are
				// used.
				DelayLoadCollection<Brareza.NS.ResourceManagement.Resource> res = new DelayLoadCollection<Brareza.NS.ResourceManagement.Resource>( m_members.Keys );
				return new ResourceList( res );
			}
		}
		#endregion

		#region IItemPresentation Members 

		/// <summary>
		/// Gets the tree node image
		/// </summary>
		/// <param name="image">The type of image to request</param>
		/// <returns>The image requested</returns>
		string IItemPresentation.GetTreeNodeImage( TreeNodeImage image )
		{
			return "/Brareza/Images/icn20ScopeSet.gif";
		}

		/// <summary>
		/// Gets the current context menu for the item
		/// </summary>
		/// <param name="args">The URL query arguments</param>
		/// <param name="contextMenu">The context menu for the item. This method should make changes to this object if
		/// the context menu is to be modified.</param>
		protected override void OnGetCurrentContextMenu( Hashtable args, ContextMenu contextMenu )
		{
			//scope sets do not allow folder creation
			AllowCreateSubFolders = false;

			base.OnGetCurrentContextMenu( args, contextMenu );

			BrarezaResourceManager resourceManager = ( BrarezaResourceManager ) BrarezaResourceManager.GetResourceManager(); 
			bool writePermission = CheckPermission( SecurityPermissionConstant.Write );
			bool clonable = CanClone();
			bool fullSupportBrowser = ItemPresentationHelper.IsFullSupportBrowser( args );

			// Clone
			ContextMenuItem rootMenuItem = new ContextMenuItem( 
				Item.ItemCloneContextMenuGuid,
				resourceManager.GetString("Clone"),
				string.Format( "/Brareza/NS/Admin/Menu%20Items/CloneItem.aspx?TargetGuid={0}&TargetName={1}",
					Escaping.Escape( this.Guid.ToString( "D" ), EscapeFor.XmlAttribute ),
					Escaping.Escape( this.Name, EscapeFor.XmlAttribute ) ),
				ContextMenuItemTarget.NewWindow,
				clonable && fullSupportBrowser);

			// The clone item is placed after the open-in-new-window entry, and the separator then
			// goes after the clone item.
			contextMenu.Insert( Folder.FolderOpenInNewWindowContextMenuGuid, rootMenuItem, false);

			//Add a separator.
			contextMenu.Insert( Item.ItemCloneContextMenuGuid,
				ContextMenuItem.CreateSeparator( true ), true );

			bool hierarchyManaged = ItemHelper.IsHierarchyManaged( this );

			if ( UserContext.GetContext().EffectivePrivileges.Contains(SecurityPrivilegeConstant.CreateScopes ))
			{
				// Create Scope is offered only when the user holds the CreateScopes privilege and
				// the hierarchy is not managed; it is enabled only with both create-children and
				// write permission on a full-support browser.
				if ( false == hierarchyManaged )
				{
					//menu Create Scope
					ContextMenu pfMenu = contextMenu.FindMenu( PresentationFolder.PresentationFolderContextMenuGuid );
					if ( null != pfMenu )
					{
						bool createChildrenPermission = CheckPermission( SecurityPermissionConstant.CreateChildren );

						// The empty parent guid asks the dialog to create a collection at the root
						// of this set.
						string createScopeCollectionCommand = string.Format( 
							"/Brareza/NS/Admin/Collections/ResourceViews/NewResourceGroup.aspx?ScopeSetGuid={0}&ParentScopeCollectionGuid={1}",
						    this.Guid.ToString( "D" ), 
						    Guid.Empty.ToString("D"));

						ContextMenuItem menu =
							new ContextMenuItem( ScopeCollection.ScopeCreateContextMenuGuid,
							resourceManager.GetString( "newScope" ),
							createScopeCollectionCommand,
							ContextMenuItemTarget.ModalDialog,
							createChildrenPermission && writePermission && fullSupportBrowser );

						pfMenu.Items.Add( menu );
					}
				}
			}

			//remove some collection menu options
			ContextMenu contextMenu2 = null;
			// Find returns the matching entry and, through contextMenu2, the submenu holding it,
			// so the entry can be removed from that submenu.
			IContextMenuBase existingBase = contextMenu.Find( PresentationFolder.PresentationFolderShortCutContextMenuGuid, ref contextMenu2 );
			if ( null != existingBase )
			{
				contextMenu2.Items.Remove( existingBase );
			}

			existingBase = contextMenu.Find( Folder.FolderMoveContextMenuGuid,
				ref contextMenu2 );
			if ( null != existingBase )
			{
				contextMenu2.Items.Remove( existingBase );
			}

			//insert security management menu
			if ( false == hierarchyManaged )
			{
				bool changeSecurity = UserContext.GetContext().EffectivePrivileges.Contains(SecurityPrivilegeConstant.ChangeSecurity );
				if ( changeSecurity )
				{
					ContextMenu mainMenu =
						new ContextMenu( ManageSecurityContextMenuGuid,
						resourceManager.GetString( "manageSecurity" ),
						true );
					// The security submenu is placed next to the folder properties entry and is
					// built only when the hierarchy is not managed.
					contextMenu.Insert( Folder.FolderPropertiesContextMenuGuid, mainMenu, true );

					ContextMenuItem menu =
						new ContextMenuItem( ManageContextMenuGuid,
						resourceManager.GetString( "manage" ),
						string.Format( "top.windowManager.openDialog( \"/Brareza/NS/Admin/Security/ManageItem.aspx?ItemGuid={0}&Action=Manage\", \"\", \"720x550\", null )", Guid.ToString( "D" ), Guid.ToString( "D" ) ),
						ContextMenuItemTarget.ContentArea,
						changeSecurity && fullSupportBrowser );

					mainMenu.Items.Add( menu );

					ContextMenuItem menu2 =
						new ContextMenuItem( ReadContextMenuGuid,
						resourceManager.GetString( "read" ),
						string.Format( "top.windowManager.openDialog( \"/Brareza/NS/Admin/Security/ManageItem.aspx?ItemGuid={0}&Action=Read\", \"\", \"720x550\", null )", Guid.ToString( "D" ), Guid.ToString( "D" ) ),
						ContextMenuItemTarget.ContentArea,
						changeSecurity && fullSupportBrowser );

					mainMenu.Items.Add( menu2 );

					ContextMenuItem menu3 =
						new ContextMenuItem( CustomContextMenuGuid,
						resourceManager.GetString( "custom" ),
						string.Format( "{0}?{1}={2}&{3}={4}",
						"/Brareza/NS/RoleSecMgr/RoleSecManager.aspx",
						"ItemGuid", Escaping.Escape( Guid.ToString(), EscapeFor.XmlAttribute),
						"srmview", "allitem" ),
						ContextMenuItemTarget.TopFrame,
						changeSecurity && fullSupportBrowser );

					mainMenu.Items.Add( menu3 );

				}
			}
		}
		#endregion

		/// <summary>
		/// Gets the base url for the item
		/// </summary>
		/// <param name="args">The base url arguments</param>
		/// <returns>The base url for the item</returns>
		protected override string OnGetBaseUrl( Hashtable args )
		{
			return @"/Brareza/NS/Admin/Collections/ResourceViews/ResourceView.aspx";
		}

		#region ManagementItem

		/// <summary>
		/// Gets a value indicating whether the ManagementItem is cacheable.
		/// </summary>
		public override bool IsCacheable
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets whether to inherit create-able classes from the parent folder.
		/// </summary>
		public override bool InheritedCreatableClasses
		{
			get 
			{
				// Scope sets can never be inherited.
				return false;
			}
			set {}
		}

		#endregion

		#region ManagementItem Persistence

		/// <summary>
		/// Called when the item is loaded.
		/// </summary>
		protected override void OnLoad()
		{
			base.OnLoad();
			// Only child references are loaded, by guid, into the root list; the full cache is
			// loaded lazily on first use.
			ItemReferenceCollection children = References[Folder.FolderChildItemHint];

			foreach ( ItemReference itemReference in children )
			{
				m_children.Add( itemReference.ChildItemGuid );
			}
		}

		/// <summary>
		/// Called when the item is saved.
		/// </summary>
		/// <param name="bExistingItem">When this flag is set as true, the item being saved is an existing item and when the flag
		/// is false this is an new item.</param>
		protected override void OnSave( bool bExistingItem )
		{
			base.OnSave( bExistingItem );

			// Moves are applied before removals, so a collection that was moved and then removed
			// is still deleted; the tracker is cleared only after both passes, so an exception
			// leaves the pending changes in place for another save.
			lock ( m_changeTracker )
			{
                foreach ( KeyValuePair<Guid, Guid> pair in m_changeTracker.Moves )
                {
                    // Items that do not load as a Folder are skipped silently, and their move is
                    // dropped when the tracker is cleared.
                    Folder folder = Item.GetItem( pair.Key ) as Folder;
                    if ( folder != null )
                    {
                        folder.MoveToFolder( pair.Value );
                    }
                }

				foreach ( Guid item in m_changeTracker.Removes )
				{
					Item.DeleteItem( item );
				}

                m_changeTracker.Clear();
			}
		}

		/// <summary>
		/// Serializes the item into the provided XmlTextWriter.
		/// </summary>
		/// <param name="xmlBuilder">The XmlTextWriter where the item's serialized XML will be outputted to.</param>
		protected override void OnToXml( XmlTextWriter xmlBuilder )
		{
			base.OnToXml( xmlBuilder );
			// The resource type element is written only when there is at least one type, so an
			// empty list and a never-set list serialize the same way.
			if ( m_resourceTypes != null && m_resourceTypes.Count > 0 )
			{
				xmlBuilder.WriteStartElement( "resourceTypeGuids" );
				lock ( m_resourceTypes )
				{
					foreach ( Guid resourceTypeGuid in ResourceTypeGuids )
					{
						// The "B" format writes each guid wrapped in braces; the Guid(string)
						// constructor reads that form back in OnFromXml.
						xmlBuilder.WriteElementString( "resourceTypeGuid", resourceTypeGuid.ToString( "B" ) );
					}
				}
				xmlBuilder.WriteEndElement();
			}

			// Filtered is written as "True" or "False", which bool.TryParse reads back.
			xmlBuilder.WriteElementString( "filtered", Filtered.ToString() );
		}

		/// <summary>
		/// Called to de-serialize the item.  This should load the item from the data provided.
		/// </summary>
		/// <param name="itemNode">The node of an XML document describing the item</param>
		protected override void OnFromXml( System.Xml.XmlNode itemNode )
		{
			base.OnFromXml( itemNode );

			XmlNodeList resourceTypeGuidNodes = itemNode.SelectNodes( "resourceTypeGuids/resourceTypeGuid" );
			if ( resourceTypeGuidNodes != null )
			{
				foreach ( XmlNode resourceTypeGuidNode in resourceTypeGuidNodes )
				{
					// A malformed guid here throws a FormatException out of the load. Types are
					// appended to any list already present rather than replacing it.
					ResourceTypeGuids.Add( new Guid( resourceTypeGuidNode.InnerText ) );
				}
			}

			XmlNode filteredNode = itemNode.SelectSingleNode( "filtered" );
			bool filteringValue;
			if ( filteredNode != null )
			{
				// A missing or unparsable filtered value leaves Filtered as it was before the
				// load.
				if ( bool.TryParse( filteredNode.InnerText, out filteringValue ) )
				{
					Filtered = filteringValue;
				}
			}
		}

		/// <summary>
		/// Gets the guid set of items that this item depends upon
		/// </summary>
		/// <returns>The set of guids that reference items this item depends upon</returns>
		public override Brareza.Common.Collections.Generic.ISet<Guid> GetMandatoryItems()
		{
			Brareza.Common.Collections.Generic.ISet<Guid> mandatoryItems = base.GetMandatoryItems();

			// Only root-level children are listed as mandatory items; deeper collections are not
			// added here.
			mandatoryItems.AddRange( Children.Keys );

			return mandatoryItems;
		}

		/// <summary>
		/// Called to create the item. This is called only once over the lifetime of the item.
		/// </summary>
		protected override void OnCreate()
		{
			base.OnCreate();

			if ( Item.ItemExists( ScopeHelper.ResourceViewsFolderGuid ) )
			{
				// A new set is moved into the resource views folder only when that folder exists;
				// otherwise it stays where it was created.
				MoveToFolder( ScopeHelper.ResourceViewsFolderGuid );
			}
		}

		/// <summary>
		/// Called after the item is cloned.
		/// </summary>
		/// <remarks>
		/// The item which has just been cloned should have the guid property set to the new cloned guid, and
		/// the base guid set to the same value.
		/// </remarks>
		protected override void OnClone()
		{
			Guid originalGuid = m_itemGuid;
			Guid originalBaseGuid = m_itemGuid;

			// A fresh guid is assigned and used for the base guid too, so the clone stands as an
			// independent item.
			m_itemGuid = Guid.NewGuid();
			m_baseGuid = m_itemGuid;

			Guid folderGuid = Item.GetParentFolderGuid( originalGuid );
			if ( Guid.Empty != folderGuid )
				MoveToFolder( folderGuid );

			// Set name property to ensure dirty.
			Name = m_name;
			m_nameDirty = true;
			Description = m_description;
			m_descriptionDirty = true;

			// Ensure we never clone the folder to active state.
			ItemAttributes = ItemAttributes.None;

			NotifyItemScheduler( ItemNotificationType.Created );

			// Clear out old children
			m_children.Clear();

			// Clone all child scope collections
			CloneChildren( this, Guid.Empty, References );
		}

		/// <summary>
		/// Clones all child scope collections
		/// </summary>
		/// <param name="scopeSet">The parent scope set</param>
		/// <param name="parentGuid">The parent guid</param>
		/// <param name="references">The collection of child node references</param>
		private void CloneChildren( IScopeSet scopeSet, Guid parentGuid, ItemReferenceCollection references )
		{
		    if ( scopeSet == null || references == null )
			{
				return;
			}

			foreach ( ItemReference reference in references )
			{
				if ( reference.ReferenceType == ItemReferenceType.RelatedChild )
				{
					// Collections are loaded shallow and without authorization checks, so every
					// child reference can be cloned regardless of the current user.
					ScopeCollection collection = Item.GetItem( reference.ChildItemGuid, ItemLoadFlags.IgnoreSecurity | ItemLoadFlags.Shallow ) as ScopeCollection;
					if ( collection != null )
					{
						// Hidden collections are skipped, and so is their whole subtree.
						if ( ( collection.ItemAttributes & ItemAttributes.Hidden ) == ItemAttributes.Hidden )
						{
							continue;
						}

						// Each collection is pointed at the cloned set before it is cloned itself,
						// and its new guid is then added under the cloned parent, with Guid.Empty
						// for the root.
						collection.ScopeSet = scopeSet;
						collection.Clone();
						scopeSet.Add( collection.Guid, parentGuid );

						// Clone all child scope collections
						CloneChildren( scopeSet, collection.Guid, collection.References );
					}
				}
			}
		}
		#endregion
	}
}
