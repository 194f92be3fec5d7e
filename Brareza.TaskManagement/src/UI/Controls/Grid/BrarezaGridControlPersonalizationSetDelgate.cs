/*
 * Callback shape that receives a set of grid control options.
 */
namespace Brareza.TaskManagement.UI.Controls.Grid
{
    public delegate void BrarezaGridControlPersonalizationSetDelgate(BrarezaGridControlOptions options);
}
