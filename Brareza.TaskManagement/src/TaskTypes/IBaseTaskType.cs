using System;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

namespace Brareza.TaskManagement.TaskTypes
{
    /// <summary>
    /// A task type item that creates new tasks and names its job node type.
    /// </summary>
    [Guid("7fcb56f1-894e-441d-9949-f6efefecf178")]
    public interface IBaseTaskType : IItem
    {
        /// <summary>
        /// Tool tip for the 'Create New' menu item.
        /// </summary>
        string CreateNewToolTip { get; }

        /// <summary>
        /// Builds a new, unsaved task of this type.
        /// </summary>
        BaseTask CreateNew();

        /// <summary>
        /// Job node type name for tasks of this type.
        /// </summary>
        string JobNodeType { get; }

        /// <summary>
        /// URL for the task type's large icon.
        /// </summary>
        string LargeIconUrl { get; }

        /// <summary>
        /// The folder where the task should be created by default.
        /// </summary>
        Guid DefaultFolderGuid { get; }
    }
}
