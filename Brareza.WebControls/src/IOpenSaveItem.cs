namespace Brareza.WebControls
{
    /// <summary>
    /// An item-level interface for grid controls
    /// </summary>
    public interface IOpenSaveItem
    {
        /// <summary>
        /// The text that will be shown in the open/save control
        /// </summary>
        string Text { get;}
        /// <summary>
        /// The item value that you choose when it is opened
        /// </summary>
        string Value { get;}
    }
}
