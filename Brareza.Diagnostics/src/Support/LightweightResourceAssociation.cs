/*
 * Holds one resource association: type name, other resource's GUID and name, date and direction.
 */
using System;

namespace Brareza.Diagnostics.Support 
{
	public class LightweightResourceAssociation
	{
		public string           Type;
		public Guid             Guid;
		public string           Name;
		public DateTime         CreatedDate;
		public bool             IsParent;

	}
}
