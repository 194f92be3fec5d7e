/*
 * Declares two values; Top is 0, so an unset field defaults to Top.
 */
namespace Brareza.WebControls
{
	public enum TabLocation
	{
		Top,
		Bottom
	}
}
