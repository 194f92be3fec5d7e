/*
 * Bundles the providers a resource-target view needs: a grid of targets, a selector, a builder and
 * a quick-apply search. All four are created in the constructor and bound to the same item guid
 * when one is given. The grid provider is one shared instance that GetGridDataProvider
 * reconfigures on each call with the requested targets and the current Editable value.
 * QuickApplyUnmanagedComputers reads and writes one setting on the builder and the quick-apply
 * provider together.
 */
using System;
using Brareza.WebControls;
using System.Web;
using Brareza.NS.UI;
using System.Collections.Generic;
using System.Collections;
using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.Common.Collections.Generic;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.Collection.Scoping;
using Brareza.Resource.StandardResources;
using Brareza.NS.ContextManagement;
using Brareza.Resource;
using Brareza.WebControls.DataProviders;
using System.Web.UI;
using Brareza.Common;



namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Provides resource target selection and viewing services
	/// </summary>
	public class ResourceTargetViewProvider : ScopeConsumerProviderBase, IResourceTargetViewProvider
	{
		/// <summary>
		/// Fields are typed by interface and protected, so subclasses may replace them. Members
		/// that need the concrete types check for them first.
		/// </summary>
		protected ResourceTargetViewGridProvider m_resourceTargetViewGridProvider;
		protected ISelectorProvider m_resourceTargetSelectorProvider;
		protected ISelectorProvider m_resourceTargetBuilderProvider;
		protected ISearchSelectProvider m_quickApplyProvider;

		public ResourceTargetViewProvider()
		{
			this.m_resourceTargetViewGridProvider = new ResourceTargetViewGridProvider();
			this.m_resourceTargetSelectorProvider = new ResourceTargetSelectorProvider();
			this.m_resourceTargetBuilderProvider = new ResourceTargetBuilderProvider();
			this.m_quickApplyProvider = new ResourceTargetViewQuickApplyProvider();
		}
		public ResourceTargetViewProvider( Guid itemGuid )
			: base(itemGuid)
		{
			this.m_resourceTargetViewGridProvider = new ResourceTargetViewGridProvider( itemGuid );
			this.m_resourceTargetSelectorProvider = new ResourceTargetSelectorProvider( itemGuid );
			this.m_resourceTargetBuilderProvider = new ResourceTargetBuilderProvider( itemGuid );
			this.m_quickApplyProvider = new ResourceTargetViewQuickApplyProvider( itemGuid );
		}

		public virtual bool QuickApplyUnmanagedComputers
		{
			get
			{
				// Both providers must still be the concrete types created in the constructors; if
				// either was replaced with another type, InvalidOperationException is thrown.
				ResourceTargetBuilderProvider builderProvider = this.m_resourceTargetBuilderProvider as ResourceTargetBuilderProvider;
				ResourceTargetViewQuickApplyProvider quickApplyProvider = this.m_quickApplyProvider as ResourceTargetViewQuickApplyProvider;

				if (builderProvider == null || quickApplyProvider == null)
					throw new InvalidOperationException("The internal ISearchSelectProvider does not support QuickApplyUnmanagedComputers");

				// Reports true only when both providers have the setting on.
				return builderProvider.QuickApplyUnmanagedComputers && quickApplyProvider.QuickApplyUnmanagedComputers;
			}
			set
			{
				ResourceTargetBuilderProvider builderProvider = this.m_resourceTargetBuilderProvider as ResourceTargetBuilderProvider;
				ResourceTargetViewQuickApplyProvider quickApplyProvider = this.m_quickApplyProvider as ResourceTargetViewQuickApplyProvider;

				if (builderProvider == null || quickApplyProvider == null)
					throw new InvalidOperationException("The internal ISearchSelectProvider does not support QuickApplyUnmanagedComputers");

				// Writes the same value to both providers, so they stay in step when set through
				// this property.
				builderProvider.QuickApplyUnmanagedComputers = value;
				quickApplyProvider.QuickApplyUnmanagedComputers = value;
			}
		}

		public virtual IGridProvider GetGridDataProvider( IEnumerable<Guid> resourceTargets )
		{
			// The same grid provider instance is returned on every call, so a later call changes
			// the targets and Editable seen by anyone still holding an earlier result.
			this.m_resourceTargetViewGridProvider.ResourceTargets = resourceTargets;
			// Editable is copied at call time; changing Editable afterwards does not reach the
			// grid until this method is called again.
			this.m_resourceTargetViewGridProvider.Editable = this.Editable;
			return this.m_resourceTargetViewGridProvider;
		}

		public virtual ISelectorProvider ResourceTargetSelectorDataProvider
		{
			get{ return this.m_resourceTargetSelectorProvider; }
		}

		[System.Obsolete("The User specific provider is no longer used", false)]
		public virtual ISelectorProvider UserSelectorDataProvider
		{
			get
			{
				throw new NotSupportedException( "UserSelectorDataProvider is no longer supported" );
			}
		}

		public virtual ResourceTargetViewType ViewType
		{
			get
			{
				// The view type is stored only on the grid provider, so reading and writing it
				// here works on that shared instance.
				return this.m_resourceTargetViewGridProvider.ViewType;
			}
			set
			{
				this.m_resourceTargetViewGridProvider.ViewType = value;
			}
		}

		public virtual ISearchSelectProvider QuickApplyDataProvider
		{
			get{ return this.m_quickApplyProvider; }
		}

		public virtual ISelectorProvider ResourceTargetBuilderDataProvider
		{
			get{ return this.m_resourceTargetBuilderProvider; }
		}

		/// <summary>
		/// Starts as true, so grids handed out by GetGridDataProvider allow editing unless this is
		/// turned off first.
		/// </summary>
		protected bool m_editable = true;
		public virtual bool Editable
		{
			get
			{
				return this.m_editable;
			}
			set
			{
				this.m_editable = value;
			}
		}

	}
}
