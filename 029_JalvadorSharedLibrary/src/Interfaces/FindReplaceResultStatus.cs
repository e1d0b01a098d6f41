namespace Jalvador.SharedLibrary.Interfaces
{
  public enum FindReplaceResultStatus
  {
    /// <summary>
    /// The state of one find or replace result.
    /// </summary>
    Find,
    Replaced,
    NotValid,
    CannotReplace,
    NotFound,
    /// <summary>The IEC plug-in's names for the states above (Failed: a replace that failed).</summary>
    Found = Find,
    Ok = Replaced,
    Failed = CannotReplace,
    NotUpdated = CannotReplace,
    NotAllowed = CannotReplace,
    /// <summary>
    /// The IEC plug-in's name for a result found and not replaced.
    /// </summary>
    None = Find
  }
}
