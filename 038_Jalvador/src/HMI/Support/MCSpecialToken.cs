/*
 * Recognises a fixed set of controller keywords at a position in an expression and builds a data
 * point for them. FromString tries the table in order and returns a writable or read-only executor
 * data point according to the matched entry's flag. It also reports where parsing should resume.
 * IsSpecialToken runs the same match without building anything.
 */
using System;

namespace Jalvador.HMI.Support
{
  internal static class MCSpecialToken
  {
    /// <summary>
    /// Entries are tried in this order and the first match wins, so DATE$ is checked before DATE.
    /// </summary>
    private static SpecialToken[] _specialTokens =
    {
      new SpecialToken("DATE$", false),
      new SpecialToken("DATE", true),
      new SpecialToken("DAY$", false),
      new SpecialToken("DAY", false),
      new SpecialToken("TIME$", false),
      new SpecialToken("TIME", true),
      new SpecialToken("MPE", false),
      new SpecialToken("FRAME", true)
    };

    private struct SpecialToken
    {
      public readonly string name;
      public readonly bool isWritable;

      public SpecialToken(string name, bool isWritable)
      {
        this.name = name;
        this.isWritable = isWritable;
      }
    }

    public static IDataPoint FromString(string expr, int start, int length, out int nextPos, ComponentMetadata owner, uint extraTimeout)
    {
      foreach (SpecialToken st in _specialTokens)
      {
        if (Utilities.MatchWord(expr, start, st.name, StringComparison.OrdinalIgnoreCase))
        {
          // Parsing resumes right after the keyword; for example, TIME at position 4 gives nextPos
          // 8.
          nextPos = start + st.name.Length;
          return st.isWritable
            ? new MCExecDataWritable(expr, start, length, owner, extraTimeout)
            : new MCExecData(expr, start, length, true, owner, extraTimeout);
        }
      }
      // When nothing matches, the result is null and nextPos is -1.
      nextPos = -1;
      return null;
    }

    public static bool IsSpecialToken(string expr, int start, int length)
    {
      foreach (SpecialToken st in _specialTokens)
      {
        if (Utilities.MatchWord(expr, start, st.name, StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }
  }
}
