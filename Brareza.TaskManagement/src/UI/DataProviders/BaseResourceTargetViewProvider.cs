/*
 * Base for resource-target view providers bound to one policy. The constructor stores the policy
 * guid and then asks the subclass for a grid provider. That single grid provider is reused for
 * every grid request and also holds the view type. The quick-apply and selector providers are
 * created new on each property read.
 */
using System;
using System.Collections.Generic;

using Brareza.NS.UI.DataProviders;
using Brareza.TaskManagement.Common;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.DataProviders
{
    [Obsolete("This class will be removed in a future build")]
    public abstract class BaseResourceTargetViewProvider : IResourceTargetViewProvider
    {
        protected NSItemGuid m_policyGuid;
        protected BaseResourceTargetViewGridProvider m_gridProvider;

        #region implemented abstract members of BaseResourceTargetViewProvider

        /// <summary>
        /// Called from the base constructor before any subclass constructor body runs, so an
        /// override can rely on m_policyGuid but not on fields the subclass sets in its own
        /// constructor.
        /// </summary>
        public abstract BaseResourceTargetViewGridProvider CreateGridProvider();

        public BaseResourceTargetViewProvider( NSItemGuid policyGuid )
        {
            m_policyGuid = policyGuid;

            m_gridProvider = CreateGridProvider();
        }

        #endregion

        #region IResourceTargetViewProvider Members

        public virtual IGridProvider GetGridDataProvider(IEnumerable<Guid> resourceTargets)
        {
            // The same instance is returned on every call, so each call replaces the targets set
            // by the previous one; a null grid provider makes this throw NullReferenceException.
            m_gridProvider.ResourceTargets = resourceTargets;
            return m_gridProvider;
        }

        public virtual ISearchSelectProvider QuickApplyDataProvider
        {
            get
            {
                return new ResourceTargetSearchSelectProvider();
            }
        }

        public virtual ISelectorProvider ResourceTargetBuilderDataProvider
        {
            get
            {
                return new ResourceTargetBuilderProvider();
            }
        }

        public ISelectorProvider UserSelectorDataProvider
        {
            get
            {
                return new ResourceTargetUserBuilderProvider();
            }
        }

        public ResourceTargetViewType ViewType
        {
            // Stored on the shared grid provider, so the view type set here also applies to grids
            // already handed out.
            get { return m_gridProvider.ViewType; }
            set { m_gridProvider.ViewType = value; }
        }

        #endregion
    }
}
