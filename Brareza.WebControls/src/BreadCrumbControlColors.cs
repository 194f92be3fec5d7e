/*
 * Background colour choices reported by a provider; BreadCrumbControl maps them to images.
 */
namespace Brareza.WebControls
{
    public enum BreadCrumbControlColors
    {
        green,
        teal,
        darkblue,
        orange,
        purple,
        blue,
        custom,
        White
    }



}
