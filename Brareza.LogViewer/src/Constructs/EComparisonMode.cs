/*
 * Flag set of comparison operators. The relation operators fill the low six bits, and And, Not,
 * Around and Regex take separate higher bits, so each can be ORed with a relation.
 */
using System;

namespace Brareza.LogViewer.Constructs{
	[Flags]
	public enum EComparisonMode {
		Equal				= 0x00000001,
		NotEqual			= 0x00000002,
		Less				= 0x00000004,
		LessOrEqual			= 0x00000008,
		Greater				= 0x00000010,
		GreaterOrEqual		= 0x00000020,

		And					= 0x00000040,
		Not					= 0x00000100,
		Around				= 0x00001000,
		NotAround			= 0x00002000,
		Regex				= 0x00004000,
		NotRegex			= 0x00008000
	}

}
