using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Limits the number of simultaneous entrants.
	/// </summary>
	[GuidAttribute("A7DCCD00-9DA2-4DC0-8202-C1C6A10002DA")]
	internal interface ILimitedEntrance
	{
		int MaxSize { get; }
		int Count { get; }
		/// <summary>
		/// Returns an IDisposable, so the caller disposes it to leave; errors come back through the
		/// ref parameters when throwOnError is false.
		/// </summary>
		IDisposable Enter( bool throwOnError, ref string message, ref int error );
	}
}
