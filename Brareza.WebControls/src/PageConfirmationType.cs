/*
 * Six confirmation kinds, with implicit values running from zero to five.
 */
namespace Brareza.WebControls
{
    public enum PageConfirmationType
    {
        ApplyCancel,
        OkCancel,
        Close,
        Ok,
        Cancel,
        Success
    }


}
