/*
 * Exposes an IAccessCheck for the given area and argument types; both type parameters are
 * contravariant (in).
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("64F7CDD8-037F-47B6-B01F-2541D1B3CC9B")]
	public interface IAccessCheckProvider<in TArea, in TArgument>
	{
		/// <exclude />
		IAccessCheck<TArea, TArgument> AccessCheck
		{
			get;
		}
	}
}
