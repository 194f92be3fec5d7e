using System;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Errors possible when trying to get reporting entities
	/// </summary>
	[Obsolete("6.0 reporting will be removed at some future date.")]
	internal enum GetErrors
	{
		/// <summary>
		/// Zero means success; every failure is negative.
		/// </summary>
		Success = 0,
		Unknown=-1,
		InvalidDatabase=-2,
		InvalidObject=-3,
		NotFound=-4
	};
}
