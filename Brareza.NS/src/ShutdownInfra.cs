/*
 * Declares a contract, tagged with a fixed Guid, for objects whose stop can be awaited through a
 * wait context and the thread they run on. It also declares two shutdown delegates, one returning
 * such an object and one returning nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Brareza.NS.Caching;
using Brareza.NS.Logging;
using Brareza.NS.Security;

namespace Brareza.NS
{
	[Guid("7D01E0F0-F161-425f-8D2E-558752F0D5B6")]
	public interface IStopWaitable
	{
		StopWaitContext GetWaitContext();

		Thread RunningThread { get; }
	}

	public delegate IStopWaitable ShutdownEvent();
	public delegate void          ShutdownWaitEvent();
}
