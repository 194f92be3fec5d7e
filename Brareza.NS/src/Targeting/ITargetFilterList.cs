using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brareza.NS.Targeting
{
	/// <summary>
	/// A list of target filters that can also be accessed by filter guid.
	/// </summary>
	[GuidAttribute("847C908C-CBA7-4AC3-B3C1-F940137738C3")]
	public interface ITargetFilterList : IList<ITargetFilter>
	{
		/// <summary>
		/// Adds lookup by filter guid next to the positional indexer of IList.
		/// </summary>
		ITargetFilter this[Guid filterGuid]	{ get; }
	}
}
