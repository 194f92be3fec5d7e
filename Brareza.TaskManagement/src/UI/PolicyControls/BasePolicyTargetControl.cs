using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.DotNetLib;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI.DataProviders;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Security.Constructs;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.WebControls;

namespace Brareza.TaskManagement.UI.PolicyControls
{
    /// <summary>
    /// Policy editor control that edits a policy's resource targets through a child
    /// ResourceTargetViewControl. Initialize has to run first, because it stores the policy and
    /// gives the view the provider from CreateDataProvider. OnLoadPolicy copies the policy's target
    /// keys into the view, and OnSavePolicy writes the view's targets back as a new
    /// ResourceTargetList; both cast the policy to IScopeConsumer.
    /// </summary>
    public class BasePolicyTargetControl : WebControl, ITaskManagementPolicyEditControlV2, INamingContainer
    {
        protected ResourceTargetViewControl m_resourceView = new ResourceTargetViewControl();
        protected IItem m_policy;

        #region Methods implemented by derived classes
        
        protected virtual IResourceTargetViewProvider CreateDataProvider( )
        {
            // Reads m_policy, so it only works after a policy is stored; Initialize stores it
            // before calling this.
            return new ResourceTargetViewProvider(m_policy.Guid);
        }

        #endregion

        protected override void CreateChildControls()
        {
            m_resourceView.ID = "m_resourceView";

            this.Controls.Add(m_resourceView);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The enabled state is copied at render time, so changes made after load are still
            // applied.
            m_resourceView.Enabled = this.Enabled;
            this.RenderChildren(writer);
        }


        #region ITaskManagementPolicyEditControlV2 Members

        public virtual void Initialize(IItem policy)
        {
            m_policy = policy;
            m_resourceView.DataProvider = CreateDataProvider();
        }

        public virtual void OnLoadPolicy(IItem policy)
        {
            m_policy = policy;

            // Makes sure the view has its ID and sits in the control tree before its targets are
            // set.
            EnsureChildControls();

            Set<Guid> set = new Set<Guid>();
            // Only the keys of the policy's target map are copied into the view. A policy that is
            // not an IScopeConsumer throws InvalidCastException here.
            set.AddRange(((IScopeConsumer)m_policy).ResourceTargets.Keys);
            m_resourceView.ResourceTargets = set;
        }

        public virtual void OnSavePolicy( IItem policy )
        {
            m_policy = policy;

            ((IScopeConsumer)m_policy).ResourceTargets =
                    new ResourceTargetList(m_resourceView.ResourceTargets);
        }

        public virtual void OnPolicySaved(IItem policy)
        {
            m_policy = policy;
        }

        public virtual string ControlDescription
        {
            get { return string.Empty; }
        }

        #endregion

    }
}
