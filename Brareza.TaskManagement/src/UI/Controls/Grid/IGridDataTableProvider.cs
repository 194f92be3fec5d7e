/*
 * Produces a DataTable for a grid from its control options and the current HTTP request.
 */
using System.Data;
using System.Runtime.InteropServices;
using System.Web;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
    [Guid("70bdb674-042c-4695-b191-90583d1ee50b")]
    public interface IGridDataTableProvider
    {
        DataTable LoadData(BrarezaGridControlOptions options, HttpRequest request);
    }
}
