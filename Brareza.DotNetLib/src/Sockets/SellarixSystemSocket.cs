using System;
using System.Net;
using System.Net.Sockets;

using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Sockets
{
	// SellarixSystemSocket is a wrapper class for the .NET System Library Socket class
	public class SellarixSystemSocket : ISellarixSocket, IDisposable
    {
        /// <summary>
        /// The finalizer path still runs after Dispose, because Dispose never suppresses it;
        /// Dispose(false) closes nothing, so that second pass has no effect.
        /// </summary>
        private const string LogCategory = "SellarixSystemSocket";

		public const int WSAETIMEDOUT = 10060;

		protected Socket m_Socket = null;

		public SellarixSystemSocket( AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType )
		{
			m_Socket = new Socket( addressFamily, socketType, protocolType );
            Brareza.DotNetLib.Sockets.SocketWatchExtensions.DisableInheritance(m_Socket, LogCategory);
		}

		/// <summary>
		/// Takes ownership of the given socket: Dispose on this wrapper closes it.
		/// </summary>
		public SellarixSystemSocket( Socket newSocket )
		{
			m_Socket = newSocket;
		}

		public ISellarixSocket IEndAccept( IAsyncResult asyncResult )
		{
			// The accepted socket is wrapped through the owning constructor, so disposing the
			// returned wrapper closes it.
			return new SellarixSystemSocket( m_Socket.EndAccept( asyncResult ) );
		}

		public void Bind( EndPoint localEP)
		{
			m_Socket.Bind(localEP);
		}

		public IAsyncResult BeginAccept( AsyncCallback callback, object state )
		{
			return m_Socket.BeginAccept( callback, state );
		}

		public IAsyncResult BeginSend( byte[] buffer, int offset, int size,
									   SocketFlags socketFlags,
									   AsyncCallback callback,
									   object state )
		{
			return m_Socket.BeginSend( buffer, offset, size,
									   socketFlags, callback, state );
		}

		public int EndSend( IAsyncResult asyncResult )
		{
			return m_Socket.EndSend( asyncResult );
		}

		public IAsyncResult BeginReceive( byte[] buffer, int offset, int size,
										 SocketFlags socketFlags,
										 AsyncCallback callback,
										 object state )
		{
			return m_Socket.BeginReceive( buffer, offset, size,
										  socketFlags, callback, state );
		}

		public int EndReceive( IAsyncResult asyncResult )
		{
			return m_Socket.EndReceive( asyncResult );
		}

		public void Listen( int backlog )
		{
			m_Socket.Listen( backlog );
		}

		public void Shutdown( SocketShutdown how )
		{
            m_Socket.Shutdown(how);
		}

		public void Close()
		{
            m_Socket.Close();
		}

		public static IPEndPoint CreateEndPoint( string ipOrHostName, int port )
		{
			// Default to internet type
			return CreateEndPoint( ipOrHostName, port, AddressFamily.InterNetwork );
		}

		/// <summary>
		/// requiredFamily only filters names resolved through DNS; a literal such as "::1" parses
		/// directly and is returned even when InterNetwork is requested.
		/// </summary>
		public static IPEndPoint CreateEndPoint( string ipOrHostName, int port, AddressFamily requiredFamily )
		{
			IPEndPoint retVal = null;
			// First call IPAddress.Parse.  If the parse succeeds, then the supplied param was an IP Address
			try
			{
				// Any parse failure is taken to mean a host name. A null argument fails here, then
				// fails again in GetHostEntry, and that second exception propagates.
				retVal = new IPEndPoint( IPAddress.Parse( ipOrHostName ), port);
			}
			catch
			{
				// The parse failed, so the supplied param was a host name.  Call Dns.GetHostEntry.
				// Dns.GetHostEntry may return a list--we simply select the first address that matches
				// the requested address family.
				IPHostEntry host = System.Net.Dns.GetHostEntry( ipOrHostName );
				if( null == host || null == host.AddressList )
				{
					throw new Exception( "Unable to resolve IP address \"" + ipOrHostName + "\"" );
				}
				foreach ( IPAddress ip in host.AddressList )
				{
					if ( requiredFamily == ip.AddressFamily && 0 != string.Compare("0.0.0.0",ip.ToString()) )
					{
						retVal = new IPEndPoint( ip, port );
						break;
					}
				}
			}
			if( null == retVal )
			{
				throw new Exception( "Unable to get address for host \"" + ipOrHostName + "\"" );
			}
			return retVal;
		}

		// Implement IDisposable.
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose()
		{
			Dispose(true);
		}

		// If disposing equals false, the method has been called by the
		// runtime from inside the finalizer and you should not reference
		// other objects. Only unmanaged resources can be disposed.
		protected virtual void Dispose(bool disposing)
		{
			// Nulling the field after Close makes a repeated Dispose do nothing.
			if(disposing)
			{
				// Dispose other owned, managed objects that implement
				// IDisposable by calling the Dispose method on each object.
				if( null != m_Socket )
				{
					m_Socket.Close();
					m_Socket = null;
				}
			}

		}

		~SellarixSystemSocket()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}
	}
}
