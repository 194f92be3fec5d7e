/*
 * Callback contract: OnNSMessage receives a message and returns nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Messaging
{
	[Guid("B2AC861D-B1AC-42ae-859E-40F1F6ACE98A")]
	public interface INSMessageSubscriber
	{
		void OnNSMessage(INSMessage message);
	}
}
