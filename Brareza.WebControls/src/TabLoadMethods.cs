/*
 * Declares three values, Ajax, Standard and Delayed, numbered 0 to 2 by default.
 */
namespace Brareza.WebControls
{
	public enum TabLoadMethods
	{
		Ajax,
		Standard,
		Delayed
	}
}
