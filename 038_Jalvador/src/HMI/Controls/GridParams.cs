/*
 * Holds the row and column track values for the grid layout and builds them from a string of the
 * form "rows;columns", where each part is a comma-separated list. An empty item becomes
 * GridLayout.AutoSize, a number is stored as given, and a star item becomes a negative weight.
 * fromString parses rows first and then columns with listToArray. An invalid list leaves its array
 * null, which makes IsEmpty true.
 */
using System;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
    /// <summary>
    /// Track definitions of a grid: rows and columns, parsed from a textual string
    /// </summary>
    public class GridParams
    {
        /// <summary>
        /// A value of zero or more is a fixed size, a negative value is a weight, and
        /// GridLayout.AutoSize keeps the current size; null after an invalid parse.
        /// </summary>
        public Int16[] _rows;
        public Int16[] _columns;

        /// <summary>
        /// Clones both arrays, so later edits to either instance leave the other unchanged; other
        /// must not be null.
        /// </summary>
        public GridParams(GridParams other)
        {
            _rows = other._rows != null ? (Int16[])other._rows.Clone() : null;
            _columns = other._columns != null ? (Int16[])other._columns.Clone() : null;
        }

        public GridParams()
        {
        }

        /// <summary>
        /// Null and zero-length arrays count as equal, so null against new short[0] gives true;
        /// otherwise the lengths and every element must match.
        /// </summary>
        private static bool CmpArray(Int16[] array1, Int16[] array2)
        {
            if (array1 == null || array1.Length == 0)
            {
                if (array2 == null || array2.Length == 0)
                {
                    return true;
                }
            }

            if (array1 == null || array2 == null || array1.Length != array2.Length)
            {
                return false;
            }

            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }

            return true;
        }

        public bool EqualsTo(GridParams other)
        {
            return CmpArray(_rows, other._rows) && CmpArray(_columns, other._columns);
        }

        public bool IsEmpty
        {
            get
            {
                return _rows == null || _rows.Length == 0 || _columns == null || _columns.Length == 0;
            }
        }

        /// <summary>
        /// Parses a comma separated list of track values
        /// </summary>
        /// <param name="lst">Source string</param>
        /// <param name="span">Part of the source string holding the list</param>
        /// <param name="result">Parsed track values, null when the list is invalid</param>
        /// <returns></returns>
        private static bool listToArray(string lst, Segment span, ref Int16[] result)
        {
            // The item count is one more than the comma count the segment reports, so "10,,20"
            // gives three items and an empty segment gives one.
            int count = span.Count(lst, ',') + 1;
            Array.Resize<Int16>(ref result, count);

            int star = -1;
            int pos = span.start;
            int end = span.End;

            for (int idx = 0; idx < count; idx++)
            {
                // next is the position of the next comma inside the segment, or the segment end
                // for the last item.
                int next = lst.IndexOf(',', pos, end - pos);
                if (next < 0)
                {
                    next = end;
                }

                if (next == pos)
                {
                    // empty item keeps the current size
                    result[idx] = GridLayout.AutoSize;
                    pos = next + 1;
                }
                else
                {
                    int value;
                    if (Serializers.TryParseInt32(lst, pos, next - pos, out value))
                    {
                        // fixed size
                        result[idx] = (Int16)value;
                        pos = next + 1;
                    }
                    else if ((star = lst.IndexOf('*', pos, next - pos)) >= 0)
                    {
                        // weighted size, "*", "N*" or "*N"
                        pos += Utilities.CountSpaces(lst, pos, star - pos);
                        int before = Utilities.CountNonSpaces(lst, pos, star - pos);
                        int after = Utilities.CountNonSpaces(lst, star + 1, next - star - 1);

                        if (before == 0 && after == 0)
                        {
                            // A bare "*" is weight 1, stored as -1.
                            result[idx] = -1;
                        }
                        else
                        {
                            // Text on both sides of the star, as in "2*3", makes the whole list
                            // invalid.
                            if (before != 0 && after != 0)
                            {
                                result = null;
                                break;
                            }

                            int length;
                            // For "*N" the text after the star is parsed; for "N*" the text from
                            // pos up to the star is parsed, with star reused as the start index.
                            if (before == 0)
                            {
                                star++;
                                length = next - star;
                            }
                            else
                            {
                                length = star - pos;
                                star = pos;
                            }

                            if (!Serializers.TryParseInt32(lst, star, length, out value))
                            {
                                result = null;
                                break;
                            }

                            // Positive weights are negated so the layout reads them as weights:
                            // "3*" and "*3" both become -3.
                            result[idx] = (Int16)(value > 0 ? -value : value);
                        }

                        pos = next + 1;
                    }
                    else
                    {
                        // Any other text makes the list invalid: result becomes null and parsing
                        // stops.
                        result = null;
                        break;
                    }
                }
            }

            // The result is true even when the list was invalid, so an invalid list shows up only
            // as a null array.
            return true;
        }

        /// <summary>
        /// Parses "rows;columns"
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static GridParams fromString(string str)
        {
            GridParams gp = new GridParams();
            // For a null or empty string, or one without a semicolon, both arrays stay null and
            // the result is empty.
            int separator = !string.IsNullOrEmpty(str) ? str.IndexOf(';') : -1;

            if (separator >= 0)
            {
                Segment rowsSpan = new Segment(0, separator);
                if (!listToArray(str, rowsSpan, ref gp._rows))
                {
                    gp.clear();
                }
                else
                {
                    // Columns run from after the first semicolon to the next semicolon or the end
                    // of the string. For example, "*,*;50,*" gives rows (-1,-1) and columns
                    // (50,-1).
                    int end = str.IndexOf(';', separator + 1);
                    end = end > 0 ? end : str.Length;

                    Segment columnsSpan = new Segment(separator + 1, end - (separator + 1));
                    if (!listToArray(str, columnsSpan, ref gp._columns))
                    {
                        gp.clear();
                    }
                }
            }

            return gp;
        }

        private void clear()
        {
            _rows = null;
            _columns = null;
        }
    }
}
