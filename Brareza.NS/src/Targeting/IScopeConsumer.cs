using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.Scoping;

namespace Brareza.NS.Targeting
{
	/// <summary>
	/// Summary description for IScopeConsumer.
	/// </summary>
	[GuidAttribute("F5DB302E-7892-49EF-BCDA-E578BD18F0C6")]
	public interface IScopeConsumer
	{
		
		/// <summary>
		/// The Resource targets associated with this consumer.
		/// </summary>
		IResourceTargetList		ResourceTargets				{ get; set; }

		/// <summary>
		/// The Filter Collections associated with this consumer.
		/// </summary>
		GuidCollection			FilterCollectionGuids		{ get; set;}

		/// <summary>
		/// The Resulting resources creatd by resolving all targets and filters.
		/// </summary>
		/// <returns></returns>
		IResourceList			ResolveResources();
	}
}
