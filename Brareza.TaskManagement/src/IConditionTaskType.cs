using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement
{
    /// <summary>
    /// A task type whose tasks work as job conditions; ConditionTaskUtil finds them by this interface's GUID.
    /// </summary>
    public interface IConditionTaskType : IBaseTaskType
    {
    }
}
