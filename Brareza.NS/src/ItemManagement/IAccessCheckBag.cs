/*
 * A Guid-keyed dictionary of values that also carries a read-only typed Argument; T is covariant
 * (out).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("4B2FBA70-8E42-47C2-A3E5-70DB7731873D")]
	public interface IAccessCheckBag<out T> : IDictionary<Guid, object>
	{
		/// <exclude />
		T Argument
		{
			get;
		}
	}
}
