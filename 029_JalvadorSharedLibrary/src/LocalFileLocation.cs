namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Decides how an item's file path is recorded in the project.
  /// </summary>
  public enum LocalFileLocation
  {
    /// <summary>
    /// The item won't be recorded unless InProject is explicitly specified
    /// </summary>
    Unknown,
    /// <summary>
    /// The file was imported into the project so its location is assumed to be
    /// in the project folder structure
    /// </summary>
    InProject,
    /// <summary>
    /// Item will have absolute path specified
    /// </summary>
    ExternalFile
  }
}
