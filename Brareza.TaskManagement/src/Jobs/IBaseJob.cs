/*
 * A base task holding a settable job root and a fail-if-any-task-fails switch.
 */
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.Jobs
{
    [Guid("dbcb9b4f-ae8e-4592-891d-7580958fae67")]
    public interface IBaseJob : IBaseTask
    {
        Common.Jobs.BaseJobRoot Root { get; set; }

        bool FailIfAnyTaskFails { get; set; }
    }
}
