using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brareza.NS.Security
{
	// Sets of permissions that are demanded together.
	public static class SecurityConstantSets
	{
		public static readonly IEnumerable<Guid> Read = new ReadOnlyCollection<Guid>(new[] { SecurityPermissionConstant.Read });
	}
}
