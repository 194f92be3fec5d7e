using System.Collections.Generic;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer
{
    /// <summary>
    /// Implemented by views that describe their own aggregate grid columns.
    /// </summary>
    public interface IGridDataFormattable
    {
        /// <summary>
        /// Get the columns to be shown in the aggregate grid
        /// </summary>
        /// <returns> If the table data provider is to be used, the array is just used to indicate the number of columns to be displayed.</returns>
        IList<GridControlColumn> GetGridColumns();
    }
}
