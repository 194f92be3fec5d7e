/*
 * Runs a TCP "tickle" server that Task Servers connect to, and pushes small XML messages to the
 * connected sessions: tickles, endpoint trust changes, per-server configuration policies and the
 * legacy communication mode. The outer host class is both a broadcast subscriber and the logic
 * behind a remoting request service. Start registers two remoting services and runs one worker
 * thread from a singleton, and Stop undoes this under the same lock. The nested TickleRunner
 * worker waits on shutdown, tickle-request, refresh-config, restart-acceptor and wake events, and
 * it owns the socket acceptor and the pending and established session collections. A new socket
 * starts out as a pending session and becomes established, keyed by its endpoint guid, once it
 * sends a Register message. Periodic tickles go out every configured interval but never less than
 * 5 seconds apart, and explicit requests are held back until 5 seconds after the last tickle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.Common.Collections.Generic;
using Brareza.Common.Singletons;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Sockets;
using Brareza.DotNetLib.Xml;
using Brareza.DotNetLib.Threading;
using Brareza.Diagnostics.Utility;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Threading;
using Brareza.TaskManagement.ClientTask.AgentWeb;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Tickle;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.TaskManagement.Common.Constants;
using Brareza.TaskManagement.ClientTask.SiteServer.Policies;
using Brareza.NS;
using Brareza.NS.AgentManagement;
using Brareza.NS.AgentManagement.Messaging;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.GroupCommunications;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Messaging;
using Brareza.NS.Configuration;
using Brareza.NS.Threading;
using Brareza.Resource.StandardResources;
using AgentTrustState = Brareza.NS.AgentManagement.AgentDataProtection.AgentTrustState;
using EndpointTrustState = Brareza.TaskManagement.Common.Constants.EndpointTrustState;
using EventLog = Brareza.NS.Logging.EventLog;
using SafeOps = Brareza.DotNetLib.Threading.SafeOps;
using Guid = System.Guid;

namespace Brareza.TaskManagement.ClientTask.Tickle {
  /// <summary>
  /// Besides running as the host, instances of this class loaded by the two fixed item guids below
  /// act as the sources of agent trust-change messages; the worker hooks their MessageReceived
  /// events in Subscribe.
  /// </summary>
  [Guid("048B8C4E-1FA9-4F76-AFC6-A468AE3325D2")]
  public class ClientTaskTickleHost
      : BroadcastSubscriber, IRemotingRequestServiceLogic {
    /// <summary>
    /// Also used as the remoting service name passed to RemotingRequestService.Create and Remove,
    /// and as the prefix of the worker's log category.
    /// </summary>
    private const string LogCategory = "ClientTaskTickleHost";

    /// <summary>
    /// Item guid of the instance whose MessageReceived event carries AgentKeyRevocationMessage,
    /// handled by AgentTrustStateChangedToRevokedOrLegacy.
    /// </summary>
    private static readonly Guid RevocationMsgSubscriberGuid =
        new Guid("9AD2E114-B57D-4FCA-B49F-F8E67C403F1C");
    /// <summary>
    /// Item guid of the instance whose MessageReceived event carries AgentKeyTrustMessage, handled
    /// by AgentTrustStateChangedToTrusted.
    /// </summary>
    private static readonly Guid TrustMsgSubscriberGuid =
        new Guid("8A799775-D949-4ED0-9A55-3149C7CF8433");

    /// <summary>
    /// Set by Start and cleared by Stop only while it still points at the stopping host; read
    /// through Instance.
    /// </summary>
    private static ClientTaskTickleHost _instance;

    /// <summary>
    /// Worker thread that owns the listener and every session; all sending, throttling and listener
    /// restarts happen on its loop or under its locks.
    /// </summary>
    private class TickleRunner
        : NsThreadRunner {
      private const string LogCategory =
          ClientTaskTickleHost.LogCategory + ".Worker";

      // Wake up event frequency limiter to avoid sending too many tickle
      // messages too quickly in response to certain events:
      // Do not sent tickle messages more often than ever 5 seconds.
      private static readonly TimeSpan MinTickleRequestThreshold = TimeSpan.FromSeconds(5);

      /// <summary>
      /// Kept for its SyncStartStop lock, so listener start, stop and restart cannot overlap with
      /// the host's Start and Stop.
      /// </summary>
      private readonly ClientTaskTickleHost _host;
      /// <summary>
      /// Created signaled, so the first wait after start returns TickleRequest at once and a tickle
      /// goes out right away. Not readonly because Dispose releases it through a ref.
      /// </summary>
      private EventWaitHandle _eventTickleRequest =
          new AutoResetEvent(true);
      /// <summary>
      /// Auto-reset: each RefreshConfig call leads to at most one BroadcastGlobalSettings per
      /// wake-up.
      /// </summary>
      private readonly EventWaitHandle _eventRefreshConfig =
          new AutoResetEvent(false);
      /// <summary>
      /// Manual-reset: it stays signaled until RestartListener resets it after restarting, so port
      /// changes signaled before that reset collapse into one restart.
      /// </summary>
      private readonly EventWaitHandle _eventRestartAcceptor =
          new ManualResetEvent(false);
      /// <summary>
      /// Replaced on every StartConnectionAcceptor call and released by StopListener and Dispose.
      /// </summary>
      private SocketConnectionAcceptor _connectionAcceptor;

      /// <summary>
      /// Loaded item that delivers revocation messages; held so that Unsubscribe can detach the
      /// handler again.
      /// </summary>
      private ClientTaskTickleHost _revocationMsgSubscriber;
      private ClientTaskTickleHost _trustMsgSubscriber;

      /// <summary>
      /// Registered sessions keyed by endpoint guid. The same guid also selects the encryption key
      /// for that session. Callers lock the collection itself around reads and writes.
      /// </summary>
      private readonly MessagingSocketSessionCollection
          _establishedConnections =
              new MessagingSocketSessionCollection();
      /// <summary>
      /// Sessions that have connected but not registered yet, keyed by the session's own
      /// SessionGuid until ProcessSessionRegister moves them.
      /// </summary>
      private readonly MessagingSocketSessionCollection _pendingConnections =
          new MessagingSocketSessionCollection();
      
      /// <summary>
      /// Loaded on every StartListener call; its TickleServiceConfiguration supplies the port and
      /// the tickle interval and raises the settings-changed event.
      /// </summary>
      private readonly TaskManagementConfiguration _taskManagementConfig =
          new TaskManagementConfiguration(true);

      // Tickle request throttling timestamps
      private DateTime _lastTickleRequestTimeUtc = DateTime.MinValue;
      /// <summary>
      /// Time at which the next tickle is due. DateTime.MinValue means it is due at once.
      /// </summary>
      private DateTime _nextTickleRequestTimeUtc = DateTime.MinValue;

      // ReSharper disable UnusedMember.Local
      // Identifiers for events returned from the WaitOne call in the Worker()
      // - Insert new ones before EWaitResult.WaitTimeout
      // - Update the array returned in BuildWaiters()
      // - Update the switch statement in Worker()
      private enum EWaitResult
          : int {
            /// <summary>
            /// The values 0 to 4 are the indexes of the handles returned by BuildWaiters, in the
            /// same order, so WaitResult casts straight to this enum.
            /// </summary>
            Shutdown = 0,
            TickleRequest,
            RefreshConfig,
            RestartAcceptor,
            /// <summary>
            /// Besides a signaled WakeEvent, this value is also set by ThrottleNextTickleRequest to
            /// turn a too-early tickle request into a wake-up that does nothing.
            /// </summary>
            WakeUp,
            /// <summary>
            /// Same value as WaitHandle.WaitTimeout, so a wait that times out also casts to a
            /// member of this enum.
            /// </summary>
            WaitTimeout = WaitHandle.WaitTimeout
          }

      // ReSharper restore UnusedMember.Local

      public TickleRunner(ClientTaskTickleHost host) :
          base("ClientTaskTickleHost", host.Guid) {
        _host = host;
        Options |= EThreadRunnerOptions.ThrottlingPauseIfShutdsowning | EThreadRunnerOptions.ExceptionTracking;
        // A very long first wait; StartListener replaces it with the throttled tickle timeout as
        // soon as the listener is up.
        WaitTimeout = int.MaxValue / 2;
      }

      /// <summary>
      /// The worker also reports paused while server, messaging or task-manager activity is paused,
      /// not only when the base thread runner is paused.
      /// </summary>
      public override bool IsPaused { get { return base.IsPaused || IsSmpActivitiesPaused; } }

      /// <summary>
      /// Only the first handle, the shutdown event, counts as terminating; the order here must
      /// match EWaitResult.
      /// </summary>
      protected override WaitHandle[] BuildWaiters(out int terminatingEvents) {
        terminatingEvents = 1;
        return new WaitHandle[] { ProfilingPerformance.ShutdownEvent,
            _eventTickleRequest, _eventRefreshConfig, _eventRestartAcceptor, WakeEvent };
      }

      /// <summary>
      /// Opens the listener on the worker thread before any events are handled.
      /// </summary>
      protected override void HandleStart() {
        base.HandleStart();
        StartListener();
      }

      /// <summary>
      /// The next timeout is computed before dispatching, because GetNextTickleRequestTimeout may
      /// turn a throttled TickleRequest into WakeUp, and then nothing is sent on this pass.
      /// </summary>
      protected override void PerformWork() {
        var evt = (EWaitResult)WaitResult;
        WaitTimeout = GetNextTickleRequestTimeout(ref evt);
        PerformTickleListenerStep(evt);
      }

      private void PerformTickleListenerStep(EWaitResult evt) {
        switch (evt) {
          case EWaitResult.WaitTimeout:
            break;
          case EWaitResult.Shutdown:
            if (EventLog.IsProfile)
              EventLog.ReportProfile(
                  "Tickle Service notification thread " +
                  "received stop event (" + evt + ")", LogCategory);
            break;
          case EWaitResult.TickleRequest:
            // Plain, unencrypted tickle to every established session.
            try { SendTickle(MessageType.Tickle, false); }
            finally {
              // Clears both the extra Set that GetNextTickleRequestTimeout makes when the schedule
              // is due and any request that arrived during the send. The timestamps are updated
              // even if sending throws, so a failure does not cause a burst of retries.
              SafeOps.Reset(_eventTickleRequest);
              _lastTickleRequestTimeUtc = DateTime.UtcNow;
              // Example: with an interval of 30000 ms the next periodic tickle is due 30 s after
              // this one; with 2000 ms the 5 s minimum wins and it is due after 5 s.
              _nextTickleRequestTimeUtc = _lastTickleRequestTimeUtc.AddMilliseconds(
                  Math.Max(MinTickleRequestThreshold.TotalMilliseconds, TickleRequestIntervalMsec));
            }
            break;
          case EWaitResult.RefreshConfig:
            BroadcastGlobalSettings();
            break;
          case EWaitResult.RestartAcceptor:
            RestartListener();
            break;
        }
      }

      /// <summary>
      /// The listener is stopped first, and base exit handling runs even if stopping throws.
      /// </summary>
      protected override void HandleExit() {
        try { StopListener(); } finally { base.HandleExit(); }
      }

      /// <summary>
      /// The interval is read live from configuration on every call, so a changed
      /// TickleIntervalMSec takes effect at the next tickle without a restart; 30000 is used only
      /// when there is no configuration object.
      /// </summary>
      private int TickleRequestIntervalMsec {
        get {
          var config = _taskManagementConfig;
          return config == null ? 30000 :
              config.TickleServiceConfiguration.TickleIntervalMSec;
        }
      }

      /// <summary>
      /// Only checks the pause flags, unlike the host's IsReady, which also needs the worker to be
      /// running. Handlers use it to drop messages while activity is paused.
      /// </summary>
      private static bool IsReady { get { return !IsSmpActivitiesPaused; } }

      /// <summary>
      /// Releases the acceptor, both session collections, the tickle event and the configuration.
      /// </summary>
      protected override void Dispose(bool disposing) {
        SafeOps.SafeDispose(ref _connectionAcceptor);
        SafeOps.Dispose(_pendingConnections);
        SafeOps.Dispose(_establishedConnections);
        SafeOps.SafeDispose(ref _eventTickleRequest);
        SafeOps.Dispose(_taskManagementConfig);
      }

      /// <summary>
      /// Each detach has its own try, so one failure does not leave the other handlers attached.
      /// The null checks make repeated calls harmless, which Subscribe relies on.
      /// </summary>
      private void Unsubscribe() {
        try { _taskManagementConfig.TickleServiceConfiguration.OnLoadSettingsChanged -= OnLoadSettingsChanged; }
        catch (Exception e) { EventLog.ReportException("Failed to unsubscribe for service configuration changes", e); }
        try {
          if (_revocationMsgSubscriber != null) {
            _revocationMsgSubscriber.MessageReceived -= AgentTrustStateChangedToRevokedOrLegacy;
            _revocationMsgSubscriber = null;
          }
        } catch (Exception e) { EventLog.ReportException("Failed to unsubscribe for revocation messages", e); }
        try {
          if (_trustMsgSubscriber != null) {
            _trustMsgSubscriber.MessageReceived -= AgentTrustStateChangedToTrusted;
            _trustMsgSubscriber = null;
          }
        } catch (Exception e) { EventLog.ReportException("Failed to unsubscribe for trust change messages", e); }
        Core.Settings.Watcher("LegacyAgentCommunicationMode").OnChanged -= OnLegacyAgentCommunicationMode;
      }

      /// <summary>
      /// Unsubscribe comes first, so a restart never attaches the same handlers twice.
      /// </summary>
      private void Subscribe() {
        Unsubscribe();
        _taskManagementConfig.TickleServiceConfiguration.OnLoadSettingsChanged += OnLoadSettingsChanged;
        // A missing item is only logged, so the listener still starts without that notification
        // source.
        _revocationMsgSubscriber = Item.GetItem<ClientTaskTickleHost>(RevocationMsgSubscriberGuid, null, ItemLoadFlags.IgnoreAttributes | ItemLoadFlags.IgnoreSecurity);
        if (_revocationMsgSubscriber != null)
          _revocationMsgSubscriber.MessageReceived += AgentTrustStateChangedToRevokedOrLegacy;
        else
          EventLog.ReportError("Unable to load Revocation Message Subscriber item: " + RevocationMsgSubscriberGuid);

        _trustMsgSubscriber = Item.GetItem<ClientTaskTickleHost>(TrustMsgSubscriberGuid, null, ItemLoadFlags.IgnoreAttributes | ItemLoadFlags.IgnoreSecurity);
        if (_trustMsgSubscriber != null)
          _trustMsgSubscriber.MessageReceived += AgentTrustStateChangedToTrusted;
        else
          EventLog.ReportError("Unable to load Trust Message Subscriber item: " + TrustMsgSubscriberGuid);
        Core.Settings.Watcher("LegacyAgentCommunicationMode").OnChanged += OnLegacyAgentCommunicationMode;
        EventLog.ReportInfo("Subscribed to Notification Server events", LogCategory);
      }

      /// <summary>
      /// Used at start: it pretends a tickle request arrived, so the throttle check runs before the
      /// timeout is chosen.
      /// </summary>
      private int GetNextTickleRequestTimeout() {
        var evt = EWaitResult.TickleRequest;
        return GetNextTickleRequestTimeout(ref evt);
      }

      /// <summary>
      /// Returns the wait timeout in milliseconds. When the next tickle is already due, it signals
      /// the tickle event and returns 0, so the next wait returns TickleRequest immediately.
      /// Example: last tickle at T, interval 30 s, timeout fires at T+30 s → delta ≤ 0 → event set,
      /// 0 returned → the tickle is sent on the next pass.
      /// </summary>
      private int GetNextTickleRequestTimeout(ref EWaitResult evt) {
        var now = DateTime.UtcNow;
        if (evt == EWaitResult.TickleRequest) {
          var timeoutRemaining = ThrottleNextTickleRequest(now, ref evt);
          if (timeoutRemaining > 0) return timeoutRemaining;
        }

        // Also reached for a TickleRequest that is not throttled; then evt stays TickleRequest,
        // and this only sets the timeout for the following wait.
        var delta = _nextTickleRequestTimeUtc - now;
        if (delta > TimeSpan.Zero) return (int)delta.TotalMilliseconds;
        SafeOps.Set(_eventTickleRequest);
        // TimeSpan.Zero.Milliseconds is 0.
        return TimeSpan.Zero.Milliseconds;
      }

      /// <summary>
      /// Returns -1 when at least 5 s have passed since the last tickle. Otherwise it moves the due
      /// time to last + 5 s, changes evt to WakeUp and returns the remaining milliseconds. Example:
      /// last at T, request at T+2 s → due at T+5 s, returns 3000. When that wait times out,
      /// GetNextTickleRequestTimeout finds the due time reached and re-signals the request.
      /// </summary>
      private int ThrottleNextTickleRequest(DateTime now, ref EWaitResult evt) {
        // Throttle tickle requests:
        var delta = now - _lastTickleRequestTimeUtc;
        if (delta >= MinTickleRequestThreshold) return -1;
        _nextTickleRequestTimeUtc = _lastTickleRequestTimeUtc + MinTickleRequestThreshold;
        evt = EWaitResult.WakeUp;
        return (int)(_nextTickleRequestTimeUtc - now).TotalMilliseconds;
      }

      /// <summary>
      /// An interval change is only logged, since TickleRequestIntervalMsec reads it live. A port
      /// change signals the restart event, so the restart happens on the worker thread and not on
      /// the thread raising the event. Exceptions are swallowed here.
      /// </summary>
      private void OnLoadSettingsChanged(
          object sender,
          TickleServiceConfiguration.ChangedSettingsType settingsType) {
        try {
          if ((settingsType & TickleServiceConfiguration.ChangedSettingsType.TickleIntervalMSec) ==
              TickleServiceConfiguration.ChangedSettingsType.TickleIntervalMSec)
            SellarixLog.ReportInformationalWithSource(LogCategory,
                "The new minimum time between attempts to tickle Task Severs has been applied: {0} milliseconds",
                _taskManagementConfig.TickleServiceConfiguration.TickleIntervalMSec);

          if ((settingsType & TickleServiceConfiguration.ChangedSettingsType.TickleTcpPort) ==
              TickleServiceConfiguration.ChangedSettingsType.TickleTcpPort) {
            SellarixLog.ReportInformationalWithSource(LogCategory,
                "The Tickle Sever port has changed to {0}, re-starting the Tickle Server...",
                _taskManagementConfig.TickleServiceConfiguration.TickleTcpPort);

            SafeOps.Set(_eventRestartAcceptor);
          }
        }
        catch {}
      }

      /// <summary>
      /// Disposes any previous acceptor before binding a new one to all local addresses on the
      /// configured port. Other failures are rethrown wrapped with the port in the message, while
      /// ThreadAbortException is passed through unchanged.
      /// </summary>
      private void StartConnectionAcceptor() {
        var port = _taskManagementConfig.TickleServiceConfiguration.TickleTcpPort;
        try {
          SafeOps.SafeDispose(ref _connectionAcceptor);
          _connectionAcceptor = new SocketConnectionAcceptor(
            new IPEndPoint(IPAddress.Any, port), ProtocolType.Tcp,
            OnNewConnection, false, LogCategory);
          _connectionAcceptor.Start();
          EventLog.ReportInfo("Tickle Server started the listening for connections from Task Servers on port " + port);
        } catch (ThreadAbortException) { throw; }
        catch (Exception exc) {
          throw new Exception("Tickle Server has failed to start the listening for connections from Task Servers on port " + port, exc);
        }
      }

      /// <summary>
      /// Order matters: the configuration is loaded before Subscribe hooks its events and before
      /// the acceptor reads the port, and the timeout is computed last from the fresh interval.
      /// </summary>
      private void StartListener() {
        lock (_host.SyncStartStop) {
          _taskManagementConfig.Load();
          Subscribe();
          StartConnectionAcceptor();
          WaitTimeout = GetNextTickleRequestTimeout();
          EventLog.ReportInfo(string.Format("Tickle Server is successfully started by configuration: {0},\n timeout={1}, port={2}",
          _taskManagementConfig.ConfigFilePath,
          _taskManagementConfig.TickleServiceConfiguration.TickleIntervalMSec,
          _taskManagementConfig.TickleServiceConfiguration.TickleTcpPort), LogCategory);
        }
      }

      /// <summary>
      /// Each collection is shut down under its own lock, so the two locks are never held together
      /// here.
      /// </summary>
      private void ClearConnections() {
        lock (_establishedConnections) _establishedConnections.Shutdown(true);
        lock (_pendingConnections) _pendingConnections.Shutdown(true);
      }

      /// <summary>
      /// The acceptor goes first so that no new connection arrives while the existing sessions are
      /// being shut down.
      /// </summary>
      private void StopListener() {
        lock (_host.SyncStartStop) {
          SafeOps.SafeDispose(ref _connectionAcceptor);
          ClearConnections();
          Unsubscribe();
          EventLog.ReportInfo(String.Format("Tickle Server is stopped by configuration: {0},\n timeout={1}, port={2}",
              _taskManagementConfig.ConfigFilePath,
              _taskManagementConfig.TickleServiceConfiguration.TickleIntervalMSec,
              _taskManagementConfig.TickleServiceConfiguration.TickleTcpPort), LogCategory);
        }
      }

      /// <summary>
      /// Stop and start failures are each only logged, so a failed stop still lets the start try
      /// again. The restart event is reset in every case.
      /// </summary>
      private void RestartListener() {
        lock (_host.SyncStartStop) {
          try { StopListener(); }
          catch (Exception exc) { EventLog.ReportException("Tickle Server is failed to stop listener.", exc); }
          try { StartListener(); }
          catch (Exception exc) { EventLog.ReportException("Tickle Server is failed to stop listener.", exc); }
          SafeOps.Reset(_eventRestartAcceptor);
        }
      }

      /// <summary>
      /// Callers hold the _establishedConnections lock. The session is disposed, then its entry is
      /// removed; SafeDispose only clears the local copy of the reference.
      /// </summary>
      private void RemoveConnectionFromPool(Guid revokedResource) {
        MessagingSocketSession session;
        if (_establishedConnections.TryGetValue(revokedResource, out session)) {
          if (LogHelper.Tickle > 1 && EventLog.IsProfile)
            EventLog.ReportProfile(
              "Removing tickle connection from pool: " + session, LogCategory);
          SafeOps.SafeDispose(ref session);
          _establishedConnections.Remove(revokedResource);
        }
      }

      /// <summary>
      /// Handles revocation and legacy-registration messages. When the endpoint is itself a Task
      /// Server, its connection is shut down and dropped and nothing is broadcast. Otherwise every
      /// established session gets an encrypted trust or deletion notice.
      /// </summary>
      private void AgentTrustStateChangedToRevokedOrLegacy(
          object sender,
          NSMessageEventArgs args) {
        try {
          if (!IsReady) return;
          var m = (AgentKeyRevocationMessage)args.Message;
          // The cached public key for the endpoint is invalidated first, so later encryption and
          // trust lookups read it again.
          AgentDataProtection.InvalidatePublicKey(m.RevokedResource);

          if (ClientTaskServersHelper.IsTaskServer(m.RevokedResource)) {
            lock (_establishedConnections) {
              ClientTaskServersHelper.ShutdownTaskServer(m.RevokedResource);
              RemoveConnectionFromPool(m.RevokedResource);
            }
            return;
          }

          switch (m.State) {
            case AgentTrustState.LegacyRegistration: {
              var legacyMsg = new EndpointTrustInfoMessage {
                                   IsResource = true,
                                   ResourceGuid = new BrarezaResourceGuid(m.RevokedResource),
                                   TrustState = EndpointTrustState.LegacyRegistration };
              SendTickle(legacyMsg, true);
              break;
            }
            case AgentTrustState.RevokedRegistration: {
              // Passing true skips the cache, so a revoked endpoint is checked against the
              // database and not against a stale cached "managed" entry.
              var isAgent = IsManagedComputerResource(m.RevokedResource, true);
              if (!isAgent) {
                // still potentially a LEGACY AGENT ... clear the cache bit so we don't claim it is anymore
                // though the MANAGED bit should be cleared
                InvalidateCachedIsManagedComputerResourceResult(m.RevokedResource);

                // A computer that is no longer managed is reported as deleted instead of revoked.
                var trustMsg = new EndpointRegistrationDeletedMessage { ResourceGuid = new BrarezaResourceGuid(m.RevokedResource) };
                SendTickle(trustMsg, true);
              }
              else {
                var trustMsg = new EndpointTrustInfoMessage {
                                      IsResource = true,
                                      ResourceGuid = new BrarezaResourceGuid(m.RevokedResource),
                                      TrustState = EndpointTrustState.RevokedRegistration };
                SendTickle(trustMsg, true);
              }
              break;
            }
            default:
              EventLog.ReportWarning("Got message for the endpoint " +
                  m.RevokedResource.ToString("B") +
                  " with unexpected registration status \"" + m +
                  "\".");
              break;
          }
        }
        catch (ThreadAbortException) { throw; }
        catch (Exception exc) {
          EventLog.ReportException("Unable to process message.", exc);
        }
      }

      /// <summary>
      /// Forwards every change of the LegacyAgentCommunicationMode setting to all established
      /// sessions as an encrypted LacmMessage.
      /// </summary>
      private void OnLegacyAgentCommunicationMode(object sender, ConfigurationSettingEventArgs args) {
        using (var cp = CodeProfiler.StartProfiling(LogCategory, "OnLegacyAgentCommunicationMode")) {
          if (cp != null) CodeProfiler.Attach(cp, "ready", IsReady);
          if (!IsReady) return;

          var lacm = BoolOps.Obj2Bool(args.Value);
          SendTickle(new LacmMessage { LegacyAgentCommunicationMode = lacm }, true);
          if (EventLog.IsVerbose)
            EventLog.ReportVerbose("Legacy communication mode changed: " + (lacm ? "ON" : "OFF"), LogCategory);
        }
      }

      /// <summary>
      /// Answers a trust-info request only to the session that asked, encrypted with the key
      /// selected by that session's SessionGuid.
      /// </summary>
      private static void ProcessGetTrustInfo(
          CodeProfiler cp,
          MessagingSocketSession session,
          XmlReader r) {
        var guid = r["guid"];
        if (cp != null) CodeProfiler.Attach(cp, "endpoint", guid);

        Guid endpoint;
        // A missing or malformed guid attribute throws; ProcessSessionMessage catches and logs it.
        if (!Guid.TryParse(guid, out endpoint))
          throw new Exception("Unable to process message from endpoint: [" + guid + "]");

        using (AdminDatabaseContext.GetTopContext()) {
          var result = CreateEndpointTrustInfoMessage(endpoint);
          SendTickleEncrypted(result, session);
        }
      }

      /// <summary>
      /// A newly trusted endpoint causes a fresh trust-info message, including its public key when
      /// it is managed, to be sent encrypted to every established session.
      /// </summary>
      private void AgentTrustStateChangedToTrusted(
          object sender,
          NSMessageEventArgs args) {
        try {
          if (!IsReady) return;
          var m = (AgentKeyTrustMessage)args.Message;
          AgentDataProtection.InvalidatePublicKey(m.TrustedResource);
          var trustMsg = CreateEndpointTrustInfoMessage(m.TrustedResource);
          SendTickle(trustMsg, true);
        } catch (ThreadAbortException) { throw; }
        catch (Exception exc) {
          EventLog.ReportException("Unable to process message.", exc);
        }
      }

      /// <summary>
      /// Sends each connected Task Server the configuration built from the policy aimed at it,
      /// encrypted for that server alone; servers without a policy get nothing.
      /// </summary>
      private void BroadcastGlobalSettings() {
        using (var cp = CodeProfiler.StartProfiling(LogCategory, "SendGlobalSettings")) {
          var messages = CollectEstablishedConnectionConfigurationMessages(cp);
          if (cp != null) CodeProfiler.AttachPositiveCount(cp, "messagesCountToSend", messages);

          if (messages == null || messages.Count <= 0) return;
          if (LogHelper.Tickle > 0 && EventLog.IsProfile)
            EventLog.ReportProfile(
                "(tickle:TaskServerConfiguration) sending encrypted message to: " + messages.Count + " peers.",
                LogCategory);
          foreach (var entry in messages) SendTickleEncrypted(entry.Key, entry.Value);
        }
      }

      /// <summary>
      /// Returns a map from server guid to its configuration message, or null when no server has a
      /// non-null policy.
      /// </summary>
      private Dictionary<Guid, TaskServerConfigurationMessage>
          CollectEstablishedConnectionConfigurationMessages(CodeProfiler cp) {
        // Collect established connections:
        var serverGuids = new Set<Guid>(_establishedConnections.Count);
        // Only the keys are copied under the lock, so the policy lookup runs without holding it. A
        // server that disconnects meanwhile is skipped later by SendTickleEncrypted(Guid, ...).
        lock (_establishedConnections) {
          serverGuids.AddRange(_establishedConnections.Keys);
        }

        if (cp != null) CodeProfiler.AttachPositiveCountOf(cp, "taskServersCount", serverGuids);

        var policies = TaskServiceConfigurationPolicy.
            GetPoliciesTargetedToTaskServers(serverGuids, true, true, false);

        if (cp != null) CodeProfiler.AttachPositiveCountOf(cp, "policiesCount", policies);

        // If no policies at all:
        if (policies == null || policies.Count <= 0) return null;
        var result = new Dictionary<Guid, TaskServerConfigurationMessage>(policies.Count);
        foreach (var entry in policies) {
          var policy = entry.Value;
          // Null policies are skipped, so a server can be missing from the result even though it
          // is connected.
          if (policy == null) continue;
          result.Add(entry.Key, new TaskServerConfigurationMessage {
                        TaskServerConfiguration = policy.Parse() });
        }
        if (result.Count > 0) return result;
        return null;
      }

      /// <summary>
      /// A closing session is removed from the established set only if the entry is still that same
      /// session object. This keeps the close of an old socket from removing a newer session
      /// registered under the same endpoint.
      /// </summary>
      protected void OnSessionClosed(MessagingSocketSession session) {
        try {
          bool pending;
          lock (_pendingConnections)
            pending = _pendingConnections.Remove(session.SessionGuid);
          if (pending) return;
          lock (_establishedConnections) {
            MessagingSocketSession current;
            if (_establishedConnections.TryGetValue(session.SessionGuid, out current) && current == session)
              _establishedConnections.Remove(session.SessionGuid);
          }
        } catch (Exception exc) {
          EventLog.ReportException(
              "Unable to process session close message.",
              exc);
        }
      }

      /// <summary>
      /// Sockets accepted during shutdown are not added to the pending collection. Other sessions
      /// start pending, keyed by their own SessionGuid, with close and message callbacks into this
      /// worker.
      /// </summary>
      protected void OnNewConnection(Socket newSocket) {
        try {
          if (!ProfilingPerformance.IsShuttingDown)
            lock (_pendingConnections)
              _pendingConnections.Add(
                  new MessagingSocketSession(newSocket,
                  OnSessionClosed, OnSessionMessage));
        } catch (Exception exc) {
          EventLog.ReportException(
              "Unable to begin processing new connection.",
              exc);
        }
      }

      /// <summary>
      /// Drains every queued message until GetNextMessage returns null, decoding each as UTF-8. An
      /// exception stops the rest of this batch and is logged.
      /// </summary>
      protected void OnSessionMessage(MessagingSocketSession session) {
        try {
          for (; ; ) {
            var bytes = session.GetNextMessage();
            if (bytes == null) break;
            ProcessSessionMessage(
                session, Encoding.UTF8.GetString(bytes));
          }
        } catch (Exception exc) {
          EventLog.ReportException(
              "Unable to process session message.", exc);
        }
      }

      protected void ProcessSessionMessage(
          MessagingSocketSession session,
          string message) {
        try {
          // DTD processing is prohibited and no resolver is set, so the reader neither expands
          // document type definitions nor fetches external resources.
          var r = new XmlTextReader(new StringReader(message)) {
                      DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
          var t = BaseMessage.GetMessageType(r);

          // Message types other than Register, Check and GetTrustInfo are ignored.
          switch (t) {
            case MessageType.Register: {
              using (var cp = CodeProfiler.StartProfiling(
                      8, LogCategory, "TsRegistration")) {
                ProcessSessionRegister(cp, session, r);
              }
              break;
            }
            case MessageType.Check: {
              // Check messages are profiled only when the ClientTaskServer log level is above 0.
              using (var cp = LogHelper.ClientTaskServer > 0 ?
                  CodeProfiler.StartProfiling(
                      16, LogCategory, "CommunicationCheck") : null) {
                ProcessCheckSession(cp, session, r);
              }
              break;
            }
            case MessageType.GetTrustInfo: {
              using (var cp = CodeProfiler.StartProfiling(
                      LogCategory, "EndpointTrustInfo")) {
                ProcessGetTrustInfo(cp, session, r);
              }
              break;
            }
          }
        } catch (SqlException exc) {
          // A database exception occured during the processing of a tickle message.
          EventLog.ReportException(
              Brareza.NS.Logging.EventLog.SEVERITY_WARNING,
              "Unable to process session message, because of database exception: " + session.SessionGuid + "\n" + message + "\n" +
              "This normally ocurrs during setup and/or configuration.", exc);
        } catch (DatabaseNotReadyException exc) {
          // The database was not ready during the processing of a tickle message.
          EventLog.ReportException(
              Brareza.NS.Logging.EventLog.SEVERITY_WARNING,
              "Unable to process session message, beacause database is not ready: " + session.SessionGuid + "\n" + message + "\n" +
              "This normally ocurrs during setup and/or configuration.", exc);
        } catch (Exception exc) {
          EventLog.ReportException(
              "Unable to process session message: " + session.SessionGuid + "\n" + message,
              exc);
        }
      }

      /// <summary>
      /// Moves a session from pending to established under the endpoint guid from the message,
      /// replacing any other session already registered for that endpoint. It then acknowledges the
      /// registration and sends the current legacy communication mode, both encrypted.
      /// </summary>
      private void ProcessSessionRegister(CodeProfiler cp, MessagingSocketSession session, XmlReader r) {
        var guid = r["guid"];
        if (cp != null) CodeProfiler.Attach(cp, "endpoint", guid);

        Guid endpoint;
        if (!Guid.TryParse(guid, out endpoint))
          throw new Exception("Unable to process message from endpoint: [" + guid + "]");

        lock (_pendingConnections)
          _pendingConnections.Remove(session.SessionGuid);
        lock (_establishedConnections) {
          MessagingSocketSession previous;
          // Example: endpoint E already has an older session S1 and S2 registers → S1 is disposed
          // and removed. If S2 was already the entry, or there is none, the entry is just removed,
          // and it is re-added below.
          if (_establishedConnections.TryGetValue(endpoint, out previous) && previous != session)
            RemoveConnectionFromPool(endpoint);
          else
            _establishedConnections.Remove(endpoint);
        }
        // Sessions from legacy-registered endpoints are kept out of both collections, so they
        // never receive tickles.
        var status = AgentDataProtection.GetAgentTrustState(endpoint);

        EventLog.ReportInfo("Got register request from server " +
            endpoint + " (" + status + "): " + session, LogCategory);

        // UGH ... security... just say we don't support them - e.g. don't add them as an establish connection.
        if (status == AgentTrustState.LegacyRegistration) return;

        // After this the session is keyed by its endpoint, which is also the key used to encrypt
        // everything sent to it.
        session.SessionGuid = endpoint;
        lock (_establishedConnections) _establishedConnections.Add(session);

        try {
          // A NSComException here is logged, but the session stays established.
          SendTickleEncrypted(new SimpleMessage(MessageType.Register), session);
          SendTickleEncrypted(new LacmMessage { LegacyAgentCommunicationMode = Core.LegacyAgentCommunicationMode }, session);
        }
        catch (NSComException ex) // Lets catch a specific error in this case ...
        {
          EventLog.ReportException(@"Task Server trying to register doesn't have valid public key on NS", ex);
        }
      }

      /// <summary>
      /// Only signals the worker; the throttle decides when the tickle is actually sent.
      /// </summary>
      public void RequestTickle() {
        SafeOps.Set(_eventTickleRequest);
      }

      /// <summary>
      /// The broadcast runs on the worker thread when it wakes up.
      /// </summary>
      public void RefreshConfig() {
        SafeOps.Set(_eventRefreshConfig);
      }

      /// <summary>
      /// Wraps the message type in a SimpleMessage; when sessions is null, the message goes to
      /// every established session.
      /// </summary>
      public void SendTickle(MessageType t, bool encrypt, ICollection<Guid> sessions = null) {
        SendTickle(new SimpleMessage(t), encrypt, sessions);
      }

      /// <summary>
      /// Encrypts with the key that AgentDataProtection holds for the given endpoint guid.
      /// </summary>
      private static byte[] EncryptTickle(byte[] msg, Guid key) {
        return AgentDataProtection.EncryptPolicyContent(key, msg, false);
      }

      /// <summary>
      /// Takes no lock. Callers either hold the session directly, as in replies to the session
      /// being processed, or lock the collection themselves.
      /// </summary>
      private static void SendTickleEncrypted(BaseMessage msg, MessagingSocketSession session) {
        if (LogHelper.Tickle > 2 && EventLog.IsProfile)
          EventLog.ReportProfile(
              "(tickle:" + msg.ToString('L') + ") sending encrypted message to: " + session, LogCategory);
        var bytes = Encoding.UTF8.GetBytes(msg.ToString());
        bytes = EncryptTickle(bytes, session.SessionGuid);
        session.SendMessage(bytes);
      }

      /// <summary>
      /// Does nothing when the server is no longer established. A missing-policy-key error drops
      /// the session; any other error is only logged.
      /// </summary>
      private void SendTickleEncrypted(Guid sessionId, BaseMessage msg) {
        lock (_establishedConnections) {
          MessagingSocketSession session;
          if (!_establishedConnections.TryGetValue(sessionId, out session)) return;
          try { SendTickleEncrypted(msg, session); }
          catch (ThreadAbortException) { throw; }
          catch (Exception exc) {
            var comExc = exc as NSComException;
            if (comExc != null && comExc.ErrorCode == Brareza.NS.ErrorCode.NFYSVR_E_AGENT_POLICY_KEY_MISSING)
              RemoveConnectionFromPool(session.SessionGuid);
            else
              EventLog.ReportException(
                  "Failed to send tickle message '" + msg.ToString('L') + "' to: " + sessionId, exc);
          }
        }
      }

      /// <summary>
      /// Returns early when shutting down, paused or when no session is established. The message is
      /// serialized once and, if needed, encrypted per session. Sessions that failed with a missing
      /// policy key are removed after the send loop and not during it, since the loop enumerates
      /// the same collection.
      /// </summary>
      private void SendTickle(BaseMessage msg, bool encrypt, ICollection<Guid> sessions = null) {
        if (SellarixPerformance.IsShuttingDown || !IsReady) return;
        if (_establishedConnections.Count <= 0) return;
        if (LogHelper.Tickle > 1 && EventLog.IsProfile)
          EventLog.ReportProfile(
              "(tickle:" + msg.ToString('L') + ") sending " + (encrypt ? "encrypted" : "raw") +
              " message to: " + (sessions != null ? sessions.Count : _establishedConnections.Count) + " sessions.",
              LogCategory);
        var bytes = Encoding.UTF8.GetBytes(msg.ToString());
        lock (_establishedConnections) {
          var toRemove = SendTickle(msg, encrypt, bytes, sessions);
          if (toRemove == null) return;
          foreach (var sessionId in toRemove) RemoveConnectionFromPool(sessionId);
        }
      }

      /// <summary>
      /// With a session list, only the ids that are still established are sent to and unknown ids
      /// are skipped; otherwise every established session is. Returns the ids to drop, or null if
      /// there are none.
      /// </summary>
      private List<Guid> SendTickle(BaseMessage msg, bool encrypt, byte[] bytes, ICollection<Guid> sessions = null) {
        List<Guid> toRemove = null;
        var log = LogHelper.Tickle > 2 && EventLog.IsProfile;
        if (sessions != null) {
          MessagingSocketSession session;
          foreach (var sessionId in sessions)
            if (_establishedConnections.TryGetValue(sessionId, out session))
              TrySendTickle(sessionId, session, msg, encrypt, bytes, log, ref toRemove);
        } else {
          foreach (var entry in _establishedConnections)
            TrySendTickle(entry.Key, entry.Value, msg, encrypt, bytes, log, ref toRemove);
        }
        return toRemove;
      }

      /// <summary>
      /// Encrypts per session because each endpoint has its own key. The removal list is created
      /// only on the first missing-key failure.
      /// </summary>
      private static void TrySendTickle(Guid sessionId, MessagingSocketSession session, BaseMessage msg,
          bool encrypt, byte[] bytes, bool log, ref List<Guid> toRemove) {
        try {
          if (log)
            EventLog.ReportProfile(
                "(tickle:" + msg.ToString('L') + ") sending " + (encrypt ? "encrypted" : "raw") +
                " message to: " + session, LogCategory);
          session.SendMessage(encrypt ? EncryptTickle(bytes, session.SessionGuid) : bytes);
        } catch (ThreadAbortException) { throw; }
        catch (Exception exc) {
          var comExc = exc as NSComException;
          if (comExc != null && comExc.ErrorCode == Brareza.NS.ErrorCode.NFYSVR_E_AGENT_POLICY_KEY_MISSING) {
            if (toRemove == null) toRemove = new List<Guid>(3);
            toRemove.Add(sessionId);
          } else
            EventLog.ReportException(
                "Failed to send tickle message '" + msg.ToString('L') + "' to: " + session, exc);
        }
      }

    }

    /// <summary>
    /// Maps remoting service names to handlers; Start fills it and Stop and Dispose clear it.
    /// </summary>
    private readonly IDictionary<string, RemotingRequestDelegate>
        _serviceLookupTable =
            new Dictionary<string, RemotingRequestDelegate>(1);

    /// <summary>
    /// Code that only forwards requests uses Peek and does nothing when it returns null.
    /// </summary>
    private readonly Singleton<TickleRunner> _worker;

    public ClientTaskTickleHost() {
      _worker = new Singleton<TickleRunner>(true, () => new TickleRunner(this));
    }


    /// <summary>
    /// Process-wide cache of endpoints known to be managed computers, with room for 50000 entries,
    /// each expiring one hour after it is written.
    /// </summary>
    private static readonly Singleton<NSSharedCache<Guid, bool>>
        TmTickleHostManagedCacheSingleton = new Singleton<NSSharedCache<Guid, bool>>(true, () => {
          // ReSharper disable ConvertToLambdaExpression
          var cache = new NSSharedCache<Guid, bool>(50000, "TmTickleHostManagedCache");
          cache.AbsoluteExpiryInterval = TimeSpan.FromHours(1);
          return cache;
          // ReSharper restore ConvertToLambdaExpression
        });

    private static NSSharedCache<Guid, bool> IsManagedComputerCache {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return TmTickleHostManagedCacheSingleton.Value; }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void InvalidateCachedIsManagedComputerResourceResult(Guid guid) {
      IsManagedComputerCache.Invalidate(guid);
    }

    /// <summary>
    /// Only positive answers are cached; a negative answer queries again every time. Example: the
    /// first call for G queries and stores true; later calls return true from the cache until
    /// expiry, invalidation, or a call with skipCacheCheck true.
    /// </summary>
    private static bool IsManagedComputerResource(Guid guid, bool skipCacheCheck = false) {
      if (!skipCacheCheck && IsManagedComputerCache.ContainsKey(guid)) return true;
      if (!ComputerResource.IsManagedComputerResource(guid)) return false;
      IsManagedComputerCache[guid] = true; // *extra* save a DB lookup the next time ... benefits outweigh the cost.
      return true;
    }

    /// <summary>
    /// The worker singleton's SyncRoot is the one lock for host Start and Stop and for listener
    /// start, stop and restart.
    /// </summary>
    private object SyncStartStop {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return _worker.SyncRoot; }
    }

    /// <summary>
    /// True only when a worker exists, is not disabled and is running.
    /// </summary>
    private bool IsStarted {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get {
        var instance = _worker.Peek();
        return instance != null && !instance.IsDisabled && instance.IsRunning;
      }
    }

    /// <summary>
    /// Used to skip remote refresh requests unless the worker is running and nothing is paused.
    /// </summary>
    internal bool IsReady { [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return IsStarted && !IsSmpActivitiesPaused; } }

    /// <summary>
    /// Any one of the three pause flags pauses tickle activity.
    /// </summary>
    private static bool IsSmpActivitiesPaused { 
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get { return Server.IsPaused || NSMessageQueue.IsNSMessagingPaused || Core.PauseNSTaskManagers; } 
    }

    /// <summary>
    /// Checked before and inside the lock, so concurrent calls start only once. The services are
    /// registered before the remoting service is created, then the worker is run.
    /// </summary>
    public void Start(string configPath) {
      if (IsStarted) return;
      lock (SyncStartStop) {
        if (IsStarted) return;
        Interlocked.Exchange(ref _instance, this);
        AddService("RefreshTaskInstances", OnRemoteCall);
        AddService("RefreshTaskServerConfig",
            ProcessRemoteRefreshTaskServerConfig);

        RemotingRequestService.Create(
            LogCategory, this, false);
        _worker.Value.Run(true);
      }
    }

    /// <summary>
    /// The nested finally blocks make every cleanup step run even if an earlier one throws.
    /// CompareExchange clears _instance only if another host has not replaced it.
    /// </summary>
    public void Stop() {
      if (!IsStarted) return;
      using (var m = EventLog.MeasureOperation(Brareza.NS.Logging.EventLog.SEVERITY_INFORMATION, "Tickle Server is shutting down", LogCategory, "Stop", this)) {
      lock (SyncStartStop) {
        if (!IsStarted) return;
        try {
          try {
            _worker.Value.Stop(1000, true);
          }
          catch (Exception exc) {
            EventLog.ReportException(Brareza.NS.Logging.EventLog.SEVERITY_ERROR, "Can't properly shutdown the Tickle Server" + SellarixPerformance.ShutdownSuffix, exc);
          }
        } finally {
          try {
            try {
              RemoveService("RefreshTaskServerConfig");
              RemoveService("RefreshTaskInstances");
            } catch {}
          } finally {
            try {
              RemotingRequestService.Remove(LogCategory);
            } finally {
              Interlocked.CompareExchange(ref _instance, null, this);
            }
          }
        }
      }
    }
  }

    // ReSharper disable ConvertClosureToMethodGroup
    // ReSharper disable UnusedMember.Global
    internal static ClientTaskTickleHost Instance { get { return _instance; } }
    // ReSharper restore UnusedMember.Global
    // ReSharper restore ConvertClosureToMethodGroup

    public void AddService(string service, RemotingRequestDelegate handler) {
      // Registering the same name again replaces the earlier handler.
      lock (_serviceLookupTable) _serviceLookupTable[service] = handler;
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a name that is not registered.
    /// </summary>
    RemotingRequestDelegate
        IRemotingRequestServiceLogic.GetService(string service) {
      lock (_serviceLookupTable) return _serviceLookupTable[service];
    }

    Type IRemotingRequestServiceLogic.GetServiceType() {
      return typeof (ClientTaskTickleHostRemotingRequestService);
    }

    private void RemoveService(string service) {
      lock (_serviceLookupTable) _serviceLookupTable.Remove(service);
    }

    /// <summary>
    /// Stop runs first; base disposal and clearing the service table happen even if Stop throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        Stop();
      } finally {
        base.Dispose(disposing);

        lock (_serviceLookupTable) {
          _serviceLookupTable.Clear();
        }
      }
    }



    /// <summary>
    /// Kept only for compatibility; always throws.
    /// </summary>
    [Obsolete("Obsoleted in 8.0. Please use the method Start(string configPath).")]
    public void StartWithConfig(
        Brareza.TaskManagement.Common.ClientTask.Configuration.TickleServiceConfiguration config) {
      throw new NotSupportedException("Obsoleted in 8.0. Please use the method Start(string configPath).");
    }

    /// <summary>
    /// Builds the trust message from the stored trust state. The public key is read only for
    /// managed registrations, and any other state throws. IsResource goes through the
    /// managed-computer cache.
    /// </summary>
    private static EndpointTrustInfoMessage CreateEndpointTrustInfoMessage(Guid resGuid) {
      byte[] ecdh256PublicKey = null;
      EndpointTrustState pingResult;

      using (AdminDatabaseContext.GetTopContext()) {
        var status = AgentDataProtection.GetAgentTrustState(resGuid);
        switch (status) {
          case AgentTrustState.RevokedRegistration: {
            pingResult = EndpointTrustState.RevokedRegistration;
            break;
          }
          case AgentTrustState.LegacyRegistration: {
            pingResult = EndpointTrustState.LegacyRegistration;
            break;
          }
          // ReSharper disable ConditionIsAlwaysTrueOrFalse
          case AgentTrustState.ManagedRegistration: {
            ecdh256PublicKey = AgentDataProtection.ReadResourcePublicKeyInSMAFormat(resGuid);
            pingResult = EndpointTrustState.ManagedRegistration;
            break;
          }
          default:
            throw new Exception("Unknown trust state \"" +
                status +
                "\" of the endpoint " + resGuid.ToString("B"));
            // ReSharper restore ConditionIsAlwaysTrueOrFalse
        }
        return new EndpointTrustInfoMessage {
          ResourceGuid = new BrarezaResourceGuid(resGuid),
          IsResource = IsManagedComputerResource(resGuid),
          PublicKey = ecdh256PublicKey, TrustState = pingResult };
      }
    }

  /// <summary>
  /// Forwards to the running worker; does nothing if none exists.
  /// </summary>
  public void RequestTickle() {
    var instance = _worker.Peek();
    if (instance != null) instance.RequestTickle();
  }

  /// <summary>
  /// Check messages are only validated and logged; nothing is sent back.
  /// </summary>
  private static void ProcessCheckSession(CodeProfiler cp, MessagingSocketSession session, XmlReader r) {
    var guid = r["guid"];
    if (cp != null) CodeProfiler.Attach(cp, "endpoint", guid);
    Guid endpoint;
    if (!Guid.TryParse(guid, out endpoint))
      throw new Exception("Unable to process message from endpoint: [" + guid + "]");

    // When a stats element is found, its inner XML is kept for the profile log.
    var statsText = XmlTextReaderHelper.MoveToExpectedNodeNE(r, "stats") ? r.ReadInnerXml() : null;

    if (LogHelper.Statistics > 0 && EventLog.IsProfile)
      EventLog.ReportProfile("Got check from server: " + endpoint + (LogHelper.Statistics > 1 && !string.IsNullOrEmpty(statsText) ? "\n" + statsText : null), LogCategory);
  }

  /// <summary>
  /// Same handling without a profiler.
  /// </summary>
  protected void ProcessCheckSession(
      MessagingSocketSession session,
      XmlTextReader r) {
    ProcessCheckSession(null, session, r);
  }

  /// <summary>
  /// Kept only for compatibility; always throws.
  /// </summary>
  [Obsolete("Obsoleted in 8.0. Will be removed in a future release.")]
  protected void ConfigureRemoteAccess(bool isConfigured) {
    throw new NotSupportedException("Obsoleted in 8.0. Will be removed in a future release.");
  }

  /// <summary>
  /// Always returns an empty output table. The tickle is requested only while the host is ready,
  /// and exceptions are logged, not passed to the remote caller.
  /// </summary>
  protected void OnRemoteCall(
      Hashtable input,
      out Hashtable output) {
    output = new Hashtable();
    try {
      if (IsReady) ProcessRemoteRefreshTaskInstances();
    } catch (Exception exc) {
      EventLog.ReportException("Failed to process remote refresh task instances", exc);
    }
  }

  /// <summary>
  /// Signals a configuration broadcast on the worker, if one exists; any exception is swallowed.
  /// </summary>
  private void ProcessRemoteRefreshTaskServerConfig(
      Hashtable input,
      out Hashtable output) {
    output = new Hashtable();
    try {
      var instance = _worker.Peek();
      if (instance != null) instance.RefreshConfig();
    }
    catch {}
  }

  /// <summary>
  /// Same throttled tickle request as RequestTickle.
  /// </summary>
  protected void ProcessRemoteRefreshTaskInstances() {
    RequestTickle();
  }

  /// <summary>
  /// Forwards to the worker's SendTickle; does nothing when no worker exists.
  /// </summary>
  internal void SendTickle(MessageType t, bool encrypt, ICollection<Guid> sessions = null) {
    var worker = _worker.Peek();
    if (worker != null) worker.SendTickle(t, encrypt, sessions);
  }
}
}
