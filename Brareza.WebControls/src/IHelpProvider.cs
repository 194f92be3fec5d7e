namespace Brareza.WebControls
{
    /// <summary>
    /// Builds help URLs; HelpFunctionName is the client function that opens them.
    /// </summary>
    public interface IHelpProvider
    {
        /// <summary>
        /// Gets the path to the help file pointed to by product id and page id and context
        /// </summary>
        string GetUrl(string productId, string pageId, string context);

        /// <summary>
        /// Gets the path to the help file specified in the meta tags
        /// </summary>
        string GetUrl(string metaTagContentAttribute);

        /// <summary>
        /// Name of the central javascript function that opens the help window
        /// </summary>
        /// <remarks>default is 'openHelp'</remarks>
        string HelpFunctionName { get; }

    }


}
