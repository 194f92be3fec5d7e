using System.Runtime.InteropServices;

using Brareza.Common;

namespace Brareza.NS.Targeting
{
	/// <summary>
	/// A filter that directly specifies the list of resources without evaluation at see time.
	/// </summary>
	[GuidAttribute("07142207-9177-499a-B8F9-11463A3DFB5C")]
	internal interface IResourceTargetFilter : ITargetFilter
	{
		/// <summary>
		/// Holds the resources directly, so nothing is evaluated when the filter is read.
		/// </summary>
		GuidCollection ResourceGuids { get; set;}
	}
}
