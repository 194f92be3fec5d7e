/*
 * Hosts a PolicyTargetStatusControl inside a task management policy edit control so the policy's
 * resource targets can be viewed and edited. CreateChildControls adds the child under a fixed ID,
 * and OnLoad shows its apply and delete buttons only when UserCanModify is true.
 * InitializeControls copies the target guids from the policy, which must implement IScopeConsumer,
 * into the child and gives it the provider from CreateDataProvider. SavePolicyData writes the
 * child's list back as a new ResourceTargetList. The other methods call EnsureChildControls first,
 * so the child exists whichever of them the page lifecycle reaches first.
 */
using System;
using System.Linq;
using System.Web.UI;
using Brareza.NS.StandardItems.Targeting;
using Brareza.NS.Targeting;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.TaskBasedPolicies.UI.Controls;
using Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders;
using Brareza.TaskManagement.UI.PolicyControls;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.Controls
{
	[System.Runtime.InteropServices.Guid("038e714d-383c-4ab7-b7e3-fc90aa798c70")]
	public class TaskBasedPolicyTargetControl : Brareza.TaskManagement.UI.PolicyControls.BaseTaskManagementPolicyEditControl
	{
		protected PolicyTargetStatusControl m_targetControl = new PolicyTargetStatusControl();

        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskBasedPolicyTargetControl));

        public override string ControlDescription
        {
            get
            {
                return _rm.GetString("status");
            }
        }

		/// <summary>
		/// To remain backwards compatible, this mthod is virtual so that
		/// derived classes can override it. 
		/// </summary>
		/// <returns>The data provider for the PolicyTargetStatusControl </returns>
		public virtual IPolicyTargetStatusControlDataProvider CreateDataProvider()
		{
			return new TaskBasedPolicyTargetStatusProvider(m_policy.Guid);
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// A fixed ID gives the child the same naming path on every request, so its posted
			// state maps back to it.
			m_targetControl.ID = "m_tc";
			Controls.Add(m_targetControl);
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			EnsureChildControls();

			m_targetControl.ShowApplyButtons = this.UserCanModify;
			m_targetControl.ShowDeleteButton = this.UserCanModify;
		}

		protected override void InitializeControls()
		{
			EnsureChildControls();

			if(!(m_policy is IScopeConsumer))
			{
				throw new Exception("The policy must implement IScopeConsumer");
			}

			// Initialize the target control
			m_targetControl.ResourceTargets = ((IScopeConsumer)m_policy).ResourceTargets.Keys.ToList();
			m_targetControl.DataProvider = CreateDataProvider();
		}

		protected override void SavePolicyData()
		{
			EnsureChildControls();

			((IScopeConsumer)m_policy).ResourceTargets = new ResourceTargetList(m_targetControl.ResourceTargets);
		}
	}
}
