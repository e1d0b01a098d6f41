/*
 * Extension helpers for editor text. One finds the last non-whitespace character at or before a
 * position. The others test a word for lowercase letters or for letters and digits above the ASCII
 * range.
 */
using System;
using System.Windows.Interop;

namespace Jalvador.SharedLibrary
{
    public static class TextParser
    {
        public static int IndexOfLastNotEmptyChar(this string text, int startPos)
        {
            // Null, empty text or a start past the end yields -1.
            if (string.IsNullOrEmpty(text) || startPos >= text.Length)
                return -1;
            int index = startPos;
            // Walks left from startPos. For "ab  " with startPos 3 the result is 1, and an
            // all-whitespace prefix gives -1.
            for (; index >= 0 && char.IsWhiteSpace(text[index]); index--);
            return index;
        }

        public static bool ContainsLowerCase(this string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return false;

            for (int i = 0; i < word.Length; i++)
            {
                if (char.IsLower(word[i]))
                    return true;
            }

            return false;
        }

        public static bool ContainsUnicodeLetterOutsideAscii(this string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return false;

            for (int i = 0; i < word.Length; i++)
            {
                if (IsUnicodeLetterOutsideAscii(word[i]))
                    return true;
            }

            return false;
        }

        public static bool IsUnicodeLetterOutsideAscii(this char ch)
        {
            // Any letter or digit above code 126, such as Latin-1 or Cyrillic letters, counts;
            // ASCII letters never do.
            return ch > 126 && char.IsLetterOrDigit(ch);
        }
    }
}
