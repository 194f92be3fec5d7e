using System.Runtime.InteropServices;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Jobs.Conditions;

namespace Brareza.TaskManagement.ClientTask.Jobs.Conditions
{
    /// <summary>
    /// Client Task Type for the "Previous Task Condition Task".
    /// </summary>
    [Guid("b11ed024-7809-4c57-a304-a92c1051a14c")]
    public class ClientPreviousReturnValueTaskType : BaseClientConditionTaskType, IConditionTaskType
    {
        /// <value>Built-in task icons</value>
        public override string LargeIconUrl
        {
            // This type has no large icon.
            get { return string.Empty; }
        }

        /// <see cref="BaseTaskType.OnCreateNew"/>
        public override BaseTask OnCreateNew()
        {
            return new ClientPreviousReturnValueTask();
        }
    }
}
