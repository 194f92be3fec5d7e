using System;
using System.Collections.Generic;

namespace Brareza.NS.Security
{
	[Serializable]
	public class PrivilegeCollection : List<Privilege>
	{
		public PrivilegeCollection()
		{
		}

		public PrivilegeCollection( IEnumerable<Privilege> privileges )
			: base( privileges )
		{
		}

		public Brareza.Common.GuidCollection GuidCollection
		{
			get { return new Brareza.Common.GuidCollection( ConvertAll( p => p.Identifier ) ); }
		}

		public bool Contains( Guid privilegeGuid )
		{
			return Exists( p => p.Identifier == privilegeGuid );
		}
	}
}
