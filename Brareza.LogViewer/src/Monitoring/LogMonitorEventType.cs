/*
 * Flag set of monitor events; MajorAction groups every value except BeginLoad and EndLoad.
 */
using System;

namespace Brareza.LogViewer.Monitoring
{
	[Flags]
	public enum LogMonitorEventType
	{
		BeginLoad			= 0x00000001,
		EndLoad				= 0x00000002,
		Start				= 0x00000004,
		Clear				= 0x00000008,
		Stop				= 0x00000010,
		FullyLoaded			= 0x00000020,
		StartMajorUpdate	= 0x00000040,
		EndMajorUpdate		= 0x00000080,
		
		 MajorAction		= Start | Clear | Stop | FullyLoaded | StartMajorUpdate | EndMajorUpdate,
	}
}
