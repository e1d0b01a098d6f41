namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// A recently used project entry together with the connection and controller it was used with.
  /// </summary>
  public interface IWorkHistoryEntry
  {
    /// <summary>
    /// The Path includes the project name
    /// </summary>
    string Path { get; }
    /// <summary>
    /// Display title of the entry, shown separately from the full Path.
    /// </summary>
    string Title { get; }
    string ConnectionDescription { get; }
    string ConnectionUserDescription { get; }
    string ControllerInfo { get; }
  }
}
