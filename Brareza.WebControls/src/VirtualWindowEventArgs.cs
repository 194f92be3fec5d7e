/*
 * Event arguments that pass one public string id to handlers.
 */
using System;

namespace Brareza.WebControls
{
	public class VirtualWindowEventArgs : EventArgs
	{
		public string id;
	}
}
