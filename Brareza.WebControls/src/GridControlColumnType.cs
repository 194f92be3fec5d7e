namespace Brareza.WebControls
{
    /// <summary>
    /// Used by DataGridControl.AddColumn()
    /// </summary>
    public enum GridControlColumnType
    {
        /// <summary>
        /// Column kind for AddColumn; CheckBox renders a checkbox column.
        /// </summary>
        Default,
        CheckBox
    }


}
