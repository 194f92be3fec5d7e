/*
 * A scoped item that can be switched on or off and creates two policy edit controls, one for
 * editing and one for targets.
 */
using Brareza.NS.ItemManagement;
using Brareza.NS.Targeting;
using Brareza.TaskManagement.UI.PolicyControls;

namespace Brareza.TaskManagement.UI.Policies
{
    public interface ITaskManagementPolicy : IItem, IScopeConsumer
    {
        bool Enabled { get; set; }

        ITaskManagementPolicyEditControl CreatePolicyEditControl();

        ITaskManagementPolicyEditControl CreatePolicyTargetControl();
    }
}
