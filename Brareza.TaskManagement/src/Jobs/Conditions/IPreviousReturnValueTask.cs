/*
 * A versioned item exposing its previous-return condition configuration as a read-only property.
 */
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common.Jobs;

namespace Brareza.TaskManagement.Jobs.Conditions
{
    public interface IPreviousReturnValueTask : IItemVersion, IItem
	{
        PreviousReturnConditionConfig PrevReturnConfig { get;}
    }
}
