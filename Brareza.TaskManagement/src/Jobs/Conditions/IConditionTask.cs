/*
 * A base task that exposes a read-only TaskConditionNodeHelper through NodeHelper.
 */
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    [Guid("45bd9781-175b-4cfb-8ba3-b0b5f58151cf")]
    public interface IConditionTask : IBaseTask
    {
        TaskConditionNodeHelper NodeHelper
        {
            get;
        }
    }
}
