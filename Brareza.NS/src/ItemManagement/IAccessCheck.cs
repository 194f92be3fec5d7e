using System;
using System.Runtime.InteropServices;

using Brareza.NS.ContextManagement;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("33B6ABB9-82D0-4F4B-BD4B-07B96A270169")]
	public interface IAccessCheck<in TArea, in TArgument>
	{
		/// <exclude />
		EAccessCheckResult Get(IAccessCheckBag<TArgument> checkBag, Guid clientGuid, Guid entityGuid);

		/// <exclude />
		EAccessCheckResult Get(IAccessCheckBag<TArgument> checkBag, Guid clientGuid, IItem entity);
	}
}
