/*
 * Describes a range of characters in a string by start and length, with End exclusive. Empty marks
 * no range with start -1 and length 0.
 */
namespace Jalvador.TGDLib
{
    public struct Segment
    {
        public int start, length;
        public static readonly Segment Empty = new Segment(-1, 0);
        /// <summary>
        /// For start 2 and length 3, End is 5 and the range covers 2, 3 and 4.
        /// </summary>
        public int End { get { return start + length; } }
        public bool IsEmpty { get { return length == 0; } }

        public void Reset()
        {
            this = Empty;
        }

        public bool Contains(int i) { return (i >= start && i < End); }
        /// <summary>
        /// Both ends may equal End, so a zero-length segment placed at End still counts as
        /// contained.
        /// </summary>
        public bool Contains(Segment s)
        {
            return (s.start >= start && s.start <= End &&
                    s.End >= start && s.End <= End);
        }
        public Segment(int start, int length)
        {
            this.start = start;
            this.length = length;
        }

        public string Substring(string from)
        {
            if (IsEmpty) { return string.Empty; }
            return from.Substring(start, length);
        }

        /// <summary>
        /// End is clipped to the string length but start is not; Empty yields end -1, so the loop
        /// is skipped and 0 is returned.
        /// </summary>
        public int Count(string str, char chr)
        {
            int end = End;
            if (end > str.Length) { end = str.Length; }
            int cnt = 0;
            for (int i = start; i < end; i++)
            {
                if (str[i] == chr) { cnt++; }
            }

            return cnt;
        }

        /// <summary>
        /// Returns an absolute index into str, not one relative to start.
        /// </summary>
        public int IndexOf(string str, char chr)
        {
            int end = End;
            if (end > str.Length) { end = str.Length; }

            for (int i = start; i < end; i++)
            {
                if (str[i] == chr) { return i; }
            }

            return -1;
        }
    }
}
