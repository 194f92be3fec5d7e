/*
 * For a chosen view, hands back through out parameters both the grid options and the table
 * provider that loads the grid's rows.
 */
using Brareza.TaskManagement.TaskBasedPolicies.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
    public interface IPolicyTargetStatusControlDataProvider
    {
        void GetDataForView(PolicyTargetStatusControlView view, out BrarezaGridControlOptions options, out IPolicyTargetGridDataTableProvider tableProvider);
    }
}
