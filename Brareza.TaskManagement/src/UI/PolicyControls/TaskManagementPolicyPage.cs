/*
 * Base page for policy editing, which finds its policy through the ItemGuid request parameter.
 * ItemGuid is rebuilt from the request on each read. PolicyItem fetches the item once through
 * Item.GetItem, casts it to ITaskManagementPolicy and keeps it for the page's lifetime.
 */
using System;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.UI.Policies;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.UI.PolicyControls
{
    public abstract class TaskManagementPolicyPage : BrarezaPageInstanceCachePage
    {
        protected Brareza.TaskManagement.Common.NSItemGuid ItemGuid
        {
            get
            {
                return new Brareza.TaskManagement.Common.NSItemGuid(Page.Request.Params["ItemGuid"]);
            }
        }

        protected ITaskManagementPolicy m_policyItem;
        protected ITaskManagementPolicy PolicyItem
        {
            get
            {
                if (m_policyItem == null)
                {
                    m_policyItem = (ITaskManagementPolicy) Item.GetItem(ItemGuid.Guid);
                }
                return m_policyItem;
            }
        }

        public TaskManagementPolicyPage()
        {
        }
    }
}
