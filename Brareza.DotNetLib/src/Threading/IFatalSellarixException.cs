using System;
using System.Runtime.InteropServices;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// Implementors of this interface designate their content as fatal one
	/// that can't be handled any more in the program.
	/// </summary>
    [Guid("0EA15299-1282-4cef-9DC3-8DFB5E7CA56B")]
    public interface IFatalSellarixException
	{
		/// <summary>
		/// Message returned from the invoked method.
		/// </summary>
		string Message
		{
			// Read-only, so it matches the Message property of Exception and an exception class
			// can implement it directly.
			get;
		}
		
		/// <summary>
		/// Gets the exception instance that caused the current exception.
		/// </summary>
		Exception InnerException
		{
			// The underlying cause, which may be null.
			get;
		}
	}
}
