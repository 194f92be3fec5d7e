using System.Net.Sockets;

namespace Brareza.DotNetLib.Sockets
{
    /// <summary>
    /// The callback sets bReEnableRead to say whether watching for reads should continue after this
    /// event.
    /// </summary>
    public delegate void SocketEventCallback(Socket sock, SocketWatchEvent eventType, out bool bReEnableRead);

    /// <summary>
    /// Socket events that can be observed.
    /// </summary>
    public enum SocketWatchEvent
    {
        /// <summary>
        /// Socket has something available for reading.
        /// </summary>
        Read,
        /// <summary>
        /// Remote end has closed the socket.
        /// </summary>
        Closed,
        /// <summary>
        /// Some socket error.
        /// </summary>
        Error,
        /// <summary>
        /// Watch object has been removed but physical watch wasn't cancelled yet.
        /// </summary>
        Expired,
        /// <summary>
        /// Lack of activity.
        /// </summary>
        Idle
    }

 

}
