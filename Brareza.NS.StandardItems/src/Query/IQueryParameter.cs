/*
 * Declares the query parameter contract, which exposes only a read-only name.
 */
using System;

namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public interface IQueryParameter
	{
		#region public properties
		string	Name { get;	}
		#endregion
	}
}
