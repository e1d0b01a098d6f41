using Jalvador.SharedLibrary.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A run of Count consecutive integers beginning at Start, so 5 with a count of 3 covers 5, 6
    /// and 7.
    /// </summary>
    public class IntRange
    {
        public int Start { get; set; }
        public int Count { get; set; }

        public IntRange() : this(0, 0) { }
        public IntRange(int start, int count)
        {
            this.Start = start;
            this.Count = count;
        }
        /// <summary>
        /// Tries to incorporate the given number into this range. Returns false if the integer can't merge (only merges if
        /// the number is contiguous with the current range.
        /// </summary>
        public bool Add(int i)
        {
            // One below Start extends the range downward, so adding 4 to 5 with a count of 3 gives
            // 4 with a count of 4.
            if (i == (Start - 1))
            {
                Start -= 1;
                ++Count;
                return true;
            }
            else if (i == (this.Start + this.Count))
            {
                ++Count;
                return true;
            }
            else
            {
                // Numbers already inside the range, and those that leave a gap, both return false
                // and leave the range unchanged.
                return false;
            }
        }
        /// <summary>
        /// This hides object.ToString rather than overriding it, so it runs only when called
        /// through an IntRange reference.
        /// </summary>
        public string ToString()
        {
            // An empty range prints the localized empty text, not a number.
            if (Count == 0)
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrEmpty;
            }
            else if (Count > 1)
            {
                // The end printed is inclusive, so 5 with a count of 3 prints "5-7".
                return string.Format("{0}-{1}", Start, Start + Count - 1);
            }
            else
            {
                return Start.ToString();
            }
        }
        /// <summary>
        /// Validates the string and constructs a range if the input is valid. Returns null if there is a format error.
        /// </summary>
        public static IntRange FromString(string str)
        {
            int start, end;
            // Only the first dash is found, so a negative start such as "-3" splits into an empty
            // start and fails the parse.
            int dashIndex = str.IndexOf('-');

            if (dashIndex >= 0)
            {
                // Both ends must parse, the start must not be negative and the end must not be
                // below the start, so "7-5" returns null.
                if (
                    int.TryParse(str.Substring(0, dashIndex), out start) && start >= 0 &&
                    int.TryParse(str.Substring(dashIndex + 1), out end) && end >= start)
                {
                    // Both ends count, so "5-7" gives a count of 3 and "5-5" gives a count of 1.
                    return new IntRange(start, end - start + 1);
                }
                else
                {
                    return null;
                }
            }
            else if (int.TryParse(str, out start) && start >= 0)
            {
                // A single number becomes a range of one, and negative numbers return null.
                return new IntRange(start, 1);
            }
            else
            {
                return null;
            }
        }

        public static string RangesToString(IEnumerable<IntRange> ranges)
        {
            // A null or empty sequence gives an empty string, which StringToRanges turns back into
            // an empty list.
            if (ranges == null || !ranges.Any())
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder(256);

            foreach (IntRange range in ranges)
            {
                // Commas go only between items, so no comma leads or trails the result.
                if (builder.Length > 0)
                {
                    builder.Append(',');
                }

                // Ranges are printed in the order given, with no sorting or merging.
                builder.Append(range.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Creates a list of ranges from a string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="result"></param>
        /// <returns>Returns false if the string is not valid. If it returns false the contents of result are undefined.</returns>
        public static bool StringToRanges(string str, List<IntRange> result)
        {
            // The list is cleared first, so anything the caller put in it is lost even when
            // parsing succeeds.
            result.Clear();

            // Blank items are skipped, so ",5,,7," parses as 5 and 7 and an empty string returns
            // true with an empty list.
            foreach (var item in str.Split(','))
            {
                var single = item.Trim();

                if (single.Length == 0)
                {
                    continue;
                }

                IntRange range = IntRange.FromString(single);

                if (range == null)
                {
                    // The list is cleared on failure, so it is left empty rather than holding the
                    // ranges parsed before the bad item.
                    result.Clear();
                    return false;
                }
                else
                {
                    // Overlapping or repeated ranges are kept as written, with no merging.
                    result.Add(range);
                }
            }

            return true;
        }
    }
}
