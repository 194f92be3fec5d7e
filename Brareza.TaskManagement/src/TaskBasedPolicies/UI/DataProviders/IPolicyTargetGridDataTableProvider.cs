/*
 * A grid data table provider that also carries a settable list of resource target guids.
 */
using System;
using System.Collections.Generic;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
    public interface IPolicyTargetGridDataTableProvider : IGridDataTableProvider
    {
        List<Guid> ResourceTargets { get; set; }
    }
}
