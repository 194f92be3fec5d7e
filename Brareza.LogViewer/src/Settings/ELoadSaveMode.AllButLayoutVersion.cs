/*
 * Flag set choosing what a load or save covers; All omits Export, and AllButLayout is All without
 * Layout.
 */
using System;

namespace Brareza.LogViewer.Settings{
	[Flags]
	public enum ELoadSaveMode{
		None				= 0x00000000,
		Layout				= 0x00000001,
		Settings			= 0x00000002,
		Templates			= 0x00000004,
		TemplateRun			= 0x00000008,
		Initialization		= 0x00000010,
		Export				= 0x00000020,
		
		All					= Layout | Settings | Templates | TemplateRun | Initialization,
		AllButLayout		= Settings | Templates | TemplateRun | Initialization
	}
}
