/*
 * Page title contract: read-only title, description and icon URL, an edit flag for each text, a
 * menu provider, and update methods.
 */
namespace Brareza.WebControls
{
    public interface IPageTitleProvider : IProvider
    {
        bool CanEditTitle { get; }
        bool CanEditDescription { get; }
        IMenuProvider ContextMenuDataProvider { get; }
        string Title { get; }
        string Description { get; }
        string IconUrl { get; }
        bool IsHierarchyManaged { get; }
        void UpdateTitle(string newTitle);
        void UpdateDescription(string newDescription);
    }
}
