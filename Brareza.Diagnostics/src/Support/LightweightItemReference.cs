/*
 * Holds one item reference: the other item's GUID and name, reference type, hint, direction and
 * dates.
 */
using System;

namespace Brareza.Diagnostics.Support
{
	public class LightweightItemReference
	{
		public ItemReferenceDirection Direction;
		public ItemReferenceType  RefType;
		public string            Hint;
		public string            Name;
		public Guid              Guid;
		public DateTime          Modified;
		public DateTime          Created;
	}
}
