using System;
using System.Data;

using Brareza.Common;

namespace Brareza.Resource
{
	/// <summary>
	/// A key that finds the resources of a resource type from the values of a data row.
	/// </summary>
	public interface IResourceTypeKey
	{
		Guid FindResource(DataRow row, Guid resourceType, bool matchDerivedTypes);
		GuidCollection FindResources(DataRow row, Guid resourceType, bool matchDerivedTypes);
		void FindResources(DataRowCollection rows, Guid resourceType, bool matchDerivedTypes);
		DataColumnCollection KeyColumns { get; }
		GuidCollection ResourceTypes { get; }
	}
}
