/*
 * Event delegate whose sender is typed as DownloadBlockoutControl, not object.
 */
using System;

namespace Brareza.NS.UI.Controls
{
	public delegate void DownloadBlockoutEventHandler(DownloadBlockoutControl sender, EventArgs e);
}
