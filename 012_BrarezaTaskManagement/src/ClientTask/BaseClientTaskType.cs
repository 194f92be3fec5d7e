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
                // A full assembly-qualified name; the version and key token must match the
                // deployed assembly or the job node type cannot be loaded.
                return "Brareza.TaskManagement.ClientTask.Jobs.ClientTaskJobNode, Brareza.TaskManagement, Version=7.0.1000.0, Culture=neutral, PublicKeyToken=99b1e4cc0d03f223";
            }
        }
    }
}
