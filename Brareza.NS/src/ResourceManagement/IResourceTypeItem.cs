using System;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// A resource type: the class its resources are created from.
	/// </summary>
	public interface IResourceTypeItem : IItem
	{
		Guid ResourceTypeClassGuid { get; }
	}
}
