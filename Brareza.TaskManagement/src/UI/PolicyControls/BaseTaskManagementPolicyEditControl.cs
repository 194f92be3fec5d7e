/*
 * An abstract base for policy edit web controls. It keeps the policy item being edited in
 * m_policy, and each interface method overwrites that field with the item it receives.
 * OnLoadPolicy and OnSavePolicy make sure child controls exist, then hand off to the derived
 * InitializeControls or SavePolicyData. UserCanModify combines the policy's system attribute,
 * hierarchy management, the editability of the ResourceTargets hierarchy property and a write
 * permission check. Rendering outputs only the child controls.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using ComponentArt.Web.UI;
using GridView = System.Web.UI.WebControls.GridView;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Messaging;
using Brareza.NS.Security;
using Brareza.NS.Targeting;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.UI.PolicyControls
{
    [System.Runtime.InteropServices.Guid("f4bf34e9-ff03-4610-ad43-e702c9fe0239")]
    public abstract class BaseTaskManagementPolicyEditControl : WebControl, ITaskManagementPolicyEditControlV2, ITaskManagementPolicyEditControl, INamingContainer
    {
        protected IItem m_policy;

        /// <summary>
        /// True only when the policy exposes hierarchy-editable properties and its
        /// "ResourceTargets" entry is marked editable. A missing entry, or a policy that isn't
        /// IItemHierarchyEditable, gives false.
        /// </summary>
        protected bool IsHEPResourceTargetsEditable
        {
            get
            {
                bool value = false;

                IItemHierarchyEditable sourceEditable = m_policy as IItemHierarchyEditable;

                if (null != sourceEditable)
                {
                    foreach (HierarchyEditableProperty hep in sourceEditable.HierarchyEditableProperties)
                    {
                        if (hep.Name == "ResourceTargets")
                        {
                            if (false == hep.Editable)
                            {
                                break;
                            }

                            value = true;
                            break;
                        }
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Needs m_policy to be set by one of the interface methods first. For example, a system
        /// policy gives false, and so does a hierarchy-managed policy whose ResourceTargets entry
        /// isn't editable. Otherwise the write permission check decides.
        /// </summary>
        protected bool UserCanModify
        {
            get
            {
                bool userCanModify = false;

                if ((m_policy.ItemAttributes & ItemAttributes.System) == 0)
                {
                    // && binds tighter than ||. So this reads as "managed and targets editable" or
                    // "not managed".
                    if (ItemHelper.IsHierarchyManaged(m_policy.Guid) && IsHEPResourceTargetsEditable ||
                        false == ItemHelper.IsHierarchyManaged(m_policy.Guid))
                    {
                        userCanModify = SecurityCache.Demand(m_policy.Guid, SecurityPermissionConstant.Write);
                    }
                }

                return userCanModify;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            //NEVER call the base because we'll end up with our designer-derived
            //literal show up in the page content part control.  The children will
            //contain whatever we output with our derived control's CreateChildControls

            RenderChildren(writer);
        }

        public BaseTaskManagementPolicyEditControl()
        {
        }

        protected abstract void InitializeControls();

        protected abstract void SavePolicyData();

        public abstract string ControlDescription { get; }

        #region ITaskManagementPolicyEditControl Members

        public virtual void Initialize(IItem policy)
        {
            m_policy = policy;
        }


        public virtual void OnLoadPolicy(IItem policy)
        {
            // The policy is stored before child controls are created, so a derived
            // CreateChildControls can already read m_policy.
            m_policy = policy;
            
            EnsureChildControls();

            InitializeControls();
        }


        public virtual void OnSavePolicy(IItem policy)
        {
            m_policy = policy;
            
            // Child controls are created before SavePolicyData runs, so a derived class can read
            // its controls even if they were never built on this request.
            EnsureChildControls();
            
            SavePolicyData();
        }

        public virtual void OnPolicySaved(IItem policy)
        {
            m_policy = policy;
        }
        #endregion
    }
}
