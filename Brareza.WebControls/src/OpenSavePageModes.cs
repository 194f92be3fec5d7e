/*
 * Two page modes for open/save: Dialog or Nested.
 */
namespace Brareza.WebControls
{
    public enum OpenSavePageModes
    {
        Dialog,
        Nested
    }


}
