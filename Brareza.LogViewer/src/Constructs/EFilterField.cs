/*
 * Flag set naming the log fields a filter can test; AND, OR and NOT sit in the top bits, so fields
 * and an operator fit in one value.
 */
using System;

namespace Brareza.LogViewer.Constructs{
	[Flags]
	public enum EFilterField  {
		None		= 0x0000,

		PID			= 0x0001,
		TID			= 0x0002,
		PIN			= 0x0004,
		SRC			= 0x0008,
		MOD			= 0x0010,
		SZ			= 0x0020,
		MSG			= 0x0080,
		TXT			= 0x0100,
		SEV			= 0x0200,
		DT			= 0x0400,
		TM			= 0x0800,

		AND			= 0x1000,
		OR			= 0x2000,
		NOT 		= 0x4000
	}

}
