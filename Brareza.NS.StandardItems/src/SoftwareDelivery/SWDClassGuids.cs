/*
 * Holds fixed class identifiers for the package, program and advertisement item types as static
 * read-only fields, so instances of the struct carry no data.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	public struct SWDClassGuids
	{
		public readonly static Guid PackageItem				= new Guid("B2F903E5-D5CC-4642-AE6B-0217CA86E600");
		public readonly static Guid ProgramItem				= new Guid("112F4C64-9B31-4819-A927-31A5B9B22650");
		public readonly static Guid AdvertisementItem		= new Guid("2D39BA40-2A60-42ee-92E0-C11AD2245969");
	}
}
