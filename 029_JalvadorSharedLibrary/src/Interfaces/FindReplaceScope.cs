namespace Jalvador.SharedLibrary.Interfaces
{
  public enum FindReplaceScope
  {
    /// <summary>
    /// How far a find or replace operation reaches, from the selection up to the entire project.
    /// </summary>
    Selection,
    Document,
    Window,
    OpenDocuments,
    EntireProject
  }
}
