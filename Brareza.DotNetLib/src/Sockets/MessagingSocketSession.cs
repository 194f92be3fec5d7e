using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Sockets
{
	/// <summary>
	/// Wrapper for communication with peer defined as <see cref="IPEndPoint"/>
	/// </summary>
	/// <remarks>
	/// In a case of failure method <see cref="Dispose()"/> needs to be called to cleanup any resources.
	/// </remarks>
	public class MessagingSocketSession : IDisposable
	{
		/// <summary>
		/// Peer communicated via <c>this</c> instance of <see cref="MessagingSocketSession"/>
		/// </summary>
		internal IPEndPoint RemoteIpEndPoint { get; private set; }

		/// <summary>
		/// Session identifier.
		/// </summary>
		/// <remarks>This is additional information hold per session for external entities.</remarks>
		public Guid SessionGuid
		{
			get
			{
				return _sessionGuid;
			}
			set
			{
				_sessionGuid = value;
			}
		}

		/// <summary>
		/// Gets the number of messages received in current session.
		/// </summary>
		/// <value>The received messages.</value>
		public long ReceivedMessages
		{
			get
			{
				return Interlocked.Read(ref _receivedMessages);
			}
		}

		/// <summary>
		/// Gets the number of messages sent in current session.
		/// </summary>
		/// <value>The sent messages.</value>
		public long SentMessages
		{
			get
			{
				return Interlocked.Read(ref _sentMessages);
			}
		}

		/// <summary>
		/// Number of messages currently queued for processing.
		/// </summary>
		/// <remarks>When this number goes too high a system consider peer to be in stall condition.</remarks>
		public int MessageCount
		{
			get
			{
				lock (_mIncomingMessages)
				{
					return _mIncomingMessages.Count;
				}
			}
		}

		/// <summary>
		/// A new random value is generated per instance. This is the key under which
		/// MessagingSocketSessionCollection stores the session.
		/// </summary>
		private Guid _sessionGuid = Guid.NewGuid();
		private Socket _socket;
		private readonly Queue<byte[]> _mIncomingMessages = new Queue<byte[]>();
		private readonly Queue<byte[]> _mOutgoingMessages = new Queue<byte[]>();
		private volatile bool _sending;
		private ManualResetEvent _terminateEvent = new ManualResetEvent(false);
		private MessagingSocketSessionDelegate _closedDelegate;
		private MessagingSocketSessionDelegate _messageDelegate;
		private readonly WaitCallback _processOutgoing;
		private long _receivedMessages;
		private long _sentMessages;

		/// <summary>
		/// Gets a value indicating whether all requests established communication
		/// should terminate as soon as efficiently possible.
		/// </summary>
		/// <value><c>true</c> if communication should terminate; otherwise, <c>false</c>.</value>
		/// <remarks>This property is used internally to determine when to terminate
		/// communication with peer. Traditionally this will happen when underlying
		/// socket has been closed either localy or remotely either by negotiation or
		/// unilaterally as well as colsing communicating sockets.</remarks>
		protected bool Terminate
		{
			get
			{
				return SafeOps.WaitOne(_terminateEvent, 0, true);
			}
		}
		/// <summary>
		/// Synchronizes access to the underlying socket.
		/// </summary>
		protected object SocketLocker = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="MessagingSocketSession"/> class.
		/// </summary>
		/// <param name="setSocket">Socket associated with this <c>this</c> instance.</param>
		/// <param name="closedDelegate">Delegate telling <see cref="MessagingSocket"/>
		/// session has been shut down.</param>
		/// <param name="messageDelegate">Delegate to notify <see cref="MessagingSocket"/>
		/// instance that a messages are available to be processed.</param>
		public MessagingSocketSession(Socket setSocket, MessagingSocketSessionDelegate closedDelegate, MessagingSocketSessionDelegate messageDelegate)
		{
			_closedDelegate = closedDelegate;
			_messageDelegate = messageDelegate;
			_processOutgoing = ProcessOutgoing;
			RemoteIpEndPoint = setSocket.RemoteEndPoint as IPEndPoint;
			_socket = setSocket;
			var asyncState = new ReadMessageAsyncState(_socket);
			// Receiving starts in the constructor, so the delegates must be usable before
			// construction returns.
			_socket.BeginReceive(asyncState.Buffer, 0, asyncState.Buffer.Length, SocketFlags.None, OnReceive, asyncState);
		}

		private void OnReceive(IAsyncResult ar)
		{
			var rc = (ReadMessageAsyncState)ar.AsyncState;
			try
			{
				var bytesReceived = rc.UserSocket.EndReceive(ar);
				rc.BytesReceived += bytesReceived;
				// A MessageSize of -1 means the 4-byte length header is still being read. Partial
				// header reads continue at offset BytesReceived.
				if (rc.MessageSize == -1)
				{
					// Zero bytes from EndReceive means the peer closed the connection.
					if (bytesReceived == 0)
					{
						CleanResource(rc);
						return;
					}

					if (rc.BytesReceived == 4)
					{
						// The header is read in BitConverter machine byte order and must match the
						// prefix written in ProcessOutgoing. Valid sizes are 0 to 4096 inclusive,
						// so a 5000-byte payload ends the connection.
						rc.MessageSize = BitConverter.ToInt32(rc.Buffer, 0);
						if (rc.MessageSize < 0 || rc.MessageSize > 4096)
						{
							throw new ProtocolViolationException("The remote peer sent a negative message size or message size is larger than allowed. This mean that received message is incorrectly composed and its processing will be skipped.");
						}
						rc.Buffer = new byte[rc.MessageSize];
						rc.BytesReceived = 0;
					}
					// Zero-length messages are neither queued nor counted. Reading moves straight
					// to the next header.
					if (rc.MessageSize != 0)
					{
						rc.UserSocket.BeginReceive(rc.Buffer, rc.BytesReceived, rc.Buffer.Length - rc.BytesReceived, SocketFlags.None, OnReceive, rc);
					}
					else // process zero length as an empty message
					{
						rc.Dispose();
						if (!Terminate)
						{
							rc = new ReadMessageAsyncState(_socket);
							rc.UserSocket.BeginReceive(rc.Buffer, 0, rc.Buffer.Length - rc.BytesReceived, SocketFlags.None, OnReceive, rc);
						}
					}
				}
				else // size known in advance
				{
					if (rc.BytesReceived == rc.MessageSize)
					{
						lock (_mIncomingMessages)
						{
							_mIncomingMessages.Enqueue(rc.Buffer);
							System.Threading.Interlocked.Increment(ref _receivedMessages);
						}
						// The delegate runs on the receive callback before the next receive is
						// posted. A slow handler therefore delays reading from this socket.
						if (_mIncomingMessages.Count > 0)
						{
							_messageDelegate(this);
						}
						rc.Dispose();
						// Once Terminate is set, no further receive is posted, which ends the
						// receive chain.
						if (!Terminate)
						{
							rc = new ReadMessageAsyncState(_socket);
							rc.UserSocket.BeginReceive(rc.Buffer, 0, rc.Buffer.Length - rc.BytesReceived, SocketFlags.None, OnReceive, rc);
						}
					}
					else
					{
						if (bytesReceived == 0)// remote socket was closed in the middle of sending
						{
							CleanResource(rc);
							return;
						}
						rc.UserSocket.BeginReceive(rc.Buffer, rc.BytesReceived, rc.Buffer.Length - rc.BytesReceived, SocketFlags.None, OnReceive, rc);
					}
				}
			}
			catch (ProtocolViolationException pvEx)
			{
				const string tickleStart = "<msg";
				// The size check throws before Buffer is replaced, so Buffer still holds only the
				// 4 header bytes here.
				if (!Encoding.UTF8.GetString(rc.Buffer).StartsWith(tickleStart))// only make noise about messages that were supposed to be tickles.
				{
					SellarixLog.ReportWarning(pvEx.Message);
				}
				CleanResource(rc);
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception ex)
			{
				// Failures during process or session shutdown are expected and are not logged.
				if (!SellarixPerformance.IsShuttingDown && !Terminate)
				{
					SellarixLog.ReportException(ex, "Socket receive failed");
				}
				CleanResource(rc);
			}
		}

		/// <summary>
		/// The notification is sent so that the owner removes this session from its peers.
		/// </summary>
		private void CleanResource(IDisposable state)
		{
			SafeOps.SafeDispose(ref state);
			InternalShutdown(true);
		}

		/// <summary>
		/// Gets the next <see cref="byte[]"/> message.
		/// </summary>
		/// <returns>Next message or <c>null</c> if no new messages has arrived since
		/// last fetch.</returns>
		public byte[] GetNextMessage()
		{
			// This unlocked check is only a fast path. The count is checked again under the lock
			// before dequeuing.
			if (_mIncomingMessages.Count == 0)
			{
				return null;
			}
			byte[] message;
			lock (_mIncomingMessages)
			{
				message = _mIncomingMessages.Count > 0 ? _mIncomingMessages.Dequeue() : null;
			}
			return message;
		}

		/// <summary>
		/// Enqueues string <paramref name="message"/> for transmission in bacground threads.
		/// </summary>
		/// <param name="message">String message to send.</param>
		public void SendMessage(string message)
		{
			SendMessage(PrepareMessage(message));
		}

		internal static byte[] PrepareMessage(string message)
		{
			return Encoding.UTF8.GetBytes(message);
		}

		/// <summary>
		/// Enqueues <paramref name="message"/> for transmission in bacground threads.
		/// </summary>
		/// <param name="message">Byte array message to send.</param>
		internal void SendMessage(byte[] message)
		{
			// The _sending flag, read and written under this lock, keeps at most one
			// ProcessOutgoing worker running. The message is queued before the check so an already
			// running worker picks it up.
			lock (_mOutgoingMessages)
			{
				_mOutgoingMessages.Enqueue(message);
				if (_sending)
				{
					return;
				}
				_sending = true;
			}
			SellarixThreadPool.GlobalThreadPool.QueueWorkItem(_processOutgoing, null);
		}

		/// <summary>
		/// Null or empty input is ignored. Enqueuing all messages under one lock keeps them in
		/// order with no other caller's messages between them.
		/// </summary>
		internal void SendMessages(ICollection<byte[]> messages)
		{
			if (messages == null || messages.Count <= 0)
			{
				return;
			}

			lock (_mOutgoingMessages)
			{
				foreach (var message in messages)
				{
					_mOutgoingMessages.Enqueue(message);
				}

				if (_sending)
				{
					return;
				}

				_sending = true;
			}

			SellarixThreadPool.GlobalThreadPool.QueueWorkItem(_processOutgoing, null);
		}

		/// <summary>
		/// Shuts down gracefully    <c>this</c> <see cref="MessagingSocketSession"/>.
		/// </summary>
		public void Shutdown()
		{
			// The event is set before the socket is shut down, so receive callbacks see Terminate
			// and do not post another receive.
			SafeOps.Set(_terminateEvent);
			lock (SocketLocker)
			{
				SafeOps.Shutdown(ref _socket, SocketShutdown.Both);
			}
		}

		/// <summary>
		/// Shuts down <c>this</c> <see cref="MessagingSocketSession"/> as a result of failure of negotiation
		/// from the other side or a result of failure in some other <c>this</c> <see cref="MessagingSocketSession"/>.
		/// </summary>
		/// <summary>
		/// Performs the <see cref="Shutdown"/> and optionaly calls delegate <see cref="_closedDelegate"/>.
		/// </summary>
		/// <param name="sendNotification">If <c>true</c> notifies owner
		/// <see cref="MessagingSocket"/> instance about shutdown as a result of an error
		/// in communication by calling <see cref="_closedDelegate"/>. Setting this
		/// <paramref name="sendNotification"/> to <c>true</c> is the only way to clear this
		/// session from a collection of peers. After the shutdown failing session is removed
		/// from <see cref="MessagingSocketSessionCollection"/> collection of peers.</param>
		protected void InternalShutdown(bool sendNotification)
		{
			try
			{
				SafeOps.Set(_terminateEvent);
				lock (SocketLocker)
				{
					SafeOps.Shutdown(ref _socket, SocketShutdown.Both);
				}
			}
			finally
			{
				// This runs in finally so the owner is notified even if the socket shutdown
				// throws.
				if (sendNotification && _closedDelegate != null)
				{
					_closedDelegate(this);
				}
			}
		}

		private void ProcessOutgoing(object unusedState)
		{
			try
			{
				while (_mOutgoingMessages.Count > 0)
				{
					byte[] message;
					lock (_mOutgoingMessages)
					{
						message = _mOutgoingMessages.Count > 0 ? _mOutgoingMessages.Dequeue() : null;
					}
					// Messages dequeued while the socket is null or disconnected are dropped and
					// not counted.
					if (null != message && _socket != null && _socket.Connected)
					{
						// The 4-byte length prefix is sent before the payload. A receiver using
						// this class closes the connection on payloads over 4096 bytes.
						var length = BitConverter.GetBytes(message.Length);
						_socket.Send(length, 0, length.Length, SocketFlags.None);
						_socket.Send(message, 0, message.Length, SocketFlags.None);
						System.Threading.Interlocked.Increment(ref _sentMessages);
					}
				}
			}
			catch (Exception ex)
			{
				// A send failure ends the session and notifies the owner.
				SellarixLog.ReportException(ex, "Unable to send data from outgoing queue.");
				InternalShutdown(true);
			}
			finally
			{
				// Resetting the flag and re-checking under the lock picks up messages queued after
				// the loop exited but while _sending was still true. Without this they would wait
				// for the next send.
				lock (_mOutgoingMessages)
				{
					_sending = false;
					if (!SellarixPerformance.IsShuttingDown)
					{
						EnsureOutgoingWorker();
					}
				}
			}
		}

		/// <summary>
		/// Must be called while holding the _mOutgoingMessages lock, because it reads and sets
		/// _sending.
		/// </summary>
		private void EnsureOutgoingWorker()
		{
			// if there are outgoing messages and there is no worker, start one
			if (_sending || _mOutgoingMessages.Count <= 0)
			{
				return;
			}

			_sending = true;
			SellarixThreadPool.GlobalThreadPool.QueueWorkItem(_processOutgoing, null);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return "'" + RemoteIpEndPoint + "' (" + SessionGuid + ")";
		}

		/// <summary>
		/// Releases all resources used by this <see cref="MessagingSocketSession"/> instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases the unmanaged resources used by this <see cref="MessagingSocketSession"/> and
		/// optionally disposes the mamaged resources.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				Shutdown();
			}
			finally
			{
				// These steps run even if Shutdown throws. Clearing the delegates stops later
				// callbacks from reaching the owner.
				Threading.SafeOps.Close(ref _terminateEvent);
				Threading.SafeOps.Shutdown(ref _socket, SocketShutdown.Both);
				_mIncomingMessages.Clear();
				_mOutgoingMessages.Clear();
				_closedDelegate = null;
				_messageDelegate = null;
			}
		}
		/// <summary>
		/// Finalizer.
		/// </summary>
		~MessagingSocketSession()
		{
			// only resources are: closing handles and sockets.
			Dispose(false);
		}
	}
}
