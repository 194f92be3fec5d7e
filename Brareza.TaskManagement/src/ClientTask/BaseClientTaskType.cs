using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.TaskTypes;
using System.Runtime.InteropServices;

namespace Brareza.TaskManagement.ClientTask
{
    /// <summary>
    /// Base class for client task types.
    /// </summary>
    [Guid("0ce25134-2aa5-4e63-8570-096035041a35")]
    public abstract class BaseClientTaskType : BrarezaTaskType, IBaseClientTaskType
    {
        #region Constructor(s)
        public BaseClientTaskType()
            : base()
        {}
        #endregion

        /// <summary>
        /// Returns the type name of the job node used for client tasks.
        /// </summary>
        public override string JobNodeType
        {
            get
            {
                // Type and assembly name, resolved at run time: the assembly must be the one the
                // job node type is built into or it cannot be loaded.
                return "Brareza.TaskManagement.ClientTask.Jobs.ClientTaskJobNode, Brareza";
            }
        }
    }
}
