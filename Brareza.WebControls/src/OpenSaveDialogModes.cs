/*
 * Two modes for the open/save dialog: Open and Save.
 */
namespace Brareza.WebControls
{
    public enum OpenSaveDialogModes
    {
        Open,
        Save
    }


}
