/*
 * Flag set of search options; Default is zero, and All leaves out Filter.
 */
using System;

namespace Brareza.LogViewer.Constructs
{
	[Flags]
	public enum ESearchReplaceOptions
	{
		Default		= 0x00000000,
		Case		= 0x00000001,
		Up			= 0x00000002,
		Regex		= 0x00000004,
		Guid		= 0x00000008,
		Filter		= 0x00000010,

		All			= Case | Up | Regex | Guid
	}
}
