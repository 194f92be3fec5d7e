using System.Runtime.InteropServices;
using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions
{
    /// <summary>
    /// Base for all client conditions
    /// </summary>
    [Guid("7ae378b5-45b9-4c70-b138-dab6ee519abe")]
    public abstract class BaseClientConditionTaskType : BrarezaTaskType
    {
        /// <summary>
        /// Type of Client Condition Node associated with this condition (always ClientTaskConditionNode)
        /// </summary>
        public override string JobNodeType
        {
            // Every condition derived from this type uses ClientTaskConditionNode in the job tree;
            // the name is resolved with the assembly it is built into.
            get { return "Brareza.TaskManagement.ClientTask.Jobs.Conditions.ClientTaskConditionNode, Brareza"; }
        }
    }
}
