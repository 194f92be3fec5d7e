namespace Brareza.NS.UI.Controls.SelectorWrappers
{
    /// <summary>
    /// Describes interface to a Custom Grid Selector Plugin 
    /// </summary>
    public interface ICustomSelectorPluginGridControl
    {
        /// <summary>
        /// Support Multiple Select
        /// </summary>
        bool AllowMultipleSelect { get; set; }
    }
}
