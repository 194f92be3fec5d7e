/*
 * Holds an item Guid, taken from the current page by default or passed in, and reports whether
 * that item's hierarchy is managed.
 */
using System;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.DataProviders
{
    public class HierarchyProvider : IHierarchyProvider
    {
        private Guid _itemGuid;
        public HierarchyProvider() : this(ProviderHelpers.GetGuidFromPage())
		{
        }
        /// <summary>
        /// Null means not yet computed.
        /// </summary>
        private bool? m_isHierarchyManaged = null;
        public HierarchyProvider(Guid itemGuid)
        {
            this._itemGuid = itemGuid;
        }
        public virtual Guid ItemGuid
        {
            get { return _itemGuid; }
            set { _itemGuid = value; }
        }
        public virtual bool IsHierarchyManaged
        {
            get
            {
                // Computed once on first read. Changing ItemGuid afterwards does not reset the
                // cached value.
                if (!m_isHierarchyManaged.HasValue)
                {
                    m_isHierarchyManaged = ItemHelper.IsHierarchyManaged(ItemGuid);
                }

                return m_isHierarchyManaged.Value;
            }
        }
    }
}
