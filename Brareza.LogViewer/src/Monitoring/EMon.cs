/*
 * Internal flag set of monitoring aspects with preset combinations. Full is FullSilent plus
 * Progress, and no preset includes Process.
 */
using System;

namespace Brareza.LogViewer.Monitoring
{
	[Flags]
	internal enum EMon
	{
		None		= 0x00000000,
		Time		= 0x00000001,	
		Version		= 0x00000002,
		ThreadPool	= 0x00000004,
		Changes		= 0x00000008,
		Stats		= 0x00000010,
		Details		= 0x00000020,
		Major		= 0x00000040,
		Processed	= 0x00000080,
		Progress	= 0x00000100,
		Process		= 0x00000200,

		/// <summary>
		/// Ui differs from Minimal by dropping Major and adding Changes and Processed.
		/// </summary>
		Minimal		= Time | Version | ThreadPool | Major,
		FullSilent	= Time | Version | ThreadPool | Changes | Stats
						| Details | Major,
		Full		= FullSilent | Progress,
		Ui			= Time | Version | ThreadPool | Changes | Processed
	}
}
