/*
 * View choices passed to IPolicyTargetStatusControlDataProvider.GetDataForView; AppliedBy is zero.
 */
namespace Brareza.TaskManagement.TaskBasedPolicies.UI.Controls
{
    public enum PolicyTargetStatusControlView
    {
        AppliedBy,
        Resources,
        TasksRun
    }
}
