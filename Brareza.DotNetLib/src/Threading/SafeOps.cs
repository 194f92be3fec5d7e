using System;
using System.Net.Sockets;
using System.Threading;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// Dispose, signal and stop helpers that accept null and objects already closed; the ref forms
	/// also clear the variable.
	/// </summary>
	internal static class SafeOps
	{
		public static void SafeDispose<T>(ref T value)
			where T : class
		{
			if (!ReferenceEquals(value, null))
			{
				try
				{
					(value as IDisposable)?.Dispose();
				}
				finally
				{
					value = null;
				}
			}
		}

		public static void Dispose(IDisposable value)
		{
			if (value != null)
			{
				value.Dispose();
			}
		}

		public static void Close<T>(ref T handle)
			where T : WaitHandle
		{
			SafeDispose(ref handle);
		}

		public static bool Set(EventWaitHandle handle)
		{
			try
			{
				return handle != null && handle.Set();
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
		}

		public static bool Reset(EventWaitHandle handle)
		{
			try
			{
				return handle != null && handle.Reset();
			}
			catch (ObjectDisposedException)
			{
				return false;
			}
		}

		/// <summary>
		/// A missing or closed handle counts as signalled, so no caller waits on it forever.
		/// </summary>
		public static bool WaitOne(WaitHandle handle, int millisecondsTimeout, bool exitContext)
		{
			try
			{
				return handle == null || handle.WaitOne(millisecondsTimeout, exitContext);
			}
			catch (ObjectDisposedException)
			{
				return true;
			}
		}

		public static void Shutdown(Socket socket, SocketShutdown how)
		{
			if (socket == null)
			{
				return;
			}
			try
			{
				socket.Shutdown(how);
			}
			catch (SocketException)
			{
			}
			catch (ObjectDisposedException)
			{
			}
			socket.Close();
		}

		public static void Shutdown(ref Socket socket, SocketShutdown how)
		{
			Shutdown(socket, how);
			socket = null;
		}

		/// <summary>
		/// Waits for the thread to end; true, and the variable cleared, once it has.
		/// </summary>
		public static bool Shutdown(ref Thread thread, int millisecondsTimeout)
		{
			if (thread != null && thread.IsAlive && thread != Thread.CurrentThread && !thread.Join(millisecondsTimeout))
			{
				return false;
			}
			thread = null;
			return true;
		}

		public static void Abort(Thread thread, int millisecondsTimeout)
		{
			if (thread == null || !thread.IsAlive || thread == Thread.CurrentThread)
			{
				return;
			}
			thread.Abort();
			if (millisecondsTimeout > 0)
			{
				thread.Join(millisecondsTimeout);
			}
		}
	}
}
