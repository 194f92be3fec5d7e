namespace Brareza.WebControls
{
    /// <summary>
    /// A column the user can show or hide from the grid's add/remove columns menu.
    /// </summary>
    public class GridAddRemoveColumnItem
    {
        public string HeaderText = string.Empty;
        public string DataField = string.Empty;
        public bool Checked;
        public string ImagePath = string.Empty;
    }
}
