namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Types of log messages. These will set the color of the log.
  /// </summary>
  /// <remarks>
  /// Edit <see cref="LogUtils.GetColorFromType(LogMessageType)"/> to change the color
  /// for the message type.
  /// </remarks>
  public enum LogMessageType
  {
    /// <summary>
    /// Normal message
    /// </summary>
    Message,
    /// <summary>
    /// Error message
    /// </summary>
    Error,
    /// <summary>
    /// Warning message
    /// </summary>
    Warning,
    /// <summary>
    /// Do not print the timestamp or prefix
    /// </summary>
    RawMessage,
    /// <summary>
    /// Debug message, will only show when <see cref="Log.DebugMode"/> is set.
    /// </summary>
    Debug,
    /// <summary>
    /// Critical error that should be reported. In the UI this
    /// message type will be enclosed in a border box.
    /// </summary>
    CriticalError,
    /// <summary>
    /// An exception caught in managed code (031's sector reader): logged as an error.
    /// </summary>
    ManagedCode = Error,
    Fatal = CriticalError,
    Critical = CriticalError,
    /// <summary>
    /// An exception that ended an edit: reported as a critical error.
    /// </summary>
    UnHandledException = CriticalError,
    Information = Message,
    Info = Message,
    /// <summary>
    /// Logged while the program starts.
    /// </summary>
    Startup = CriticalError + 1,
    /// <summary>
    /// Logged as the program closes.
    /// </summary>
    Exit = CriticalError + 2,
    /// <summary>
    /// The IEC plug-in's names: an error, an exception, information, a trace message and an
    /// unexpected error.
    /// </summary>
    ERROR = Error,
    Exception = Error,
    Trace = Debug,
    UnexpectedError = CriticalError,
    // Other names callers use for the types above.
    Normal = Message,
    Verbose = Debug,
    SystemError = Error,
    /// <summary>
    /// The IEC plug-in's name for a failure it logs for the user to read: an error.
    /// </summary>
    DisplayToUser = Error
  }

}
