/*
 * Holds one class record: GUID, type name, assembly and dates.
 */
using System;

namespace Brareza.Diagnostics.Support
{
	public class LightweightItemClass
	{
		public Guid      Guid;
		public string    Type;
		public string    Assembly;
		public DateTime  CreatedDate;
		public DateTime  ModifiedDate;
	}
}
