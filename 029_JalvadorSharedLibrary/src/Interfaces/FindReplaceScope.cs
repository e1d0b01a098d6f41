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
    EntireProject,
    /// <summary>
    /// The IEC plug-in's: the global variables only (this build's own value); its names for the
    /// current document and the entire project.
    /// </summary>
    GlobalVariables,
    Current = Document,
    Global = EntireProject
  }
}
