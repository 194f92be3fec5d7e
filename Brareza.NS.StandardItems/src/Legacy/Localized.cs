/*
 * Declares an empty internal class that carries only a fixed COM Guid.
 */
using System;
using Brareza.Resource;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.Legacy
{
	[Guid("a71e0055-ff02-436f-9830-35d94d181b80")]
	internal class Localized
	{

	}
}
