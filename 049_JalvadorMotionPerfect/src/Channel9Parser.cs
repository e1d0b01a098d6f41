/*
 * Splits the character stream from the controller's channel 9 into messages and turns each message
 * into typed events. Chunks land in a char buffer that a BufferReader drains into OnDataReceived.
 * OnDataReceived gathers characters until a 0x14 delimiter directly follows a newline, then queues
 * the finished message. A background worker thread waits on two manual-reset events, takes
 * messages off the queue in arrival order and hands each to ParseMessage, which tries a fixed
 * series of regular expressions and raises the matching event. Enabling starts the worker, then
 * the reader, then registers with the controller; disabling does the same steps in reverse order.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

/// \internal
namespace Jalvador.MotionPerfect
{

  #region class Channel9Parser

  public class Channel9Parser
  {

    /// <summary>
    /// Buffer that only observes the channel, so when it is full it cannot make room and instead
    /// reports a bufferOverrun event through the controller passed to it.
    /// </summary>
    class Channel9ParserCharBuffer : CharBuffer
    {
      private Controller _controller;

      public Channel9ParserCharBuffer (Controller controller)
      {
        _controller = controller;
      }

      protected override bool OnBufferOverflow(char[] chunk, int offset, int length)
      {
        // We were unable to write the respective data into the buffer, because
        // the buffer was full. We cannot pop data from the front of the buffer,
        // because we are a passive observer.
        // All we can do, is sending an event to be logged.
        _controller.Events.RaiseEvent(_controller, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.bufferOverrun,
          StringTable.StrBufferOverrunOnChannel9));

        return false;
      }
    }

    #region Construction

    /// <summary>
    /// The buffer keeps the controller so it can report overflows, and the reader delivers buffered
    /// chunks to OnDataReceived; no thread runs and nothing is registered until IsEnabled is set to
    /// true.
    /// </summary>
    public Channel9Parser(Controller ctrl)
    {
      _inBuffer = new Channel9ParserCharBuffer(ctrl);
      _reader = new BufferReader(_inBuffer, OnDataReceived);
      _controller = ctrl;
    }

    #endregion


    #region Public properties

    /// <summary>
    /// Reflects whether the reader is running; assigning the value it already has does nothing.
    /// </summary>
    public bool IsEnabled
    {
      get { return _reader.IsReading; }
      set
      {
        if (_reader.IsReading != value)
        {
          if (value)
          {
            // The worker is started before the reader and the channel registration, so messages
            // pushed from the very first chunk already have a consumer.
            StartProcessing();
            _reader.StartReading();
            _controller.RegisterChannelClient(Channel_t.channel9, _inBuffer.PuData);
          }
          else
          {
            // Deregister first, because OnDataReceived will try to send asynchronous, parsed events
            _controller.UnregisterChannelClient(Channel_t.channel9, _inBuffer.PuData);
            _reader.StopReading();
            StopProcessing();
          }
        }
      }
    }


    #endregion

    #region Thread-related

    /// <summary>
    /// Runs under a lock on this instance. If a live worker exists it returns at once, and a
    /// finished one is replaced. Exceptions are swallowed, so a failed start leaves IsEnabled
    /// unaffected and raises no error.
    /// </summary>
    private void StartProcessing()
    {
      try
      {
        Monitor.Enter(this);
        if (_thread != null)
        {
          if (_thread.IsAlive)
            return;

          _thread = null;
        }

        _thread = new Thread(ProcessingThread);
        _thread.IsBackground = true;

        // Both manual-reset events are cleared so that an end signal left over from the last stop
        // does not end the new thread as soon as it starts.
        _endThread.Reset();
        _dataPresent.Reset();

        _thread.Start();
      }
      catch (Exception)
      {
      }
      finally
      {
        Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Sets the end event and joins the worker unless called on the worker itself, where Join would
    /// never return. _thread is not cleared; StartProcessing replaces it later once it is no longer
    /// alive.
    /// </summary>
    private void StopProcessing()
    {
      try
      {
        Monitor.Enter(this);
        if (_thread == null)
          return;

        _endThread.Set();

        if (Thread.CurrentThread != _thread)
          _thread.Join();
      }
      catch (Exception)
      {
      }
      finally
      {
        Monitor.Exit(this);
      }
    }

    /// <summary>
    /// Consumer loop. WaitAny reports the lowest signalled index, so a pending stop (index 0) wins
    /// over pending data (index 1). The inner loop drains the queue one message at a time and
    /// leaves it once the queue is empty.
    /// </summary>
    private void ProcessingThread()
    { 
      WaitHandle[] h = { _endThread, _dataPresent };

      while (true)
      {
        var index = WaitHandle.WaitAny(h);
        if (index == 0)
          break;

        if (index != 1)
          continue;

        while (true)
        {
          // Polled with a zero timeout so a stop request interrupts draining between two messages
          // instead of after the whole queue.
          if (_endThread.WaitOne(0))
            break;

          string message = null;

          try
          {
            Monitor.Enter(_messageQueue);
            if (_messageQueue.Count > 0)
            {
              message = _messageQueue[0];
              _messageQueue.RemoveAt(0);
            }
            else
            {
              // The reset happens under the queue lock while the queue is empty, so the next
              // PushMessage is certain to see Count == 0 and set the event again; resetting
              // outside the lock could lose that signal.
              _dataPresent.Reset();
              break;
            }
          }
          finally
          {
            Monitor.Exit(_messageQueue);
          }

          // Parsing and event raising happen outside the lock, so the reader callback is not
          // blocked while subscribers run.
          if (message != null)
            ProcessSingleMessage(message);
        }
      }

      // Messages still queued when the worker stops are discarded rather than parsed.
      _messageQueue.Clear();
    }

    private void ProcessSingleMessage(string message)
    {
      ParseMessage(message);
    }

    /// <summary>
    /// Adds under the queue lock and signals only when the queue goes from empty to one entry,
    /// because the worker resets the event only after it finds the queue empty. For example, three
    /// pushes onto an empty queue set the event once.
    /// </summary>
    private void PushMessage(string message)
    {
      bool setDataPresent = false;
      try
      {
        Monitor.Enter(_messageQueue);

        // If the queue transitions from 0 to 1, set the dataPresent event
        setDataPresent = (_messageQueue.Count == 0);

        _messageQueue.Add(message);
      }
      finally
      {
        Monitor.Exit(_messageQueue);
      }

      if (setDataPresent)
        _dataPresent.Set();
    }

    #endregion

    #region OnDataReceived

    /// <summary>
    /// Scans the chunk for 0x14. Each 0x14 closes a segment, which is appended including the
    /// delimiter; the message is complete only if the character before that 0x14 is '\n'. Example:
    /// "A\n\x14B" pushes "A\n\x14" and keeps "B" as the start of the next message, while "x\r\x14"
    /// stays in the builder and waits for a later "\n\x14".
    /// </summary>
    private void OnDataReceived(char[] data, int offset, int length)
    {
      if (length > 0)
      {


          var prev = 0;
          for (var i = 0; i < length; i++)
          {
            if (data[i + offset] == (char)0x14)
            {
              // The count i + 1 - prev includes the 0x14 itself, so queued messages end in
              // "\n\x14" as the regular expressions below expect.
              _message.Append(data, offset + prev, i + 1 - prev);
              prev = i + 1;
              if (_message.Length > 1)
              {
                if (_message[_message.Length - 2] == '\n')
                {
                  PushMessage(_message.ToString());
                  // Setting Length to zero empties the builder but keeps its capacity for the next
                  // message.
                  _message.Length = 0; // Don't deallocate
                }
              }
            }
          }

          // A tail with no delimiter is carried over to the next call.
          if (prev < length)
            _message.Append(data, offset + prev, length - prev);

      }
    }

    #endregion
    #region ParseAndQueueData

    /// <summary>
    /// Match searches anywhere in the string, not just at its start. Process, MPE, COMPILE, FILE,
    /// DIRECTORY, IOMAP and AXIS matches return early, so only TABLE_PROTECT matches and unmatched
    /// messages reach AsyncMessage. Every exception is swallowed, including the
    /// ApplicationException thrown for unknown texts and int.Parse failures, so such a message
    /// raises no event and is not forwarded.
    /// </summary>
    private void ParseMessage(string message)
    {
      try
      {
        if (message.Length == 0)
          return;

          var msg = message;

          // Support multi-program output...
          Match m = s_parserProcessMessage.Match(msg);
          if (m.Success)
          {
            var g = m.Groups;

            // Process ID
            var processId = int.Parse(g["pid"].Value);

            // Program number/name
            int lineNr = -1;
            // A value of -1 means the message carried no error number, or no line number in the
            // case of lineNr.
            int errorNr = -1;
            string program = g["program"].Value;
            string compileError = null;

            if (g["line"].Success)
              lineNr = int.Parse(g["line"].Value);

            // Translate...
            ProgramStateEvent.State state = ProgramStateEvent.State.Error;
            var bBreakPoint = false;

            // Translate error message(if any)
            if (g["error"].Value.Length > 0)
            {
              // A number in parentheses after the bracket marks an error whatever the text says;
              // the text then becomes the compile error description.
              errorNr = int.Parse(g["error"].Value);
              compileError = g["msg"].Value;
              state = ProgramStateEvent.State.Error;
            }
            else
            {
              // Translate controller message into event type
              switch (g["msg"].Value)
              {
                case "Running":
                  state = ProgramStateEvent.State.Running;
                  break;
                case "Paused":
                  state = ProgramStateEvent.State.Paused;
                  break;
                case "Released":
                  state = ProgramStateEvent.State.Released;
                  break;
                case "Include":
                  state = ProgramStateEvent.State.Include;
                  break;
                // A breakpoint leaves state at its default, and that value is never used because
                // this case raises ProgramBreakpoint instead of ProgramStateChanged.
                case "Breakpoint":
                  {
                    bBreakPoint = true;
                  } break;

                // Any other text throws; the catch at the end of the method drops the message
                // silently.
                default:
                  throw new ApplicationException(String.Format(Jalvador.MotionPerfect.LocalResources.StringTable.ErrUnexpectedMessageFormatX, msg));
              }
            }

            // If the invoker did not include the program name...
            if (String.IsNullOrEmpty(program) && _controller != null && processId >= 0)
            {
              // ...try to retrieve it from the process array
              var proc = _controller.FindProcess(processId);
              // Used only when the message had no program name; if the process or its main module
              // is not found, program stays empty.
              if (proc != null)
              {
                if (proc.MainModule != null)
                  program = proc.MainModule.ItemName;
              }
            }

            if (!bBreakPoint)
            {
              // Fire program state event...
              var progStateHandler = ProgramStateChanged;
              if (progStateHandler != null)
              {
                // The whole raw message is passed along with the parsed fields.
                var progStateEvents = new ProgramStateEvent(processId, program, lineNr, errorNr, compileError, state, msg);
                progStateHandler(progStateEvents);
              }
            }
            else
            {
              // The handler is copied to a local first, so an unsubscribe on another thread cannot
              // clear it between the null check and the call.
              var bpHandler = ProgramBreakpoint;
              if (bpHandler != null)
              {
                bpHandler(new ProgramEventArgs(processId, program, lineNr, errorNr, compileError, msg));
              }
            }

            return;
          }

          // ...or MPE state changes...
          m = s_parserMPEMessage.Match(msg);
          // The state is either "Off" or "On(n)"; anything other than "Off" counts as on, and the
          // number in parentheses is not used.
          if (m.Success)
          {
            // Just look if the MPE is On or Off...
            var mpeHandler = MPEStateChanged;
            if (mpeHandler != null)
            {
              var bIsOn = m.Groups["state"].Value != "Off";

              mpeHandler(this, new MPEStateEventArgs(bIsOn));
            }
            return;
          }

          // ...COMPILE state changes...
          m = s_parserCOMPILEMessage.Match(msg);
          // Exactly one of three alternatives matches: SUCCESS with a size, ERROR with number,
          // line and description, or UNCOMPILED. The event is built only when someone has
          // subscribed.
          if (m.Success)
          {
            var compileHandler = COMPILEStateChanged;
            if (compileHandler != null)
            {
              var groups = m.Groups;
              var program = groups["program"].Value;

              if (groups["success"].Success)
              {
                // A compile was successful.
                var size = int.Parse(groups["size"].Value, CultureInfo.InvariantCulture);
                compileHandler(this, new COMPILEStateEventArgs(program, size));
              }
              else
              if (groups["error"].Success)
              {
                // A compile has failed.
                var errno = int.Parse(groups["errno"].Value, CultureInfo.InvariantCulture);
                var line = int.Parse(groups["line"].Value, CultureInfo.InvariantCulture);
                var descr = groups["descr"].Value;
                compileHandler(this, new COMPILEStateEventArgs(program, errno, line, descr));
              }
              else if (groups["uncompiled"].Success)
              {
                // An uncompiled program is reported with error number 0 through the two-argument
                // constructor.
                var errno = 0;
                compileHandler(this, new COMPILEStateEventArgs(program, errno));
              }
              else
                throw new ApplicationException(Jalvador.MotionPerfect.LocalResources.StringTable.StrUnexpectedCOMPILEMessageFormat + msg);
            }
            return;
          }

          // ...FILE state changes...
          m = s_parserFILEStateMessage.Match(msg);
          if (m.Success)
          {
            var fileHandler = ControllerFileStateChanged;
            if (fileHandler != null)
            {
              var groups = m.Groups;
              var fileName = groups["file"].Value;

              // The expression ignores case, so "sd" and "SD" both map to SD card storage and
              // "ram" maps to internal storage.
              var storage = ("SD".Equals(groups["storage"].Value, StringComparison.InvariantCultureIgnoreCase)) ? ProgramStorage_t.sdcardStorage : ProgramStorage_t.internalStorage;
              var fileState = groups["state"].Value;
              var state = ControllerFileStateEventArgs.State.Unknown;
              // The switch compares exactly, so only the upper-case words map to a state; other
              // spellings, and words that only the \w+ branch of the expression accepts, stay
              // Unknown.
              switch (fileState)
              {
                case "OPENED":
                  state = ControllerFileStateEventArgs.State.Opened; break;
                case "CHANGED":
                  state = ControllerFileStateEventArgs.State.Changed; break;
                case "CLOSED":
                  state = ControllerFileStateEventArgs.State.Closed; break;
                case "DELETED":
                  state = ControllerFileStateEventArgs.State.Delete; break;
              }
              fileHandler(this, new ControllerFileStateEventArgs(fileName, storage, state));
            }
            return;
          }

          // ...DIRECTORY changes...
          m = s_parserDIRECTORYMessage.Match(msg);
          if (m.Success)
          {
            var fileHandler = ControllerDirectoryChanged;
            if (fileHandler != null)
            {
              var groups = m.Groups;
              var dirName = groups["file"].Value;

              var storage = ("SD".Equals(groups["storage"].Value, StringComparison.InvariantCultureIgnoreCase)) ? ProgramStorage_t.sdcardStorage : ProgramStorage_t.internalStorage;
              var dirState = groups["state"].Value;
              var state = ControllerDirectoryEventArgs.State.Unknown;
              // Same exact comparison as for files: only "CREATE" and "DELETE" map, and everything
              // else stays Unknown.
              switch (dirState)
              {
                case "CREATE":
                  state = ControllerDirectoryEventArgs.State.Create; break;
                case "DELETE":
                  state = ControllerDirectoryEventArgs.State.Delete; break;
              }
              fileHandler(this, new ControllerDirectoryEventArgs(dirName, storage, state));
            }
            return;
          }

          // ...and I/O Map changes...
          m = s_parserIOMapMessage.Match(msg);
          if (m.Success)
          {
            var groups = m.Groups;
            // Only UPDATE raises IOMapChanged; any other IOMAP word is consumed without an event.
            if (groups["event"].Success)
            {
              var eventMatch = groups["event"].Value;
              if (eventMatch == "UPDATE")
              {
                IOMapChanged?.Invoke(this, new IOMapEventArgs());
              }
            }
            return;
          }

          // ...and axis list changes...
          m = s_parserAXISMessage.Match(msg);
          if (m.Success)
          {
            var groups = m.Groups;
            var g = groups["op"];
            if ("ADD".Equals(g.Value, StringComparison.OrdinalIgnoreCase))
            {
              // Captures holds every repetition of the ai group, so "%[AXIS ADD] 1, 2, 5\n" yields
              // the array {1, 2, 5}.
              var axisNrList = groups["ai"].Captures;

              // Convert axis list into an int array
              var axisNrs = new int[axisNrList.Count];
              for (var i = 0; i < axisNrList.Count; i++)
                axisNrs[i] = int.Parse(axisNrList[i].Value);

              var g2 = AxisListChanged;
              if (g2 != null)
                g2(this, new AxisListEventArgs(axisNrs));
            }
            else if ("LAST".Equals(g.Value, StringComparison.OrdinalIgnoreCase))
            {
              // Only the axisNr of the last invalid axis is sent.
              var axisNr = int.Parse(groups["ai"].Value);
              // Group.Value is the last capture, so "%[AXIS LAST] 3, 7\n" yields axis 7.
              var handler = AxisListChanged;
              if (handler != null)
                handler(this, new AxisListEventArgs(axisNr));
            }
            else
            {
              // An unknown operation is only logged, and the message still counts as handled.
              Logger.LogMessage(
                LogMessageType.Info,
                String.Format(StringTable.StrUnsupportedAXISMessageType_0_, g.Value)
                );
            }
  
            return;
          }

          // ...and TABLE PROTECTION changes
          m = s_parserTableProtectMessage.Match(msg);
          // There is no return after this branch, so a table-protect message also falls through to
          // AsyncMessage below.
          if (m.Success)
          {
            var groups = m.Groups;


            {
              // Any action text other than exactly "PROTECT", including lower case, which the
              // expression still accepts, gives isProtect = false.
              var isProtect = groups["action"].Value == "PROTECT";
              // TryParse keeps a digit run too large for int, such as 99999999999, from throwing;
              // the event is then skipped but the message is still forwarded.
              var parseSuccess = int.TryParse(groups["startIndex"].Value, out var startIndex);
              parseSuccess &= int.TryParse(groups["endIndex"].Value, out var endIndex);

              if (parseSuccess)
              {
                TableProtectChanged?.Invoke(this, new TableProtectEventArgs(startIndex, endIndex, isProtect));
                
              }
            }
          }


          // Additionally, send all messages to be parsed by the asynchronous message parser...
          if (AsyncMessage != null)
            AsyncMessage(_controller, msg);
      }
      catch (Exception)
      {
      }
    }

    #endregion

    #region Events

    /// <summary>
    /// All of these events are raised on the background worker thread, not on the thread that set
    /// IsEnabled.
    /// </summary>
    public event ProgramStateChangedHandler ProgramStateChanged;
    public event ProgramBreakpointHandler ProgramBreakpoint;
    public event EventHandler<MPEStateEventArgs> MPEStateChanged;
    public event EventHandler<COMPILEStateEventArgs> COMPILEStateChanged;
    public event EventHandler<ControllerFileStateEventArgs> ControllerFileStateChanged;
    public event EventHandler<ControllerDirectoryEventArgs> ControllerDirectoryChanged;
    public event EventHandler<IOMapEventArgs> IOMapChanged;
    public event EventHandler<AxisListEventArgs> AxisListChanged;
    /// <summary>
    /// Raised with the controller as sender instead of this parser.
    /// </summary>
    public event AsyncControllerEventMessageHandler AsyncMessage;
    public event EventHandler<TableProtectEventArgs> TableProtectChanged;


    #endregion

    #region Private codata

    private CharBuffer _inBuffer;
    private BufferReader _reader;

    private Controller _controller;

    private Thread _thread;
    /// <summary>
    /// Both events are manual-reset, so they stay signalled until something resets them: _endThread
    /// stays set until the next StartProcessing, and _dataPresent until the worker finds the queue
    /// empty.
    /// </summary>
    public readonly EventWaitHandle _endThread = new EventWaitHandle(false, EventResetMode.ManualReset);
    public readonly EventWaitHandle _dataPresent = new EventWaitHandle(false, EventResetMode.ManualReset);

    /// <summary>
    /// Partial-message accumulator, used only by the reader callback OnDataReceived.
    /// </summary>
    private StringBuilder _message = new StringBuilder(256);
    /// <summary>
    /// Shared between the reader callback and the worker; every access except the final Clear goes
    /// through Monitor on the list itself.
    /// </summary>
    private List<string> _messageQueue = new List<string>();

    // Extract the needed data

    private static Regex s_parserProcessMessage =
      new Regex(
        "%\\[Process (?<pid>\\d+):((Program (?<program>[a-zA-Z_0-9.]+[^:\\s]*))?(:)?(Line (?<line>-?\\d+))?)\\]( \\((?<error>\\d+)\\))? - (?<msg>[^\\r\\n]+)(\\r|\\n)\\x14((?<msgtext>[^\\r]+)(\\r\\x14)?\\n\\x14)?",
        RegexOptions.Compiled | RegexOptions.Singleline
      );


    /// <summary>
    /// The trailing 0x14 is optional, so the expression matches with or without the delimiter.
    /// </summary>
    private static Regex s_parserMPEMessage =
      new Regex(
        "%\\[MPE\\] (?<state>Off|On\\(\\d+\\))\\n\\x14?",
        RegexOptions.Compiled | RegexOptions.Singleline
      );

    private static Regex s_parserCOMPILEMessage =
      new Regex(
        "%\\[COMPILE (?<program>[^ ]+) ((?<success>SUCCESS (?<size>\\d+))|(?<error>ERROR (?<errno>\\d+) at (?<line>\\d+) - (?<descr>.+))|(?<uncompiled>UNCOMPILED))\\]\\n\\x14?",
        RegexOptions.Compiled | RegexOptions.Singleline
      );
    /// <summary>
    /// The \w+ branch lets any single word match as a state, so unknown file events are still
    /// consumed here.
    /// </summary>
    private static Regex s_parserFILEStateMessage =
      new Regex(
        "%\\[FILE (?<state>(OPENED|CHANGED|CLOSED|\\w+))\\] (?<storage>sd|ram):(?<file>.+)\\n\\x14?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
      );
    private static Regex s_parserDIRECTORYMessage =
      new Regex(
        "%\\[DIRECTORY (?<state>(DELETE|CREATE|\\w+))\\] (?<storage>sd|ram):(?<file>.+)\\n\\x14?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
      );
    private static Regex s_parserIOMapMessage =
      new Regex(
        "%\\[IOMAP (?<event>\\w+)\\]\\n\\x14?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
      );
    /// <summary>
    /// The ai group repeats, capturing one number per comma-separated item.
    /// </summary>
    private static readonly Regex s_parserAXISMessage =
      new Regex(
        "%\\[AXIS (?<op>\\w+)\\]\\s+(?<ai>\\d+)(\\s*,\\s*(?<ai>\\d+))*\\n\\x14?",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
      );


    /// <summary>
    /// Unlike the others, this expression requires no trailing newline or delimiter.
    /// </summary>
    private static readonly Regex s_parserTableProtectMessage =
      new Regex(
          "%\\[TABLE_PROTECT] (?<action>PROTECT|UNPROTECT) (?<startIndex>[0-9]+):(?<endIndex>[0-9]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline
      );

    #endregion
  }

  #endregion

}
