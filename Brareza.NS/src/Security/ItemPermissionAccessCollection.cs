using System;
using System.Collections.Generic;

namespace Brareza.NS.Security
{
	[Serializable]
	public class ItemPermissionAccessCollection : List<ItemPermissionAccess>
	{
		public bool Contains( Guid permissionGuid )
		{
			return Exists( p => p.Identifier == permissionGuid );
		}

		/// <summary>
		/// The permission guids, in order.
		/// </summary>
		public Brareza.Common.GuidCollection GuidCollection
		{
			get { return new Brareza.Common.GuidCollection( ConvertAll( p => p.Identifier ) ); }
		}
	}
}
