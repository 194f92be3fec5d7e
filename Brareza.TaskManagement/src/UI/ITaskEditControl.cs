using System;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.UI
{
    /// <summary>
    /// Edit control for one job node; the fixed Guid identifies the contract.
    /// </summary>
    [Guid("f4447098-0c47-487f-afd7-5183f8ae7e27")]
    public interface ITaskEditControl
    {
        /// <summary>
        /// Sets the current job node instance(task Instance). This method is called before the EditControl is displayed.
        /// </summary>
        /// <param name="task">Job Node</param>
        void SetTaskInstance(IBaseTask task);

        /// <summary>
        /// Saves the values for the job Node.
        /// </summary>
        /// <param name="task">Job Node</param>
        void SaveTaskValues(IBaseTask task);

        /// <summary>
        /// Resets the EditControl. Turns the control into "Add a Job Node" mode.
        /// </summary>
        /// <param name="task">Job Node</param>
        void ResetControl(IBaseTask task);

        /// <summary>
        /// A description of what the task is currently set to do.  This will be 
        /// used to build the Description column in the Add Job tasks dialog.
        /// </summary>
        string ControlDescription { get; }

    }
}
