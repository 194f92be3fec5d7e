/*
 * Status and compliance enums numbered from zero; NonCompliant is 0, Compliant is 3.
 */
namespace Brareza.TaskManagement.TaskBasedPolicies
{
    public enum TaskBasedPolicyStatus
    {
        Ok,
        Warning,
        Critical
    }

    public enum PolicyCompliance
    {
        NonCompliant,
        Unknown,
        Warning,
        Compliant
    }
}
