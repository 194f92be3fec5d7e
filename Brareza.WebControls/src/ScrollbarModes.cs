/*
 * Three scrollbar settings: Auto, On and Off.
 */
namespace Brareza.WebControls
{
    public enum ScrollbarModes
    {
        Auto,
        On,
        Off
    }


}
