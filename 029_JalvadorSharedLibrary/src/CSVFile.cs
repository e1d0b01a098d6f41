/*
 * Converts between delimited text and arrays of strings. ImportCSV splits raw text into rows and
 * then splits each row on plain delimiter characters. ParseCSVLine is a quote-aware state machine
 * that reads a single line. Encode and CreateCSVLine produce the quoting that ParseCSVLine reads
 * back, and ExportCSV writes lines that are already formatted to a stream. UnifyArray pads
 * imported rows to a common width. The class has no fields, so the methods share no state and can
 * be called in any order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    public static class CSVFile
    {
        /// <summary>
        /// Splits on every delimiter character without regard to quotes, so a quoted field that
        /// contains a delimiter becomes several fields. Non-blank lines always produce a row. Blank
        /// lines produce a row only if the handler agrees.
        /// </summary>
        public static string [][] ImportCSV (string data, char [] delimiters, ImportExportEmptyLineHandler emptyLineHandler = null)
        {
            // Strips leading and trailing line breaks from the whole text so that no blank rows
            // appear at either end. For example, "a,b\r\n" becomes "a,b\r" and then "a,b".
            data = data.Trim (new char [] { '\n' }).Trim (new char [] { '\r' });

            var rawLines = data.Split (new char [] { '\n' }, StringSplitOptions.None);
            // A null delimiter set falls back to a comma.
            var delims = delimiters == null ? new char [] { ',' } : delimiters;

            var dataList = new List<string []> ();

            bool lastLineEmpty = false;
            bool canContinue = true;

            foreach (var l in rawLines)
            {
                // Trim also removes leading and trailing spaces, so the first and last fields of
                // each line lose their surrounding blanks.
                var currentLine = l.Trim ().TrimEnd (new char [] { '\r' });

                if (string.IsNullOrWhiteSpace (currentLine))
                {
                    if (!canContinue)
                        continue;

                    if (!lastLineEmpty)
                    {
                        lastLineEmpty = true;
                        // The handler is asked at most once, at the first blank line, because
                        // lastLineEmpty never resets. If the handler is null or returns false,
                        // canContinue becomes false and every later blank line is skipped. If it
                        // returns true, this blank line and every later one fall through.
                        canContinue = emptyLineHandler?.Invoke () == true;
                        if (!canContinue)
                            continue;
                    }
                }

                // A blank line that falls through splits into a single empty field, so it becomes
                // the row [""].
                var newValues = currentLine.Split (delims);
                if (newValues != null && newValues.Length > 0)
                    dataList.Add (newValues);
            }

            return dataList.ToArray ();
        }

        /// <summary>
        /// Writes each line followed by a line break, except the last, so the output has no
        /// trailing terminator. The lines are written unchanged, so fields must already be encoded,
        /// for example by CreateCSVLine. The writer is neither flushed nor closed, so that stays
        /// with the caller.
        /// </summary>
        public static void ExportCSV (IEnumerable<string> data, StreamWriter sw)
        {
            int i = 0, count = data.Count ();
            foreach (string line in data) // Write Text data
            {
                // Count() was computed beforehand, so only the final element skips WriteLine.
                // Empty data writes nothing.
                if (i == count - 1)
                {
                    sw.Write (line);
                }
                else
                {
                    sw.WriteLine (line);
                }

                ++i;
            }
        }

        /// <summary>
        /// Returns null for null. Only a double quote or the separator triggers quoting.
        /// </summary>
        public static string Encode (string value, char separator)
        {
            if (value == null)
            {
                return value;
            }

            bool containsQuote = value.IndexOf ('"') >= 0;
            bool containsSeparator = value.IndexOf (separator) >= 0;

            if (containsQuote || containsSeparator)
            {
                // Embedded quotes are doubled and the whole value is wrapped. For example, a"b
                // becomes "a""b" and a,b becomes "a,b".
                return "\"" + (containsQuote ? value.Replace ("\"", "\"\"") : value) + "\"";
            }

            return value;
        }

        /// <summary>
        /// Joins the values with the separator and applies the same quoting rule as Encode. For
        /// example, ["x", "a\"b"] with ',' gives x,"a""b".
        /// </summary>
        public static string CreateCSVLine (IEnumerable<string> values, char separator)
        {
            StringBuilder ret = new StringBuilder ();
            int i = 0;
            foreach (string val in values)
            {
                if (i++ > 0)
                {
                    ret.Append (separator);
                }

                bool containsQuote = val.Contains ("\"");
                var wrapWithQuote = containsQuote || val.IndexOf (separator) >= 0;

                if (wrapWithQuote)
                {
                    ret.Append ("\"");
                }

                // strLength marks where the value starts, after any opening quote.
                int strLength = ret.Length;
                ret.Append (val);

                if (containsQuote)
                {
                    // The Replace is limited to the range from strLength onward, so only quotes
                    // inside the value just appended are doubled and not the opening quote added
                    // before it.
                    ret.Replace ("\"", "\"\"", strLength, ret.Length - strLength);
                }

                if (wrapWithQuote)
                {
                    ret.Append ("\"");
                }
            }

            return ret.ToString ();
        }

        /// <summary>
        /// Splits one line into fields, honoring quoted fields and doubled quotes. For example,
        /// a,"b,c","d""e" gives ["a", "b,c", "d\"e"]. An empty line gives [""], and a trailing
        /// separator adds a trailing empty field.
        /// </summary>
        public static string [] ParseCSVLine (string line, char separator)
        {
            var values = new List<string> ();
            var ParseState = ParseCSVLineStates.ValueBegin;
            var sb = new StringBuilder ();
            bool IsQuotedField = false;
            foreach (char c in line)
            {

                switch (ParseState)
                {
                    case ParseCSVLineStates.ValueBegin:
                        {
                            // Each field starts unquoted and becomes quoted only if its first
                            // character is a double quote. That opening quote is not stored.
                            IsQuotedField = false;

                            if (c == separator)
                            {
                                values.Add (string.Empty);
                            }
                            else if (c == '"')
                            {
                                ParseState = ParseCSVLineStates.ValueContent;
                                IsQuotedField = true;
                            }
                            else
                            {
                                sb.Append (c);
                                ParseState = ParseCSVLineStates.ValueContent;
                            }
                        }
                        break;
                    case ParseCSVLineStates.ValueContent:
                        {
                            // Inside a quoted field the separator is literal text. In an unquoted
                            // field it ends the field.
                            if (c == separator)
                            {
                                if (IsQuotedField)
                                {
                                    sb.Append (c);
                                }
                                else
                                {
                                    values.Add (sb.ToString ());
                                    sb.Clear ();
                                    ParseState = ParseCSVLineStates.ValueBegin;
                                }
                            }
                            else if (c == '"')
                            {
                                // In a quoted field the quote is appended provisionally and the
                                // state moves to ValueEnd. In an unquoted field a quote is
                                // ordinary text.
                                if (IsQuotedField)
                                {
                                    ParseState = ParseCSVLineStates.ValueEnd;
                                }

                                sb.Append (c);
                            }
                            else
                            {
                                sb.Append (c);
                            }
                        }
                        break;
                    // The previous character was a quote in a quoted field, and sb ends with it.
                    case ParseCSVLineStates.ValueEnd:
                        {
                            if (c == separator)
                            {
                                // A separator after that quote means it was the closing quote, so
                                // it is dropped from the field.
                                sb.Remove (sb.Length - 1, 1);
                                values.Add (sb.ToString ());
                                sb.Clear ();
                                ParseState = ParseCSVLineStates.ValueBegin;
                            }
                            else if (c == '"')
                            {
                                // A second quote makes a doubled pair. The first quote stays in sb
                                // as the literal quote, and this one is discarded.
                                ParseState = ParseCSVLineStates.ValueContent;
                            }
                            else
                            {
                                // Any other character keeps the quote as literal text and
                                // continues the field.
                                sb.Append (c);
                                ParseState = ParseCSVLineStates.ValueContent;
                            }
                        }
                        break;
                }
            }

            // Flushes the last field once the input is exhausted.
            switch (ParseState)
            {
                case ParseCSVLineStates.ValueBegin:
                    {
                        // Reached for an empty line or after a trailing separator, so an empty
                        // field is added.
                        values.Add (sb.ToString ());
                        break;
                    }
                case ParseCSVLineStates.ValueContent:
                    {
                        // An unterminated quoted field such as "abc is kept as abc. A lone opening
                        // quote with no content adds nothing.
                        if (sb.Length > 0)
                        {
                            values.Add (sb.ToString ());
                        }
                        break;
                    }
                case ParseCSVLineStates.ValueEnd:
                    {
                        // The line ended right after a quote, so that quote is the closing one and
                        // is removed.
                        if (IsQuotedField)
                        {
                            sb.Remove (sb.Length - 1, 1);
                            values.Add (sb.ToString ());
                        }
                        break;
                    }
            }

            return values.ToArray ();
        }

        /// <summary>
        /// Fill out all entries in the existing data array with the defaulltValue, so that each line has the same number of columns
        /// </summary>
        /// <param name="array"></param>
        /// <param name="defaultValue"></param>
        public static void UnifyArray (ref string [][] array, string defaultValue)
        {
            // A null or empty outer array is left unchanged.
            if (array != null && array.Length > 0)
            {
                // The target width is the longest row. Null rows count as length 0.
                int length = array.Max ((item) => item?.Length ?? 0);
                for (int i = 0; i < array.Length; ++i)
                {
                    // The ref local makes Array.Resize store the enlarged row back into the outer
                    // array.
                    ref string [] item = ref array [i];
                    if (item.Length < length)
                    {
                        int oldLength = item.Length;
                        // Resize fills the new slots with null. They are overwritten only when
                        // defaultValue is non-null. For example, rows of lengths 2 and 4 with ""
                        // give the first row "" at indices 2 and 3.
                        Array.Resize (ref item, length);
                        if (defaultValue != null)
                        {
                            for (int j = oldLength; j < length; ++j)
                            {
                                item[j] = defaultValue;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The parser states: ValueBegin waits for a field to start, ValueContent collects its
        /// characters, and ValueEnd follows a quote inside a quoted field.
        /// </summary>
        private enum ParseCSVLineStates
        {
            ValueBegin,
            ValueContent,
            ValueEnd
        }
        /// <summary>
        /// Asked by ImportCSV at the first blank line. Returning true keeps blank lines as empty
        /// rows.
        /// </summary>
        public delegate bool ImportExportEmptyLineHandler ();
    }
}
