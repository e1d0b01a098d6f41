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
    /// <summary>The IEC plug-in's names for the states above.</summary>
    Found = Find,
    Ok = Replaced,
    Failed = NotValid,
    NotUpdated = CannotReplace,
    NotAllowed = CannotReplace
  }
}
