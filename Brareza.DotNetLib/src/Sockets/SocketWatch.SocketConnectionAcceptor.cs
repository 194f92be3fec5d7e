/*
 * Runs a background thread that binds a blocking stream socket, accepts connections one at a time
 * and hands each one to a callback, closing peers that are not local when asked to. Start launches
 * the thread, which loops through listen sessions: BeginListening, accept until a terminate or
 * shutdown event is seen, log any failure, StopListening, wait, then listen again. Stop sets the
 * terminate event, shuts the listen socket to break the blocking Accept, and waits for the thread
 * to end. Dispose marks the object disposed before calling Stop so the loop does not rebind. The
 * accepted and rejected counters are shared with other threads through Interlocked.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;

namespace Brareza.DotNetLib.Sockets
{
  public class SocketConnectionAcceptor : IDisposable
  {
    // Statics
    internal static readonly IPAddress SimpleLocalAddress = IPAddress.Parse(@"127.0.0.1");
    // Begin Instance

    // Private class members
    private int _listenStarts;
    /// <summary>
    /// Volatile so the accept thread sees the write from Dispose without a lock; both loop
    /// conditions check it.
    /// </summary>
    private volatile bool _disposed;

    // All log messages in this class should use this LogCategory.
    // This string will be displayed in the Source column of the logs.
    // To filter by class type, type this into a search box: "source:MyLogCategory"
    protected readonly string LogCategory;

    // Acceptor Socket stats breakdown
    private long _connectionsRejected = 0L;
    /// <summary>
    /// Only the accept thread increments these; the properties use Interlocked.Read so 64-bit
    /// values are not read torn on 32-bit runtimes.
    /// </summary>
    private long _connectionsAccepted = 0L;

    public bool IsDisposed
      { get { return _disposed; } }

    public Socket ListenSocket
      { get { return m_listenSocket; } }

    internal long ConnectionsRejected
      { get { return Interlocked.Read(ref _connectionsRejected); } }

    internal long ConnectionsAccepted
      { get { return Interlocked.Read(ref _connectionsAccepted); } }

    protected EndPoint m_bindAddress;
    protected ProtocolType m_protocolType;
    protected SocketConnectionAcceptedDelegate m_notify;
    /// <summary>
    /// Starts unsignaled and is set by Stop; together with the global shutdown event it ends both
    /// accept loops and cuts short the retry wait.
    /// </summary>
    protected ManualResetEvent m_terminateEvent = new ManualResetEvent( false );
    /// <summary>
    /// Volatile because the accept thread replaces it in BeginListening while Stop and IsListening
    /// read it from other threads.
    /// </summary>
    protected volatile Socket m_listenSocket = null;
    protected Thread m_thread;
    /// <summary>
    /// When true, peers that IsLocal rejects are closed after they have been accepted.
    /// </summary>
    protected bool m_localOnly;

    public SocketConnectionAcceptor( EndPoint bindAddress, ProtocolType type, SocketConnectionAcceptedDelegate notify, bool localOnly, string logCategory )
    {
      LogCategory = logCategory;

      m_bindAddress = bindAddress;
      m_protocolType = type;
      m_notify = notify;
      m_localOnly = localOnly;

      // Created here but not started; background, so it does not keep the process alive on its
      // own.
      m_thread = new Thread( AcceptConnectionThread )
      {
        Name = ( ( logCategory != null ) ? logCategory + @"Acceptor" : @"AcceptConnection" ),
        IsBackground = true
      };
    }

    public SocketConnectionAcceptor( EndPoint bindAddress, ProtocolType type, SocketConnectionAcceptedDelegate notify, bool localOnly ) :
      this( bindAddress, type, notify, localOnly, null )
    {
    } // ctor

    public void Start()
    {
      // Start may run only once, since a Thread cannot be started again; the reset makes the
      // thread's first poll of the event find it clear.
      m_terminateEvent.Reset();
      m_thread.Start();
    } // Start

    public void Stop()
    {
      try
      {
        // Setting the event before StopListening matters: the Accept broken by the shutdown then
        // leads to a loop check that sees termination instead of a new bind.
        SafeOps.Set( m_terminateEvent );
        if ( ( m_listenSocket != null ) || ( m_thread != null ) )
        {
          StopListening();
          // Waits up to 30000 ms; the timeout exception is caught below and logged, so Stop itself
          // does not throw for it.
          if ( !SafeOps.Shutdown( ref m_thread, 30000 ) )
          {
            throw new Exception( "Timed out waiting for thread to stop" );
          }
          SellarixLog.ReportInformationalWithSource( LogCategory, "Socket acceptor shutted down for: " + m_bindAddress + SellarixPerformance.ShutdownSuffix );
        }
      }
      catch ( ThreadAbortException )
      {
        throw;
      }
      catch ( Exception e )
      {
        SellarixLog.ReportExceptionWithSource( LogCategory, e, @"Socket connector stop failed" + SellarixPerformance.ShutdownSuffix );
      }
    } // Stop

    internal bool IsListening
      { get { return ( m_listenSocket != null ); } }

    protected virtual void BeginListening()
    {
      // The address family comes from the bind endpoint, so the same code serves IPv4 and IPv6
      // addresses.
      m_listenSocket = new Socket( m_bindAddress.AddressFamily, SocketType.Stream, m_protocolType );
      m_listenSocket.DisableInheritance( LogCategory );
      m_listenSocket.Bind( m_bindAddress );
      m_listenSocket.Listen( 500 ); // Max number of queued up connections waiting to be accepted.
      // Accept then blocks this thread; only StopListening or a socket error releases it.
      m_listenSocket.Blocking = true;
      // Counts every session that got through Listen, so retries after failures raise it again.
      Interlocked.Increment( ref _listenStarts );
      SellarixLog.ReportInformationalWithSource( LogCategory, "Socket acceptor start listening at: " + m_bindAddress + ( LogHelper.SocketWatchThread > 2 ? ", socket id=" + m_listenSocket.GetHashCode() : "" ) );
    } // BeginListening

    protected virtual void StopListening()
    {
      SafeOps.Shutdown( ref m_listenSocket, SocketShutdown.Both );
    } // StopListening

    protected void AcceptConnectionThread()
    {
      // Wait handles for threads lifecycle management.
      var waitHandles = new WaitHandle[]
      {
        SellarixPerformance.ShutdownEvent,
        m_terminateEvent
      };

      try
      {
        // Each pass is one listen session; a zero timeout only polls both handles, so the loop is
        // entered only while neither is signaled.
        while ( !_disposed && !SellarixPerformance.WaitOne( waitHandles, 0 ) ) // We should loop only if we need to start listening
        {
          int sleepTimeout = 5000;
          try
          {
            BeginListening();
            while ( !_disposed && !SellarixPerformance.IsShuttingDown && !SellarixPerformance.WaitOne( waitHandles, 0 ) )
            {
              // When StopListening shuts the socket, this call throws a SocketException, which
              // leaves the inner loop through the catch below.
              Socket conn = m_listenSocket.Accept();
              // rechecking listen socket inheritance suppression, since WCF manages to reset it at 4.5-SP-2
              // overhead is minimal
              m_listenSocket.DisableInheritance( LogCategory );

              // The check runs after the connection has been accepted. A rejected client is
              // logged, counted and closed, and it is not passed to m_notify.
              if ( m_localOnly && !IsLocal( conn.RemoteEndPoint ) )
              {
                SellarixLog.ReportWarningWithSource( LogCategory, "Rejected connection from " + conn.RemoteEndPoint + " to: remote connections are not allowed for " + m_bindAddress + m_listenSocket + ( LogHelper.SocketWatchThread > 2 ? ( ";" + " socket id=" + conn.GetHashCode() ) : "" ) );
                Interlocked.Increment( ref _connectionsRejected );
                conn.Close();
              }
              else
              {
                if ( LogHelper.SocketWatchThread > 2 && SellarixLog.IsProfile )
                {
                  SellarixLog.ReportProfileWithSource( LogCategory, "Accepted connection: from=" + conn.RemoteEndPoint + ", " +
                                                                "to=" + m_bindAddress + ", socket id=" + conn.GetHashCode() );
                }
                Interlocked.Increment( ref _connectionsAccepted );
                // The callback runs on this accept thread, so a slow handler delays the next
                // Accept; the connection is not closed here.
                m_notify( conn );
              }
            }
          }
          catch ( ThreadAbortException )
          {
            throw;
          }
          catch ( SocketException e )
          {
            //Use less error-to-warning re-categorization messages flood on shutdown (HDD should be active as less as possible here).
            SellarixLoggingLevel level;
            // Set only for address-in-use, which selects the longer error message and the
            // half-hour wait.
            bool addLastPort = false;

            sleepTimeout = 5000;
            switch ( e.ErrorCode )
            {
              case 10004: // Interrupted function call - listen socket termination was called while blocking on accept (norm for shutdown)
                level = SellarixLoggingLevel.Debug;
                break;

              case 10048: // -> WSANET_EADDRINUSE: Address already in use
                level = SellarixLoggingLevel.Error;
                addLastPort = true;
                sleepTimeout = 30 * 60 * 1000; // try again after half an hour. Sleep more to minimize logs flood.
                break;

              default:
                level = SellarixLoggingLevel.Info;
                break;
            }

            // Logging is skipped while the process shuts down, since socket errors are expected
            // then.
            if ( !SellarixPerformance.IsShuttingDown )
            {
              if ( !addLastPort )
              {
                SellarixLog.Report( level, LogCategory, SellarixLog.ExceptionMessage( "Socket error during accept loop for: " + m_bindAddress + ", error=" + e.ErrorCode + SellarixPerformance.ShutdownSuffix, e ) );
              }
              else
              {
                SellarixLog.ReportExceptionWithSource( LogCategory, e, "Task Server is unable to listen for client connections on port " + m_bindAddress +
                                                                   " as it is already in use. Situation may lead to problems with tasks functionality. As a workaround you may try to change default task server port value to different one using Task Server Settings policy " +
                                                                   "(look in: Alvovio Management Console - Settings - Notification Server - Site Server Settings - Task Service - Settings - Task Service Settings).  Task Server will automatically re-try to listen every 30 minutes or" +
                                                                   " after the \"Brareza Object Host Service\" service restart" + SellarixPerformance.ShutdownSuffix );
              }
            }
          } // catch SocketException
          catch ( Exception e )
          {
            sleepTimeout = 5000;
            if ( !SellarixPerformance.IsShuttingDown )
            {
              SellarixLog.ReportExceptionWithSource( LogCategory, e, "Socket accept loop failed for: " + m_bindAddress + SellarixPerformance.ShutdownSuffix );
            }
          }

          // Every session ends here however the inner loop exited, so the next BeginListening
          // starts with a new socket.
          StopListening();
          // Either handle ends the wait early, so Stop during a 1,800,000 ms address-in-use wait
          // still returns promptly; the outer condition then ends the loop.
          if ( !_disposed )
            SellarixPerformance.WaitOne( waitHandles, sleepTimeout >= 5000 ? sleepTimeout : 5000 );
        }
      }
      catch ( ThreadAbortException )
      {
        // Cancels the abort so the finally block still logs and the thread ends normally.
        Thread.ResetAbort();
      }
      catch ( Exception e )
      {
        if ( !SellarixPerformance.IsShuttingDown )
        {
          SellarixLog.ReportExceptionWithSource( LogCategory, e, "Socket accept thread failed for: " + m_bindAddress + SellarixPerformance.ShutdownSuffix );
        }
      }
      finally
      {
        SellarixLog.ReportInformationalWithSource( LogCategory, "Socket accept thread finished for: " + m_bindAddress + SellarixPerformance.ShutdownSuffix );
      }
    } // AcceptConnectionThread

    internal static bool IsLocal( EndPoint ep )
    {
      var ipEndPoint = ep as IPEndPoint;
      if ( ipEndPoint == null )
      {
        //not IP endpoint.
        return ep.ToString().StartsWith( "127.0.0.1" );
      }

      IPAddress address = ipEndPoint.Address;

      if ( address.Equals( SimpleLocalAddress ) )
        return true;
      foreach ( IPAddress localIP in Dns.GetHostEntry( Dns.GetHostName() ).AddressList )
      {
        if ( localIP.Equals( address ) )
          return true;
      }

      return false;
    }

    #region IDisposable

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    protected virtual void Dispose( bool disposing )
    {
      // The finalizer path and any repeated Dispose return here without touching other objects.
      if ( !disposing || _disposed )
        return;

      // Set before Stop so the accept loop conditions see it and the thread does not rebind.
      _disposed = true;

      try
      {
        Stop();
      }
      catch ( ThreadAbortException )
      {
        throw;
      }
      catch ( Exception e )
      {
        if ( SellarixLog.IsTrace )
        {
          SellarixLog.ReportTraceWithSource( LogCategory, SellarixLog.ExceptionMessage( "Socket connector dispose failed.", e ) );
        }
      }
      finally
      {
        // Runs even when Stop failed, so the event handle is always released.
        SafeOps.Close( ref m_terminateEvent );
      }
    }

    /// <summary>
    /// Passes false, which the guard in Dispose(bool) turns into no work.
    /// </summary>
    ~SocketConnectionAcceptor()
    {
      Dispose( false );
    }

    #endregion
  } // SocketConnectionAcceptor

}
