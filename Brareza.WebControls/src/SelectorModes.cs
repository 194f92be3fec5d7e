/*
 * Six selector modes, with implicit values running from zero to five.
 */
namespace Brareza.WebControls
{
    public enum SelectorModes
    {
        Nested,
        Dialog,
        StandAlone,
        Selection,
        Static,
        Selector
    }


}
