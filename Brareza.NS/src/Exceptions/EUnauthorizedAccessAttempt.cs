/*
 * Bit flags naming why an access attempt is unauthorized; several may be set together, and Unknown
 * means none.
 */
using System;

namespace Brareza.NS.Exceptions
{
	[Flags]
	public enum EUnauthorizedAccessAttempt
	{
		/// <summary>
		/// default state
		/// </summary>
		Unknown = 0,

		NotAuthenticated = 0x0001,

		InvalidToken = 0x0002,

		NoGroups = 0x0004,

		AccountDisabled = 0x0008
	}
}
