/*
 * Wraps one CommunicationsPort behind a single lock, so connecting, disconnecting, channel-mode
 * changes, transfers and command/response exchanges are serialized. Connect builds the port from
 * settings, routes its events into the shared CommEvents and retries opening the mpe capability;
 * any failure tears everything down through Disconnect. Capabilities are shared through
 * CapabilityLock objects: OpenCapability opens a capability if needed and registers a lock, and
 * disposing a lock closes only what no other lock still holds. Raw traffic events are logged to
 * diagnostics as Tx/Rx text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using FtpLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.CancelableOperation;
using Jalvador.SharedLibrary.Properties;
using Logger = Jalvador.SharedLibrary.Logger;

namespace Jalvador.MotionPerfect
{
  public class Connection
  {
    /// <summary>
    /// Null until Connect creates a port and again after Disconnect.
    /// </summary>
    protected CommunicationsPort _comm;
    public CommandQueue CommandQueue {
      get
      {
        // The field is copied to a local, so a concurrent Disconnect nulling it between the check
        // and the use cannot cause a null dereference.
        CommunicationsPort comm = this._comm;
        return comm == null ? (CommandQueue) null : comm.CommandQueue;
      }
    }

    /// <summary>
    /// Reads false and ignores writes while no port exists; otherwise forwards to the port's cancel
    /// flag.
    /// </summary>
    public bool Cancel {
      get
      {
        CommunicationsPort comm = this._comm;
        return comm != null && comm.cancel;
      }
      set
      {
        CommunicationsPort comm = this._comm;
        if (comm == null)
          return;
        comm.cancel = value;
      }
    }

    public CommEvents Events { get; private set; }

    /// <summary>
    /// Guards _comm and _capLocks; Monitor locks are reentrant, so Connect can call OpenCapability
    /// and Disconnect while already holding it.
    /// </summary>
    protected readonly object _commLock = new object();
    /// <summary>
    /// Every outstanding CapabilityLock; CloseCapability derives from this list which port
    /// capabilities may be closed.
    /// </summary>
    private List<Connection.CapabilityLock> _capLocks = new List<Connection.CapabilityLock>();

    public Connection()
    {
      // Default transfer mode used by the CRC, compare and program transfer calls below.
      this.ProgramTransferMode = ProgramProtocol.ProgramTransferType_t.fast;
      this.Events = new CommEvents();
      // Raw channel traffic raised on these events is forwarded to the diagnostics log by
      // OnRawData.
      this.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.monitorChannelRaw, new EventHandler<JalvadorEventArgs>(this.OnRawData));
    }

    public void Connect(
      Dictionary<string, string> connectionSettings,
      ICommunicationsContext context)
    {
      ConnectionSettings settings = ConnectionSettings.CreateFrom(connectionSettings);
      this.Connect(settings, context);
    }

    public void Connect(ConnectionSettings settings, ICommunicationsContext context)
    {
      lock(this._commLock)
      {
        // A second Connect while any capability is open is rejected rather than replacing the
        // port.
        if (this.IsConnected)
          throw new ApplicationException(StringTable.ErrConectionExists);
        try
        {
          this._comm = new CommunicationsPort();
          if (this._comm == null)
            throw new ApplicationException(StringTable.ErrCreateCommInterface);
          if (settings == null)
            throw new ApplicationException(StringTable.ErrUnsupportedConnectionType);
          settings.PrepareCommsPort();
          settings.CreateCommsPort(this._comm, context);
          // The port raises its events on this connection's single CommEvents instance, which was
          // created in the constructor and is reused for every port.
          this._comm.port.Events = this.Events;
          // With zero attempts the loop body never runs and no error is raised.
          uint maxConnectionAttempts = settings.MaxConnectionAttempts;
          for (uint index = 0; index < maxConnectionAttempts; ++index)
          {
            // Cancellation is checked before every attempt and surfaces as
            // OperationCanceledException.
            if (context.Cancel)
              throw new OperationCanceledException();
            if (maxConnectionAttempts > 1U)
              CancelableOperation.Progress.LogMessage(string.Format(StringTable.StrFormatConnAttempt_X, index + 1U));
            // The lock returned on success is neither stored nor disposed, so it stays in
            // _capLocks and keeps mpe open until Disconnect clears the list.
            if (this.OpenCapability(CommunicationsCapability_t.mpe, context) != null)
              break;
            if (index == maxConnectionAttempts - 1U)
              throw new ApplicationException(StringTable.ErrEstablishConnection);
          }
        }
        catch (Exception ex)
        {
          // Cancellation, settings errors and failed attempts all drop the partially set up port
          // before the exception is rethrown unchanged.
          this.Disconnect();
          throw;
        }
      }
    }

    /// <summary>
    /// Returns null when there is no port or the port refuses to open the capability; a capability
    /// whose bits are all already open is not reopened. The caller owns the returned object and
    /// disposes it to release its share.
    /// </summary>
    public IDisposable OpenCapability(
      CommunicationsCapability_t capability,
      ICommunicationsContext context)
    {
      lock(this._commLock)
      {
        if (this._comm == null)
          return (IDisposable) null;
        if (!this._comm.AreAllOpen(capability) && !this._comm.Open(capability, context))
          return (IDisposable) null;
        return (IDisposable) new Connection.CapabilityLock(this, capability);
      }
    }

    /// <summary>
    /// Closes only capabilities held by the released lock and by no other. Example: lock A holds
    /// mpe and lock B holds mpe plus another flag; releasing A gives held = mpe|other and kept =
    /// mpe|other, so nothing closes; releasing B afterwards closes both. An unknown or already
    /// removed lock is ignored.
    /// </summary>
    private void CloseCapability(Connection.CapabilityLock capabilityLock)
    {
      lock(this._commLock)
      {
        if (this._comm == null || !this._capLocks.Contains(capabilityLock))
          return;
        CommunicationsCapability_t heldCapabilities = CommunicationsCapability_t.none;
        CommunicationsCapability_t keptCapabilities = CommunicationsCapability_t.none;
        foreach (Connection.CapabilityLock capLock in this._capLocks)
        {
          heldCapabilities |= capLock.Capability;
          if (capLock != capabilityLock)
            keptCapabilities |= capLock.Capability;
        }
        this._capLocks.Remove(capabilityLock);
        this._comm.Close(heldCapabilities & ~keptCapabilities);
      }
    }

    public void Disconnect()
    {
      lock (this._commLock)
      {
        try
        {
          // The port is closed only when something is open, but the finally block nulls _comm in
          // every case, so a port that never opened is dropped too.
          if (this.IsConnected)
          {
            // Forgotten locks find themselves missing from _capLocks when disposed later and do
            // nothing.
            this._capLocks.Clear();
            this._comm.Close(CommunicationsCapability_t.all);
            this._comm.cancel = true;
          }
        }
        catch (Exception ex)
        {
        }
        finally
        {
          this._comm = (CommunicationsPort) null;
        }
      }
      // Runs after the lock is released, forcing a full collection and waiting for pending
      // finalizers before returning.
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    public bool IsConnected
    {
      get
      {
        CommunicationsPort comm = this._comm;
        // Connected means at least one capability is open, not merely that a port exists.
        return comm != null && comm.IsAnyOpen(CommunicationsCapability_t.all);
      }
    }

    public bool IsInChannelMode
    {
      get
      {
        CommunicationsPort comm = this._comm;
        return comm != null && comm.GetChannelMode() != ChannelMode_t.off;
      }
    }

    public bool CanReconnect
    {
      get
      {
        CommunicationsPort comm = this._comm;
        return comm != null && comm.canReconnect;
      }
      set
      {
        CommunicationsPort comm = this._comm;
        if (comm == null)
          return;
        comm.canReconnect = value;
      }
    }

    /// <summary>
    /// Drains the default channel for up to 1000 ms, polling every 250 ms, and returns true when
    /// that window expired while data kept arriving. A failed or empty read ends the loop early and
    /// normally yields false. Text containing "Compiling" or "Linking" marks a boot sequence: it is
    /// reported once, and within the first 10 s each such chunk resets the timeout to 500 ms, so a
    /// boot can stretch the wait to roughly 10.5 s.
    /// </summary>
    public bool CheckIfControllerIsFlooding()
    {
      lock(this._commLock)
      {
        bool bootDetected = false;
        string received;
        TimeoutCommunicationsContext context = new TimeoutCommunicationsContext(1000);
        context.PollTimeoutMilliSeconds = 250;
        int tickCount = Environment.TickCount;
        while (!context.IsExpired && this._comm.Read(Channel_t.channelDefault, out received, context) && received.Length > 0)
        {
          if (received.IndexOf("Compiling", StringComparison.OrdinalIgnoreCase) >= 0 || received.IndexOf("Linking", StringComparison.OrdinalIgnoreCase) >= 0)
          {
            if (!bootDetected)
            {
              bootDetected = true;
              Logger.LogMessage(LogMessageType.Message, StringTable.StrBootSequenceDetected_WaitingToComplete___);
              Progress.LogMessage(StringTable.StrBootSequenceDetected_WaitingToComplete___);
            }
            if (Environment.TickCount - tickCount < 10000)
              context.InitTimeout(500);
          }
        }
        // A critical error is logged only when boot text was seen and the window still expired.
        if (context.IsExpired & bootDetected)
        {
          Logger.LogMessage(LogMessageType.CriticalError, StringTable.StrBootSequenceIsTakingTooMuchTime_GivingUp___);
          Progress.LogMessage(StringTable.StrBootSequenceIsTakingTooMuchTime_GivingUp___);
        }
        return context.IsExpired;
      }
    }

    /// <summary>
    /// Sends once and waits up to 35000 ms for any of the terminators.
    /// </summary>
    public int WriteDataAndWaitForTerminator(
      string command,
      TimeoutCommunicationsContext context,
      params string[] responses)
    {
      return this.WriteDataAndWaitForTerminator(command, context, 1, 35000, responses);
    }

    /// <summary>
    /// Returns the index in responses of the first terminator found in the text received since the
    /// last send. Each attempt resends command and waits up to timeoutPerRetry ms; a failed read
    /// throws at once, and when every attempt passes without a match it throws the same timeout
    /// error.
    /// </summary>
    public int WriteDataAndWaitForTerminator(
      string command,
      TimeoutCommunicationsContext context,
      int retryCount,
      int timeoutPerRetry,
      params string[] responses)
    {
      lock(this._commLock)
      {
        if (!this.IsConnected)
          throw new ApplicationException(StringTable.ErrNoConnection);
        // Each read gets a fresh 500 ms timeout, so the overall wait is bounded by the per-attempt
        // deadline rather than by the context.
        context.InitTimeout(500);
        for (int attempt = 1; attempt <= retryCount; ++attempt)
        {
          if (!this._comm.Write(Channel_t.channelDefault, command, context))
            throw new ApplicationException(StringTable.ErrSendCmdString + command);
          int deadline = Environment.TickCount + timeoutPerRetry;
          // Received text accumulates per attempt; a resend starts with an empty buffer.
          StringBuilder stringBuilder = new StringBuilder(1024);
          char[] data = new char[256];
          while (!context.Cancel && Environment.TickCount < deadline)
          {
            context.InitTimeout(500);
            int length;
            if (!this._comm.Read(Channel_t.channelDefault, ref data, out length, context))
              throw new ApplicationException(Localizable.ErrReceiveCmdResponseTimeout);
            if (length == 0)
            {
              // Nothing arrived yet; a short sleep avoids busy looping until the deadline.
              Thread.Sleep(10);
            }
            else
            {
              stringBuilder.Append(data, 0, length);
              // Terminators are tried in array order and the whole buffer is rescanned after every
              // chunk. Example: responses {"OK","ERR"}, buffer "xxOK": lastStart = 2, positions 0
              // and 1 mismatch on 'O', position 2 matches 'O' then 'K', returning 0.
              foreach (string str in responses)
              {
                int responseLength = str.Length;
                int lastStart = stringBuilder.Length - responseLength;
                int start = 0;
                int matched = 0;
                while (start <= lastStart)
                {
                  if (str[matched] == stringBuilder[start + matched])
                  {
                    if (++matched == responseLength)
                      return Array.IndexOf<string>(responses, str);
                  }
                  else
                  {
                    // On a mismatch the candidate start moves one character right and matching
                    // restarts from the terminator's first character.
                    ++start;
                    matched = 0;
                  }
                }
              }
            }
          }
        }
        // Reached when no attempt saw a terminator before its deadline, including when a cancelled
        // context ended the waits.
        throw new ApplicationException(Localizable.ErrReceiveCmdResponseTimeout);
      }
    }

    public ProgramProtocol.ProgramTransferType_t ProgramTransferMode { get; set; }

    /// <summary>
    /// Returns false when not connected. With internalOnly, only the port's internal mode is set,
    /// the context is not used and the result is always true; otherwise the port's SetChannelMode
    /// result is returned.
    /// </summary>
    public bool EnableChannelMode(
      bool enable,
      bool sync,
      bool force,
      bool internalOnly,
      ICommunicationsContext context)
    {
      lock(this._commLock)
      {
        if (!this.IsConnected)
          return false;
        ChannelMode_t mode = enable ? ChannelMode_t.on : ChannelMode_t.off;
        if (internalOnly)
        {
          this._comm.SetInternalChannelMode(mode, sync);
          return true;
        }
        return this._comm.SetChannelMode(mode, sync, force, context);
      }
    }

    /// <summary>
    /// Only the port reference is taken under the lock; the dispatch runs unlocked, so other locked
    /// operations can proceed meanwhile, and it keeps using that port even if Disconnect drops it.
    /// </summary>
    public bool MpeDispatchControllerToPC(ICommunicationsContext context)
    {
      CommunicationsPort port;
      lock (this._commLock)
      {
        if (this._comm == null)
          return false;
        port = this._comm;
      }
      return port.MpeDispatchControllerToPc(context);
    }

    /// <summary>
    /// Reports failure through error instead of an exception; error is empty on success.
    /// </summary>
    public bool WriteDirect(
      Channel_t channel,
      char[] data,
      int length,
      out string error,
      ICommunicationsContext context)
    {
      lock(this._commLock)
      {
        if (!this.IsConnected)
        {
          error = StringTable.ErrNoConnection;
          return false;
        }
        if (!this._comm.Write(channel, data, length, context))
        {
          error = StringTable.ErrWriteDataToComm;
          return false;
        }
        error = string.Empty;
        return true;
      }
    }

    public bool GetProgramCRC(
      string programName,
      out ushort crc,
      ICommunicationsContext context)
    {
      lock(this._commLock)
      {
        // The out value must be assigned before the short-circuit, so callers see 0 when not
        // connected.
        crc = (ushort) 0;
        return this.IsConnected && this._comm.GetProgramCRC(programName, this.ProgramTransferMode, out crc, context);
      }
    }

    /// <summary>
    /// This and the transfer methods below call the port under the lock and return false without
    /// calling it when nothing is open.
    /// </summary>
    public bool ProgramComparePcAndController(
      IEnumerable<ProgramProtocol.ProgramEntry> programList,
      ICommunicationsContext context)
    {
      lock(this._commLock)
        return this.IsConnected && this._comm.ProgramComparePcAndController(programList, this.ProgramTransferMode, context);
    }

    internal bool TransferProgramToController(
      IEnumerable<ProgramProtocol.ProgramEntry> programList,
      PROJECT_ENCRYPTION.KeyType_t keyType,
      string key,
      ICommunicationsContext context)
    {
      lock(this._commLock)
        return this.IsConnected && this._comm.ProgramFromPcToController(programList, keyType, key, false, this.ProgramTransferMode, context);
    }

    internal bool TransferProgramFromController(IEnumerable<ProgramProtocol.ProgramEntry> programList, ICommunicationsContext context)
    {
      lock(this._commLock)
        return this.IsConnected && this._comm.ProgramFromControllerToPc(programList, this.ProgramTransferMode, context);
    }

    internal bool TransferSystemSoftwareFromPcToController(
      string filename,
      ICommunicationsContext context)
    {
      lock(this._commLock)
        return this.IsConnected && this._comm.SystemSoftwareFromPcToController(filename, context);
    }

    /// <summary>
    /// Runs without _commLock and uploads over a separate FTP connection, using the port only to
    /// raise progress and message events. Any failure is reported as a message, logged and turned
    /// into false; the progress display is destroyed on both paths.
    /// </summary>
    internal bool FtpTransferFromPcToController(
      string host,
      string fileName,
      string directory,
      string destination,
      string user,
      string password,
      ICommunicationsContext context)
    {
      using (FtpConnection ftpConnection = new FtpConnection(host, user, password))
      {
        try
        {
          this._comm.port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressCreate));
          this._comm.port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, StringTable.StrInitiateFTPTransfer_));
          ftpConnection.Open();
          ftpConnection.Login();
          this._comm.port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, StringTable.StrBeginFTPTransfer_));
          // An empty or null directory keeps the server's default working directory.
          if (!string.IsNullOrEmpty(directory))
            ftpConnection.SetCurrentDirectory(directory);
          ftpConnection.PutFile(fileName, destination);
          this._comm.port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, StringTable.StrCompletedFTPTransfer_));
        }
        catch (Exception ex)
        {
          this._comm.port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, ex.Message));
          Logger.LogMessage(LogMessageType.CriticalError, ex.Message, ex);
          return false;
        }
        finally
        {
          this._comm.port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressDestroy));
        }
      }
      return true;
    }

    public bool TextFileLoader(
      System.IO.Stream pc_stream,
      TextFileLoaderProtocol.transfer_mc_area mc_area,
      string mc_file,
      TextFileLoaderProtocol.transfer_protocol protocol,
      bool compression,
      int compression_level,
      bool decompression,
      bool timeout,
      int timeout_seconds,
      TextFileLoaderProtocol.transfer_direction direction,
      bool send_char_back_on_receive,
      ICommunicationsContext context,
      ManualResetEvent done)
    {
      // Unlike the transfer calls above, this requires only that a port exists, not that a
      // capability is open.
      lock(this._commLock)
        return this._comm != null && this._comm.TextFileLoader(pc_stream, mc_area, mc_file, protocol, compression, compression_level, decompression, timeout, timeout_seconds, direction, send_char_back_on_receive, context, done);
    }

    public void AbortTextFileLoader()
    {
      lock (this._commLock)
        this._comm.AbortTextFileLoader();
    }

    /// <summary>
    /// Any state without a UI name maps to null.
    /// </summary>
    public static string GetStateUIName(ConnectionState state)
    {
      switch (state)
      {
        case ConnectionState.ConnDirect:
          return StringTable.ttDirectMode;
        case ConnectionState.ConnTool:
          return StringTable.ttToolMode;
        case ConnectionState.ConnSync:
          return StringTable.ttSyncMode;
        case ConnectionState.Disconnected:
          return StringTable.ttDisconnected;
        default:
          return null;
      }
    }

    /// <summary>
    /// The message is built by a delegate, so formatting is deferred to the diagnostics logger;
    /// PcToController traffic is labelled Tx and everything else Rx.
    /// </summary>
    private void OnRawData(object sender, JalvadorEventArgs e)
    {
      DiagnosticEventsLogger.Instance.AsyncAddEvent(NativeDiagnosticsEvents.IDDiagCommsTransmitReceive, (Func<string>) (() => string.Format("{0}: {1}", e.eventDirection == CommunicationsLibrary.ChannelDirection_t.PcToController ? (object) "Tx" : (object) "Rx", (object) ASCIIControlCharsConverter.Convert(e.eventRawBuffer, e.eventRawBufferOffset, e.eventRawBufferCount))));
    }

    /// <summary>
    /// One share of a capability; it registers itself in the owner's _capLocks on construction, and
    /// disposing it releases that share once.
    /// </summary>
    private class CapabilityLock : IDisposable
    {
      private Connection _conn;
      public readonly CommunicationsCapability_t Capability;

      /// <summary>
      /// Created only inside OpenCapability, whose held _commLock covers the Add below.
      /// </summary>
      public CapabilityLock(Connection conn, CommunicationsCapability_t capability)
      {
        this._conn = conn;
        this.Capability = capability;
        this._conn._capLocks.Add(this);
      }

      public void Dispose()
      {
        if (this._conn == null)
          return;
        this._conn.CloseCapability(this);
        // Clearing the owner makes repeated Dispose calls no-ops.
        this._conn = (Connection) null;
      }
    }
  }
}
