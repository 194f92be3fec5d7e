/*
 * Flags enum in which All equals Delete | Create, that is 0x03.
 */
using System;

namespace Brareza.NS.ResourceManagement.BulkResourceManagement
{
	[Flags]
	public enum BulkOperationType
	{
		None	= 0x00,
		Delete	= 0x01,
		Create	= 0x02,
		All		= Delete | Create
	}
}
