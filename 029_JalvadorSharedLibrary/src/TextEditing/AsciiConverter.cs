/*
 * Replaces every character above 127 in a string with one fixed ASCII replacement character, and
 * returns the input itself when nothing needs replacing.
 */
using System;
using System.Diagnostics.Contracts;
using System.Text;

using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.TextEditing
{
  public class AsciiConverter
  {
    private StringBuilder _builder;
    private char          _replacedCharacterValue;

    [ContractVerification(false)]
    public AsciiConverter(char replacementCharacter)
    {
      // The replacement must itself be nonzero ASCII, since it is written into the output.
      if(replacementCharacter == 0 || replacementCharacter > 127)
      {
        throw new ArgumentException(Localizable.StrReplacementCharacterIsZeroOrNotAValidASCIICharacter,
          nameof(replacementCharacter));
      }

      this._replacedCharacterValue = replacementCharacter;
    }

    /// <summary>
    /// Returns the index of the first character above 127, or -1 when there is none.
    /// </summary>
    public static int CheckOutOfRange(string s)
    {
      for(var i = 0; i < s.Length; i++)
      {
        if(s[i] > 127)
          return i;
      }
      return -1;
    }

    public string ConvertToASCII(string s)
    {
      var sourceStringIsChanged = false;

      // The lock guards the shared _builder, which is reused across calls. Example with '?': "aéb"
      // copies "a", appends "?", then scans "b", giving "a?b".
      lock(this)
      {
        var firstIncorrectCharacterIndex = CheckOutOfRange(s);
        if(firstIncorrectCharacterIndex >= 0)
        {
          sourceStringIsChanged = true;
          if(this._builder == null)
            this._builder = new StringBuilder(512);
          this._builder.Length = 0;
          this._builder.Append(s, 0, firstIncorrectCharacterIndex);
          this._builder.Append(this._replacedCharacterValue);
          firstIncorrectCharacterIndex++;
          for(; firstIncorrectCharacterIndex < s.Length; firstIncorrectCharacterIndex++)
          {
            var c = s[firstIncorrectCharacterIndex];
            this._builder.Append(c > 127 ? this._replacedCharacterValue : c);
          }
        }

        return sourceStringIsChanged ? this._builder.ToString() : s;
      }
    }
  }
}
