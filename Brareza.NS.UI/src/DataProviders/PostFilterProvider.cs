/*
 * An abstract provider base that holds a default scope collection guid and a list of post filters
 * for derived providers. Both getters repair an unset value when it is read, so readers never get
 * Guid.Empty or a null list.
 */
using System;
using System.Collections.Generic;
using Brareza.WebControls;
using Brareza.NS.ItemManagement;
using Brareza.NS.Targeting;
using Brareza.NS.Scoping;

using Brareza.Common;
using Brareza.NS.StandardItems.Targeting;
using System.Runtime.InteropServices;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.NS.Configuration;
using Brareza.NS.Logging;

namespace Brareza.NS.UI.DataProviders
{
	[Guid("8e320899-5979-4276-9d1c-1f8c04375770")]
	public abstract class PostFilterProvider : ScopeConsumerProviderBase
	{
		#region Members
		/// <summary>
		/// Starts as the all-scopes collection; the four-argument constructor can override it.
		/// </summary>
		protected Guid m_defaultScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
		protected IList<ResourceTargetBuilderPostFilter> m_postFilters = new List<ResourceTargetBuilderPostFilter>();
		#endregion

		#region Constructors
		public PostFilterProvider():base()
		{
		}

		public PostFilterProvider(Guid itemGuid):base(itemGuid)
		{
		}

		public PostFilterProvider(Guid itemGuid, IList<ResourceTargetBuilderPostFilter> postFilters ) : base(itemGuid)
		{
			// The list is stored as passed, with no copy. Null is accepted and is replaced by the
			// PostFilters getter.
			m_postFilters = postFilters;
		}

		public PostFilterProvider(Guid itemGuid, IList<ResourceTargetBuilderPostFilter> postFilters, Guid defaultScopeCollectionGuid )
			: this( itemGuid, postFilters )
		{
			m_defaultScopeCollectionGuid = defaultScopeCollectionGuid;
		}
		#endregion

		#region Public Members
		public virtual Guid DefaultScopeCollectionGuid
		{
			get{ 
				// Guid.Empty counts as unset. The getter writes the all-scopes guid back, so
				// setting Empty and then reading returns the all-scopes guid.
				if( m_defaultScopeCollectionGuid == Guid.Empty ) {
					m_defaultScopeCollectionGuid = ScopeHelper.AllScopeCollectionGuid;
				}
				return m_defaultScopeCollectionGuid; 
			}
			set{ m_defaultScopeCollectionGuid = value; }
		}

		public virtual IList<ResourceTargetBuilderPostFilter> PostFilters
		{
			get
			{
				// Lazily replaces a null list, for example after PostFilters was set to null, so
				// callers can add to the result at once.
				if(m_postFilters == null)
				{
					m_postFilters = new List<ResourceTargetBuilderPostFilter>();
				}

				return m_postFilters;
			}

			set
			{
				m_postFilters = value;
			}
		}
		#endregion
	}
}
