namespace Brareza.WebControls
{
    /// <summary>
    /// How a search select control matches the typed text.
    /// </summary>
    public interface ISearchSelectSettings
    {
        bool EnableCaseSensitivity { get; }

        /// <summary>
        /// Match the text anywhere in an item, not only at its start.
        /// </summary>
        bool EnableMidStringMatching { get; }
    }
}
