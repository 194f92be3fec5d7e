namespace Brareza.WebControls
{
    /// <summary>
    /// Interface that defines what is needed to represent an item in a menu
    /// </summary>
    public interface IMenuItem
    {
        /// <summary>
        /// SubItems to display under this menu item; menu item tree
        /// </summary>
        MenuItemControlCollection MenuItems { get; }
        /// <summary>
        /// Return value for the menu item clicked done when an item is chosen
        /// </summary>
        string Value { get; }
        /// <summary>
        /// Displayed text on the menu item when hovering and selecting
        /// </summary>
        string Text { get; }
        /// <summary>
        /// Left Image Icon path when you are not hovering
        /// </summary>
        string LeftIconUrl { get; }
        /// <summary>
        /// Left Image Icon path when you are hovering
        /// </summary>
        string LeftIconHoverUrl { get; }
        /// <summary>
        /// Right Image Icon path, default is down arrow, when you are not hovering
        /// </summary>
        string RightIconUrl { get; }
        /// <summary>
        /// Look for the menu item
        /// </summary>
        string LookID { get; }
    }
}
