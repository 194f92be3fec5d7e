using System;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.UI
{
    /// <summary>
    /// Interface for editing task properties.
    /// </summary>
    [Guid("9d7f8b71-36ad-4afb-a44b-aa53b7480f5d")]
    public interface ITaskParameterEditCtrl
    {
        /// <summary>
        /// Holds the edited value as an untyped object, so callers must cast it to the parameter's
        /// type.
        /// </summary>
        object ParameterValue { get; set; }

        /// <summary>
        /// Initializes the edit control.
        /// </summary>
        void InitializeParameterEdit(Attribute paramEditAttr, TaskPropertyInfo info);

        /// <summary>
        /// Ensures that the current contents are valid.
        /// </summary>
        void Validate();
    }
}
