/*
 * Flags enum for task item deletion; Legacy is the zero, no-flag value and Vigorous the single
 * bit.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Brareza.TaskManagement
{
	[SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "For a Flags-attributed enum, a zero-valued member is optional")]
	[Flags]
	internal enum ETaskItemDeleteMode
	{
		Legacy = 0,
		Vigorous = 1,
	}
}
