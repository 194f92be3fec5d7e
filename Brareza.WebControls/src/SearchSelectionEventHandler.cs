/*
 * Delegate taking a SearchSelectControl and SearchSelectEventArgs.
 */
namespace Brareza.WebControls
{
    public delegate void SearchSelectionEventHandler(SearchSelectControl searchSelectControl, SearchSelectEventArgs e);


}
