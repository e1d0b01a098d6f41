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
    Info = Message
  }
}
