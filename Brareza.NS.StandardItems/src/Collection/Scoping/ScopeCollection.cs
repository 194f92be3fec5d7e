using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Collections;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scoping;
using Brareza.NS.StandardItems.Collection.Scoping.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ContextManagement;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;
using Brareza.Resource;
using Brareza.NS.ResourceManagement;
using Brareza.Profiling.CodeProfiling;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.Profiling;
using System.Xml.Serialization;
using Brareza.Common.Collections.Generic;
using System.Xml.Linq;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	using Resource = Brareza.NS.ResourceManagement.Resource;
	using Brareza.Common.Collections.Generic;
	/// <devdoc>
	///		Represents a ScopeCollection object within the Brareza NS Core environment.
	/// </devdoc>
	[Serializable()]
	[Guid("A1BBB63E-7194-4282-AB92-64E27FA2C18D")]
	public class ScopeCollection : PresentationFolder, IItemPresentation, IItemUpdate, IScopeCollectionModify, IScopeCollection, IItem
	{
		#region Events
		/// <summary>
		/// Backing delegates for the custom event accessors; handlers are invoked directly after
		/// each tracked add or remove, before anything is saved.
		/// </summary>
		private ResourceAddedEvent m_resourceAdded;
		private ResourceRemovedEvent m_resourceRemoved;
		
		/// <summary>
		/// This event is called whenever a resource has been added to this ScopeCollection.
		/// </summary>
		public event ResourceAddedEvent ResourceAdded 
		{ 
			// Synchronized on the instance so concurrent subscribers cannot lose each other's
			// delegate when combining.
			[MethodImpl(MethodImplOptions.Synchronized)] 
			add 
			{
				m_resourceAdded += value; 
			} 
			[MethodImpl(MethodImplOptions.Synchronized)] 
			remove 
			{ 
				m_resourceAdded -= value; 
			} 
		}

		/// <summary>
		/// This event is called whenever a resource has been removed from this ScopeCollection.
		/// </summary>
		/// <seealso cref="ResourceAdded" />
		public event ResourceRemovedEvent ResourceRemoved
		{
			// Same instance-level synchronization as ResourceAdded, so both events share one lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{ 
				m_resourceRemoved += value; 
			}
			[MethodImpl(MethodImplOptions.Synchronized)] 
			remove 
			{ 
				m_resourceRemoved -= value; 
			} 
		}
		#endregion

		#region Data
		/// <summary>
		/// Represents the subscope collections within the scope collection
		/// </summary>
		private DelayLoadCollection<IScopeCollection>	m_children = new DelayLoadCollection<IScopeCollection>();

		/// <summary>
		/// Represents the parent IScopeCollection object (if any) managing this scope collection
		/// </summary>
		private DelayLoadIScopeCollection				m_parent = null;
		
		/// <summary>
		/// Represents the IScopeSet object being referenced by this scope collection.
		/// </summary>
		private DelayLoadIScopeSet						m_scopeSet = null;

		/// <summary>
		/// Used to load all the IResouce items that are direct members of the ScopeCollection
		/// </summary>
		private DelayLoadCollection<IResource>			m_directMembers = null;

		/// <summary>
		/// Used to load all the resources maanged by this (parent) scope collection
		/// including all its descendents and its own resources
		/// </summary>
		private DelayLoadCollection<IResource>			m_members = null;

		/// <summary>
		/// Represents the tracking mechanism used to keep track of all the resource items added and
		/// removed from the container.
		/// </summary>
		private AddRemoveTracker<Guid>					m_addRemoveTracker = new AddRemoveTracker<Guid>();

		/// <summary>
		/// Private member to denote whether the scope collection can contain multiple 
		/// copies of the resources added directly to it.
		/// </summary>
		protected bool									m_allowDuplicateResources = false;

		/// <summary>
		/// Private member to be used as a cache for the estimated size of the scope collection.  This value
		/// will be used in some cases to avoid a database hit whenever the Item Hierarchy control is
		/// expanding an item for display.
		/// </summary>
		private int										m_estimatedRowCount = -1;

		/// <summary>
		/// Private member to denote the ResouceTypes that this scope collection can contain
		/// </summary>
		private IList<Guid>								m_resourceTypeGuids = null;

		//used for delay loading
		private object _syncLock = new object();

		#endregion

		#region Constructor

		/// <summary>
		/// ScopeCollection constructor
		/// </summary>
		public ScopeCollection()
		{
			// Every scope collection must live under a parent folder; the scope set constructor
			// chains here so this always applies.
			ItemAttributes = ItemAttributes.MustBeChild;
		}

		/// <summary>
		/// ScopeCollection constructor
		/// </summary>
		/// <param name="scopeSetGuid">Guid identifier of the root scoping structure that this scope collection will reside within.</param>
		public ScopeCollection( Guid scopeSetGuid ) : this( Item.GetItem( scopeSetGuid ) as ScopeSet )
		{
		}
		
		/// <summary>
		/// ScopeCollection constructor.
		/// </summary>
		/// <param name="scopeSet">Root IScopeSet object managing this ScopeCollection.</param>
		public ScopeCollection( IScopeSet scopeSet ) : this()
		{
			// A null scope set leaves m_scopeSet null, and OnSave later refuses to save until one
			// is assigned or imported.
			if( scopeSet == null )
				return;

			m_scopeSet = new DelayLoadIScopeSet( scopeSet );

			// See if we have any delay loaded configurations on the scope set... if we do, apply those here
			ScopeSet ss = ScopeSet as ScopeSet;
			// Only a concrete ScopeSet carries ResourceTypeGuids; other IScopeSet implementations
			// contribute no type restriction.
			if( ss != null )
			{
				if( ss.ResourceTypeGuids != null && ss.ResourceTypeGuids.Count > 0 )
				{
					// After this() the field is still null, so the copy branch is the one taken;
					// the copy keeps later edits to this list off the scope set's own list.
					if( m_resourceTypeGuids == null )
					{
						m_resourceTypeGuids = new List<Guid>( ss.ResourceTypeGuids );
					}
					else
					{
						foreach( Guid guid in ss.ResourceTypeGuids )
							ResourceTypeGuids.Add( guid );
					}
				}
			}
		}		
		#endregion

		#region Protected Methods and Properties
		
		/// <summary>
		/// Gets and sets whether or not the ScopeCollection allows multiple resources
		/// with the same guid to be placed within the collection.
		/// </summary>
		/// <value>True if the ScopeCollection is set to allow duplicates, false otherwise.</value>
		protected internal virtual bool AllowDuplicates
		{
			get { return m_allowDuplicateResources; }
			set { m_allowDuplicateResources = value; }
		}

		/// <summary>
		/// Gets the ResourceType guids that this ScopeCollection will directly support
		/// </summary>
		protected internal IList<Guid> ResourceTypeGuids
		{
			get
			{
				// Lazily creating the list means reading this property makes m_resourceTypeGuids
				// non-null, which changes which branch the multi-guid Add takes.
				if( m_resourceTypeGuids == null )
				{
					m_resourceTypeGuids = new List<Guid>();
				}
				return m_resourceTypeGuids;
			}
		}

		/// <summary>
		/// Invalidates the list of direct members loaded into this scope collection.  This method is only
		/// intended to be used by code doing batch work on a large number of resources when the 
		/// DataAccessLayer calls are able to ensure the data integrity of the Scope collection.
		/// </summary>
		internal void InvalidateDirectMembers()
		{
			// The next read reloads from the database; pending tracker changes are kept, and
			// UpdateScopeMembershipTable reloads the list if none was reloaded.
			m_directMembers = null;
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Add the IResource pointed to by resourceItemGuid to this scope
		/// </summary>
		public int Add( Guid resourceItemGuid )
		{
			// Validates one resource against the allowed types, records it as pending and returns
			// the projected direct member count; nothing is persisted until Save.
			using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "Add" ) )
			{
				CodeProfiler.AttachFunctionParameter( cp, "resourceItemGuid", resourceItemGuid );

				// Guid.Empty is rejected outright rather than sent to the type check.
				if( resourceItemGuid == Guid.Empty )
					throw new ArgumentException( "Invalid Guid being added to scope collection", "resourceItemGuid" );

				//validate that the resource guid being added is of a valid base type
				List<Guid> rsTypes = new List<Guid>();

				// validate the resource item against the allowed resource item types in this scope collection
				if( m_resourceTypeGuids != null && m_resourceTypeGuids.Count > 0 )
				{
					// Allowed types are passed to the stored procedure as one comma-separated
					// string, e.g. two types give "guidA,guidB".
					StringBuilder resTypeGuidStr = new StringBuilder();
					lock( m_resourceTypeGuids )
					{
						foreach( Guid g in ResourceTypeGuids )
						{
							if( resTypeGuidStr.Length < 1 )
								resTypeGuidStr.Append( g.ToString() );
							else
								resTypeGuidStr.AppendFormat( ",{0}", g.ToString() );
						}
					}

					List<Guid> guids = new List<Guid>();
					guids.Add( resourceItemGuid );
					// The procedure returns the subset of the given guids whose base type matches;
					// an empty result means this resource is not of an allowed type.
					rsTypes = DataAccessLayer<ScopingDataAccessLayer>.Instance.spCheckResourceBaseType( guids, resTypeGuidStr.ToString() );

					if( rsTypes.Count < 1 )
						throw new ResourceTypeException( resourceItemGuid, ResourceTypeGuids );
				}
				else
				{
					// nothing has been provided, so use the generic Resource type
					string resourceRootBaseGuidStr = "4E638FC6-0DE4-4EA1-AEB9-D5D1E14A124F";
					List<Guid> guids = new List<Guid>();
					guids.Add( resourceItemGuid );
					rsTypes = DataAccessLayer<ScopingDataAccessLayer>.Instance.spCheckResourceBaseType( guids, resourceRootBaseGuidStr );

					// With no configured types, any resource derived from the generic resource
					// root type is accepted.
					if( rsTypes.Count < 1 )
						throw new ArgumentException( "Only ResourceItem types can be added to a scope collection", "resourceItemGuid" );
				}

				// add the resource item to our tracking mechanism
				lock( m_addRemoveTracker )
				{
					// The tracker is given the loaded direct members (possibly null) so it can
					// judge the add against what is already stored.
					m_addRemoveTracker.Add( resourceItemGuid, m_directMembers );
				}

				if( m_resourceAdded != null )
					m_resourceAdded( resourceItemGuid );

				// May be a database estimate when direct members were never loaded, not an exact
				// count.
				return DirectMemberCount;
			}
		}

		/// <summary>
		/// Add () method
		/// </summary>
		public int Add( IEnumerable<Guid> resourceItemGuids )
		{
			// Batch add: unlike the single add, guids failing the type check are silently dropped
			// instead of throwing.
			using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "Add" ) )
			{
				if( resourceItemGuids == null )
					throw new ArgumentNullException( "resourceItemGuids" );

				//validate that the resource guid being added is of a valid base type
				List<Guid> rsTypes = null;

				// validate the resource item against the allowed resource item types in this scope collection
				if( m_resourceTypeGuids != null && m_resourceTypeGuids.Count > 0 )
				{
					StringBuilder resTypeGuidStr = new StringBuilder();
					lock( m_resourceTypeGuids )
					{
						foreach( Guid g in ResourceTypeGuids )
						{
							if( resTypeGuidStr.Length < 1 )
								resTypeGuidStr.Append( g.ToString() );
							else
								resTypeGuidStr.AppendFormat( ",{0}", g.ToString() );
						}
					}

					List<Guid> guids = new List<Guid>( resourceItemGuids );
					rsTypes = DataAccessLayer<ScopingDataAccessLayer>.Instance.spCheckResourceBaseType( guids, resTypeGuidStr.ToString() );
				}
				else
				{
					// nothing has been provided, so use the generic Resource type
					string resourceRootBaseGuidStr = "4E638FC6-0DE4-4EA1-AEB9-D5D1E14A124F";
					List<Guid> guids = new List<Guid>( resourceItemGuids );
					rsTypes = DataAccessLayer<ScopingDataAccessLayer>.Instance.spCheckResourceBaseType( guids, resourceRootBaseGuidStr );
				}

				// add the resource items to our tracking mechanism
				lock( m_addRemoveTracker )
				{
					// Only guids returned by the type check are tracked, and the added event fires
					// for each while the tracker lock is held.
					foreach( Guid guid in rsTypes )
					{
						m_addRemoveTracker.Add( guid, m_directMembers );

						// fire off the event only if the item is being contained
						if( m_resourceAdded != null )
							m_resourceAdded( guid );
					}
				}

				return DirectMemberCount;
			}
		}

		/// <summary>
		/// Adds a resource to ScopeCollection
		/// </summary>
		/// <param name="resourceItem">Resource to be added to ScopeCollection</param>
		/// <returns>Returns an integer of the number of resources currently in ScopeCollection</returns>
		public int Add( IResource resourceItem )
		{
			if( resourceItem == null )
				throw new ArgumentNullException( "resourceItem" );

			// add the resource item to our tracking mechanism
			return Add( resourceItem.Guid );
		}

		public void Remove( IResource resourceItem )
		{
			if( resourceItem == null )
				throw new ArgumentNullException( "resourceItem" );

			Remove( resourceItem.Guid );
		}

		/// <summary>
		/// Returns true if the scope collection contains the specified resource item
		/// </summary>
		/// <param name="resourceItem">Resource Item to be checked for containment.</param>
		/// <returns>True if the ScopeCollection contains the specified item.</returns>
		public bool Contains( IResource resourceItem )
		{
			if( resourceItem == null )
				return false;

			return Contains( resourceItem.Guid );
		}

		/// <summary>
		/// Removes all the resources (not other scope collections) from this scope collection
		/// </summary>
		public void Clear()
		{
			// DirectMembers builds a separate list, so removing inside the loop does not modify
			// the collection being enumerated.
			foreach( Guid guid in DirectMembers.Keys )
				Remove( guid );
		}

		/// <summary>
		/// Remove () method
		/// </summary>
		public void Remove( IEnumerable<Guid> resourceItemGuids )
		{
			// Removals are only tracked; the database rows go at the next Save.
			using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "Remove" ) )
			{
				if( resourceItemGuids == null )
					throw new ArgumentNullException( "resourceItemGuids", "Invalid Guid collection passed in" );

				// remove the resource items through our tracking mechanism
				lock( m_addRemoveTracker )
				{
					foreach( Guid guid in resourceItemGuids )
					{
						// Each guid raises ResourceRemoved even if it was never a member; the
						// tracker decides what the removal means.
						m_addRemoveTracker.Remove( guid, m_directMembers );

						if( m_resourceRemoved != null )
							m_resourceRemoved( guid );
					}
				}				
			}
		}

		/// <summary>
		/// Looks only at loaded direct members, so a resource added but not yet saved returns null
		/// here.
		/// </summary>
		public virtual Brareza.Resource.IResource this[ Guid resourceGuid ]
		{
			get
			{
				using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "Indexer Get" ) )
				{
					CodeProfiler.AttachFunctionParameter( cp, "resourceGuid", resourceGuid );

					// ensure that the direct members are loaded, then do lookup
					EnsureDirectMembersLoaded();
					// After the load check this can still see null if InvalidateDirectMembers runs
					// concurrently, as the load and the lock are not atomic.
					lock( m_directMembers )
					{
						if( m_directMembers.ContainsKey( resourceGuid ) )
						{
							return m_directMembers[ resourceGuid ];
						}
						return null;
					}
				}
			}
		}

		protected virtual void EnsureDirectMembersLoaded()
		{
			if( m_directMembers == null )
				LoadDirectMembers();
		}
		
		protected virtual void EnsureMembersLoaded()
		{
			if( m_members == null )
				LoadMembers();
		}
		
		/// <summary>
		/// Writes saved plus pending direct members, as braced guids, under
		/// directMembers/directMember.
		/// </summary>
		protected virtual void ExportMembers( XmlTextWriter xmlBuilder )
		{
			xmlBuilder.WriteStartElement( "directMembers" );

			foreach( Guid guid in DirectMembers.Keys )
			{
				xmlBuilder.WriteStartElement( "directMember" );
				xmlBuilder.WriteAttributeString( "guid", guid.ToString( "B" ) );
				xmlBuilder.WriteEndElement();
			}

			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// Import replaces membership: existing direct members are removed, the exported ones
		/// re-added through type validation, then saved.
		/// </summary>
		protected virtual void ImportMembers( XmlNode itemNode )
		{
			XmlNodeList directMemberNodes = itemNode.SelectNodes( "directMembers/directMember" );

			if( DirectMembers != null && DirectMembers.Keys != null && DirectMembers.Keys.Count > 0 )
			{
				// Removal is only tracked; if no member nodes follow, nothing saves here and the
				// removals stay pending.
				Remove( DirectMembers.Keys );
			}

			if( directMemberNodes != null && directMemberNodes.Count > 0 )
			{
				List<Guid> directMembers = new List<Guid>();
				foreach( XmlNode directMemberNode in directMemberNodes )
				{
					// A directMember without a guid attribute throws NullReferenceException; a
					// malformed value throws FormatException.
					directMembers.Add( new Guid( directMemberNode.Attributes[ "guid" ].Value ) );
				}

				Add( directMembers );
				// Saved only when members were imported, so the add and remove become one
				// persisted update.
				Save();
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Applies pending tracker changes to the in-memory lists and the database, then clears the
		/// tracker; called from OnSave.
		/// </summary>
		private void UpdateScopeMembershipTable()
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "UpdateScopeMembershiptable" ) )
			{
				try
				{
					// Lock order is tracker, then m_members, then m_directMembers; other paths
					// must keep this order to avoid deadlock.
					lock( m_addRemoveTracker )
					{
						// The early return still passes through finally, so the security cache for
						// this item is invalidated on every save.
						if( m_addRemoveTracker.AddedCount <= 0 && m_addRemoveTracker.RemovedCount <= 0 )
							return;

						// Ensure our collections are loaded
						lock( _syncLock )
						{
							// Lists not loaded yet are loaded from the database so pending
							// changes are applied on top of the stored members.
							if( m_members == null )
							{
								LoadMembers();
							}

							if( m_directMembers == null )
							{
								LoadDirectMembers();
							}
						}

						lock( m_members )
						{
							lock( m_directMembers )
							{
								// Implement all the removes - testing to ensure the target elements currently exist
								if( m_addRemoveTracker.RemovedCount > 0 )
								{
									// Removes run before adds, so a guid present in both tracker
									// lists ends up present after the save.
									foreach( Guid guid in m_addRemoveTracker.RemovedItems )
									{
										if( m_members.ContainsKey( guid ) )
											m_members.Remove( guid );

										if( m_directMembers.ContainsKey( guid ) )
											m_directMembers.Remove( guid );
									}
									// Each affected resource's cached security hierarchy is
									// invalidated, since its group membership changed.
									DataAccessLayer<ScopingDataAccessLayer>.Instance.spScopeMembershipDelete( new List<Guid>( m_addRemoveTracker.RemovedItems ), Guid );
									SecurityCache.InvalidateEntityHierarchy( m_addRemoveTracker.RemovedItems );
								}

								if( m_addRemoveTracker.AddedCount > 0 )
								{
									foreach( Guid guid in m_addRemoveTracker.AddedItems )
									{
										if( !m_members.ContainsKey( guid ) )
											m_members.Add( guid );

										if( !m_directMembers.ContainsKey( guid ) )
											m_directMembers.Add( guid );
									}
									// AllowDuplicates is forwarded so the database decides whether
									// a resource may also sit in other groups.
									DataAccessLayer<ScopingDataAccessLayer>.Instance.spScopeMembershipAdd( new List<Guid>( m_addRemoveTracker.AddedItems ), Guid, AllowDuplicates );
									SecurityCache.InvalidateEntityHierarchy( m_addRemoveTracker.AddedItems );
								}

								// Cleared only on success; if the database call throws, pending
								// changes remain for another save.
								m_addRemoveTracker.Clear();
							}
						}
					}
				}
				// Always invalidate the security cache for all permissions of this item
				finally
				{
					SecurityCache.InvalidateEntityHierarchy( Guid );
				}

			}
		}

		private void LoadMembers()
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "LoadMembers" ) )
			{
				// Members here are every resource under this group and its descendants, as visible
				// to the current user's trustee memberships.
				m_members = new DelayLoadCollection<IResource>();

				// do physical load
				List<Guid> members = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetTrusteeScopeCollectionMembers
					(
					this.Guid, string.Join(",", SecurityTrusteeManager.GetCurrentUserMemberships() )
					);

				if( members != null )
				{
					lock( m_members )
					{
						m_members.AddRange( members );
					}
				}
			}

		}

		private void LoadDirectMembers()
		{
			using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "LoadDirectMembers" ) )
			{
				// Assigned before the query, so a failed query leaves an empty list that will not
				// be reloaded.
				m_directMembers = new DelayLoadCollection<IResource>();

				// do physical load
				List<Guid> directMembers = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetScopeDirectMembers( Guid );

				if( directMembers != null )
				{
					lock( m_directMembers )
					{
						m_directMembers.AddRange( directMembers );
					}
				}
			}
		}
		#endregion

		#region Overriden or Sealed Methods from base class

		public override bool IsCacheable
		{
			get
			{
				// Tracked, unsaved membership lives on the instance, so it is not shared through
				// the item cache.
				return false;
			}
		}

		/// <summary>
		/// Fixed at false; the setter ignores any value so callers cannot enable inheritance.
		/// </summary>
		public override bool InheritedCreatableClasses
		{
			get
			{
				return false;
			}
			set
			{
				// intentially ignore
			}
		}

		/// <summary>
		/// Only other scope collections may be children; resources are members, not folder
		/// contents.
		/// </summary>
		public override bool CanContain( Type itemType )
		{
			return typeof( IScopeCollection ).IsAssignableFrom( itemType );
		}

		/// <summary>
		/// Rejects moves outside the root, the default folder, a scope set or another scope
		/// collection, and, without duplicates, moves that would repeat a resource in the
		/// destination view.
		/// </summary>
		protected override void OnPreMoveToFolder( Guid newParentFolderGuid, Guid existingParentFolderGuid )
		{
			base.OnPreMoveToFolder( newParentFolderGuid, existingParentFolderGuid );

			bool isValid = false;

			// check for a relocation into the Managed Schemas folder or the managed items guid root
			if( newParentFolderGuid == Guid.Empty )
				isValid = true;

			if( !isValid && newParentFolderGuid == ItemMappingManager.GetDefaultFolderGuidForItem( this ) )
				isValid = true;

			if( !isValid )
			{
				ISet<Guid> interfaceSet = ItemHelper.GetItemInterfaceGuids( newParentFolderGuid );
				if( interfaceSet != null )
				{
					if( interfaceSet.Contains( typeof( IScopeSet ).GUID ) || interfaceSet.Contains( typeof( IScopeCollection ).GUID ) )
						isValid = true;
				}
			}

			if( !isValid )
				throw new FolderContentException( "Organizational Groups must reside in either an Organizational View or another Organziational Group." );

			// Only checked when this group has members and duplicates are disallowed, since
			// otherwise nothing can collide.
			if( !AllowDuplicates && DirectMemberCount > 0 )
			{
				//make sure the scope collection is not retaining any resources that are already in the new Org Group
				Guid rootScopeGuid = Guid.Empty;
				try
				{
					//Retrieve the Scope root for the new parent folder
					IItem parentFolder = Item.GetItem<IItem>( newParentFolderGuid, ItemLoadFlags.NoCache );
					if( parentFolder != null )
					{
						//it's possible to be moving the Org Group to the root folder in which case we can't trace up
						ScopeSet ss = parentFolder as ScopeSet;
						if( ss != null )
						{
							rootScopeGuid = ss.Guid;
						}
						else
						{
							ScopeCollection sc = parentFolder as ScopeCollection;
							if( sc != null )
							{
								// A parent collection's scope set is the root view that uniqueness
								// must hold in.
								rootScopeGuid = sc.ScopeSet.Guid;
							}
						}
					}

					// Only check the existing parent is different from the current parent
					if( rootScopeGuid != Guid.Empty && rootScopeGuid != ScopeSet.Guid )
					{
						//Now check that there is no resources that appear in both the new parent and this scope collection
						StringBuilder guidString = new StringBuilder();
						foreach( Guid guid in DirectMembers.Keys )
						{
							if( guidString.Length > 0 )
								guidString.AppendFormat( ",{0}", guid.ToString() );
							else
								guidString.Append( guid.ToString() );
						}

						// Counts this group's direct members already present anywhere under the
						// destination root.
						int count = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetResourceIntersectionCount( guidString.ToString(), rootScopeGuid );
						if( count > 0 )
						{
							throw new FolderContentException( "The Organizational Group contains resources that already appear in the destination Organizational View." );
						}
					}
				}
				catch( FolderContentException )
				{
					// Only the duplicate-resource rejection is rethrown; lookup failures let the
					// move go ahead unchecked.
					throw;
				}
				catch( Exception )
				{
					// any other exception is ignored (ie: if root missing etc.)
				}
			}
		}

		protected override void OnDelete()
		{
			// Scope rows are removed before base deletion, and the security cache is invalidated
			// for this item.
			DataAccessLayer<ScopingDataAccessLayer>.Instance.spDeleteScopeCollection( this.Guid );
			SecurityCache.InvalidateEntityHierarchy( Guid );
			base.OnDelete();
		}
		
		/// <summary>
		/// Saves the item, then the scope set link, then pending membership; the link must exist
		/// before membership rows reference this group.
		/// </summary>
		protected override void OnSave( bool bExistingItem )
		{
			// A scope set is required; it comes from the constructor, OnLoad or the import's
			// scopeSetGuid.
			if( m_scopeSet == null || m_scopeSet.Guid == Guid.Empty )
				throw new InvalidScopeSetStructureException( "The scope set guid must be specified before saving the scope collection." );

			base.OnSave( bExistingItem );

			DataAccessLayer<ScopingDataAccessLayer>.Instance.spSaveScopeCollection( this.Guid, m_scopeSet.Guid );

			UpdateScopeMembershipTable();
		}

		protected override void OnLoad()
		{
			base.OnLoad();

			// get the scope set guid from the scope data type
			ScopeCollectionsScopeSet scopeset = DataAccessLayer<ScopingDataAccessLayer>.Instance.spLoadScopeCollection( Guid );
			// A collection without a scope set row cannot be loaded at all.
			if( scopeset == null )
				throw new InvalidScopeSetStructureException( String.Format( "The scope collection '{0}' does not have a valid scope set guid associated with it.", Guid.ToString( "B" ) ) );

			m_scopeSet = new DelayLoadIScopeSet( scopeset.Guid );

			// get the parent scope collection guid from the parent folder
			Guid parentFolderGuid = ParentFolderGuid;
			// Parent is set only for a scope collection folder; under a scope set it is a
			// top-level group with a null Parent.
			if( ItemHelper.ItemGuidImplementsInterfaceGuid( parentFolderGuid, typeof( IScopeCollection ).GUID ) )
			{
				m_parent = new DelayLoadIScopeCollection( parentFolderGuid );
			}
			else
			{
				Parent = null;
			}

			// load all the children
			ItemReferenceCollection references = References[ Folder.FolderChildItemHint ];
			// Children come from child folder references, which CanContain restricts to scope
			// collections.
			foreach( ItemReference reference in references )
			{
				m_children.Add( reference.ChildItemGuid );
			}
		}
		
		/// <summary>
		/// OnToXml () method
		/// </summary>
		protected override void OnToXml( XmlTextWriter xmlBuilder )
		{
			// Only duplicate policy and allowed types are written here; membership and scope set
			// go out through OnExport.
			base.OnToXml( xmlBuilder );

			xmlBuilder.WriteElementString( "canContainDuplicates", AllowDuplicates.ToString() );

			if( m_resourceTypeGuids != null && m_resourceTypeGuids.Count > 0 )
			{
				xmlBuilder.WriteStartElement( "resourceTypeGuids" );

				foreach( Guid g in ResourceTypeGuids )
				{
					xmlBuilder.WriteElementString( "resourceTypeGuid", g.ToString( "B" ) );
				}

				xmlBuilder.WriteEndElement();
			}
		}

		/// <summary>
		/// OnFromXml
		/// </summary>
		protected override void OnFromXml( XmlNode itemNode )
		{
			base.OnFromXml( itemNode );

			XmlNode dupsNode = itemNode.SelectSingleNode( "canContainDuplicates" );
			if( dupsNode != null )
			{
				// bool.Parse accepts only "True"/"False" in any case, matching
				// AllowDuplicates.ToString(); anything else throws.
				AllowDuplicates = bool.Parse( dupsNode.InnerText );
			}

			XmlNodeList rsTypeGuidNodes = itemNode.SelectNodes( "resourceTypeGuids/resourceTypeGuid" );
			if( rsTypeGuidNodes != null )
			{
				foreach( XmlNode node in rsTypeGuidNodes )
				{
					// Imported types are appended to any existing ones, so types already present
					// can appear twice.
					ResourceTypeGuids.Add( new Guid( node.InnerText ) );
				}
			}

		}

		/// <summary>
		/// Child groups must travel with this group, as they cannot exist without their parent.
		/// </summary>
		public override ISet<Guid> GetMandatoryItems()
		{
			ISet<Guid> mandatoryItems = base.GetMandatoryItems();

			// Include children as well
			mandatoryItems.AddRange( Children.Keys );

			return mandatoryItems;
		}

		/// <summary>
		/// After a move the parent and child references are rebuilt from the new folder position.
		/// </summary>
		protected override void OnMoveToFolder( Guid PreviousParentFolderGuid )
		{
			base.OnMoveToFolder( PreviousParentFolderGuid );

			// get the parent scope collection guid from the parent folder
			Guid parentFolderGuid = ParentFolderGuid;
			if( ItemHelper.ItemGuidImplementsInterfaceGuid( parentFolderGuid, typeof( IScopeCollection ).GUID ) )
			{
				m_parent = new DelayLoadIScopeCollection( parentFolderGuid );
			}
			else
			{
				Parent = null;
			}

			// rebuild the children
			m_children.Clear();

			// load all the children
			ItemReferenceCollection references = References[ Folder.FolderChildItemHint ];
			foreach( ItemReference reference in references )
			{
				m_children.Add( reference.ChildItemGuid );
			}
		}
		
		protected override void OnPreImport( XmlNode itemNode )
		{
			// The scope set must be known before base import, which may save the item and so needs
			// m_scopeSet set.
			XmlNode scopeSetNode = itemNode.SelectSingleNode( "scopeSetGuid" );
			if( scopeSetNode != null )
			{
				m_scopeSet = new DelayLoadIScopeSet( new Guid( scopeSetNode.InnerText ) );
			}

			//always do base class OnPreImport last
			base.OnPreImport( itemNode );
		}

		#endregion

		#region Overriden or Sealed Methods from IItem

		/// <summary>
		/// Add () method
		/// </summary>
		public sealed override int Add( IItem resourceItem )
		{
			// Reaches the type-checked Add; non-resource items are rejected before any database
			// call.
			if( resourceItem == null )
				throw new ArgumentNullException( "resourceItem" );

			IResource resource = resourceItem as IResource;
			if( resource == null )
				throw new ArgumentException( "Only IResource items can be added to a scope collection", "resourceItem" );

			return Add( resource.Guid );
		}

		/// <summary>
		/// Remove () method
		/// </summary>
		public sealed override void Remove( IItem resourceItem )
		{
			if( resourceItem == null )
				throw new ArgumentNullException( "resourceItem" );

			IResource resource = resourceItem as IResource;
			if( resource == null )
				throw new ArgumentException( "Only IResource items can be added to a scope collection", "resourceItem" );

			Remove( resource.Guid );
		}
		
		/// <summary>
		/// Remove() method
		/// </summary>
		public sealed override void Remove( Guid resourceItemGuid )
		{
			// Guid.Empty throws here, while Contains simply returns false for it.
			if( resourceItemGuid == Guid.Empty )
				throw new ArgumentException( "Invalid resource guid specified", "resourceItemGuid" );

			// remove the resource item through our tracking mechanism
			lock( m_addRemoveTracker )
			{
				m_addRemoveTracker.Remove( resourceItemGuid, m_directMembers );
			}

			// Fires for any non-empty guid, whether or not it was a member.
			if( m_resourceRemoved != null )
				m_resourceRemoved( resourceItemGuid );
		}
		
		public override bool Contains( IItem resourceItem )
		{
			if( resourceItem == null )
				return false;

			return Contains( resourceItem.Guid );
		}
		
		/// <summary>
		/// Returns true if the scope collection contains the resource with the specified guid
		/// </summary>
		public override bool Contains( Guid resourceItemGuid )
		{
			// Pending removal wins over both stored and pending-add state; a stored member or a
			// pending add then counts as contained.
			using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "Contains" ) )
			{
				CodeProfiler.AttachFunctionParameter( cp, "resourceItemGuid", resourceItemGuid );

				if( resourceItemGuid == Guid.Empty )
					return false;

				EnsureDirectMembersLoaded();

				bool removed = false;
				lock( m_addRemoveTracker )
				{
					removed = m_addRemoveTracker.HasBeenRemoved( resourceItemGuid );
				}

				if( removed )
				{
					return false;
				}

				bool added = false;
				bool loaded = false;

				lock( m_directMembers )
				{
					loaded = m_directMembers.ContainsKey( resourceItemGuid );
				}

				if( loaded )
				{
					return true;
				}

				lock( m_addRemoveTracker )
				{
					added = m_addRemoveTracker.HasBeenAdded( resourceItemGuid );
				}

				if( added )
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gives the clone a new identity and re-adds the original's members as pending adds, so
		/// they persist on the clone's first save.
		/// </summary>
		protected override void OnClone()
		{
			// Captured before any change; DirectMembers returns a separate list, so clearing
			// m_directMembers does not empty it.
			IReadOnlyCollection<Guid> originalResources = DirectMembers.Keys;

			// change the item guid
			m_itemGuid = Guid.NewGuid();
			m_baseGuid = m_itemGuid;

			// adjust the name and description
			Name = m_name;
			// Reassigning name and description with dirty flags set makes the new item write them
			// on save.
			m_nameDirty = true;
			Description = m_description;
			m_descriptionDirty = true;

			// clear the direct members
			m_directMembers.Clear();

			// add the resources to the new scope collection
			if( originalResources.Count > 0 )
				Add( originalResources );

			// notify the item scheduler that this item needs indexing, etc.
			NotifyItemScheduler( ItemNotificationType.ItembeingClonedEvent );
		}
		#endregion

		#region ExportImport Methods
		protected override void OnExport( XmlTextWriter xmlBuilder )
		{
			base.OnExport( xmlBuilder );

			// Import's OnPreImport reads this scopeSetGuid element back before the base import.
			xmlBuilder.WriteElementString( "scopeSetGuid", m_scopeSet.Guid.ToString( "B" ) );
			ExportMembers( xmlBuilder );
		}

		/// <summary>
		/// Members are imported after the base item so the item exists when ImportMembers saves.
		/// </summary>
		protected override void OnImport( XmlNode itemNode )
		{
			base.OnImport( itemNode );

			ImportMembers( itemNode );
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets and sets the parent scopeCollection instance for this scope collection
		/// If this is a top level scope collection a value of null will be provided.
		/// </summary>
		public IScopeCollection Parent
		{
			get
			{
				if( m_parent != null )
				{
					return m_parent.Instance;
				}
				else
				{
					return null;
				}
			}
			internal set
			{
				// Null marks a top-level group whose folder is a scope set or the root.
				if( value == null )
				{
					m_parent = null;
				}
				else
				{
					m_parent = new DelayLoadIScopeCollection( value );
				}
			}
		}

		/// <summary>
		/// Gets and sets the latest set of children to the current Scope Collection
		/// </summary>
		public IScopeCollectionList Children
		{
			get
			{
				if( m_children == null )
				{
					return null;
				}

				// A new wrapper each call; it shares m_children rather than copying it.
				return new ScopeCollectionList( m_children );
			}
			internal set
			{
				m_children.Clear();
				// value.Keys is read without a null check, so a null list throws after m_children
				// is already cleared.
				m_children.AddRange( value.Keys );
			}
		}

		/// <summary>
		/// Gets all the resources "managed by" this scope collection.
		/// This includes any sub collection resources
		/// and the resources directly assigned to this scope collection
		/// </summary>
		public IResourceList Members
		{
			// Merges saved, user-visible members with pending changes; pending adds are direct and
			// so count as members too.
			get
			{
				using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "Members" ) )
				{
					// ensure we have the physical resources of all members loaded
					EnsureMembersLoaded();

					// create an independent list of the members to work with
					DelayLoadCollection<Resource> members = new DelayLoadCollection<Resource>();
					// Same tracker-then-list lock order as the save path.
					lock( m_addRemoveTracker )
					{
						lock( m_members )
						{
							foreach( Guid guid in m_members.Keys )
							{
								// Pending removals are hidden even before save, so Members and
								// Contains agree.
								if( !m_addRemoveTracker.HasBeenRemoved( guid ) )
								{
									if( !members.ContainsKey( guid ) )
									{
										members.Add( guid );
									}
								}
							}
						}

						foreach( Guid guid in m_addRemoveTracker.AddedItems )
						{
							if( !members.ContainsKey( guid ) )
							{
								members.Add( guid );
							}
						}
					}

					return new ResourceList( members );
				}
			}
		}

		/// <summary>
		/// Gets a list of the resources contained within this (only this)  scope collection
		/// </summary>
		public IResourceList DirectMembers
		{
			get
			{
				using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "DirectMembers" ) )
				{
					// ensure we have the physical resources loaded
					EnsureDirectMembersLoaded();

					// create an independent list of the members to work with
					DelayLoadCollection<Resource> directMembers = new DelayLoadCollection<Resource>();
					lock( m_addRemoveTracker )
					{
						lock( m_directMembers )
						{
							foreach( Guid guid in m_directMembers.Keys )
							{
								// The RemovedCount test avoids a lookup per guid when nothing is
								// pending removal.
								if( m_addRemoveTracker.RemovedCount <= 0 || !m_addRemoveTracker.HasBeenRemoved( guid ) )
								{
									// Only the keys matter; the indexer assignment also absorbs
									// guids listed in both sources.
									directMembers[ guid ] = null;
								}
							}
						}

						foreach( Guid guid in m_addRemoveTracker.AddedItems )
						{
							directMembers[ guid ] = null;
						}
					}

					return new ResourceList( directMembers );
				}
			}
		}

		/// <summary>
		/// private method to encapsulate a number of separated delay loaded &amp; tracked member variables
		/// and provide a simple to use value out to the user.
		/// </summary>
		protected int DirectMemberCount
		{
			// Projected count: stored count (or estimate) plus pending adds minus pending removes;
			// e.g. estimate 10, 2 added, 1 removed gives 11.
			get
			{
				using( CodeProfiler cp = CodeProfiler.StartProfiling( "ScopeCollection", "DirectMemberCount" ) )
				{
					int count = 0;

					// calculate # of direct members
					if( m_directMembers == null )
					{
						// only do the expensive estimation operation once, as the item may not be loaded
						// for display, but still be referenced.  We'll therefore only update the estimated
						// row count when the m_directMembers instance is actually loaded
						if( m_estimatedRowCount == -1 )
						{
							// The estimate is fetched at most once per instance, since -1 means
							// "not yet fetched" and the cached value is reused afterwards.
							m_estimatedRowCount = DataAccessLayer<ScopingDataAccessLayer>.Instance.spGetScopeCollectionMembershipEstimate( Guid );
						}

						count = m_estimatedRowCount;
					}
					else
					{
						// Once the list is loaded, the exact count replaces the estimate.
						count = m_directMembers.Count;
					}

					// add the added items
					count += m_addRemoveTracker.AddedCount;

					// subtract the removed items
					count -= m_addRemoveTracker.RemovedCount;

					return count;
				}
			}
		}

		public IScopeSet ScopeSet
		{
			get
			{
				if( m_scopeSet != null )
				{
					return m_scopeSet.Instance;
				}
				else
				{
					return null;
				}
			}
			// A null value is ignored, so a set scope set cannot be cleared through this setter.
			internal set
			{
				if( value != null )
				{
					m_scopeSet = new DelayLoadIScopeSet( value );
				}
			}
		}

		#endregion

		#region Display Methods

		public static readonly Guid ScopeCreateContextMenuGuid = new Guid( "64398774-FFD1-41e3-BB1D-BEC220BE00A6" );
		public static readonly Guid AssignResoucesContextMenuGuid = new Guid( "E2B6BA68-D2EA-47a4-AF70-748C9C7996B5" );
		public static readonly Guid ManageSecurityContextMenuGuid = new Guid( "DAB15CD5-C14F-4e3d-97FF-735E73D901F1" );
		public static readonly Guid ManageContextMenuGuid = new Guid( "6EABBDCF-862F-4115-9452-300E10C74BCE" );
		public static readonly Guid ReadContextMenuGuid = new Guid( "1358D47B-464D-4cdf-B700-82856AA8E2E8" );
		public static readonly Guid CustomContextMenuGuid = new Guid( "62ADE09E-E210-4ea4-AEE3-085B127C8460" );

		string IItemPresentation.GetTreeNodeImage( TreeNodeImage image )
		{
			return "/Brareza/Images/icn20ScopeCollection.gif";
		}
		
		protected override string OnGetBaseUrl( Hashtable args )
		{
			return "/Brareza/NS/Admin/Collections/ResourceViews/ResourceGroup.aspx";
		}

		/// <summary>
		/// Builds the menu from the base folder menu: adds group-specific entries, drops the
		/// shortcut entry and replaces Move with the group mover.
		/// </summary>
		protected override void OnGetCurrentContextMenu( Hashtable args, ContextMenu contextMenu )
		{
			// Plain subfolder creation is turned off; new child groups come only from the New
			// Scope entry added below.
			this.AllowCreateSubFolders = false;
			base.OnGetCurrentContextMenu( args, contextMenu );

			BrarezaResourceManager arm = new BrarezaResourceManager( System.Reflection.MethodBase.GetCurrentMethod().ReflectedType );

			// add supplemental items
			bool fullSupport = ItemPresentationHelper.IsFullSupportBrowser( args );

			// Is this a Server managed element
			bool managedHierarchy = ItemHelper.IsHierarchyManaged( this );

			bool canModifyThis = CanModify();

			// Add New Scope Elements only when not part of the managed hierarchy
			if( UserContext.GetContext().EffectivePrivileges.Contains( SecurityPrivilegeConstant.CreateScopes ) )
			{
				// Server-managed hierarchies get no create, assign or security entries.
				if( !managedHierarchy )
				{
					ContextMenu cm = contextMenu.FindMenu( PresentationFolder.PresentationFolderContextMenuGuid );
					if( null != cm )
					{
						bool assignAllowed = CheckPermission( SecurityPermissionConstant.CreateChildren );
						// The entry is shown but disabled unless the user may create children, may
						// modify this group and the browser is fully supported.
						cm.Items.Add( new ContextMenuItem( ScopeCreateContextMenuGuid, arm.GetString( "newScope" ), String.Format( "/Brareza/NS/Admin/Collections/ResourceViews/NewResourceGroup.aspx?ScopeSetGuid={0}&ParentScopeCollectionGuid={1}", m_scopeSet.Guid.ToString( "D" ), this.Guid.ToString( "D" ) ), ContextMenuItemTarget.UseNavigateCtrl, ( assignAllowed && canModifyThis ) ? fullSupport : false ) );
					}
				}
			}

			// remove the managed schema specific folder contributions
			ContextMenu parentMenu = null;
			IContextMenuBase menuBase = contextMenu.Find( PresentationFolder.PresentationFolderShortCutContextMenuGuid, ref parentMenu );
			if( menuBase != null )
			{
				// Find returns the owning menu through parentMenu; it is set whenever the item is
				// found.
				parentMenu.Items.Remove( menuBase );
			}

			// add out new Organizational group specific items
			if( !managedHierarchy )
			{
				// Assign Task which displays a window to select Resources for assignment.
				bool canAssign = CanAssignResources();
				if( canAssign )
				{
					ContextMenuItem assignTask = new ContextMenuItem( AssignResoucesContextMenuGuid, arm.GetString( "assignResources" ), String.Format( "top.windowManager.openDialog( \"/Brareza/NS/Admin/Collections/ResourceViews/EditGroup.aspx?ScopeSetGuid={0}&ItemGuid={1}&ResourceType=Resource\", \"\", \"740x510\", null )", m_scopeSet.Guid.ToString( "D" ), this.Guid.ToString( "D" ) ), ContextMenuItemTarget.ModalDialog, canModifyThis ? fullSupport : false );
					contextMenu.Insert( Folder.FolderPropertiesContextMenuGuid, assignTask, true );
				}

				// Add the 'ManageSecurity' menu item and test for change security or full rights
				bool canChangeSecurity = UserContext.GetContext().EffectivePrivileges.Contains( SecurityPrivilegeConstant.ChangeSecurity );
				if( canChangeSecurity )
				{
					// separate the manage security menu item from other menu items
					if( canAssign )
						contextMenu.Insert( AssignResoucesContextMenuGuid, ContextMenuItem.CreateSeparator( true ), false );

					ContextMenu manageSecurity = new ContextMenu( ManageSecurityContextMenuGuid, arm.GetString( "manageSecurity" ), canChangeSecurity ? fullSupport : false );
					contextMenu.Insert( Folder.FolderPropertiesContextMenuGuid, manageSecurity, true );

					// Add modal dialogs to the newly created CM
					ContextMenuItem manageTask = new ContextMenuItem( ManageContextMenuGuid, arm.GetString( "manage" ), String.Format( "top.windowManager.openDialog( \"/Brareza/NS/Admin/Security/ManageItem.aspx?ItemGuid={0}&Action=Manage\", \"\", \"720x550\", null )", this.Guid.ToString( "D" ), this.Guid.ToString( "D" ) ), ContextMenuItemTarget.ModalDialog, canChangeSecurity ? fullSupport : false );
					manageSecurity.Items.Add( manageTask );

					ContextMenuItem readTask = new ContextMenuItem( ReadContextMenuGuid, arm.GetString( "read" ), String.Format( "top.windowManager.openDialog( \"/Brareza/NS/Admin/Security/ManageItem.aspx?ItemGuid={0}&Action=Read\", \"\", \"720x550\", null )", this.Guid.ToString( "D" ), this.Guid.ToString( "D" ) ), ContextMenuItemTarget.ModalDialog, canChangeSecurity ? fullSupport : false );
					manageSecurity.Items.Add( readTask );

					ContextMenuItem roleSecMgr = new ContextMenuItem( CustomContextMenuGuid, arm.GetString( "custom" ), String.Format( "/Brareza/NS/RoleSecMgr/RoleSecManager.aspx?ItemGuid={0}&srmview=allitem", Escaping.Escape( this.Guid.ToString(), EscapeFor.UriQuery ) ), ContextMenuItemTarget.NewWindow, canChangeSecurity ? fullSupport : false );
					manageSecurity.Items.Add( roleSecMgr );
				}

			}

			// Update the Move context menu item for scope collections
			ContextMenu parent = null;
			IContextMenuBase moveMenu = contextMenu.Find( Folder.FolderMoveContextMenuGuid, ref parent );
			if( moveMenu != null )
			{
				ContextMenuItem moveScopeItem =
					new ContextMenuItem(
						Folder.FolderMoveContextMenuGuid,
						moveMenu.LocalisedName,
						String.Format( "/Brareza/NS/Admin/Collections/ResourceViews/MoveResourceGroup.aspx?ItemGuid={0}", this.Guid.ToString( "D" ) ),
						moveMenu.Target,
						moveMenu.IsEnabled );

				// The replacement is put at the original index to keep the menu order; the lookup
				// is on the top-level items of contextMenu.
				int moveIndex = contextMenu.Items.IndexOf( Folder.FolderMoveContextMenuGuid );
				contextMenu.Items.Remove( moveMenu );
				// Assumes Move is a direct child of contextMenu; if it is nested, moveIndex is not
				// its own position.
				contextMenu.Items.Insert( moveIndex, moveScopeItem );
			}

		}

		/// <summary>
		/// Virtual so subclasses can tighten who may assign resources; the base rule needs Write
		/// permission on the item.
		/// </summary>
		protected virtual bool CanAssignResources()
		{
			return CheckPermission( SecurityPermissionConstant.Write );
		}
		#endregion
	}
}
