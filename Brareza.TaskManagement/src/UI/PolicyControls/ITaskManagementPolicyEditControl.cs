/*
 * Policy edit control contract: it has a description, is initialized with a policy item, and is
 * called when that policy is loaded and saved. The V2 form adds a call for after the policy has
 * been saved.
 */
using System;
using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.UI.PolicyControls
{
    [Obsolete("Obsoleted in 8.0. Will be merged with the interface ITaskManagementPolicyEditControlV2 in a future release. The interface will stay.")]
    public interface ITaskManagementPolicyEditControl
    {
        string ControlDescription { get; }

        void Initialize(IItem policy);

        void OnLoadPolicy(IItem policy);

        void OnSavePolicy(IItem policy);
    }

    [Obsolete("Obsoleted in 8.0. Will be merged with the interface ITaskManagementPolicyEditControl and removed in a future release.")]
    public interface ITaskManagementPolicyEditControlV2 : ITaskManagementPolicyEditControl
    {
        void OnPolicySaved(IItem policy);
    }
}
