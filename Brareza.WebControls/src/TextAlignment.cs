/*
 * Declares three values; Left is 0, so unassigned fields of this type default to Left.
 */
namespace Brareza.WebControls
{
	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}
}
