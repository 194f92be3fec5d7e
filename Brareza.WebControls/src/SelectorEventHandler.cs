namespace Brareza.WebControls
{
    /// <summary>
    /// Handles all events from a selector
    /// </summary>
    public delegate void SelectorEventHandler(object sender, SelectorEventArgs e);


}
