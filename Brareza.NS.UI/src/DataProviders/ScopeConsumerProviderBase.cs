/*
 * Narrows a set of resource guids to the members of the collections that a scope consumer item
 * filters on. The item is looked up lazily from the guid given at construction. CanFilter gates
 * both Filter overloads, and the list overload filters a set of its keys, then rebuilds a list
 * from the keys that remain.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Brareza.WebControls;
using Brareza.NS.Scoping;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;
using Brareza.Common.Collections.Generic;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Targeting;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Base grid provider for collection consumers.
	/// </summary>
	[Guid( "1f7bf1b8-126a-48bb-87ae-c21aafd676b1" )]
	public abstract class ScopeConsumerProviderBase
	{
		protected IScopeConsumer m_scopeConsumer;
		protected Guid m_itemGuid = Guid.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public ScopeConsumerProviderBase()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="itemGuid"></param>
		public ScopeConsumerProviderBase( Guid itemGuid )
			: this()
		{
			m_itemGuid = itemGuid;
		}

		protected virtual IScopeConsumer ScopeConsumer
		{
			get
			{
				// The lookup runs only once a guid is set; if the item is missing or is not a
				// scope consumer, the field stays null and the lookup repeats on the next access.
				if ( m_scopeConsumer == null && m_itemGuid != Guid.Empty )
					m_scopeConsumer = Item.GetItem( m_itemGuid ) as IScopeConsumer;
				return m_scopeConsumer;
			}
		}

		protected virtual bool CanFilter()
		{
			if ( m_itemGuid == Guid.Empty )
				return false;
			if ( ScopeConsumer == null )
				return false;
			if ( ScopeConsumer.FilterCollectionGuids == null || ScopeConsumer.FilterCollectionGuids.Count <= 0 )
				return false;
			return true;
		}

		protected virtual void Filter( ISet<Guid> resources )
		{
			if ( resources == null || resources.Count <= 0 )
				return; // nothing to do
			if ( !CanFilter() )
				return; // can't do it.
			
			Guid[] collections = this.ScopeConsumer.FilterCollectionGuids.ToArray();
			if ( collections != null && collections.Length > 0 )
			{
				ISet<Guid> members = CollectionMembershipCache.GetMembers( collections );
				if ( members != null )
				{
					// The result of Intersect is not kept, so callers read the outcome back from
					// resources, as Filter(IResourceList) does with its set.
					resources.Intersect( members );
				}
			}
		}

		protected virtual IResourceList Filter( IResourceList resources )
		{
			if ( resources == null || resources.Count <= 0 )
				return resources; // nothing to do
			
			ISet<Guid> set = new Brareza.Common.Collections.Generic.Set<Guid>( resources.Keys );
			this.Filter( set );
			DelayLoadCollection<Brareza.NS.ResourceManagement.Resource> res = new DelayLoadCollection<Brareza.NS.ResourceManagement.Resource>();
			
			// If CanFilter failed, the set still holds every key and all resources are copied; for
			// example, keys A, B, C with members B, C, D give a list of B and C in key order.
			if ( set != null && set.Count > 0 )
				foreach ( Guid resUid in resources.Keys )
					if ( set.Contains( resUid ) ) //need to compare against set of filtered items
						res.Add( resUid );
			resources = new ResourceList( res );
			return resources;
		}
	}
}
