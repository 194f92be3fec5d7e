using System.Collections.Generic;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    /// <summary>
    /// A search select provider that takes the control's match settings.
    /// </summary>
    public interface ISearchSelectProviderWithSetings
    {
        [CallbackControlPermissible(true)]
        IList<ISearchSelectItem> GetMatches(ISearchSelectSettings settings, string searchString, int maxResults, string itemType);
    }
}
