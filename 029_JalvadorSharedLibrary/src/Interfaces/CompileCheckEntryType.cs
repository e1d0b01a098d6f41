namespace Jalvador.SharedLibrary.Interfaces
{
  /// <summary>
  /// The severity of a compile check entry.
  /// </summary>
  public enum CompileCheckEntryType
  {
    Error,
    Warning,
    Message,
    // Other names callers use for the types above.
    Critical = Error,
    Info = Message
  }
}
