/*
 * Declares an empty internal class that carries only a fixed COM Guid.
 */
using System;
using Brareza.NS.Messaging;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.NSMessaging
{
	[Guid("936652ae-beae-4208-976d-8475a41c46c5")]
	internal class NPMessageStrings
	{
	}
}
