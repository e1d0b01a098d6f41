namespace Jalvador.SharedLibrary
{
  public static class KnownEditors
  {
    /// <summary>
    /// Key to identify the best editor available for the program text editing (applicable,
    /// for all knwon types of ST programs, such as IEC 611331-3 and Cam Tables).
    /// </summary>
    public const string ProgramTextEditorKey = "Program";
  }
}
