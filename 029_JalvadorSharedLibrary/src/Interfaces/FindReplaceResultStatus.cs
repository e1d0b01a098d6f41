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
    NotFound
  }
}
