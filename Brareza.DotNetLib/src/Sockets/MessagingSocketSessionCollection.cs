using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Sockets
{
	/// <summary>
	/// Repository of Messaging Socket Sessions.
	/// </summary>
	[Serializable]
	public class MessagingSocketSessionCollection : Dictionary<Guid, MessagingSocketSession>, IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MessagingSocketSessionCollection"/> class.
		/// </summary>
		public MessagingSocketSessionCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MessagingSocketSessionCollection"/> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected MessagingSocketSessionCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Registers new session in collection.
		/// </summary>
		/// <param name="session">Session created for network connection.</param>
		/// <exception cref="ArgumentException">when a session with given <see cref="MessagingSocketSession.SessionGuid"/> is already in collection.</exception>
		public void Add(MessagingSocketSession session)
		{
			// The dictionary throws ArgumentException when a session with the same SessionGuid is
			// already registered. Changing SessionGuid after adding leaves the entry under its old
			// key.
			Add(session.SessionGuid, session);
		}

		/// <summary>
		/// Determines whether specified session exists in repository.
		/// </summary>
		/// <param name="sessionGuid">Guid of a session to check.</param>
		/// <returns>
		///    <c>true</c> if the collection contains the specified session GUID; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(Guid sessionGuid)
		{
			return ContainsKey(sessionGuid);
		}

		/// <summary>
		/// Gracefully shuts down all sessions in collection.
		/// </summary>
		public void Shutdown()
		{
			Shutdown(false);
		}

		/// <summary>
		/// Every session gets a shutdown attempt even if an earlier one throws. When clear is true,
		/// the entries are removed in finally, so the collection ends up empty even if enumeration
		/// fails.
		/// </summary>
		internal void Shutdown(bool clear)
		{
			try
			{
				foreach (var session in Values)
				{
					try
					{
						session.Shutdown();
					}
					#pragma warning disable 168
					catch (Exception e)// an exception can never cause a failure to shutdown bigger operation.
					#pragma warning restore 168
					{
					}
				}
			}
			finally
			{
				if (clear)
				{
					Clear();
				}
			}
		}

		/// <summary>
		/// Sends <paramref name="message"/> to all peers.
		/// </summary>
		/// <param name="message">Message to send.</param>
		/// <remarks>The tickle has to start with <c>"&lt;msg"</c> setting.
		/// If it does not <see cref="ArgumentException"/> will be thrown.</remarks>
		[Obsolete("String tickles are not recommended anymore. Use byte array as aleternative.")]
		public void Broadcast(string message)
		{
			// Only the UTF-8 bytes are passed on. The 4-byte length prefix is added later by the
			// sending worker.
			Broadcast(Encoding.UTF8.GetBytes(message));
		}

		/// <summary>
		/// Sends <paramref name="message"/> to all peers.
		/// </summary>
		/// <param name="message">Message to send.</param>
		/// <remarks>The tickle has to start with <c>"&lt;msg"</c> setting.
		/// If it does not <see cref="ArgumentException"/> will be thrown.</remarks>
		internal void Broadcast(byte[] message)
		{
			// A failure on one peer is logged and skipped, so the remaining peers still receive
			// the message. Thread aborts are rethrown rather than treated as a send failure.
			foreach (MessagingSocketSession session in Values)
			{
				try
				{
					session.SendMessage(message);
				}
				catch (System.Threading.ThreadAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					SellarixLog.ReportWarning(SellarixLog.ExceptionMessage("Unable to send a message to session " + session.SessionGuid, ex));
				}
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// For example, three sessions give "(#3)".
			return "(#" + Count + ")";
		}

		/// <summary>
		/// Shutdowns all sessions and deallocates resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Shutdowns all sessions and deallocates resources.
		/// </summary>
		/// <param name="disposing">If <c>true</c>, called from <see cref="Dispose()"/> call.</param>
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				try
				{
					foreach (MessagingSocketSession session in Values)
					{
						// A foreach iteration variable cannot be passed by ref, so it is copied to
						// a local first.
						MessagingSocketSession s = session;
						Threading.SafeOps.SafeDispose(ref s);
					}
				}
				#pragma warning disable 168
				catch (Exception e)// should not ever fail here
				#pragma warning restore 168
				{
				}
			}
			finally
			{
				// Clearing in finally guarantees that disposed sessions are never left in the
				// collection.
				Clear();
			}
		}
	}
}
