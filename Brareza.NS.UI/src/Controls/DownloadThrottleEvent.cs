/*
 * Event delegate whose sender is typed as DownloadThrottleControl, not object.
 */
using System;

namespace Brareza.NS.UI.Controls
{
	public delegate void DownloadThrottleEventHandler(DownloadThrottleControl sender, EventArgs e);
}
