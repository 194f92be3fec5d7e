/*
 * Delegate taking a SearchSelectControl and SearchSelectTypeEventArgs.
 */
namespace Brareza.WebControls
{
    public delegate void SearchSelectTypeEventHandler(SearchSelectControl searchSelectControl, SearchSelectTypeEventArgs e);


}
