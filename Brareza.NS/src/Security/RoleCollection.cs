using System;
using System.Collections.Generic;

namespace Brareza.NS.Security
{
	[Serializable]
	public class RoleCollection : List<Role>
	{
		public RoleCollection()
		{
		}

		public RoleCollection( IEnumerable<Role> roles )
			: base( roles )
		{
		}
	}
}
