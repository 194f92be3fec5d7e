using System;
using System.Collections.Specialized;

namespace Brareza.Resource
{
	/// <summary>
	/// An item that holds default values for new resources of a type.
	/// </summary>
	public interface IDefaultValues
	{
		/// <summary>
		/// All defaults for new resources of the type, by field name.
		/// </summary>
		NameValueCollection GetAllDefaults(Guid resourceTypeGuid);
	}
}
