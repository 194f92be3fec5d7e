namespace Brareza.WebControls
{
    /// <summary>
    /// This enumeration defines the orientation of the menu that is to be rendered
    /// </summary>
    public enum MenuOrientation
    {
        /// <summary>
        /// Specify that the menu elements are to be rendered horizontally
        /// </summary>
        Horizontal,
        /// <summary>
        /// Specify that the menu elements are to be rendered vertically
        /// </summary>
        Vertical
    }


}
