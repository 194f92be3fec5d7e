namespace Brareza.NS.UI.Helpers
{
    /// <summary>
    /// Flags to indicate which format to export
    /// </summary>
    public enum ExportFormat
    {
        Csv,
        Html,
    }

    /// <summary>
    /// Which rows an export covers.
    /// </summary>
    public enum ExportFilter
    {
        All,
        Selected,
        Filtered,
    }
}
