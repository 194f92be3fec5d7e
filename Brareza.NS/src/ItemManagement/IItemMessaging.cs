/*
 * Receives string messages, with a separate entry point for messages addressed to a disabled item.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	[Guid("CE273CBF-BC6E-4213-8AF4-2DFB07986A39")]
	public interface IItemMessaging
	{
		void OnMessage(string message);

		void OnMessageToDisabledItem(string message);
	}
}
