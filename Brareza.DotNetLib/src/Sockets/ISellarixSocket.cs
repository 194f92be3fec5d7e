using System;
using System.Net;
using System.Net.Sockets;

namespace Brareza.DotNetLib.Sockets
{
	/// <summary>
	/// Defines methods subset available in the <see cref="Socket">standart .NET socket</see>.
	/// This interface is used to substitute sockets with mock-implementation for
	/// testing network protocols.
	/// </summary>
	public interface ISellarixSocket
	{
		void Bind(EndPoint localEP);

		void Listen(int backlog);

		IAsyncResult BeginAccept(
			AsyncCallback callback,
			Object state
			);

		/// <summary>
		/// Returns the interface rather than Socket, so accepted connections can also be replaced
		/// by test doubles.
		/// </summary>
		ISellarixSocket IEndAccept(
			IAsyncResult asyncResult
			);

		IAsyncResult BeginSend(
                    Byte[] buffer, 
                    int offset, 
                    int size, 
                    SocketFlags socketFlags, 
                    AsyncCallback callback, 
                    Object state
                    );

            /// <summary>
            /// Returns the number of bytes sent, which may be fewer than the requested size.
            /// </summary>
            int EndSend(
			IAsyncResult asyncResult
			);


            IAsyncResult BeginReceive(
			Byte[] buffer, 
			int offset, 
			int size, 
			SocketFlags socketFlags, 
			AsyncCallback callback, 
			object state
			);

            /// <summary>
            /// As with Socket, a return of zero means the remote end has closed the connection.
            /// </summary>
            int EndReceive(
			IAsyncResult asyncResult
			);

		/// <summary>
		/// Shutdown stops sending or receiving; Close must still be called afterwards to release
		/// the socket.
		/// </summary>
		void Shutdown(SocketShutdown how);

		void Close();
	}


    /// <summary>
    /// Callback for accepting sockets.
    /// </summary>
    public delegate void SocketConnectionAcceptedDelegate(Socket newSocket);

    public delegate void MessagingSocketSessionDelegate(MessagingSocketSession session);
}
