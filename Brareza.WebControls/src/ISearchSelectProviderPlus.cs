/*
 * Search provider adding a member-count query, marked callback-permissible like the base methods.
 */
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
    public interface ISearchSelectProviderPlus:ISearchSelectProvider
    {
        [CallbackControlPermissible(true)]
        int GetMemberCount(ISearchSelectItemPlus item);
    }
}
