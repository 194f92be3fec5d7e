using System;

using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.Resource.DataAccessLayer
{
	/// <summary>
	/// The base type of a resource type, as spResourceTypeLoadBaseResourceType returns it.
	/// </summary>
	public class ResourceTypeBaseResourceRow
	{
		[ColumnNumber(0)] public Guid BaseResourceTypeGuid;
	}
}
