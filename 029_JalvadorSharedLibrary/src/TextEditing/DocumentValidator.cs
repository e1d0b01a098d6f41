using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.SharedLibrary.TextEditing
{
  public static class DocumentValidator
  {
    /// <summary>
    /// True only for a 1-based line within LineCount whose end lies within the text; an empty
    /// document's single line also counts as valid.
    /// </summary>
    public static bool LineNumberIsValid(this TextDocument doc, int lineNumber)
    {
      if (lineNumber < 1 || doc.LineCount < lineNumber)
        return false;

      var lastLine = doc.GetLineByNumber(lineNumber);
      return lastLine.EndOffset <= doc.TextLength || ((lastLine.EndOffset == 0) && (doc.TextLength == 0));
    }
  }
}
