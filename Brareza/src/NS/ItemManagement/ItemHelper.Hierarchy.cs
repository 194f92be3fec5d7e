namespace Brareza.NS.ItemManagement
{
    public partial class ItemHelper
    {
        // Turns on (or off) the presentation of the items that only a hierarchy-capable server shows; kept as the ShowHierarchyVisibleItems setting.
        public static void ShowHierarchyVisibleItems(bool show)
        {
            Brareza.NS.Configuration.Core.Settings["ShowHierarchyVisibleItems"] = show ? 1 : 0;
        }
    }
}
