/*
 * Tracks one socket's read progress between asynchronous callbacks: received byte count, current
 * buffer and the decoded message size.
 */
using System;
using System.Net.Sockets;

namespace Brareza.DotNetLib.Sockets
{
	/// <summary>
	/// State carried through an asynchronous read of a length-prefixed message.
	/// </summary>
	internal class ReadMessageAsyncState : IDisposable
	{
		public const int HeaderLength = 4;

		public Socket UserSocket;
		public int BytesReceived;
		public byte[] Buffer;
		public int MessageSize;

		public ReadMessageAsyncState(Socket socket)
		{
			if (socket == null)
				throw new ArgumentNullException("socket");

			UserSocket = socket;
			// The first buffer holds only the header, so early reads fill just the length prefix.
			Buffer = new byte[HeaderLength];
			BytesReceived = 0;
			// Starts at -1, a value no real message length can take.
			MessageSize = -1;
		}

		public void Dispose()
		{
			UserSocket = null;
			Buffer = null;
		}
	}
}
