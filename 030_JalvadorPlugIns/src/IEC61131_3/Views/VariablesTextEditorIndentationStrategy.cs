/*
 * Indents lines in the structured-text variables editor using spaces only, based on each line's
 * first word. Scope start and end tags go to column zero, other code gets one tab width, and
 * comment lines get one or two tab widths. A blank line takes its indent from the nearest
 * non-blank line above that begins with a scope tag. If no such line exists, the line falls back
 * to the AvalonEdit default strategy. A flag makes any call that arrives while a line is being
 * indented return at once, and IndentLines simply applies IndentLine to each line in a range.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using ICSharpCode.AvalonEdit.Indentation;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
  internal class VariablesTextEditorIndentationStrategy : DefaultIndentationStrategy
  {
    bool _indentingLines;
    /// <summary>
    /// For example, indent 2 with tab size 4 and prefix 0 gives 8 spaces.
    /// </summary>
    public static string GenerateIndent(int indent, int tabSize, int prefix)
    {
      int indentSize = indent * tabSize + prefix;
      return new string(' ', indentSize);
    }

    private bool IsPreviousLineScopeStartOrEnd(TextDocument document, int currentLine, out bool scopeStart, out bool scopeEnd, out int position)
    {
      position = 0;
      scopeStart = scopeEnd = false;
      while (--currentLine >= 1)
      {
        string line = document.GetText(document.GetLineByNumber(currentLine));

        if (!string.IsNullOrWhiteSpace(line))
        {
          int start, end;
          bool isCommentToken;
          string word = STParser.EatWord(line, 0, line.Length, out start, out end, out isCommentToken);

          foreach (STParser.ScopeInfo scope in STParser.ScopeTags)
          {
            if (string.Compare(word, scope.StartTag, true) == 0)
            {
              scopeStart = true;
              position = start;
              currentLine = 0;
              break;
            }
            if (string.Compare(word, scope.EndTag, true) == 0)
            {
              scopeEnd = true;
              position = start;
              currentLine = 0;
              break;
            }
          }

        }
      }

      return scopeStart || scopeEnd;
    }

    public override void IndentLine(TextDocument document, DocumentLine line)
    {
      if (_indentingLines)
      {
        return;
      }

      try
      {
        _indentingLines = true;
        int tabSize = (int)EditorSettings.Default.NewTabSize;
        string currentLine = document.GetText(line);
        int start;
        int end;
        bool isCommentToken;
        string firstWord = STParser.EatWord(currentLine, 0, currentLine.Length, out start, out end, out isCommentToken, STParser.IsCommentToken);

        // The character just before the first word is checked against the whole document text, and
        // lines starting inside a comment are left unchanged.
        if (!STParser.IsInComment(line.Offset + start - 1, document.Text))
        {
          string indent = string.Empty;
          if (String.IsNullOrEmpty(currentLine))
          {
            bool start1;
            bool end1;
            int pos;
            if (IsPreviousLineScopeStartOrEnd(document, line.LineNumber, out start1, out end1, out pos))
            {
              // After a start tag the line is indented to the tag's column plus one tab. After an
              // end tag it is indented to the tag's column: a tag at column 2 with tab size 4
              // gives 6 or 2 spaces.
              indent = start1 ? GenerateIndent(1, tabSize, pos) : GenerateIndent(0, 0, pos);
            }
            else
            {
              // The early return skips the replacement below, so the default strategy's result
              // stands.
              base.IndentLine(document, line);
              return;
            }
          }
          else if (isCommentToken)
          {
            bool isSingle = false;
            // Lines opening with "//" or "(*" get two tab widths, and lines opening with any other
            // comment token get one.
            if (String.Equals(firstWord, "//", StringComparison.OrdinalIgnoreCase) || String.Equals(firstWord, "(*", StringComparison.OrdinalIgnoreCase))
            {
              isSingle = true;
            }
            if (isSingle)
            {
              indent = GenerateIndent(2, tabSize, 0);
            }
            else
            {
              indent = GenerateIndent(1, tabSize, 0);
            }   
          }
          else
          {

            bool startTagFound = false;
            foreach (STParser.ScopeInfo scope in STParser.ScopeTags)
            {
              if (string.Compare(firstWord, scope.StartTag, true) == 0 || string.Compare(firstWord, scope.EndTag, true) == 0)
              {
                startTagFound = true;
                break;
              }
            }

            // Lines opening with a scope tag are left at column zero, and all other lines get one
            // tab width.
            if (!startTagFound)
            {
              indent = GenerateIndent(1, tabSize, 0);
            }
            else
            {
              indent = string.Empty;
            }
          }

          // A negative start means no word was found, so the line becomes just the indent. The
          // document is only edited when the text actually changes.
          string newLine = string.Format("{0}{1}", indent, start >= 0 ? currentLine.Substring(start) : string.Empty);
          if (newLine != currentLine)
          {
            document.Replace(line, newLine);
          }
        }
      }
      finally
      {
        // Resetting in finally keeps an exception from leaving indentation disabled for good.
        _indentingLines = false;
      }
    }

    /// <summary>
    /// Re-indents the specified lines.
    /// </summary>
    public override void IndentLines(TextDocument document, int beginLine, int endLine)
    {
      // Line numbers are 1-based and endLine is included; each line is indented on its own.
      for (int lineNumber = beginLine; lineNumber <= endLine; ++lineNumber)
      {
        DocumentLine line = document.GetLineByNumber(lineNumber);
        if (line != null)
        {
          IndentLine(document, line);
        }
      }
    }
  }
}
