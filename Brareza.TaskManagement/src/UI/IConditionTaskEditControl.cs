/*
 * A task edit control for condition nodes that holds the job document and node guid and reports
 * whether its values are valid. The V2 form adds reading out a condition list and resetting from
 * one.
 */
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.UI
{
    [Guid("6c4d2025-9718-4fee-b381-4e811c2117b1")]
    public interface IConditionTaskEditControl : ITaskEditControl
    {
        BaseJobRoot JobDocument { get; set; }

        JobNodeGuid JobNodeGuid { get; set; }

        bool ValidValues { get; }
    }

    public interface IConditionTaskEditControlV2 : IConditionTaskEditControl
    {
        BaseConditionEntryList GetConditionList();

        void ResetControl(BaseConditionEntryList conditionList);
    }
}
