using System;
using System.Runtime.InteropServices;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement.Data.Constraints
{
	/// <summary>
	/// A data source may hold several constraints under the same hint.
	/// </summary>
	[Guid("4167e631-9570-4962-9c48-a96e5d75011b")]
	public interface IConstrainableDataSource : IItem
	{
		/// <summary>
		/// Get the constraints associated with this IConstrainableDataSource,
		/// grouped by constraint hint.
		/// </summary>
		MultiDictionary<ConstraintHintsEnum, IConstraintMarker> Constraints
		{
			get;
		}
	}
}
