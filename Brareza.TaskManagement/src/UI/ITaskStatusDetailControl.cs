/*
 * Control whose one member initializes it from an ITaskExecutionInstance.
 */
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.UI
{
    [Guid("af36609a-7195-4cfa-8908-ee29840b7d72")]
    public interface ITaskStatusDetailControl
    {
        void Initialize(ITaskExecutionInstance info);
    }
}
