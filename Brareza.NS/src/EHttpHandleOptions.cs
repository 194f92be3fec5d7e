/*
 * Bit flags steering how HTTP requests are handled. Each value is a distinct power of two, so
 * options combine with bitwise OR.
 */
using System;

namespace Brareza.NS
{
	[Flags]
	internal enum EHttpHandleOptions
	{
		None         = 0,
		Throw        = 1 << 0,
		Respond      = 1 << 1,
		Log          = 1 << 2,
		CorePaused   = 1 << 8,
		BlockClient  = 1 << 9,
		FlushClient  = 1 << 10,

		ContentSize  = 1 << 12,
		ContentHash  = 1 << 13,
	}
}
