using System;
using System.Net.Sockets;
using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Sockets
{
	internal static class SocketWatchExtensions
	{
		/// <summary>
		/// Keeps child processes from inheriting the socket handle. A failure is only logged.
		/// </summary>
		public static void DisableInheritance(this Socket socket, string logCategory)
		{
			try
			{
				if (!NativeMethods.SetHandleInformation(socket.Handle, NativeMethods.HandleFlags.Inherit, NativeMethods.HandleFlags.None))
				{
					SellarixLog.ReportTraceWithSource(logCategory, "Unable to disable socket handle inheritance, error=" + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
				}
			}
			catch (Exception ex)
			{
				SellarixLog.ReportTraceWithSource(logCategory, SellarixLog.ExceptionMessage("Unable to disable socket handle inheritance.", ex));
			}
		}

		/// <summary>
		/// The socket's hash code and remote end point, e.g. "#1234 10.0.0.5:52100".
		/// </summary>
		public static string HashRemoteText(this Socket socket)
		{
			string remote;
			try
			{
				remote = Convert.ToString(socket.RemoteEndPoint);
			}
			catch (Exception)
			{
				remote = "<not connected>";
			}
			return "#" + socket.GetHashCode() + " " + remote;
		}
	}
}
