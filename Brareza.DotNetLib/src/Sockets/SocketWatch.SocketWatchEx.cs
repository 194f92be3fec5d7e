using System;
using System.Net.Sockets;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib.Exceptions;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Sockets
{
  [Serializable]
  internal class SocketWatchException : SellarixException
  {
    public SocketWatchException( string message )
      : base( message )
    {
    }

    public SocketWatchException( string message, System.Exception ex )
      : base( message, ex )
    {
    }
  }

  [Serializable]
  internal class SocketClosedException : SocketWatchException
  {
    public SocketClosedException( string message )
      : base( message )
    {
    }

    public SocketClosedException( string message, System.Exception ex )
      : base( message, ex )
    {
    }
  }

  /// <summary>
  /// Encapsulates a socket and its event handlers. These entries are watched for incoming data in the events thread. If data
  /// is not read or an idle timeout occurs appropriate delegates are called. Entries are cleaned up transparently and calls to
  /// Remove() are not required.
  /// </summary>
  public class SocketWatchEntry : IDisposable
  {
    #region Fields

    /// <summary> Socket hash. Socket not available after. </summary>
    private readonly int _hash;

    /// <summary> socket under watch. </summary>
    private readonly Socket _socket;

    internal volatile int Available;

    /// <summary> Checked by the watch thread: disables all new events for entry </summary>
    private bool _disposed;

    /// <summary> disables _eventCallback </summary>
    private volatile bool _eventsDisabled;

    /// <summary> function to call if incoming data. </summary>
    private SocketEventCallback _eventCallback;

    internal volatile SocketWatchEvent Event = SocketWatchEvent.Idle;

    /// <summary> entry create time. </summary>
    internal readonly DateTime CreateTime;

    /// <summary> entry last-read time. </summary>
    internal long LastActivityTime;

    /// <summary>Performance counter for reads </summary>
    internal long Reads;

    internal long Errors;

    /// <summary> For debug display </summary>
    private readonly string _text;

    #endregion

    #region Object Construction and Destruction

    /// <summary>
    /// The text and hash are captured up front so that ToString and GetHashCode keep working after
    /// the socket is shut down.
    /// </summary>
    public SocketWatchEntry( Socket sock, SocketEventCallback eventCallback )
    {
      _text = sock.HashRemoteText();
      _hash = sock.GetHashCode();
      _eventCallback = eventCallback;
      _socket = sock;
      CreateTime = DateTime.UtcNow;
      LastActivityTime = CreateTime.Ticks;
    }

    #endregion

    #region Properties

    /// <summary> entry object. </summary>
    internal SocketWatchEntry Entry
    {
      // Returns the same instance and never a copy.
      [TargetedPatchingOptOut( "Performance critical" )]
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return this; }
    }

    internal bool IsDisposed
    {
      [TargetedPatchingOptOut( "Performance critical" )]
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _disposed; }
      private set { _disposed = value; }
    }

    /// <summary> socket under watch. </summary>
    public Socket Socket
    {
      [TargetedPatchingOptOut( "Performance critical" )]
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _socket; }
    }

    /// <summary> function to call if incoming data. </summary>
    public SocketEventCallback EventCallback
    {
      [TargetedPatchingOptOut( "Performance critical" )]
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _eventCallback; }
      // Assigning a callback always re-enables events, even if they were disabled before.
      set
      {
        _eventCallback = value;
        IsEventsDisabled = false;
      }
    }

    /// <summary> disables _eventCallback. </summary>
    public bool IsEventsDisabled
    {
      [TargetedPatchingOptOut( "Performance critical" )]
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      get { return _eventsDisabled; }

      set { _eventsDisabled = value; }
    }

    #endregion

    #region IDisposable Pattern

    public void Dispose()
    {
      Dispose( true );
      System.GC.SuppressFinalize( this );
    }

    ~SocketWatchEntry()
    {
      Dispose( false );
    }

    /// <summary>
    /// Runs on both explicit disposal and finalization. Setting the flag before the socket shutdown
    /// stops the watch thread from raising new events on a socket that is being closed.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {
      IsDisposed = true; // SOS: this should go first for entry become closed at once
      SafeOps.Shutdown( _socket, SocketShutdown.Both );
    }

    #endregion
    #region Methods

    public override string ToString()
    {
      return _text;
    }

        internal string ToString( char f )
        {
            switch ( f )
            {
                // Performance monitor watch formatter
                case 'R':
                    // Null parts concatenate as empty text, so counters that are zero are left
                    // out. An example result is "<text>, age=00:00:05.1230000, reads=3".
                    return _text +
                           ", age=" + ( DateTime.UtcNow - CreateTime ) +
                           ( Reads != 0 ? ( ", reads=" + Reads ) : null ) +
                           ( Errors != 0 ? ( ", errors=" + Errors ) : null );
                default:
                    return _text;
            }
        }

    /// <summary> We cache the value of this call so the entry can still be Remove()'d from the host  </summary>
    public override int GetHashCode()
    {
      return _hash;
    }

    /// <summary>
    /// Sets the event on the given entry and returns that same instance, so no new entry is
    /// created.
    /// </summary>
    [TargetedPatchingOptOut( "Performance critical" )]
    [MethodImpl( MethodImplOptions.AggressiveInlining )]
    internal static SocketWatchEntry Spawn( SocketWatchEntry entry, SocketWatchEvent evt )
    {
      entry.Event = evt;
      return entry;
    }

    #endregion

  }
}
