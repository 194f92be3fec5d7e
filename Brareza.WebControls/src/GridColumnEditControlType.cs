namespace Brareza.WebControls
{
    public enum GridColumnEditControlType
    {
        /// <summary>
        /// Default control type. A single-line text box.
        /// </summary>
        Default,
        /// <summary>
        /// Editor kinds for a grid column; Default is a single-line text box.
        /// </summary>
        Custom,
        EditCommand,
        TextBox,
        TextArea
    }


}
