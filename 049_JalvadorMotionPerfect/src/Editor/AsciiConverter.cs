/*
 * Converts text to 7-bit ASCII by putting a fixed replacement character in place of every
 * character above 127. When nothing needs replacing, the input string itself is returned.
 * CheckOutOfRange finds the first such index. ConvertToASCII copies the clean prefix and walks the
 * rest into a builder that is reused, under a lock on the instance.
 */
using System;
using System.Linq;
using System.Text;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// This class reproduces the behaviour of the controller as it converts a text
    /// into the controller encoding in order to prepare a message to be sent.
    /// </summary>
    public class AsciiConverter
    {
        StringBuilder _builder = null;
        char _replacedCharacterValue;

        public AsciiConverter(char replacementCharacter)
        {
            // The replacement must itself be a nonzero ASCII character, so the output never holds
            // a character above 127.
            if (replacementCharacter == 0 || replacementCharacter > 127)
                throw new ArgumentException(StringTable.StrReplacementCharacterIsZeroOrNotAValidASCIICharacter, "replacementCharacter");
            _replacedCharacterValue = replacementCharacter;
        }

        /// <summary>
        /// Returns the index of the first character above 127, or -1 when there is none; "aéb"
        /// gives 1.
        /// </summary>
        public static int CheckOutOfRange(string s)
        {
            for (int i = 0; i < s.Length; i++)
                if (s[i] > 127)
                    return i;
            return -1;
        }

        public string ConvertToASCII(string s)
        {
            bool mayHaveInvalid = false;
            lock (this)
            {
                int j = CheckOutOfRange(s);
                if (j >= 0)
                {
                    mayHaveInvalid = true;
                    if (_builder == null)
                        _builder = new StringBuilder(512);
                    // The builder is shared across calls and the lock stops calls from
                    // interleaving their appends. With '?', "aéb" becomes "a?b".
                    _builder.Length = 0;
                    _builder.Append(s, 0, j);
                    _builder.Append(_replacedCharacterValue);
                    j++;
                    for (; j < s.Length; j++)
                    {
                        char c = s[j];
                        _builder.Append((c > 127) ? _replacedCharacterValue : c);
                    }
                }
                return (mayHaveInvalid) ? _builder.ToString() : s;
            }
        }
    }
}
