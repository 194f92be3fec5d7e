/*
 * Empty internal class whose only content is a fixed Guid attribute.
 */
using System.Runtime.InteropServices;

namespace Brareza.NS.UI
{
	[Guid("12302fb2-19dd-44aa-8f08-c40e38110426")]
	internal class Localized
	{
	}
}
