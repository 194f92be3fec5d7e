using System;
using System.Runtime.InteropServices;

using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.UI
{
    /// <summary>
    /// Interface for controlling the visibility of task properties.
    /// </summary>
    [Guid("bc692dd0-66d8-436c-9c54-b56077799868")]
    public interface ITaskPropertyDisplayCtrl
    {
        /// <summary>
        /// Initializes the edit control.
        /// </summary>
        void Initialize(Attribute parameterAttribute, string propertyName, ITaskExecutionInstance instance);
        
        /// <summary>
        /// Passes true if it is appropriate for the task to be displayed in the task info dialog.
        /// </summary>
        bool ShouldDisplay { get; }
    }
}
