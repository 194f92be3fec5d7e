using System.Collections.Generic;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    public interface ISearchSelectProvider : IProvider
    {
        /// <summary>
        /// Marked as callable from callbacks. maxResults is passed as a string, not a number.
        /// </summary>
        [CallbackControlPermissible(true)]
        IList<ISearchSelectItem> GetMatches(string searchString, string maxResults, string type);

        /// <summary>
        /// Gets the search select item based on a value
        /// </summary>
        [CallbackControlPermissible(true)]
        ISearchSelectItem GetMatchByValue(string value);
    }


}
