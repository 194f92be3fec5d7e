namespace Brareza.WebControls
{
    /// <summary>
    /// Used for the initial sort of a column.
    /// </summary>
    public enum ColumnSortDirection
    {
        /// <summary>
        /// Column is sorted in ascending order
        /// </summary>
        Ascending,

        /// <summary>
        /// Column is sorted in descending order
        /// </summary>
        Descending
    }


}
