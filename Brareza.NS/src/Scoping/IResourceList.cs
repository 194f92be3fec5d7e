using System;

namespace Brareza.NS.Scoping
{
	/// <summary>
	/// A read-only list of resources, such as the members of a collection or a target.
	/// </summary>
	public interface IResourceList< T > : IReadOnlyDelayLoadCollection< T >
		where T : Brareza.NS.ResourceManagement.Resource
	{
	}

	/// <summary>
	/// A read-only list of resources of any type.
	/// </summary>
	public interface IResourceList : IResourceList< Brareza.NS.ResourceManagement.Resource >
	{
	}
}
