/*
 * Target-status control for client-side task schedule policies: it keeps the target display of
 * TaskBasedPolicyTargetControl and only supplies its data provider, a
 * ClientTaskScheduleTargetStatusProvider built for the current policy's GUID.
 */
namespace Brareza.TaskManagement.TaskBasedPolicies.UI.Controls
{
	using Brareza.TaskManagement.TaskBasedPolicies.UI;
	using System;
	using System.Runtime.InteropServices;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Brareza.NS;
	using Brareza.TaskManagement;
	using Brareza.TaskManagement.UI.Controls;
	using Brareza.WebControls;
	using Brareza.TaskManagement.UI;
	using Brareza.TaskManagement.UI.DataProviders;
	using Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders;

	[Guid("1c6c3215-4b5b-4126-b056-0c0ee344f3c4")]
	public class ClientSideTaskScheduleTargetControl : TaskBasedPolicyTargetControl
	{

		public ClientSideTaskScheduleTargetControl()
		{
		}

        /// <summary>
        /// Reads m_policy.Guid, so the policy must be set on the control before the provider is
        /// requested.
        /// </summary>
        public override IPolicyTargetStatusControlDataProvider CreateDataProvider()
        {
            return new ClientTaskScheduleTargetStatusProvider(m_policy.Guid);
        }
	}
}
