using System.Collections.Generic;

namespace Brareza.WebControls
{
    public interface IBreadCrumbProvider
    {
        /// <summary>
        /// Note that you should return this as a List so it is ordered properly.
        /// </summary>
        IList<IBreadCrumbNode> GetBreadCrumbs(int maxEntryCount);

        /// <summary>
        /// Returns the trail for a selected entry; callers pass 250 as the maximum entry count.
        /// </summary>
        IList<IBreadCrumbNode> GetBreadCrumbs(string sectionEntryId, int maxEntryCount);

        IMenuProvider ContextMenuDataProvider { get; }

        /// <summary>
        /// Picks the background image; Custom keeps the configured URL.
        /// </summary>
        BreadCrumbControlColors BackgroundColor { get; }
    }


}
